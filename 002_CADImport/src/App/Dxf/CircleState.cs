using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Adds nothing of its own and keeps every EntityState default.
    /// </summary>
    internal class CircleState : EntityState
    {

        public CircleState()
        {
        }
    }
}
