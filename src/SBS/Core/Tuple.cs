/*
 * A fixed pair of values, set once by the constructor and read-only afterwards.
 */
namespace SBS.Core {
	public class Tuple<A, B> {
		protected A first;
		protected B second;

		public Tuple(A _first, B _second) {
			first = _first;
			second = _second;
		}

		public A First { get { return first; } }
		public B Second { get { return second; } }
	}
}
