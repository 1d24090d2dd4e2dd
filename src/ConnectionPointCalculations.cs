/*
 * Computes the midpoint of each edge of a rectangle from its top-left corner, width and height,
 * with y growing downward. The top edge stays at y and the bottom edge is at y plus height. Each
 * method takes only the dimensions it needs.
 */
namespace MapMyTime.Classes
{
    public static class ConnectionPointCalculations
    {
        public static PointFloat GetTopPoint(float xCoordinate, float yCoordinate, float width)
        {
            // For a box at (10, 20) with width 100, the top point is (60, 20).
            return new PointFloat(xCoordinate + width / 2, yCoordinate);
        }
        public static PointFloat GetRightPoint(float xCoordinate, float yCoordinate, float width, float height)
        {
            return new PointFloat(xCoordinate + width, yCoordinate + height / 2);
        }
        public static PointFloat GetBottomPoint(float xCoordinate, float yCoordinate, float width, float height)
        {
            // For a box at (10, 20) with width 100 and height 40, the bottom point is (60, 60).
            return new PointFloat(xCoordinate + width / 2, yCoordinate + height);
        }
        public static PointFloat GetLeftPoint(float xCoordinate, float yCoordinate, float height)
        {
            return new PointFloat(xCoordinate, yCoordinate + height / 2);
        }
    }
}
