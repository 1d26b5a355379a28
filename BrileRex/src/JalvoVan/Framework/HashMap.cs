/*
 * Java-style map: get gives the default value of V for a missing key (null, or 0 for numbers),
 * as MStyle's name table relies on.
 */
using System.Collections.Generic;

namespace JalvoVan.Framework
{
	public class HashMap<K, V> : Dictionary<K, V>
	{
		public void	put(K key, V value)		{ this[key] = value; }

		public V	get(K key)
		{
			V	value;
			if (key == null || !TryGetValue(key, out value))	return default(V);
			return value;
		}
	}
}
