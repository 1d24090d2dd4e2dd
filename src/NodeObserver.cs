/*
 * Collects into a set the node ids that a provider reports through OnNext, so repeated ids are
 * stored once. Subscribe must run before Unsubscribe, which disposes the handle the provider
 * returned. GetChangedNodeSet returns the live set itself, not a copy, and ClearChangedNodeSet
 * empties it between reads. OnCompleted and OnError do nothing.
 */
using System;
using System.Collections.Generic;
using MapMyTime.Interfaces;

namespace MapMyTime.Classes
{
    public class NodeObserver : INodeObserver, IObserver<int>
    {
        private IDisposable? unsubscriber;

        private HashSet<int> _changedNodeSet;

        public NodeObserver()
        {
            _changedNodeSet = new HashSet<int>();
        }

        public virtual void Subscribe(TimeMapNodeBase provider)
        {
            unsubscriber = provider.Subscribe(this);
        }

        public virtual void Unsubscribe()
        {
            unsubscriber!.Dispose();
        }

        public virtual void OnCompleted()
        {
        }
        public virtual void OnError(Exception error)
        {
        }
        public virtual void OnNext(int nodeid)
        {
            _changedNodeSet.Add(nodeid);
        }
        public virtual HashSet<int> GetChangedNodeSet() { return _changedNodeSet; }
        public virtual void ClearChangedNodeSet() { _changedNodeSet.Clear(); }

    }
}
