using System;
using norvavia.LIB;

namespace norvavia.LIB {
	/// <summary>
	/// Variable to use with connection
	/// </summary>
	public interface IVariable {
		/// <summary>
		/// Event is called when value is change
		/// </summary>
		event VariableUpdateHandler VariableBeforeUpdate;

		/// <summary>
		/// Create event for exchange data between components
		/// </summary>
		event VariableUpdateHandler VariableUpdate;

		/// <summary>
		/// Check data for this variable is loaded
		/// </summary>
		bool DataReady { get; set; }

		/// <summary>
		/// Send update about new data
		/// </summary>
		void SendUpdate();

		/// <summary>
		/// Set initial value
		/// </summary>
		void InitValue(object value);

		/// <summary>
		/// Set a read value from variable
		/// </summary>
		object Value { get; set; }

		/// <summary>
		/// Name of this variable
		/// </summary>
		string Name { get; set; }

		/// <summary>
		/// Id of current variable
		/// </summary>
		Guid Id { get; set; }

		/// <summary>
		/// Type of variable
		/// </summary>
		Type ElementType { get; }

		/// <summary>
		/// Receive information that value is sets
		/// </summary>
		bool Trigger { get; set; }

		/// <summary>
		/// Received information that value is updated
		/// </summary>
		bool ValueUpdated { get; set; }
		 
		/// <summary>
		/// For set new value for variable but if variable for this value by trigger skip
		/// </summary>
		void SetValue(object newValue, object valueOrigin);


		/// <summary>
		/// Clears the stored value.
		/// </summary>
		void ClearData();
	}
}
