using System;

namespace LRUCache
{
	// An LRU cache of engine objects whose capacity and byte limit can be changed; a texture counts its pixels, a text asset its bytes.
	public class LRULimitedCache<TKey, TValue> : LRUCache<TKey, TValue>
	{
		public LRULimitedCache(int capacity, long limitBytes, Action<TValue> onRemove) : base(capacity, SizeOfObject, onRemove)
		{
			this.limitBytes = limitBytes;
		}

		public void SetCapacity(int capacity)
		{
			this.capacity = capacity;
			// Takes effect at once; each entry dropped goes to onRemove.
			Trim();
		}

		public void SetLimitBytes(long limitBytes)
		{
			this.limitBytes = limitBytes;
			Trim();
		}

		private static long SizeOfObject(TValue value)
		{
			UnityEngine.Texture texture = value as UnityEngine.Texture;
			if (texture != null)
			{
				// Four bytes per pixel whatever the format: 512 × 512 counts 1,048,576.
				return (long)texture.width * texture.height * 4;
			}
			UnityEngine.TextAsset text = value as UnityEngine.TextAsset;
			// Anything else counts zero, so only capacity limits it.
			return text != null ? text.bytes.Length : 0;
		}
	}
}
