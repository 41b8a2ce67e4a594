/*
 * Maps each key to a list of values by wrapping a Dictionary of lists. Adding creates a key's list
 * on demand. Removing a key drops its whole list, while the value-removal methods only filter
 * inside lists and leave the key in place, even when its list ends up empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DraroZo
{
	public class MultiDictionary<TKeyType, TValueType> : IEnumerable
	{
		/// <summary>
		/// A key can hold an empty list, after Add(key) or after removals, and it still counts as a
		/// key.
		/// </summary>
		private Dictionary<TKeyType, List<TValueType>> _data;

		public MultiDictionary()
		{
			_data = new Dictionary<TKeyType, List<TValueType>>();
		}

		/// <summary>
		/// Counts keys, not the values stored under them.
		/// </summary>
		public int Count
		{
			get { return _data.Count; }
		}

		public ICollection Keys
		{
			get { return _data.Keys; }
		}

		public ICollection Values
		{
			get { return _data.Values; }
		}

		/// <summary>
		/// Registers the key with an empty list only if it is absent, so an existing list is left
		/// untouched.
		/// </summary>
		public void Add(TKeyType key)
		{
			if (!_data.ContainsKey(key))
			{
				_data[key] = new List<TValueType>();
			}
		}

		public void Add(TKeyType key, TValueType value)
		{
			Add(new KeyValuePair<TKeyType, TValueType>(key, value));
		}

		/// <summary>
		/// Duplicates are kept, and each value is appended after the ones already in the key's
		/// list.
		/// </summary>
		public void Add(KeyValuePair<TKeyType, TValueType> kvPair)
		{
			List<TValueType> mappedValue;
			if (!_data.TryGetValue(kvPair.Key, out mappedValue))
			{
				mappedValue = new List<TValueType>();
				_data[kvPair.Key] = mappedValue;
			}

			_data[kvPair.Key].Add(kvPair.Value);

		}

		public void Remove(TKeyType key)
		{
			_data.Remove(key);
		}

		public void RemoveValue(TKeyType key, TValueType value, Func<TValueType, bool> condition = null)
		{
			List<TValueType> mappedValue;

			if (_data.TryGetValue(key, out mappedValue))
			{
				// The condition is called with the passed value, not with each element, so it
				// either allows removal of every equal element or blocks all of them.
				mappedValue.RemoveAll(val => val.Equals(value) && (condition == null || condition.Invoke(value) == true));
			}
		}

		public void RemoveAll(Predicate<TValueType> condition)
		{
			// Only the lists change here, not the dictionary, so iterating the keys while
			// filtering is allowed.
			foreach (var key in _data.Keys)
			{
				RemoveAll(key, condition);
			}
		}

		public void RemoveAll(TKeyType key, Predicate<TValueType> condition)
		{
			// A null predicate makes this a no-op.
			if (condition == null) { return; }

			List<TValueType> mappedValue;

			if (_data.TryGetValue(key, out mappedValue))
			{
				mappedValue.RemoveAll(condition);
			}
		}

		/// <summary>
		/// Hands out the stored list itself, so changes made through it affect this collection.
		/// </summary>
		public bool TryGetValue(TKeyType key, out List<TValueType> value)
		{
			return _data.TryGetValue(key, out value);
		}

		/// <summary>
		/// Returns 0 both for a missing key and for a key whose list is empty.
		/// </summary>
		public int ValueAmount(TKeyType key)
		{
			List<TValueType> mappedValue;

			if (!_data.TryGetValue(key, out mappedValue))
			{
				return 0;
			}

			return mappedValue.Count;
		}

		public IEnumerator GetEnumerator()
		{
			// Yields boxed KeyValuePair<TKeyType, List<TValueType>> entries.
			return _data.GetEnumerator();
		}

		public void CopyTo(Array array, int index)
		{
			((ICollection)_data).CopyTo(array, index);
		}

		public void Clear()
		{
			_data.Clear();
		}

		public List<TValueType> this[TKeyType key]
		{
			// Read-only indexer, and a missing key throws KeyNotFoundException.
			get { return _data[key]; }
		}
	}
}
