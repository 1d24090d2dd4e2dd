/*
 * Pairs a node id with the set of node ids whose proximity rectangles overlap it; the set is held
 * by reference.
 */
using System.Collections.Generic;

namespace MapMyTime.Classes.Structs
{
    public struct ProximityMap
    {
        public int nodeid;
        public HashSet<int> intersectingproximityrects;
        public ProximityMap(int NodeID, HashSet<int> Intersectingproximityrects)
        {
            nodeid = NodeID;
            intersectingproximityrects = Intersectingproximityrects;
        }
    }
}
