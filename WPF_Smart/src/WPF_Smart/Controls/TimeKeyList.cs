/*
 * Wraps a SortedList keyed by time, passing every key through Model.CleanTime so that adds,
 * lookups and removals with times that clean to the same value reach the same entry. Entries stay
 * in ascending key order, which ElementAt, DateTimeAt, Keys, Values and ToString all follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WPF_Smart.Controls
{
	class TimeKeyList<T>
	{
		private SortedList<DateTime, T> list = new SortedList<DateTime, T>();

		public TimeKeyList()
		{
		}

		private DateTime CleanTime(DateTime dt)
		{
			return Model.CleanTime(dt);
		}

		/// <summary>
		/// Keeps the first value stored for a cleaned time and ignores later ones without error;
		/// use the indexer to overwrite.
		/// </summary>
		public void Add(DateTime datetime, T obj)
		{

			DateTime converted = CleanTime(datetime);

			if (list.ContainsKey(converted))
				return;

			list.Add(converted, obj);

		}

		public void Clear()
		{
			list.Clear();
		}

		public int Count {
			get { return list.Count; }
		}

		public int IndexOfKey(DateTime datetime)
		{
			return list.IndexOfKey(CleanTime(datetime));
		}

		public bool TryGetValue(DateTime datetime, out T value)
		{
			return list.TryGetValue(CleanTime(datetime), out value);
		}

		public T this[DateTime datetime] {
			get {
				return list[CleanTime(datetime)];

			}

			// Unlike Add, assigning replaces an existing entry or inserts a new one.
			set {

				list[CleanTime(datetime)] = value;
			}
		}
		public bool ContainsKey(DateTime datetime)
		{
			return list.ContainsKey(CleanTime(datetime));
		}

		public bool Remove(DateTime datetime)
		{
			return list.Remove(CleanTime(datetime));
		}

		/// <summary>
		/// Builds a new list on each call, so changing it does not affect the stored entries.
		/// </summary>
		public IList<T> Values {
			get {
				IList<T> values = new List<T>();
				foreach (var kvp in list) {
					values.Add(kvp.Value);
				}
				return values;
			}
		}

		public IList<DateTime> Keys {
			get {
				IList<DateTime> keys = new List<DateTime>();
				foreach (var kvp in list) {
					keys.Add(kvp.Key);
				}
				return keys;
			}
		}

		public T ElementAt(int index)
		{
			return list.ElementAt(index).Value;
		}

		public DateTime DateTimeAt(int index)
		{
			return list.ElementAt(index).Key;
		}

		/// <summary>
		/// Example: two keys give their ToString forms joined by a comma and a space; an empty list
		/// gives an empty string.
		/// </summary>
		public override string ToString()
		{
			if (list.Count < 1)
				return "";

			string output = "";

			foreach (DateTime item in list.Keys) {
				if (output.Length == 0)
					output = item.ToString();
				else
					output = output + ", " + item.ToString();
			}

			return output;

		}
	}
}
