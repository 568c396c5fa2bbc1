using System;
using System.Collections.Generic;

namespace LRUCache
{
	// Keeps the most recently used values: past `capacity` entries, or past the byte limit when one is set,
	// the least recently used are dropped (onRemove is told).
	public class LRUCache<TKey, TValue>
	{
		protected int capacity;
		protected long limitBytes;
		private long totalBytes;
		private readonly Func<TValue, long> sizeOf;
		private readonly Action<TValue> onRemove;
		/// <summary>
		/// Newest first; nodes maps each key to its node, so lookup and move-to-front take constant
		/// time.
		/// </summary>
		private readonly LinkedList<KeyValuePair<TKey, TValue>> order = new LinkedList<KeyValuePair<TKey, TValue>>();
		private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> nodes = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();

		/// <summary>
		/// No size function, so only the entry count bounds this cache.
		/// </summary>
		public LRUCache(int capacity) : this(capacity, null, null)
		{
		}

		// sizeOf: a value's bytes, counted against the byte limit
		public LRUCache(int capacity, Func<TValue, long> sizeOf, Action<TValue> onRemove)
		{
			this.capacity = capacity;
			this.sizeOf = sizeOf;
			this.onRemove = onRemove;
		}

		public bool contains(TKey key)
		{
			return nodes.ContainsKey(key);
		}

		// default when absent; a hit becomes the most recent
		public TValue get(TKey key)
		{
			LinkedListNode<KeyValuePair<TKey, TValue>> node;
			if (!nodes.TryGetValue(key, out node))
			{
				return default(TValue);
			}
			order.Remove(node);
			order.AddFirst(node);
			return node.Value.Value;
		}

		public TValue add(TKey key, TValue value)
		{
			LinkedListNode<KeyValuePair<TKey, TValue>> old;
			if (nodes.TryGetValue(key, out old))
			{
				// onRemove hears of a replaced value only when it differs from the new one, so
				// re-adding the same object doesn't report it removed.
				Remove(old, !EqualityComparer<TValue>.Default.Equals(old.Value.Value, value));
			}
			nodes[key] = order.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
			totalBytes += SizeOf(value);
			Trim();
			return value;
		}

		public void clear()
		{
			while (order.Count > 0)
			{
				Remove(order.Last, true);
			}
		}

		// drops the least recent until within capacity and byte limit (0 = none); the newest always stays
		protected void Trim()
		{
			// Count > 1 keeps the newest entry even if it alone is over the byte limit; with
			// capacity 2, adding a third drops the oldest.
			while (order.Count > 1 && (order.Count > capacity || (limitBytes > 0 && totalBytes > limitBytes)))
			{
				Remove(order.Last, true);
			}
		}

		private void Remove(LinkedListNode<KeyValuePair<TKey, TValue>> node, bool notify)
		{
			order.Remove(node);
			nodes.Remove(node.Value.Key);
			// sizeOf must give the same figure it gave on add, or totalBytes drifts.
			totalBytes -= SizeOf(node.Value.Value);
			if (notify && onRemove != null)
			{
				onRemove(node.Value.Value);
			}
		}

		private long SizeOf(TValue value)
		{
			return sizeOf == null || value == null ? 0 : sizeOf(value);
		}
	}
}
