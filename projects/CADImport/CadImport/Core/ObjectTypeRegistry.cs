/*
 * Maps each DWG object type code from 0 to 87 to two types: the reader class that parses the
 * object and the CAD class it produces. Both arrays are filled once in the static constructor, and
 * the same code indexes both, so one number gives the reader and the target type. The mapping is
 * not one-to-one: several codes share a reader, several readers produce the same class, and the
 * codes cover drawing entities as well as table records and non-graphical objects.
 */
using System;
using CADImport;

namespace CadImport.Core
{
    /// <summary>
    /// Both tables are indexed by object type code 0 to 87. Unlisted codes (for example 0, 5, 6, 9)
    /// hold null, so a lookup must check for null before creating an instance.
    /// </summary>
    internal abstract partial class ObjectTypeRegistry
    {
        internal const string AppIdName = "APPID";
        /// <summary>
        /// Indexing with a code above 87 or below 0 throws IndexOutOfRangeException, so callers
        /// must check the range as well as checking for null.
        /// </summary>
        public static readonly Type[] ReaderTypes;
        public static readonly Type[] EntityTypes;

        /// <summary>
        /// The runtime runs this once, before the first access to either array, so both arrays are
        /// complete when they are first read.
        /// </summary>
        static ObjectTypeRegistry()
        {
            // This array must stay parallel with the entity array below: the same index gives the
            // reader for that entity type.
            Type[] readers = new Type[88];
            readers[1] = typeof(TextObjectReader);
            readers[2] = typeof(AttribObjectReader);
            readers[3] = typeof(AttdefObjectReader);
            readers[4] = typeof(BlockRecordObjectReader);
            readers[7] = typeof(InsertObjectReader);
            readers[8] = typeof(MInsertObjectReader);
            // Code 10 uses the 2D vertex reader, and codes 11 to 13 use the 3D one.
            readers[10] = typeof(Vertex2dObjectReader);
            readers[11] = typeof(Vertex3dObjectReader);
            // Codes 11, 12 and 13 share one reader, and 14 uses its own reader while still
            // producing a CADVertex.
            readers[12] = typeof(Vertex3dObjectReader);
            readers[13] = typeof(Vertex3dObjectReader);
            readers[14] = typeof(PFaceFaceObjectReader);
            readers[15] = typeof(Polyline2dObjectReader);
            readers[16] = typeof(Polyline3dObjectReader);
            readers[17] = typeof(ArcObjectReader);
            readers[18] = typeof(CircleObjectReader);
            readers[19] = typeof(LineObjectReader);
            readers[20] = typeof(OrdinateDimensionObjectReader);
            readers[21] = typeof(LinearDimensionObjectReader);
            readers[22] = typeof(AlignedDimensionObjectReader);
            readers[23] = typeof(Angular3PointDimensionObjectReader);
            readers[24] = typeof(Angular2LineDimensionObjectReader);
            readers[25] = typeof(RadialDimensionObjectReader);
            readers[26] = typeof(DiametricDimensionObjectReader);
            readers[27] = typeof(PointObjectReader);
            readers[28] = typeof(Face3dObjectReader);
            readers[29] = typeof(PolyfaceMeshObjectReader);
            readers[30] = typeof(PolygonMeshObjectReader);
            readers[31] = typeof(SolidObjectReader);
            // Codes 31 and 32 both read and create solids.
            readers[32] = typeof(SolidObjectReader);
            readers[33] = typeof(ShapeReader);
            readers[34] = typeof(ViewportObjectReader);
            readers[35] = typeof(EllipseObjectReader);
            readers[36] = typeof(SplineObjectReader);
            // The variants are not in code order: 37 uses C, 38 uses A and 39 uses B, which pair
            // with region, 3D solid and body below.
            readers[37] = typeof(AcisEndMarkerVariantC);
            readers[38] = typeof(AcisEndMarkerVariantA);
            readers[39] = typeof(AcisEndMarkerVariantB);
            // Codes 40 to 43 have no reader, and neither do 48, 50, 52, 59 to 64, 66, 68, 70 to
            // 72, 75, 76 and 79 to 81.
            readers[44] = typeof(MTextObjectReader);
            readers[45] = typeof(LeaderObjectReader);
            readers[46] = typeof(ToleranceReader);
            readers[47] = typeof(MLineReader);
            readers[49] = typeof(BlockObjectReader);
            readers[51] = typeof(LayerObjectReader);
            readers[53] = typeof(StyleObjectReader);
            readers[54] = typeof(ImageObjectReader);
            readers[55] = typeof(ImageDefObjectReader);
            readers[56] = typeof(SeqendHandleReader);
            readers[57] = typeof(LineTypeObjectReader);
            readers[58] = typeof(SortEntsTableReader);
            readers[65] = typeof(VPortObjectReader);
            readers[67] = typeof(PenTableItemReader);
            readers[69] = typeof(DimensionStyleReader);
            readers[73] = typeof(MLineStyleReader);
            readers[74] = typeof(Ole2FrameObjectReader);
            readers[77] = typeof(LWPolyLineObjectReader);
            readers[78] = typeof(HatchReader);
            readers[82] = typeof(LayoutObjectReader);
            readers[83] = typeof(ProxyObjectReader);
            readers[84] = typeof(AcadTableReader);
            readers[85] = typeof(WipeoutObjectReader);
            // Codes 56 and 86 both produce CADSeqend but use different readers.
            readers[86] = typeof(SeqendFlagReader);
            readers[87] = typeof(MPolygonReader);
            // The array is assigned to the field only after it is filled, so readers never see a
            // partly filled table.
            ReaderTypes = readers;

            // The entity array has the same size, 88, so every reader index has a matching slot.
            Type[] entities = new Type[88];
            entities[1] = typeof(CADText);
            entities[2] = typeof(CADAttrib);
            entities[3] = typeof(CADAttdef);
            entities[4] = typeof(CADBlockRecord);
            entities[7] = typeof(CADInsert);
            entities[8] = typeof(CADMInsert);
            entities[10] = typeof(CADVertex);
            entities[11] = typeof(CADVertex);
            entities[12] = typeof(CADVertex);
            entities[13] = typeof(CADVertex);
            entities[14] = typeof(CADVertex);
            // Codes 15 and 16 use the 2D and 3D polyline readers, and 29 and 30 use the polyface
            // and polygon mesh readers, but all four produce DwgPolylineEntity.
            entities[15] = typeof(DwgPolylineEntity);
            entities[16] = typeof(DwgPolylineEntity);
            entities[17] = typeof(CADArc);
            entities[18] = typeof(CADCircle);
            entities[19] = typeof(CADLine);
            // Codes 20 to 26 each have their own dimension reader, but all seven produce
            // CADDimension, so the reader is what tells the dimension kinds apart.
            entities[20] = typeof(CADDimension);
            entities[21] = typeof(CADDimension);
            entities[22] = typeof(CADDimension);
            entities[23] = typeof(CADDimension);
            entities[24] = typeof(CADDimension);
            entities[25] = typeof(CADDimension);
            entities[26] = typeof(CADDimension);
            entities[27] = typeof(CADPoint);
            entities[28] = typeof(CAD3dFace);
            entities[29] = typeof(DwgPolylineEntity);
            entities[30] = typeof(DwgPolylineEntity);
            entities[31] = typeof(CADSolid);
            entities[32] = typeof(CADSolid);
            entities[33] = typeof(CADShape);
            entities[34] = typeof(CADViewPort);
            entities[35] = typeof(CADEllipse);
            entities[36] = typeof(CADSpline);
            entities[37] = typeof(CADRegion);
            entities[38] = typeof(CAD3DSolid);
            entities[39] = typeof(CADBody);
            entities[44] = typeof(CADMText);
            entities[45] = typeof(CADLeader);
            entities[46] = typeof(CADTolerance);
            entities[47] = typeof(CADMLine);
            entities[49] = typeof(CADBlock);
            // Layers, text styles, line types, viewport records and dimension styles are table
            // records held in the same array as entities.
            entities[51] = typeof(CADLayer);
            entities[53] = typeof(CADStyle);
            entities[54] = typeof(CADImageEnt);
            // Code 55 produces the image definition object, and code 54 produces the image entity
            // that uses it.
            entities[55] = typeof(CADImageDef);
            entities[56] = typeof(CADSeqend);
            entities[57] = typeof(CADLineType);
            entities[58] = typeof(CADSortEntsTable);
            entities[65] = typeof(CADVPort);
            entities[67] = typeof(CADPenTableItem);
            entities[69] = typeof(CADDimensionStyle);
            entities[73] = typeof(CADMLineStyle);
            entities[74] = typeof(CADOLE2Frame);
            entities[77] = typeof(CADLWPolyLine);
            entities[78] = typeof(CADHatch);
            entities[82] = typeof(CADLayout);
            entities[83] = typeof(CADProxy);
            entities[84] = typeof(CADAcadTable);
            entities[85] = typeof(CADWipeout);
            entities[86] = typeof(CADSeqend);
            entities[87] = typeof(CADMPolygon);
            // After this assignment, every index that has a reader type also has an entity type,
            // and each null index is null in both arrays.
            EntityTypes = entities;
        }
    }
}
