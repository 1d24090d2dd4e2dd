namespace MapMyTime.Classes.Structs
{
    /// <summary>
    /// Position and link data for a node; connection indexes pick points in midpointconnections.
    /// </summary>
    public struct NodeLocationDetails
    {
        public int nodeid;
        /// <summary>
        /// Double here even though nodes store their coordinates as float.
        /// </summary>
        public double xcoordinate;
        public double ycoordinate;
        public int connection;
        public int parentnodeconnection;
        public PointFloat[] midpointconnections;
        public PointFloat[] linkendpoints;

        #region Constructors
        public NodeLocationDetails(int NodeID, double XCoord, double YCoord, int Connection, int ParentNodeConnection, PointFloat[] MidpointConnections, PointFloat[] Linkendpoints)
        {
            nodeid = NodeID;
            xcoordinate = XCoord;
            ycoordinate = YCoord;
            connection = Connection;
            parentnodeconnection = ParentNodeConnection;
            midpointconnections = MidpointConnections;
            linkendpoints = Linkendpoints;
        }
        #endregion
    }
}
