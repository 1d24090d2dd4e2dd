/*
 * Spatial index of map nodes: it loads, adds, removes or upserts nodes and returns the ids of the
 * nodes found at a point.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MapMyTime.Classes;

namespace MapMyTime.Interfaces
{
    public interface ITwoDIntervalTree
    {
        void LoadNodeDictionary(Dictionary<int, TimeMapNodeBase> NodeDictionary);
        void AddNode(TimeMapNodeBase node);
        void RemoveNode(TimeMapNodeBase node);
        Task RemoveNodes(int[] nodeIds);
        void UpsertNode(TimeMapNodeBase node);
        HashSet<int> FindNodes(PointFloat coordinates);
    }
}
