namespace MapMyTime.Classes
{
    /// <summary>
    /// This is a mutable struct, so changing a copy leaves the original unchanged.
    /// </summary>
    public struct PointFloat
    {
        public float x;
        public float y;

        public PointFloat(float X, float Y)
        {
            x = X;
            y = Y;
        }
    }
}
