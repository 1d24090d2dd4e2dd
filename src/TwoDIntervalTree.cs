/*
 * Indexes each node's proximity rectangle as two one-dimensional interval sets, one along x and
 * one along y, and finds the nodes covering a point by intersecting the hits from both. Each node
 * has one entry in each tree, keyed by node id, so adding, removing and upserting must touch both
 * trees together. LoadNodeDictionary rebuilds both from scratch; the other methods change single
 * entries.
 */
using BrookNovak.Collections;
using MapMyTime.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MapMyTime.Classes
{
    public class TwoDIntervalTree : ITwoDIntervalTree
    {
        /// <summary>
        /// intervalTrees will always have the same ordered list.
        /// </summary>

        private IntervalTree<IntervalTreeData, float> _xIntervalTree;
        private IntervalTree<IntervalTreeData, float> _yIntervalTree;

        public TwoDIntervalTree()
        {
            _xIntervalTree = new IntervalTree<IntervalTreeData, float>(new IntervalSelector());
            _yIntervalTree = new IntervalTree<IntervalTreeData, float>(new IntervalSelector());
        }

        /// <summary>
        /// Nodes with an id of zero or less are left out. Intervals are gathered before the trees
        /// are cleared, and both trees then receive the same node set.
        /// </summary>
        public void LoadNodeDictionary(Dictionary<int, TimeMapNodeBase> NodeDictionary)
        {
            List<IntervalTreeData> xIntervals = new List<IntervalTreeData>();
            List<IntervalTreeData> yIntervals = new List<IntervalTreeData>();

            foreach (TimeMapNodeBase node in NodeDictionary.Values)
            {
                if (node.nodeid > 0)
                {
                    xIntervals.Add(new IntervalTreeData(node.leftProximityRect, node.rightProximityRect, node.nodeid));
                    yIntervals.Add(new IntervalTreeData(node.topProximityRect, node.bottomProximityRect, node.nodeid));
                }
            }

            _xIntervalTree.Clear();
            _yIntervalTree.Clear();
            _xIntervalTree.AddRange(xIntervals);
            _yIntervalTree.AddRange(yIntervals);
        }

        public void AddNode(TimeMapNodeBase node)
        {
            _xIntervalTree.Add(new IntervalTreeData(node.leftProximityRect, node.rightProximityRect, node.nodeid));
            _yIntervalTree.Add(new IntervalTreeData(node.topProximityRect, node.bottomProximityRect, node.nodeid));
        }

        public void RemoveNode(TimeMapNodeBase node)
        {
            // Finds the entry by node id with a linear scan; if none matches, FirstOrDefault
            // yields the default value and that is what gets passed to Remove.
            _xIntervalTree.Remove(_xIntervalTree.Where(x => x.nodeid == node.nodeid).FirstOrDefault());
            _yIntervalTree.Remove(_yIntervalTree.Where(x => x.nodeid == node.nodeid).FirstOrDefault());
        }

        /// <summary>
        /// Removes each listed id in turn, scanning both trees per id, and finishes synchronously
        /// by returning an already completed task.
        /// </summary>
        public Task RemoveNodes(int[] nodeIds)
        {
            foreach (int nodeid in nodeIds)
            {
                _xIntervalTree.Remove(_xIntervalTree.Where(x => x.nodeid == nodeid).FirstOrDefault());
                _yIntervalTree.Remove(_yIntervalTree.Where(x => x.nodeid == nodeid).FirstOrDefault());
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only the x tree is checked for an existing entry, relying on the two trees staying in
        /// step; removing and re-adding replaces stale bounds after a node moves or resizes.
        /// </summary>
        public void UpsertNode(TimeMapNodeBase node)
        {
            if (_xIntervalTree.Contains(_xIntervalTree.Where(x => x.nodeid == node.nodeid).FirstOrDefault()))
            {
                RemoveNode(node);
            }

            AddNode(node);
        }

        /// <summary>
        /// Keeps the ids whose x interval contains the point's x, then only those whose y interval
        /// contains its y. Example: a node at (100, 100) with width 90 and height 17 spans x 10 to
        /// 280 and y 10 to 207, so the point (50, 200) returns its id.
        /// </summary>
        public HashSet<int> FindNodes(PointFloat coordinates)
        {
            HashSet<int> xNodeIds = new HashSet<int>(_xIntervalTree.FindAt(coordinates.x).Select(x => x.nodeid));
            xNodeIds.IntersectWith(_yIntervalTree.FindAt(coordinates.y).Select(x => x.nodeid));

            return xNodeIds;
        }

        /// <summary>
        /// Tells the interval tree which fields of an entry are its start and end.
        /// </summary>
        internal class IntervalSelector : IIntervalSelector<IntervalTreeData, float>
        {
            public float GetStart(IntervalTreeData item)
            {
                return item.start;
            }

            public float GetEnd(IntervalTreeData item)
            {
                return item.end;
            }
        }
    }
}
