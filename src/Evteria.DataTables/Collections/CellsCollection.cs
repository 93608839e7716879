/*
 * Wraps a List<T> so that code outside the assembly can count, index and enumerate items, while
 * adding, inserting, replacing and removing stay internal. Enumeration yields directly from the
 * list, so changing the collection during a foreach throws from List's own version check.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Evteria.DataTables.Collections
{
    public class CellsCollection<T> : IEnumerable<T>
    {
        private List<T> m_List;
        internal CellsCollection()
        {
            m_List = new List<T>();
        }

        /// <summary>
        /// Returns the new item's index, which is the last position after the append.
        /// </summary>
        internal int Add(T value)
        {
            m_List.Add(value);
            return this.Count() - 1;
        }

        internal void Insert(int index, T value)
        {
            // An index equal to Count is allowed and appends the item; only a negative index or
            // one past Count throws.
            if (index > this.Count() || index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            m_List.Insert(index, value);
        }

        public Int32 Count()
        {
            return m_List.Count;
        }
        public T this[int index]
        {
            get { return m_List[index]; }
            internal set
            {
                // Unlike Insert, an index equal to Count is rejected here, because replacing needs
                // an existing item.
                if (index >= this.Count() || index < 0)
                {
                    throw new ArgumentOutOfRangeException("index", "'index' must be non-negative and less than the size of the collection");
                }
                m_List[index] = value;
            }

        }

        internal bool Remove(T item)
        {
            return m_List.Remove(item);
        }

        internal void RemoveAt(int index)
        {
            m_List.RemoveAt(index);
        }
        internal int IndexOf(T item)
        {
            return m_List.IndexOf(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (T item in m_List)
            {
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

    }
}
