using System;

namespace norvavia.LIB.Class {
	/// <summary>
	/// Variable whose value is converted to ElementType on write and which raises separate
	/// before-update, value-changed and manual-update events.
	/// </summary>
	public class ManualConnectionVariable : IVariable {
		/// <summary>
		/// For example connection variable in where structure. If condition is accept then writing data to variable.
		/// Before update will be called for choice connection
		/// After update new data will write to variable
		/// </summary>
		public event VariableUpdateHandler VariableBeforeUpdate;

		protected void OnVariableBeforeUpdate(IVariableEventArgs arg) {
			// Copying the delegate first keeps a handler removed on another thread from leaving a
			// null between the check and the call.
			VariableUpdateHandler handler = VariableBeforeUpdate;
			if (handler != null)
				handler(this, arg);
		}

		/// <summary>
		/// Event is call when new value is update
		/// </summary>
		public event VariableUpdateHandler VariableUpdate;

		/// <summary>
		/// Event is call when new value is update
		/// </summary>
		protected void OnVariableUpdate(IVariableEventArgs arg) {
			VariableUpdateHandler handler = VariableUpdate;
			if (handler != null)
				handler(this, arg);
		}

		/// <summary>
		/// Event is called when variable value changed
		/// </summary>
		public event VariableUpdateHandler ValueChaged;

		protected void OnValueChage(IVariableEventArgs arg) {
			VariableUpdateHandler handler = ValueChaged;
			if (handler != null)
				handler(this, arg);
		}


		/// <summary>
		/// Create new manual connection variable
		/// </summary>
		/// <param name="type">Type of data</param>
		public ManualConnectionVariable(Type type) {
			elementType = type;
			value = null;
			DataReady = false;
		}

		private Type elementType;
		protected object value;


		/// <summary>
		/// Name of variable
		/// </summary>
		public string Name {
			get;
			set;
		}

		/// <summary>
		/// Received information that value is updated
		/// </summary>
		public bool ValueUpdated {
			get;
			set;
		}

		/// <summary>
		/// Type of variable
		/// </summary>
		public Type ElementType {
			get {
				return elementType;
			}
		}

		/// <summary>
		/// Set new value to varaiable
		/// </summary>
		public object Value {
			get {
				return value;
			}
			set {
				SetValue(value, this);
			}
		}

		/// <summary>
		/// Check data for this variable is readl
		/// </summary>
		public bool DataReady {
			get;
			set;
		}

		public bool Trigger {
			get;
			set;
		}

		/// <summary>
		/// Set value for default behavio for this connection
		/// </summary>
		public void InitValue(object obj) {
			// Reference comparison, so an equal boxed value still counts as a change and is
			// converted again.
			if (value != obj) {
				// Raised before conversion with the old value, and raised even when the conversion
				// below then fails.
				OnVariableBeforeUpdate(new IVariableEventArgs() { Value = value });

				// An array type also accepts a single element instance, which is stored as is
				// without wrapping.
				if (ElementType.IsInstanceOfType(obj) || (ElementType.GetElementType() != null && ElementType.GetElementType().IsInstanceOfType(obj)))
					value = obj;
				else {
					try {
						// A null obj for a value type ElementType throws here, so the old value
						// and DataReady stay unchanged.
						value = Convert.ChangeType(obj, ElementType);
					} catch (Exception ex) {
						norvavia.LIB.Class.Log.Error("Variable " + Name + " Id:" + Id + " value convert error variable type is '" + ElementType.Name + "' value type is '" + (obj == null ? "null" : obj.GetType().Name) + "' Error:" + ex.Message);
						return;
					}
				}
				// InitValue never raises ValueChaged; only SetValue and SendUpdate do.
				DataReady = true;
			}
		}

		/// <summary>
		/// Send update for this variable. It's mean that data is complete and can be update next value for this data.
		/// </summary>
		public void SendUpdate() {
			// Re-sends the current value without changing it or DataReady.
			OnValueChage(new IVariableEventArgs() { Value = value });
		}


		/// <summary>
		/// Id of element
		/// </summary>
		public Guid Id {
			get;
			set;
		}

		/// <summary>
		/// Manual set new data to manual variable. This action is call value changed event.
		/// </summary>
		/// <param name="newValue">New value for update</param>
		public void SetValue(object newValue, object valueOrigin) {
			// With a null ElementType the call does nothing at all, not even the before-update
			// event.
			if (ElementType != null) {
				// Handlers see the new unconverted value here, before it is stored.
				OnVariableBeforeUpdate(new IVariableEventArgs() { Value = newValue, ValueOrigin = valueOrigin });

				if (ElementType.IsInstanceOfType(newValue) || (ElementType.GetElementType() != null && ElementType.GetElementType().IsInstanceOfType(newValue)))
					value = newValue;
				else {
					try {
						value = Convert.ChangeType(newValue, ElementType);
					} catch (Exception ex) {
						if (newValue == null)
							Log.Error("SetValue Variable: " + Name + " Id:" + Id + " Type:" + ElementType.ToString() + " Value Type: null Exception: " + ex.Message);
						else
							Log.Error("SetValue Variable: " + Name + " Id:" + Id + " Type:" + ElementType.ToString() + " Value Type:" + newValue.GetType().ToString() + " Exception: " + ex.Message);
						// On failed conversion the value-changed event is skipped, but
						// before-update has already fired.
						return;
					}
				}
				DataReady = true;
				OnValueChage(new IVariableEventArgs() { Value = value, ValueOrigin = valueOrigin });
			}
		}

		/// <summary>
		/// Send manual data, but not set value !! This is very importan
		/// </summary>
		public void ManualSendUpdate() {
			// Raises only VariableUpdate; the stored value and DataReady are left as they are.
			OnVariableUpdate(new IVariableEventArgs() { Value = value });
		}

		public void ClearData() {
			// DataReady is left unchanged, so it can stay true while Value is null.
			value = null;
		}
	}
}
