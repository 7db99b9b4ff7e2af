using CADImport;
using System.Windows.Forms;



namespace App.Dxf
{
    internal class MarkerState : EntityState
    {

        /// <summary>
        /// Adds nothing of its own and keeps every EntityState default.
        /// </summary>
        public MarkerState()
        {
        }
    }
}
