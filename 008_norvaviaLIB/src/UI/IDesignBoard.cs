namespace norvavia.LIB.UI {
	/// <summary>
	/// Marks the designer's board, the surface design items are placed on. The designer
	/// implements it.
	/// </summary>
	public interface IDesignBoard {
	}
}
