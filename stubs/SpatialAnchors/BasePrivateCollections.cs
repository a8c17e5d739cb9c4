// Stands in for the spatial anchors SDK's collection bases: a list and a dictionary whose items live in the native library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Azure.SpatialAnchors
{
    /// <summary>A list built on four native calls: count, get, set (one past the end appends) and remove.</summary>
    internal abstract class BasePrivateList<T> : IList<T>
    {
        protected abstract int InternalGetCount();

        protected abstract T InternalGetItem(int index);

        protected abstract void InternalSetItem(int index, T value);

        protected abstract void InternalRemoveItem(int index);

        public T this[int index]
        {
            get { return InternalGetItem(index); }
            set { InternalSetItem(index, value); }
        }

        public int Count => InternalGetCount();

        public bool IsReadOnly => false;

        public void Add(T item) => InternalSetItem(Count, item);

        /// <summary>Appends, moves the items from index on one place up, then sets index.</summary>
        public void Insert(int index, T item)
        {
            if (index < 0 || index > Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            Add(item);
            for (int i = Count - 1; i > index; i--)
            {
                InternalSetItem(i, InternalGetItem(i - 1));
            }
            InternalSetItem(index, item);
        }

        public int IndexOf(T item)
        {
            for (int i = 0; i < Count; i++)
            {
                if (EqualityComparer<T>.Default.Equals(InternalGetItem(i), item))
                {
                    return i;
                }
            }
            return -1;
        }

        public bool Contains(T item) => IndexOf(item) >= 0;

        public bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index >= 0)
            {
                InternalRemoveItem(index);
            }
            return index >= 0;
        }

        public void RemoveAt(int index) => InternalRemoveItem(index);

        public void Clear()
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                InternalRemoveItem(i);
            }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            foreach (var item in this)
            {
                array[arrayIndex++] = item;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return InternalGetItem(i);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A dictionary built on five native calls: count, key at an index, get, set and remove.</summary>
    internal abstract class BasePrivateDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        protected abstract int InternalGetCount();

        protected abstract TKey InternalGetKey(int index);

        protected abstract TValue InternalGetItem(TKey key);

        protected abstract void InternalSetItem(TKey key, TValue value);

        protected abstract void InternalRemoveKey(TKey key);

        public TValue this[TKey key]
        {
            get { return InternalGetItem(key); }
            set { InternalSetItem(key, value); }
        }

        /// <summary>A copy taken now.</summary>
        public ICollection<TKey> Keys => Enumerable.Range(0, Count).Select(InternalGetKey).ToList();

        public ICollection<TValue> Values => Keys.Select(InternalGetItem).ToList();

        public int Count => InternalGetCount();

        public bool IsReadOnly => false;

        public void Add(TKey key, TValue value)
        {
            if (ContainsKey(key))
            {
                throw new ArgumentException("An item with the same key has already been added.");
            }
            InternalSetItem(key, value);
        }

        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

        public bool ContainsKey(TKey key) => Keys.Contains(key);

        public bool Contains(KeyValuePair<TKey, TValue> item)
            => TryGetValue(item.Key, out var value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);

        public bool TryGetValue(TKey key, out TValue value)
        {
            bool found = ContainsKey(key);
            value = found ? InternalGetItem(key) : default(TValue);
            return found;
        }

        public bool Remove(TKey key)
        {
            bool found = ContainsKey(key);
            if (found)
            {
                InternalRemoveKey(key);
            }
            return found;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);

        public void Clear()
        {
            foreach (var key in Keys)
            {
                InternalRemoveKey(key);
            }
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            foreach (var pair in this)
            {
                array[arrayIndex++] = pair;
            }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
            => Keys.Select(key => new KeyValuePair<TKey, TValue>(key, InternalGetItem(key))).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
