using System;
using System.Collections.Generic;

namespace norvavia.LIB.Interface {
	/// <summary>
	/// Objects to create all variable and other values
	/// </summary>
	public interface IObjectElement : IDisposable {
		/// <summary>
		/// For initialize properties
		/// </summary>
		void InitElement(System.Xml.XmlNode schema, IGeneralObject parentObject);

		/// <summary>
		/// Id of object in this framework (all system only use Id for values)
		/// </summary>
		Guid Id { get; }

		/// <summary>
		/// Get specific variable in container
		/// </summary>
		IVariable GetField(Guid id);

		/// <summary>
		/// Get all connector (variables) from this object
		/// </summary>
		/// Return list of variable with id
		List<KeyValuePair<Guid, IVariable>> GetAllConnector();
	}
}
