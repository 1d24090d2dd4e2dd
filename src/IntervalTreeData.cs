/*
 * Pairs a float interval, from start to end, with the id of the node it belongs to.
 */
namespace MapMyTime.Classes
{
    public struct IntervalTreeData
    {
        public float start;
        public float end;
        public int nodeid;

        public IntervalTreeData(float Start, float End, int Nodeid)
        {
            start = Start;
            end = End;
            nodeid = Nodeid;
        }
    }
}
