using CADImport;
using System;



namespace App.Dxf
{
    internal class FrameState : EntityState
    {

        internal DPoint Center;
        internal DPoint Normal;
        internal DPoint Direction;
        internal int Version;

        public FrameState()
        {
            // Points[6] starts as (0, 0, 1), but Normal starts as the zero vector.
            Points[6] = new DPoint(0, 0, 1);
            this.Center = new DPoint(0, 0, 0);
            this.Normal = new DPoint(0, 0, 0);
            this.Direction = new DPoint(0, 0, 0);
        }
    }
}
