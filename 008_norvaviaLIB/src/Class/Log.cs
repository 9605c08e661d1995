namespace norvavia.LIB.Class {
	/// <summary>
	/// Runtime log; messages go to standard error.
	/// </summary>
	public static class Log {
		public static void Error(string message) {
			System.Console.Error.WriteLine(message);
		}
	}
}
