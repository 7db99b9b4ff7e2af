/*
 * Declares delegates that get or set the selection-entity mode, report an error message with a
 * code, supply an object and signal completion.
 */
namespace BSplines
{
	internal delegate CADImport.SelectionEntityMode SelectionModeGetter();
	internal delegate void SelectionModeSetter(CADImport.SelectionEntityMode mode);
	internal delegate void ErrorReportHandler(string errorMessage, int errorCode);
	internal delegate object ObjectProvider();
	internal delegate void CompletionHandler();

}
