/*
 * Event data carrying a variable's new value and the object it came from.
 */
using System;
using norvavia.LIB;

namespace norvavia.LIB {
	public class IVariableEventArgs : EventArgs {
		public object Value {
			get;
			set;
		}

		public object ValueOrigin {
			get;
			set;
		}
	}
}
