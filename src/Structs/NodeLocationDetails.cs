/*
 * Bundles a node's position with its link attachment data for JSON transfer, each public field
 * marked JsonInclude. The constructor stores both arrays by reference, so later changes to them
 * show through.
 */
using System.Text.Json.Serialization;

namespace MapMyTime.Classes.Structs
{
    public struct NodeLocationDetails
    {
        [JsonInclude]
        public int nodeid;
        [JsonInclude]
        public double xcoordinate;
        [JsonInclude]
        public double ycoordinate;
        /// <summary>
        /// Index into midpointconnections, where 0 to 3 are top, right, bottom and left as filled
        /// by UpdateMidPointConnections.
        /// </summary>
        [JsonInclude]
        public int connection;
        [JsonInclude]
        public int parentnodeconnection;
        [JsonInclude]
        public PointFloat[] midpointconnections;
        [JsonInclude]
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
