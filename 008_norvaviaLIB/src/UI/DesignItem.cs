using System.Windows.Controls;

namespace norvavia.LIB.UI {
	/// <summary>
	/// An item on the design board and the data of a drag from the designer's trees; its
	/// DataContext is the dragged schema node or the item's design object. The designer creates
	/// and shows it.
	/// </summary>
	public class DesignItem : ContentControl {
	}
}
