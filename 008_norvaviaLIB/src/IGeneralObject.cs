using System;
using System.Collections.Generic;

namespace norvavia.LIB {
	/// <summary>
	/// Any object in norvavia need to support this
	/// </summary>
	public interface IGeneralObject : IDisposable, System.ComponentModel.INotifyPropertyChanged {
		/// <summary>
		/// Return id of this object
		/// </summary>
		Guid InstanceId { get; }

		/// <summary>
		/// Support dynamic value
		/// </summary>
		void InitMember(string name, object value);

		/// <summary>
		/// For set value to variable
		/// </summary>
		void TrySetMember(string name, object value, object valueOrigin = null);

		/// <summary>
		/// For get value from variable
		/// </summary>
		object TryGetMember(string name);

		/// <summary>
		/// For get value from variable to command
		/// </summary>
		bool TryGetMember(System.Dynamic.GetMemberBinder binder, out object result);

		/// <summary>
		/// For set value to variable from command
		/// </summary>
		bool TrySetMember(System.Dynamic.SetMemberBinder binder, object value);

		/// <summary>
		/// Get access to specific object in
		/// </summary>
		norvavia.LIB.Interface.IObjectElement TryGetElement(System.Guid id);

		/// <summary>
		/// Give all accessible attribute in object
		/// </summary>
		IEnumerable<string> GetAttributeNames();

		/// <summary>
		/// Return specific attribute or null if attribute not exist
		/// </summary>
		norvavia.LIB.Interface.IProperty TryGetAttributeElement(string name);

		/// <summary>
		/// Execute method
		/// </summary>
		Object ExecuteMethod(string methodName, params object[] parameters);

		/// <summary>
		/// Check object contain specific method
		/// </summary>
		bool ContainMethod(string methodName);

		/// <summary>
		/// When dispose is call. Can by use for monitor when object is call dispose
		/// </summary>
		event DisposeHandler OnDispose;

		/// <summary>
		/// Define type of current module
		/// </summary>
		SchemaSourceType SourceType { get; }

		/// <summary>
		/// Define path from witch file take a module
		/// </summary>
		string SourcePath { get; }

		/// <summary>
		/// Path form with file was load module (can be same like "SourcePath")
		/// </summary>
		string LocalPath { get; }


	}
}
