/*
 * Keeps items in a list sorted by descending priority, so Dequeue takes the head and Enqueue scans
 * back from the tail to find its slot.
 */
using System.Collections.Generic;

namespace EvviNex.DataTypes
{
    /// <summary>Dequeues the highest priority first; equal priorities leave in the order they came.</summary>
    public sealed class SimplePriorityQueue<T>
    {
        readonly List<KeyValuePair<int, T>> m_Items = new List<KeyValuePair<int, T>>();

        public int Count => m_Items.Count;

        public void Enqueue(T item, int priority)
        {
            int i = m_Items.Count;
            // The scan stops behind any entry of equal priority, so ties keep arrival order; with
            // priorities 5, 3, 3, a new 3 lands after both 3s.
            while (i > 0 && m_Items[i - 1].Key < priority)
                i--;
            m_Items.Insert(i, new KeyValuePair<int, T>(priority, item));
        }

        public T Dequeue()
        {
            if (m_Items.Count == 0)
                throw new System.InvalidOperationException("The queue is empty");
            var item = m_Items[0].Value;
            m_Items.RemoveAt(0);
            return item;
        }
    }
}
