/*
 * Pairs a node id with its height, width and autosize flag; JsonInclude is needed because
 * System.Text.Json skips public fields unless told otherwise.
 */
using System.Text.Json.Serialization;

namespace MapMyTime.Classes.Structs
{
    public struct NodeDimensions
    {
        [JsonInclude]
        public int nodeid;
        [JsonInclude]
        public float height;
        [JsonInclude]
        public float width;
        [JsonInclude]
        public bool autosize;


        #region Constructors
        public NodeDimensions(int NodeID, float Height, float Width, bool Autosize)
        {
            nodeid = NodeID;
            height = Height;
            width = Width;
            autosize = Autosize;
        }
        #endregion
    }
}
