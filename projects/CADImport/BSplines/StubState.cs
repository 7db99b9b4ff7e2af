using App.Dxf;
using CADImport;

namespace BSplines
{
    /// <summary>
    /// Unlike the other state classes, this one does not derive from EntityState.
    /// </summary>
    internal class StubState
    {
        public StubState()
        {
        }
    }
}
