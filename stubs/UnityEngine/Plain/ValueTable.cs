// Helper for the plain stand-ins (not a Unity type): a small name → value table kept in two lists,
// so that Instantiate, which copies lists item by item, gives each clone its own table.
using System.Collections.Generic;

namespace UnityEngine
{
	internal class ValueTable<TKey, TValue>
	{
		private List<TKey> _keys = new List<TKey>();
		private List<TValue> _values = new List<TValue>();

		public bool ContainsKey(TKey key) => _keys.IndexOf(key) >= 0;

		public bool TryGetValue(TKey key, out TValue value)
		{
			int index = _keys.IndexOf(key);
			value = index >= 0 ? _values[index] : default(TValue);
			return index >= 0;
		}

		public TValue this[TKey key]
		{
			set
			{
				int index = _keys.IndexOf(key);
				if (index >= 0)
					_values[index] = value;
				else
				{
					_keys.Add(key);
					_values.Add(value);
				}
			}
		}

		public bool Remove(TKey key)
		{
			int index = _keys.IndexOf(key);
			if (index < 0)
				return false;
			_keys.RemoveAt(index);
			_values.RemoveAt(index);
			return true;
		}

		public void Clear()
		{
			_keys.Clear();
			_values.Clear();
		}

		/// <summary>Copies every entry into <paramref name="other"/>, cloning arrays.</summary>
		public void CopyTo(ValueTable<TKey, TValue> other)
		{
			for (int i = 0; i < _keys.Count; i++)
			{
				TValue value = _values[i];
				other[_keys[i]] = value is System.Array array ? (TValue)array.Clone() : value;
			}
		}
	}
}
