using System;

namespace norvavia.LIB.Interface {
	/// <summary>
	/// Projector for call all object
	/// </summary>
	public interface IProjector :IObjectElement, IDisposable {
		/// <summary>
		/// Exceute projector
		/// </summary>
		Object Execute(object[] parameters);

		/// <summary>
		/// Name of this projector
		/// </summary>
		string Name { get; }
	}
}
