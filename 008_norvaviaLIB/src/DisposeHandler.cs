/*
 * Callback signature for IGeneralObject.OnDispose, receiving the object being disposed.
 */
namespace norvavia.LIB {
	public delegate void DisposeHandler(IGeneralObject disposeObject);
}
