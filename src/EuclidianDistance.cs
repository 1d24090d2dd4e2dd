/*
 * Exposes a delegate that sums the squared differences of two vectors' components, which is the
 * squared Euclidean distance with no square root.
 */
using System;

namespace MapMyTime.Classes
{
    public static class EuclidianDistance
    {
        public static Func<float[], float[], double> L2Norm = (x, y) =>
        {
            var result = 0f;
            // The loop runs over x's length, so y must have at least as many elements.
            for (int i = 0; i < x.Length; i++)
            {
                result += (x[i] - y[i]) * (x[i] - y[i]);
            }
            return result;
        };
    }
}
