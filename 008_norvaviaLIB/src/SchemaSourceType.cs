namespace norvavia.LIB {
	/// <summary>
	/// Where a module schema was loaded from.
	/// </summary>
	public enum SchemaSourceType {
		/// <summary>
		/// From resource
		/// </summary>
		Resource,

		/// <summary>
		/// norvavia
		/// </summary>
		norvavia,

		/// <summary>
		/// From directory
		/// </summary>
		Directory
	}
}
