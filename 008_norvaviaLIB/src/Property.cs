/*
 * Three member kinds with implicit values: Control 0, Attribute 1, Method 2.
 */
namespace norvavia.LIB {
	public enum Property {
		Control,

		Attribute,

		Method
	}
}
