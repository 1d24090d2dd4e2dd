/*
 * Groups a node id, its depth and an array named datapath, which the constructor stores by
 * reference.
 */
namespace MapMyTime.Classes
{
    public struct UpdatedParent
    {
        public int[] datapath;
        public int nodeid;
        public int nodedepth;

        #region Constructors
        public UpdatedParent(int[] path, int id, int depth)
        {
            datapath = path;
            nodeid = id;
            nodedepth = depth;
        }
        #endregion
    }
}
