using System;

using CADImport;
using CADImport.DWG;

namespace CadImport.Core
{
    [Serializable]
    internal partial class HatchReader : ProxyEntityBase
    {
        protected virtual void ReadAssociative()
        {
            // Skips one bit without keeping it.
            Reader.BitPosition++;
        }

        protected virtual void ReadFillColorAndOffset()
        {
        }
        long boundaryCount;
        long edgeCount;
        int boundaryIndex;
        int edgeIndex;
        int edgeType;
        int pathFlags;

        /// <summary>
        /// Returns true if any boundary path has flag bit 4 set.
        /// </summary>
        protected virtual bool ReadBoundaryData()
        {
            bool ret = false;
            boundaryCount = Reader.ReadBL(ref Reader.BitPosition);
            boundaryIndex = 0;
            while (boundaryIndex < boundaryCount)
            {
                pathFlags = Reader.ReadBL(ref Reader.BitPosition);
                CurvePolygon.BoundaryData.Add(new CAD2DBoundaryList());
                // The flags are stored cut down to a byte.
                CurvePolygon.BoundaryData[CurvePolygon.BoundaryData.Count - 1].boundaryFlags = (byte)pathFlags;
                ret = ret || (pathFlags & 4) != 0;
                // With bit 2 clear the path is a counted list of typed edges. Otherwise gas reads
                // it.
                if ((pathFlags & 2) == 0)
                {
                    edgeCount = Reader.ReadBL(ref Reader.BitPosition);
                    edgeIndex = 0;
                    while (edgeIndex < edgeCount)
                    {
                        edgeType = Reader.ReadRC(ref Reader.BitPosition);
                        switch (edgeType)
                        {
                            case 1:
                                gap();
                                break;
                            case 2:
                                gaq(true);
                                break;
                            case 3:
                                gaq(false);
                                break;
                            case 4:
                                gar();
                                break;
                            // Unknown edge types consume only the type value.
                            default:
                                break;
                        }
                        edgeIndex++;
                    }
                }
                else
                {
                    gas();
                }

                // Read after every path to move past it. The value is not kept.
                Reader.ReadBL(ref Reader.BitPosition);
                boundaryIndex++;
            }

            // Two trailing values are read and dropped so that BitPosition ends after the boundary
            // data.
            Reader.ReadBS(ref Reader.BitPosition);
            Reader.ReadBS(ref Reader.BitPosition);

            return ret;
        }

        bool isSolid;
        bool isAssociative;

        protected DwgReader Reader;

        private CADHatch hatch;

        protected CADCurvePolygon CurvePolygon;

        private HatchPatternData patternData;
    }
}
