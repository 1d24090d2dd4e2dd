// Stand-in for BrookNovak.Collections.IntervalTree, which NuGet does not serve here: a list of
// intervals searched in full, with only the members TwoDIntervalTree calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MapMyTime.Interfaces;

namespace BrookNovak.Collections
{
    public class IntervalTree<TInterval, TPoint> : IEnumerable<TInterval> where TPoint : IComparable<TPoint>
    {
        private readonly List<TInterval> _intervals = new List<TInterval>();
        private readonly IIntervalSelector<TInterval, TPoint> _selector;

        public IntervalTree(IIntervalSelector<TInterval, TPoint> selector)
        {
            _selector = selector;
        }

        public void Add(TInterval item) => _intervals.Add(item);

        public void AddRange(IEnumerable<TInterval> items) => _intervals.AddRange(items);

        public bool Remove(TInterval item) => _intervals.Remove(item);

        public bool Contains(TInterval item) => _intervals.Contains(item);

        public void Clear() => _intervals.Clear();

        /// <summary>
        /// Every interval whose start and end, both inclusive, hold the point.
        /// </summary>
        public IEnumerable<TInterval> FindAt(TPoint point)
        {
            return _intervals.Where(x => _selector.GetStart(x).CompareTo(point) <= 0 && _selector.GetEnd(x).CompareTo(point) >= 0).ToList();
        }

        public IEnumerator<TInterval> GetEnumerator() => _intervals.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
