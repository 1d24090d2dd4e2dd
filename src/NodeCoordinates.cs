/*
 * Holds a node's id together with its x and y position.
 */
namespace MapMyTime.Classes
{
    public class NodeCoordinates
    {
        public int id { get; set; }
        public float x { get; set; }
        public float y { get; set; }
    }
}
