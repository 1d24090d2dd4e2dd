/*
 * Plain holder for three settable floats named k, x and y.
 */
namespace MapMyTime.Classes
{
    public class ZoomTransform
    {
        public float k { get; set; }

        public float x { get; set; }

        public float y { get; set; }
    }
}
