using System;

namespace norvavia.LIB.Interface {
	/// <summary>
	/// Interface for special object to init after all
	/// </summary>
	public interface IObjectInit:IObjectElement, IDisposable {
		/// <summary>
		/// The lower value is initial first
		/// </summary>
		int Index { get; }

		/// <summary>
		/// Interface to init all external object after all
		/// </summary>
		void Init();
	}
}
