/*
 * Reads a TOLERANCE and moves its dimension style, insertion point, direction, extrusion and frame
 * text into a CADTolerance, with the text height taken from the style.
 */
using CADImport;



namespace App.Dxf
{
    internal class ClipState : EntityState
    {

        public ClipState()
        {
            // Unlike ExtentState, Points[1] starts at double.MaxValue in every coordinate.
            Points[1] = new DPoint(double.MaxValue, double.MaxValue, double.MaxValue);
            Doubles[1] = 1;
        }

        /// <summary>
        /// A TOLERANCE: dimension style 3, insertion point 10, direction 11, the frame text 1.
        /// </summary>
        internal override CADEntity CreateEntity()
        {
            return new CADTolerance();
        }

        internal override void Apply(DxfReader r)
        {
            CADTolerance tol = Entity as CADTolerance;
            if (tol == null)
                return;
            string styleName = Str(3).Trim();
            tol.DimStyle = r.Converter.DimensionStyleByName(styleName == string.Empty ? CADConst.clDimensionDefStyleName : styleName);
            tol.Point = Points[0];
            DPoint dir = Points[1];
            // Points[1].X still at double.MaxValue means no group 11 was read, so the direction
            // falls back to the X axis (1, 0, 0).
            if (dir.X == double.MaxValue)
                dir = new DPoint(1, 0, 0);
            tol.Point1 = dir;
            // Height stays unset when the style name finds no style.
            if (tol.DimStyle != null)
                tol.Height = tol.DimStyle.TextHeight;
            tol.Extrusion = Position;
            tol.Text = Str(1);
        }
    }
}
