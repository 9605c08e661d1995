namespace norvavia.LIB.Interface {
	/// <summary>
	/// Target for log messages at three severity levels.
	/// </summary>
	public interface ILogOutput {
		/// <summary>
		/// Write error message
		/// </summary>
		void Error(string message);

		/// <summary>
		/// Write warning message
		/// </summary>
		void Warning(string message);

		/// <summary>
		/// Write information message
		/// </summary>
		void Info(string message);
	}
}
