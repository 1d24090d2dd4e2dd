/*
 * Watches nodes for changes by int id: it subscribes to one node, collects the ids of nodes that
 * changed, and clears that set.
 */
using System;
using System.Collections.Generic;
using MapMyTime.Classes;

namespace MapMyTime.Interfaces
{
    public interface INodeObserver : IObserver<int>
    {
        void Subscribe(TimeMapNodeBase provider);
        void Unsubscribe();
        HashSet<int> GetChangedNodeSet();
        void ClearChangedNodeSet();
    }
}
