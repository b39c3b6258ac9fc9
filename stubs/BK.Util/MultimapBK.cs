// A stand-in for MultimapBK of the BK.Util library, written for this project from its callers
// (parts 021 and 030): only the members they call.
using System;
using System.Collections.Generic;

namespace BK.Util
{
    /// <summary>
    /// A map that keeps any number of values under one key, in the order they were added.
    /// </summary>
    /// <typeparam name="TKey">Type of the key.</typeparam>
    /// <typeparam name="TValue">Type of the values.</typeparam>
    public class MultimapBK<TKey, TValue> : IDisposable
    {
        private Dictionary<TKey, List<TValue>> m_items = new Dictionary<TKey, List<TValue>>();
        private Dictionary<TKey, int> m_positions = new Dictionary<TKey, int>();

        /// <summary>
        /// Adds a value under the key.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            List<TValue> values;
            if (!m_items.TryGetValue(key, out values))
            {
                values = new List<TValue>();
                m_items.Add(key, values);
            }

            values.Add(value);
        }

        /// <summary>
        /// Returns the first value under the key (default when there is none) and starts
        /// the walk that GetNextItem continues.
        /// </summary>
        public TValue GetFirstItem(TKey key)
        {
            m_positions[key] = 0;
            return GetItemAt(key, 0);
        }

        /// <summary>
        /// Returns the next value under the key (default when the values are used up).
        /// </summary>
        public TValue GetNextItem(TKey key)
        {
            int position;
            m_positions.TryGetValue(key, out position);
            position++;
            m_positions[key] = position;
            return GetItemAt(key, position);
        }

        /// <summary>
        /// Removes all keys and values.
        /// </summary>
        public void Clear()
        {
            m_items.Clear();
            m_positions.Clear();
        }

        /// <summary>
        /// Releases the values.
        /// </summary>
        public void Dispose()
        {
            Clear();
        }

        private TValue GetItemAt(TKey key, int position)
        {
            List<TValue> values;
            if (m_items.TryGetValue(key, out values) && position < values.Count)
            {
                return values[position];
            }

            return default(TValue);
        }
    }
}
