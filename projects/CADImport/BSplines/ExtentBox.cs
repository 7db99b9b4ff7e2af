/*
 * Holds a box's two corner points, width and height as plain public fields.
 */
using System;

namespace BSplines
{
    [Serializable]
    class ExtentBox
    {
        public CADImport.DPoint MinCorner;
        public CADImport.DPoint MaxCorner;
        public double Width;
        public double Height;
    }
}
