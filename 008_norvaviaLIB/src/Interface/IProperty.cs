using System;

namespace norvavia.LIB.Interface {
	/// <summary>
	/// Can provide object as property using one value
	/// IMPORTENS BY CONCEPT this interface can be only one field !!! If you wana storage many values please use nodes or
	/// specific object e.x for system store IProperty<DataTable> or create specific object like 
	/// IProperty<DataTable> table;
	/// IProperty<string> tableName;
	/// </summary>
	public interface IProperty:IObjectElement  {

		/// <summary>
		/// Event for monitor property changed
		/// </summary>
		event PropertyUpdateHandler PropertyChanged;

		/// <summary>
		/// Property value
		/// </summary>
		object Value { get; set; }

		/// <summary>
		/// Type of this property
		/// </summary>
		Type ValueType { get; }

		/// <summary>
		/// For set initial value
		/// </summary>
		void InitValue(object value);

		/// <summary>
		/// Set value in this property
		/// </summary>
		void SetValue(object value, object valueOrigin = null);

		/// <summary>
		/// Name of this property
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Access for this property
		/// </summary>
		PropertyAccess Access { get; }

		/// <summary>
		/// For set Access, only once
		/// </summary>
		void AccessInit(PropertyAccess value);

		/// <summary>
		/// Copy of this property; ObjectProperty returns null here.
		/// </summary>
		object Colon();

	}
}
