using CADImport;



namespace App.Dxf
{
    internal class VisibleState : EntityState
    {
        public VisibleState()
        {
            // Overrides the EntityState default, where IsVisible starts as false.
            IsVisible = true;
        }
    }
}
