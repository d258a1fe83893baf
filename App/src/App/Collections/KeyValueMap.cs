using System;
using System.Collections.Generic;

namespace App.Collections
{
	// Values by key.
	internal class KeyValueMap<K, V> : Dictionary<K, V>
	{
		public KeyValueMap()
		{
		}

		public KeyValueMap(IEqualityComparer<K> comparer) : base(comparer)
		{
		}

		// Set the value of a key.
		public void Set(K key, V value)
		{
			this[key] = value;
		}

		// Get the value of a key, or the default value when the key is missing.
		public V Get(K key)
		{
			V value;

			return this.TryGetValue(key, out value) ? value : default(V);
		}
	}

	// A list of items.
	internal class ItemList<T> : List<T>
	{
		// Get the item count.
		public int GetCount()
		{
			return this.Count;
		}

		// Get an item.
		public T GetItem(int nIndex)
		{
			return this[nIndex];
		}
	}
}
