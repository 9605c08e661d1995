/*
 * Holds a TrigerIndex value paired with an Order value.
 */
namespace norvavia.LIB.Class {
	public class TriggerIndex {
		public int TrigerIndex {
			get;
			set;
		}

		public int Order {
			get;
			set;
		}
	}
}
