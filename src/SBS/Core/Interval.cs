using System;

namespace SBS.Core {
	/// <summary>
	/// A closed range of values. An interval made by CreateUpperBound has no lower end, so it holds
	/// every value up to End.
	/// </summary>
	public struct Interval<T> where T : IComparable<T> {
		private T start;
		private T end;
		private bool hasStart;

		public static Interval<T> Create(T _start, T _end) {
			Interval<T> interval = new Interval<T>();
			interval.start = _start;
			interval.end = _end;
			interval.hasStart = true;
			return interval;
		}

		public static Interval<T> CreateUpperBound(T _end) {
			Interval<T> interval = new Interval<T>();
			interval.end = _end;
			interval.hasStart = false;
			return interval;
		}

		public T Start { get { return start; } }
		public T End { get { return end; } }

		public bool IsInRange(T value) {
			return (!hasStart || start.CompareTo(value) <= 0) && value.CompareTo(end) <= 0;
		}

		public bool Overlaps(Interval<T> other) {
			return (!hasStart || start.CompareTo(other.end) <= 0) && (!other.hasStart || other.start.CompareTo(end) <= 0);
		}
	}
}
