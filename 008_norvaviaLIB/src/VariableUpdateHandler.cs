using norvavia.LIB;

namespace norvavia.LIB {
	/// <summary>
	/// Function using by variable object
	/// </summary>
	public delegate void VariableUpdateHandler(object sender, IVariableEventArgs e);
}
