/*
 * Callback that takes only a sender. Inside CADImport namespaces this name hides
 * System.EventHandler, so code there writes System.EventHandler in full.
 */
namespace CADImport
{
	public delegate void EventHandler(object Sender);
}
