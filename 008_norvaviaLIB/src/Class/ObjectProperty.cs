using System;
using System.Collections.Generic;
using norvavia.LIB.Interface;

namespace norvavia.LIB.Class {
	/// <summary>
	/// Single-value property whose Name and Id are never assigned in the shown code and stay null
	/// and Guid.Empty.
	/// </summary>
	public class ObjectProperty : IProperty {

		/// <summary>
		/// Event for monitor property changed
		/// </summary>
		public event PropertyUpdateHandler PropertyChanged;

		/// <summary>
		/// Property value
		/// </summary>
		public object Value {
			get {
				return propertyValue;
			}
			set {
				propertyValue = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// For set initial value
		/// </summary>
		public void InitValue(object value) {
			// Stores without raising PropertyChanged, unlike Value and SetValue.
			propertyValue = value;
		}

		/// <summary>
		/// Type of this property
		/// </summary>
		public Type ValueType {
			get {
				// Throws when the value is null, so callers check Value first.
				return propertyValue.GetType();
			}
		}

		/// <summary>
		/// Name of this property
		/// </summary>
		public string Name {
			get {
				return name;
			}
		}

		/// <summary>
		/// Access for this property
		/// </summary>
		public PropertyAccess Access {
			get {
				return access;
			}
		}

		/// <summary>
		/// For set Access, only once
		/// </summary>
		public void AccessInit(PropertyAccess value) {
			// Only the first call with a value other than NotSet takes effect; later calls are
			// ignored.
			if (access == PropertyAccess.NotSet)
				access = value;
		}

		/// <summary>
		/// For initialize property
		/// </summary>
		public void InitElement(System.Xml.XmlNode schema, IGeneralObject parentObject) {

		}

		/// <summary>
		/// Id of this property
		/// </summary>
		public Guid Id {
			get {
				return id;
			}
		}

		public IVariable GetField(Guid id) {
			return null;
		}

		protected void OnPropertyChanged() {
			PropertyUpdateHandler handler = PropertyChanged;
			if (handler != null) {
				handler(this, new IVariableEventArgs() { Value = Value });
			}
		}


		public object Colon() {
			return null;
		}

		/// <summary>
		/// Set value in this property
		/// </summary>
		public void SetValue(object value, object valueOrigin = null) {
			// valueOrigin is not passed to handlers here.
			propertyValue = value;
			OnPropertyChanged();
		}

		private object propertyValue;
		private string name;
		private PropertyAccess access;
		private Guid id;

		#region IDisposable Support
		/// <summary>
		/// Delete object with cleanup
		/// </summary>
		public void Dispose() {

		}
		#endregion

		/// <summary>
		/// Get All variables in objects
		/// </summary>
		public List<KeyValuePair<Guid, IVariable>> GetAllConnector() {
			return null;
		}
	}
}
