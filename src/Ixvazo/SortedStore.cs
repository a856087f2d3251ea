/*
 * SortedDictionary subclasses that keep keys ordered, optionally by a given comparer, and add get,
 * set and count helpers; SortedRegistry adds only constructors.
 */
using System.Collections.Generic;

namespace Ixvazo
{
    internal class SortedStore<TKey, TValue> : SortedDictionary<TKey, TValue>
    {
        public SortedStore(): base()
        { }
        
        public SortedStore(IDictionary<TKey, TValue> source): base(source)
        { }
        
        public SortedStore(IComparer<TKey> comparer): base(comparer)
        { }
        
        /// <summary>
        /// Removing first makes this an overwrite, since Add alone throws on an existing key.
        /// </summary>
        public void Set(TKey key, TValue value)
        {
            Remove(key);
            Add(key, value);
        }
        
        /// <summary>
        /// Throws KeyNotFoundException for a missing key, as the indexer does.
        /// </summary>
        public TValue Get(TKey key)
        {
            return this[key];
        }

        public int GetCount()
        {
            return Keys.Count;
        }
    }

    internal class SortedRegistry<TKey, TValue> : SortedStore<TKey, TValue>
    {
        public SortedRegistry() : base()
        { }

        public SortedRegistry(IDictionary<TKey, TValue> source) : base(source)
        { }

        public SortedRegistry(IComparer<TKey> comparer) : base(comparer)
        { }
    }
}
