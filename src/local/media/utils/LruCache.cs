/*
 * Keeps each entry as a linked-list node in a dictionary, so lookup, move-to-front and eviction
 * take constant time. The subclass defines each item's size and how it is disposed, and all access
 * runs under one lock on map.
 */
using System.Collections.Generic;

namespace local.media.utils
{
    /// <summary>
    /// 最近最少使用缓存：总大小超过 maxSize 时丢弃最久未用的项，线程安全
    /// </summary>
    public abstract class LruCache<TKey, TValue>
    {
        private readonly int maxSize;
        private int size;
        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> map = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();
        /// <summary>
        /// 最近使用的在前
        /// </summary>
        private readonly LinkedList<KeyValuePair<TKey, TValue>> order = new LinkedList<KeyValuePair<TKey, TValue>>();

        protected LruCache(int maxSize)
        {
            this.maxSize = maxSize;
        }

        protected abstract int SizeOf(TKey key, TValue value);

        /// <summary>
        /// 项被移出缓存时调用
        /// </summary>
        protected abstract void DisposeItem(TValue obj);

        /// <summary>
        /// 没有时返回 default
        /// </summary>
        public TValue Get(TKey key)
        {
            lock (map)
            {
                LinkedListNode<KeyValuePair<TKey, TValue>> node;
                if (!map.TryGetValue(key, out node))
                {
                    return default(TValue);
                }
                order.Remove(node);
                order.AddFirst(node);
                return node.Value.Value;
            }
        }

        public void Put(TKey key, TValue value)
        {
            lock (map)
            {
                // Replacing a key disposes the old value first.
                Remove(key);
                map[key] = order.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
                // The new entry is already at the front, so eviction takes from the tail until the
                // total fits, and an item larger than maxSize evicts itself. For example, with
                // maxSize 200 and SizeOf 1, the 201st Put evicts the least recently used entry.
                size += SizeOf(key, value);
                while (size > maxSize && order.Count > 0)
                {
                    Remove(order.Last.Value.Key);
                }
            }
        }

        public void Remove(TKey key)
        {
            lock (map)
            {
                LinkedListNode<KeyValuePair<TKey, TValue>> node;
                if (!map.TryGetValue(key, out node))
                {
                    return;
                }
                map.Remove(key);
                order.Remove(node);
                // SizeOf is called again here, so it must give the same result as at Put, or size
                // drifts.
                size -= SizeOf(key, node.Value.Value);
                DisposeItem(node.Value.Value);
            }
        }
    }
}
