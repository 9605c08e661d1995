namespace norvavia.LIB.Interface {
	/// <summary>
	/// Interface for object to return data using call method
	/// </summary>
	public interface IObjectMethod {
		/// <summary>
		/// Call methot asynchronous and fill the result to reply method
		/// </summary>
		void ExecuteMethod(IVariable reply, object[] parametrs);
	}
}
