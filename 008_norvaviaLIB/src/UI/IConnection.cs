using System.Windows;

namespace norvavia.LIB.UI {
	/// <summary>
	/// A connection line drawn on the design board between two connectors of two design items.
	/// The designer implements it.
	/// </summary>
	public interface IConnection {
		/// <summary>
		/// Connector view the line starts at; its DataContext is the connector's model
		/// </summary>
		FrameworkElement StartConnector { get; set; }

		FrameworkElement EndConnector { get; set; }

		DesignItem StartItem { get; }

		DesignItem EndItem { get; }

		/// <summary>
		/// Model to bind the start to when StartConnector is null
		/// </summary>
		IGeneralObject StartConnectorModel { get; set; }

		IGeneralObject EndConnectorModel { get; set; }

		/// <summary>
		/// Rebinds the line to the connector views of its models
		/// </summary>
		void Update();
	}
}
