/*
 * Callback signatures for getting and setting the selection mode, reporting coded errors, fetching
 * an object, running an action and writing a DPoint.
 */
using CADImport;

namespace DrawingAbstractions
{
    internal delegate SelectionEntityMode SelectionModeGetter();

    internal delegate void SelectionModeHandler(SelectionEntityMode mode);

    internal delegate void ErrorHandler(string errorMessage, int errorCode);

    internal delegate object ObjectGetter();

    internal delegate void ActionHandler();

    internal delegate void PointOutputHandler<T>(T input, ref DPoint output);
}
