/*
 * Keeps values both in a dictionary for lookup by key and in a list that holds them by position,
 * and every mutating method updates both stores so they hold the same key-value pairs. Add and
 * Insert write to the dictionary first, so a duplicate key throws from Dictionary.Add before the
 * list changes. Writes through either indexer replace the pair in both stores, and the key indexer
 * setter falls back to Add when the key is new. Enumeration yields values in list order. All
 * mutators are internal, so outside code can only read.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Evteria.DataTables.Collections
{
    public class DataTablesCollections<TKey, TValue> : IEnumerable<TValue>
    {
        Dictionary<TKey, TValue> m_Dictionary;
        List<KeyValuePair<TKey, TValue>> m_List;
        IEqualityComparer<TKey> _comparer;

        internal DataTablesCollections()
        {
            m_Dictionary = new Dictionary<TKey, TValue>(); 
            m_List = new List<KeyValuePair<TKey, TValue>>();
        }

        internal int Add(TKey key, TValue value)
        {
            m_Dictionary.Add(key, value);
            m_List.Add(new KeyValuePair<TKey, TValue>(key, value));
            // The new item is last, so its index is the count minus one: with 3 items before the
            // call, Count becomes 4 and 3 is returned.
            return Count() - 1; 
        }

        internal void Insert(int index, TKey key, TValue value)
        {
            // An index equal to Count is allowed and appends at the end, matching List.Insert.
            if (index > Count() || index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            m_Dictionary.Add(key, value);
            m_List.Insert(index, new KeyValuePair<TKey, TValue>(key, value)); 
        }

        public int Count() { return m_List.Count;}

        public TValue this[int index]
        {
            get { return m_List[index].Value; }
            internal set 
            {
                if (index >= Count() || index < 0)
                {
                    throw new ArgumentOutOfRangeException("index", 
                        "'index' must be non-negative and less than the size of the collection");
                }
                // KeyValuePair is immutable, so the pair is rebuilt with the existing key and only
                // the value is replaced.
                TKey key = m_List[index].Key;
                m_List[index] = new KeyValuePair<TKey, TValue>(key, value);
                m_Dictionary[key] = value; 
            }
        }

        public TValue this[TKey key]
        {
            get { return m_Dictionary[key]; }
            internal set
            {
                if (m_Dictionary.ContainsKey(key))
                {
                    m_Dictionary[key] = value;
                    // IndexOfKey scans the list, so updating an existing key costs time in
                    // proportion to the collection size.
                    m_List[IndexOfKey(key)] = new KeyValuePair<TKey, TValue>(key, value); 
                }
                else
                {
                    Add(key, value); 
                }
            }
        }

        public bool ContainsKey(TKey key)
        {
            return m_Dictionary.ContainsKey(key); 
        }

        internal bool Remove(TKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            // The position is found before the dictionary removal so the list entry can be removed
            // by index; the list changes only when both steps succeed.
            int index = IndexOfKey(key);
            if (index >= 0 && m_Dictionary.Remove(key))
            {
                m_List.RemoveAt(index);
                return true; 
            }
            return false; 
        }

        internal int IndexOfKey(TKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            // Linear search over the list order; the dictionary cannot give positions.
            for (int i = 0; i < m_List.Count; i++)
            {
                KeyValuePair<TKey, TValue> keyValuePair = m_List[i];
                TKey k = keyValuePair.Key;
                // The dictionary rejects null keys and every list entry passes through it first,
                // so k is never null when its own Equals is used.
                if (this._comparer != null)
                {
                    if (this._comparer.Equals(k, key))
                    {
                        return i;
                    }
                }
                else if (k.Equals(key))
                {
                    return i;
                }
            }
            return -1;
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            foreach (KeyValuePair<TKey, TValue> keyValuePair in this.m_List)
            {
                yield return keyValuePair.Value;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
