namespace norvavia.LIB.Interface {
	/// <summary>
	/// Access for property object
	/// </summary>
	public enum PropertyAccess {
        /// <summary>
        /// Initna status property access not set (not assigned)
        /// </summary>
        NotSet,
		/// <summary>
		/// Mean that other object owner can seetting property
		/// </summary>
		Private,
		/// <summary>
		/// Mean thath other object can obserwe property
		/// </summary>
		Public
	}
}
