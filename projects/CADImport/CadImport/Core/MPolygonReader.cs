/*
 * Reads MPolygon data using the hatch reader's sequence. The associative step does nothing, each
 * boundary path gets a type-7 boundary list, and the fill color is read with an offset.
 */
using System;
using CADImport;

namespace CadImport.Core
{
    [Serializable]
    class MPolygonReader : HatchReader
    {
        protected override void ReadAssociative()
        {
        }
        protected override bool ReadBoundaryData()
        {
            bool res = false;

            CADMPolygon MPoly = (CADMPolygon)Entity;

            // For each path, an empty boundary list is added before ReadBoundaryPath runs. A count
            // of zero adds none.
            int cnt = Reader.ReadBL(ref Reader.Stream); // num of boundary paths
            for (int i = 0; i < cnt; i++)
            {
                // boundary path
                CAD2DBoundaryList cL = new CAD2DBoundaryList();
                cL.BoundaryType = 7;
                MPoly.BoundaryData.Add(cL);

                ReadBoundaryPath();
            }
            // One trailing bit is read and thrown away. The method always returns false.
            Reader.ReadB(ref Reader.Stream);

            return res;
        }
        protected override void ReadFillColorAndOffset()
        {
            CADMPolygon MPoly = (CADMPolygon)Entity;
            MPoly.FillColor = Reader.ReadCMC(this, ref Reader.Stream);
            // The fill color is read first, then a 2D vector used as the offset.
            MPoly.Offset = (CAD2DPoint)Reader.ReadVector2D(ref Reader.Stream);
        }
    }
}
