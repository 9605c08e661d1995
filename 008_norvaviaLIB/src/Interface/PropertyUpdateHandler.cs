namespace norvavia.LIB.Interface {
	/// <summary>
	/// Delegate by have methods update property
	/// </summary>
	public delegate void PropertyUpdateHandler(object sender, IVariableEventArgs e);
}
