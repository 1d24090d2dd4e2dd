/*
 * A two-float point whose public fields System.Text.Json serializes as x and y only because of
 * JsonInclude, since it skips fields by default.
 */
using System.Text.Json.Serialization;

namespace MapMyTime.Classes
{
    public struct PointFloat
    {
        [JsonInclude]
        public float x;
        [JsonInclude]
        public float y;

        public PointFloat(float X, float Y)
        {
            x = X;
            y = Y;
        }
    }
}
