using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Inherits ShapeState, which keeps the EntityState defaults unchanged.
    /// </summary>
    internal class LTypeState : ShapeState
    {

        private CADImport.LTypeElementStruct element;

        // Constructors
        public LTypeState()
        {
        }
    }
}
