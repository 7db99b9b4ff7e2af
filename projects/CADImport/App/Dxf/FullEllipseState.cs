using CADImport;
using System;



namespace App.Dxf
{
    internal class FullEllipseState : EllipseArcState
    {

        // Constructors
        public FullEllipseState()
        {
            // Base constructors run first, so this state also has Doubles[11] = 360 and Doubles[8]
            // = 1. Doubles[2] is about 6.2832.
            Doubles[2] = 2 * System.Math.PI;
        }
    }
}
