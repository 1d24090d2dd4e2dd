namespace MapMyTime.Classes.Structs
{
    /// <summary>
    /// Reported size of a node together with its autosize flag.
    /// </summary>
    public struct NodeDimensions
    {
        public int nodeid;
        public float height;
        public float width;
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
