using System;
using System.Collections.Generic;

using CADImport;
using CADImport.FaceModule;

namespace CadImport.Core
{
    // The readers of the entities of R13 to R2000 files, one per DWG type (ObjectTypeRegistry).

    [Serializable]
    internal class LineObjectReader : EntityObjectReader
    {
        protected override void ReadData()
        {
            CADLine line = (CADLine)Entity;
            DPoint p1, p2;
            if (IsR2000)
            {
                // In R2000 the z-is-zero bit comes first. The coordinates are then interleaved: x1
                // raw, x2 as a default-double against x1, then y1 and y2 the same way. Reading x1,
                // y1 first would shift the stream.
                bool zIsZero = B();
                double x1 = RD();
                double x2 = DD(x1);
                double y1 = RD();
                double y2 = DD(y1);
                double z1 = 0, z2 = 0;
                // When the bit is set, no z values are stored and both ends stay at z 0.
                if (!zIsZero)
                {
                    z1 = RD();
                    z2 = DD(z1);
                }
                p1 = new DPoint(x1, y1, z1);
                p2 = new DPoint(x2, y2, z2);
            }
            else
            {
                // Older versions store two plain 3BD points.
                p1 = Point3BD();
                p2 = Point3BD();
            }
            line.Point = p1;
            line.Point1 = p2;
            // Thickness and extrusion follow the points in every version.
            Thickness = BT();
            Extrusion = BE();
        }
    }

    [Serializable]
    internal class CircleObjectReader : EntityObjectReader
    {
        protected override void ReadData()
        {
            CADCircle circle = (CADCircle)Entity;
            circle.Point = Point3BD();
            circle.Radius = BD();
            Thickness = BT();
            Extrusion = BE();
        }
    }

    [Serializable]
    internal class ArcObjectReader : CircleObjectReader
    {
        protected override void ReadData()
        {
            // The circle's centre, radius, thickness and extrusion come first; the two angles
            // follow them.
            base.ReadData();
            CADArc arc = (CADArc)Entity;
            // Stored in radians, kept in degrees as the DXF reader does.
            arc.StartAngle = BD() * 180.0 / Math.PI;
            arc.EndAngle = BD() * 180.0 / Math.PI;
        }
    }

    [Serializable]
    internal class PointObjectReader : EntityObjectReader
    {
        protected override void ReadData()
        {
            CADPoint pt = (CADPoint)Entity;
            pt.Point = Point3BD();
            Thickness = BT();
            Extrusion = BE();
            // Read only to keep the stream in step; the value is not kept.
            BD(); // x axis angle
        }
    }

    /// <summary>SOLID and TRACE: four corners at one elevation.</summary>
    [Serializable]
    internal class SolidObjectReader : EntityObjectReader
    {
        protected override void ReadData()
        {
            CADSolid sol = (CADSolid)Entity;
            // Thickness and elevation come before the corners.
            Thickness = BT();
            double elevation = BD();
            DPoint[] p = new DPoint[4];
            for (int i = 0; i < 4; i++)
            {
                // Corners are stored as 2D raw doubles. All four take the one elevation; with
                // elevation 5, (1,2) becomes (1,2,5).
                DPoint q = Point2RD();
                p[i] = new DPoint(q.X, q.Y, elevation);
            }
            sol.Point = p[0];
            sol.Point1 = p[1];
            sol.Point2 = p[2];
            sol.Point3 = p[3];
            Extrusion = BE();
        }
    }

    [Serializable]
    internal class Face3dObjectReader : EntityObjectReader
    {
        protected override void ReadData()
        {
            CAD3dFace face = (CAD3dFace)Entity;
            int flags = 0;
            DPoint[] p = new DPoint[4];
            if (IsR2000)
            {
                // Two leading bits: the first says no flags field follows, the second that the z
                // of the first corner is not stored.
                bool noFlags = B();
                bool zIsZero = B();
                // Only the first corner is raw. Each later coordinate is a default-double against
                // the same coordinate of the corner before, so the corners must be read in order.
                double x = RD();
                double y = RD();
                double z = zIsZero ? 0 : RD();
                p[0] = new DPoint(x, y, z);
                for (int i = 1; i < 4; i++)
                {
                    x = DD(p[i - 1].X);
                    y = DD(p[i - 1].Y);
                    z = DD(p[i - 1].Z);
                    p[i] = new DPoint(x, y, z);
                }
                // Without a flags field, the flags stay 0.
                if (!noFlags)
                {
                    flags = BS();
                }
            }
            else
            {
                // Older versions store four 3BD corners and then the flags, always.
                for (int i = 0; i < 4; i++)
                {
                    p[i] = Point3BD();
                }
                flags = BS();
            }
            face.Point = p[0];
            face.Point1 = p[1];
            face.Point2 = p[2];
            face.Point3 = p[3];
            face.Flags = flags;
        }
    }

    [Serializable]
    internal class EllipseObjectReader : EntityObjectReader
    {
        protected override void ReadData()
        {
            CADEllipse ellipse = (CADEllipse)Entity;
            ellipse.Point = Point3BD();
            ellipse.RadPt = Point3BD();
            // The extrusion sits between the axis end point and the ratio, stored as a 3BD.
            Extrusion = Point3BD();
            double ratio = BD();
            // A ratio of 0 is taken as 1, a circular ellipse.
            ellipse.Ratio = ratio == 0 ? 1 : ratio;
            ellipse.StartAngle = BD() * 180.0 / Math.PI;
            ellipse.EndAngle = BD() * 180.0 / Math.PI;
        }
    }

    [Serializable]
    internal class SplineObjectReader : EntityObjectReader
    {
        protected override void ReadData()
        {
            CADSpline spline = (CADSpline)Entity;
            // Scenario 2 carries fit data, any other value carries knots and control points. The
            // counts left at 0 make the loops below read nothing for the part that is absent.
            int scenario = BL();
            int degree = BL();
            int knotCount = 0, controlCount = 0, fitCount = 0;
            bool weighted = false;
            // Every spline is marked planar (8); rational 4, closed 1 and periodic 2 are OR'ed in
            // from the bits read.
            int flags = 8; // planar
            if (scenario == 2)
            {
                BD(); // fit tolerance
                Point3BD(); // start tangent
                Point3BD(); // end tangent
                fitCount = BL();
            }
            else
            {
                if (B())
                {
                    flags |= 4; // rational
                }
                if (B())
                {
                    flags |= 1; // closed
                }
                if (B())
                {
                    flags |= 2; // periodic
                }
                BD(); // knot tolerance
                BD(); // control tolerance
                knotCount = BL();
                controlCount = BL();
                weighted = B();
            }
            spline.Flags = (byte)flags;
            // A degree of 0 is taken as 3.
            spline.Degree = (byte)(degree == 0 ? 3 : degree);
            for (int i = 0; i < knotCount; i++)
            {
                // Knots are kept as float.
                spline.Knots.Add((float)BD());
            }
            for (int i = 0; i < controlCount; i++)
            {
                spline.Controls.Add(Point3BD());
                // When weighted, each weight directly follows its control point in the stream, so
                // the two are read in one loop.
                if (weighted)
                {
                    spline.Weights.Add((float)BD());
                }
            }
            for (int i = 0; i < fitCount; i++)
            {
                spline.Fit.Add(Point3BD());
            }
        }
    }

    [Serializable]
    internal class MTextObjectReader : EntityObjectReader
    {
        /// <summary>
        /// Kept from ReadHandleData until ResolveData, when the style objects can be found.
        /// </summary>
        private ulong styleHandle;

        protected override void ReadData()
        {
            CADMText mtext = (CADMText)Entity;
            mtext.Point = Point3BD();
            Extrusion = Point3BD();
            mtext.Point1 = Point3BD(); // x axis direction
            mtext.RectWidth = (float)BD();
            mtext.Height = BD();
            int attach = BS();
            // An attachment of 0 is taken as 1.
            mtext.Align = (byte)(attach == 0 ? 1 : attach);
            BS(); // drawing direction
            mtext.RectHeight = (float)BD(); // extents height
            BD(); // extents width
            mtext.Text = TV();
            if (IsR2000)
            {
                mtext.LineSpacingStyle = (byte)BS();
                double factor = BD();
                // A spacing factor of 0 is taken as 1.
                mtext.LineSpacingFactor = (float)(factor == 0 ? 1 : factor);
                // Read only to stay in step.
                B();
            }
        }

        protected override void ReadHandleData()
        {
            styleHandle = H();
        }

        protected override void ResolveData(DwgReader r)
        {
            CADMText mtext = (CADMText)Entity;
            CADStyle style = Find<CADStyle>(styleHandle);
            // When the handle finds no style, the style named "STANDARD" is used.
            mtext.Style = style != null ? style : r.Converter.StyleByName("STANDARD");
            mtext.Extrusion = Extrusion;
        }
    }

    [Serializable]
    internal class AttdefObjectReader : TextObjectReader
    {
        protected override void ReadData()
        {
            // The text fields come first, then tag, field length, flags and, through ReadPrompt,
            // what follows them.
            ReadTextData();
            CADAttdef att = (CADAttdef)Entity;
            att.Tag = TV();
            BS(); // field length
            att.Flags = RC();
            ReadPrompt(att);
        }

        protected virtual void ReadPrompt(CADAttdef att)
        {
            // The prompt is read and dropped; Value is taken from the text read by ReadTextData.
            TV(); // the prompt
            att.Value = att.Text;
        }
    }

    [Serializable]
    internal class AttribObjectReader : AttdefObjectReader
    {
        /// <summary>
        /// No prompt field is read here; the value is the text.
        /// </summary>
        protected override void ReadPrompt(CADAttdef att)
        {
            ((CADAttrib)att).Value = att.Text;
        }
    }

    /// <summary>The BLOCK entity: only the name of the block it starts.</summary>
    [Serializable]
    internal class BlockRecordObjectReader : EntityObjectReader
    {
        protected override bool AddsToOwner
        {
            get { return false; }
        }

        protected override void ReadData()
        {
            ((CADBlockRecord)Entity).Name = TV();
        }
    }

    [Serializable]
    internal class InsertObjectReader : EntityObjectReader
    {
        protected ulong BlockHeaderHandle;
        protected bool HasAttribs;

        protected override void ReadData()
        {
            CADInsert ins = (CADInsert)Entity;
            ins.Point = Point3BD();
            DPoint scale;
            if (IsR2000)
            {
                // The scale flag tells how much is stored. 3: nothing, scale (1,1,1). 1: x is 1, y
                // and z are default-doubles against 1, y first. 2: one raw double for all three,
                // so 2.5 gives (2.5,2.5,2.5). 0: x raw, y and z default-doubles against x.
                switch (BB())
                {
                    case 3:
                        scale = new DPoint(1, 1, 1);
                        break;
                    case 1:
                        scale = new DPoint(1, DD(1), 0);
                        scale.Z = DD(1);
                        break;
                    case 2:
                        double s = RD();
                        scale = new DPoint(s, s, s);
                        break;
                    default:
                        double x = RD();
                        double y = DD(x);
                        scale = new DPoint(x, y, DD(x));
                        break;
                }
            }
            else
            {
                scale = Point3BD();
            }
            ins.Scale = scale;
            // Radians to degrees: π/2 becomes 90.
            ins.RotationAngle = (float)(BD() * 180.0 / Math.PI);
            Extrusion = Point3BD();
            // Must be read here, because ReadHandleData reads the attribute handles only when it
            // is set.
            HasAttribs = B();
            // Hook for fields after the has-attributes bit; MInsertObjectReader reads its array
            // there.
            ReadInsertTail(ins);
        }

        protected virtual void ReadInsertTail(CADInsert ins)
        {
        }

        protected override void ReadHandleData()
        {
            BlockHeaderHandle = H();
            // The three attribute handles exist only with attributes; skipping or adding them
            // would misread the handles after.
            if (HasAttribs)
            {
                H(); // first attribute
                H(); // last attribute
                H(); // SEQEND
            }
        }

        protected override void ResolveData(DwgReader r)
        {
            CADInsert ins = (CADInsert)Entity;
            ins.Extrusion = Extrusion;
            CADBlock block = Find<CADBlock>(BlockHeaderHandle);
            // When the handle finds no block, Block and BlockName stay as they were.
            if (block != null)
            {
                ins.Block = block;
                ins.BlockName = block.Name;
            }
        }
    }

    [Serializable]
    internal class MInsertObjectReader : InsertObjectReader
    {
        protected override void ReadInsertTail(CADInsert ins)
        {
            CADMInsert m = (CADMInsert)ins;
            // Counts below 1 are raised to 1: 0 columns become 1.
            m.NumCols = (ushort)Math.Max(1, BS());
            m.NumRows = (ushort)Math.Max(1, BS());
            m.ColSpacing = BD();
            m.RowSpacing = BD();
        }
    }

    /// <summary>The common part of the seven kinds of dimension.</summary>
    [Serializable]
    internal class DimensionObjectReader : EntityObjectReader
    {
        private ulong styleHandle;
        private ulong blockHandle;

        /// <summary>
        /// The fields every dimension shares. The kind-specific fields come through ReadDimension,
        /// between the text middle point and the block name.
        /// </summary>
        protected override void ReadData()
        {
            CADDimension dim = (CADDimension)Entity;
            Extrusion = Point3BD();
            DPoint mid = Point2RD();
            double elevation = BD();
            // The text middle point is stored 2D and takes the elevation as z.
            dim.MiddlePoint = new DPoint(mid.X, mid.Y, elevation);
            dim.Flags = RC();
            dim.TextOverride = TV();
            dim.TextRotation = BD() * 180.0 / Math.PI;
            BD(); // horizontal direction
            Point3BD(); // insertion scale
            BD(); // insertion rotation
            if (IsR2000)
            {
                BS(); // attachment point
                BS(); // line spacing style
                BD(); // line spacing factor
                // The measured length exists in R2000 only.
                dim.measuredLength = BD();
            }
            DPoint p12 = Point2RD();
            dim.Point = new DPoint(p12.X, p12.Y, elevation);
            // The DWG flags are saved and Flags cleared, so only ReadDimension's own bits (0x40)
            // are there when the DXF flags are built. Example: an aligned dimension (Kind 1) with
            // bit 0 of the DWG flags clear ends with 1 | 32 | 128 = 161; with bit 0 set, 33.
            int flags1 = dim.Flags;
            dim.Flags = 0;
            ReadDimension(dim);
            // The DXF flags: the kind, 32 (the block is this dimension's own), 64 (x ordinate,
            // set by ReadDimension) and 128 when the text is at a user-defined place (bit 0 of
            // the DWG flags clear).
            dim.Flags = (byte)(dim.Flags | Kind | 32 | ((flags1 & 1) == 0 ? 128 : 0));
        }

        /// <summary>
        /// The DXF dimension kind OR'ed into Flags. LinearDimensionObjectReader keeps this 0.
        /// </summary>
        protected virtual int Kind
        {
            get { return 0; }
        }

        protected virtual void ReadDimension(CADDimension dim)
        {
        }

        protected override void ReadHandleData()
        {
            // The style handle comes before the block handle.
            styleHandle = H();
            blockHandle = H();
        }

        protected override void ResolveData(DwgReader r)
        {
            CADDimension dim = (CADDimension)Entity;
            dim.Extrusion = Extrusion;
            CADDimensionStyle style = Find<CADDimensionStyle>(styleHandle);
            // When the handle finds no style, the default dimension style is taken by name.
            dim.Style = style != null ? style : r.Converter.DimensionStyleByName(CADConst.clDimensionDefStyleName);
            CADBlock block = Find<CADBlock>(blockHandle);
            if (block != null)
            {
                dim.Block = block;
                dim.BlockName = block.Name;
            }
        }
    }

    [Serializable]
    internal class OrdinateDimensionObjectReader : DimensionObjectReader
    {
        protected override int Kind
        {
            get { return 6; }
        }

        protected override void ReadDimension(CADDimension dim)
        {
            dim.DefPoint = Point3BD();
            dim.LinDefPoint1 = Point3BD();
            dim.LinDefPoint2 = Point3BD();
            // Bit 0 of this byte marks an x ordinate, kept as DXF flag 64.
            if ((RC() & 1) != 0)
            {
                dim.Flags |= 0x40; // x ordinate
            }
        }
    }

    [Serializable]
    internal class LinearDimensionObjectReader : DimensionObjectReader
    {
        protected override void ReadDimension(CADDimension dim)
        {
            dim.LinDefPoint1 = Point3BD();
            dim.LinDefPoint2 = Point3BD();
            dim.DefPoint = Point3BD();
            BD(); // extension line rotation
            // The dimension line angle, radians to degrees.
            dim.angle = BD() * 180.0 / Math.PI;
        }
    }

    [Serializable]
    internal class AlignedDimensionObjectReader : DimensionObjectReader
    {
        protected override int Kind
        {
            get { return 1; }
        }

        protected override void ReadDimension(CADDimension dim)
        {
            dim.LinDefPoint1 = Point3BD();
            dim.LinDefPoint2 = Point3BD();
            dim.DefPoint = Point3BD();
            BD(); // extension line rotation
        }
    }

    [Serializable]
    internal class Angular3PointDimensionObjectReader : DimensionObjectReader
    {
        protected override int Kind
        {
            get { return 5; }
        }

        protected override void ReadDimension(CADDimension dim)
        {
            dim.DefPoint = Point3BD();
            dim.LinDefPoint1 = Point3BD();
            dim.LinDefPoint2 = Point3BD();
            dim.RadDefPoint = Point3BD();
        }
    }

    [Serializable]
    internal class Angular2LineDimensionObjectReader : DimensionObjectReader
    {
        protected override int Kind
        {
            get { return 2; }
        }

        protected override void ReadDimension(CADDimension dim)
        {
            // The arc point is stored 2D, unlike the points after it.
            dim.ArcDefPoint = Point2RD();
            dim.LinDefPoint1 = Point3BD();
            dim.LinDefPoint2 = Point3BD();
            dim.RadDefPoint = Point3BD();
            dim.DefPoint = Point3BD();
        }
    }

    [Serializable]
    internal class RadialDimensionObjectReader : DimensionObjectReader
    {
        protected override int Kind
        {
            get { return 4; }
        }

        protected override void ReadDimension(CADDimension dim)
        {
            dim.DefPoint = Point3BD();
            dim.RadDefPoint = Point3BD();
            BD(); // leader length
        }
    }

    /// <summary>
    /// Diametric reads the same fields as radial; only the kind (3) differs.
    /// </summary>
    [Serializable]
    internal class DiametricDimensionObjectReader : RadialDimensionObjectReader
    {
        protected override int Kind
        {
            get { return 3; }
        }
    }

    /// <summary>
    /// The 2D polyline; its vertices are objects of their own that name it as owner.
    /// </summary>
    [Serializable]
    internal class Polyline2dObjectReader : EntityObjectReader
    {
        protected override void ReadData()
        {
            CADPolyLine poly = (CADPolyLine)Entity;
            poly.Flags = (byte)BS();
            BS(); // curve type
            double w1 = BD();
            double w2 = BD();
            // GlobalWidth is set only when both widths are equal and nonzero; the two defaults are
            // kept either way.
            if (w1 != 0 && w1 == w2)
            {
                poly.GlobalWidth = (float)w1;
            }
            poly.defaultWidth = (float)w1;
            poly.defaultEndWidth = (float)w2;
            Thickness = BT();
            poly.elevation = BD();
            Extrusion = BE();
        }

        protected override void ReadHandleData()
        {
            // The three handles are read only to stay in step; nothing is kept from them.
            H(); // first vertex
            H(); // last vertex
            H(); // SEQEND
        }

        protected override void ResolveData(DwgReader r)
        {
            ((CADPolyLine)Entity).Extrusion = Extrusion;
        }
    }

    [Serializable]
    internal class Polyline3dObjectReader : Polyline2dObjectReader
    {
        /// <summary>
        /// Only the two flag bytes are read. ReadHandleData and ResolveData are inherited, so the
        /// three handles are still read and the extrusion still copied.
        /// </summary>
        protected override void ReadData()
        {
            CADPolyLine poly = (CADPolyLine)Entity;
            RC(); // spline flags
            // DXF flag 8 marks a 3D polyline: a stored 1 becomes 9.
            poly.Flags = (byte)(RC() | 8);
        }
    }

    [Serializable]
    internal class PolyfaceMeshObjectReader : Polyline2dObjectReader
    {
        protected override void ReadData()
        {
            CADPolyLine poly = (CADPolyLine)Entity;
            // DXF flag 64, a polyface mesh.
            poly.Flags = 64;
            poly.MeshM = BS(); // vertex count
            poly.MeshN = BS(); // face count
        }
    }

    [Serializable]
    internal class PolygonMeshObjectReader : Polyline2dObjectReader
    {
        protected override void ReadData()
        {
            CADPolyLine poly = (CADPolyLine)Entity;
            // DXF flag 16, a polygon mesh, OR'ed into the stored flags.
            poly.Flags = (byte)(BS() | 16);
            BS(); // curve type
            poly.MeshM = BS();
            poly.MeshN = BS();
            BS(); // m density
            BS(); // n density
        }
    }

    /// <summary>A vertex of a 2D polyline; added to the polyline that owns it.</summary>
    [Serializable]
    internal class Vertex2dObjectReader : EntityObjectReader
    {
        protected override void ReadData()
        {
            CADVertex v = (CADVertex)Entity;
            v.Flags = RC();
            v.Point = Point3BD();
            double w1 = BD();
            double w2;
            // A negative start width stands for equal start and end widths.
            if (w1 < 0)
            {
                // Only one width is stored in this case; reading a second would shift the stream.
                // -0.5 gives 0.5 and 0.5.
                w1 = -w1;
                w2 = w1;
            }
            else
            {
                w2 = BD();
            }
            v.StartWidth = (float)w1;
            v.EndWidth = (float)w2;
            v.Bulge = BD();
            BD(); // tangent direction
        }
    }

    [Serializable]
    internal class Vertex3dObjectReader : EntityObjectReader
    {
        protected override void ReadData()
        {
            CADVertex v = (CADVertex)Entity;
            v.Flags = RC();
            v.Point = Point3BD();
        }
    }

    /// <summary>A face of a polyface mesh: four vertex indices.</summary>
    [Serializable]
    internal class PFaceFaceObjectReader : EntityObjectReader
    {
        protected override void ReadData()
        {
            CADVertex v = (CADVertex)Entity;
            // DXF vertex flag 128 on its own, the face record of a polyface mesh.
            v.Flags = 128;
            v.PolyFaceVertexIndex1 = BS();
            v.PolyFaceVertexIndex2 = BS();
            v.PolyFaceVertexIndex3 = BS();
            v.PolyFaceVertexIndex4 = BS();
        }
    }

    [Serializable]
    internal class LWPolyLineObjectReader : EntityObjectReader
    {
        protected override void ReadData()
        {
            CADLWPolyLine poly = (CADLWPolyLine)Entity;
            // Each optional field is present only when its bit is set, in this order: 4 constant
            // width, 8 elevation, 2 thickness, 1 extrusion. 16 and 32 announce the bulge and width
            // counts.
            int flag = BS();
            double constWidth = 0, elevation = 0;
            if ((flag & 4) != 0)
            {
                constWidth = BD();
            }
            if ((flag & 8) != 0)
            {
                elevation = BD();
            }
            if ((flag & 2) != 0)
            {
                Thickness = BD();
            }
            if ((flag & 1) != 0)
            {
                Extrusion = Point3BD();
            }
            int count = BL();
            int bulgeCount = (flag & 16) != 0 ? BL() : 0;
            int widthCount = (flag & 32) != 0 ? BL() : 0;
            // With a count of 0 the arrays are empty and no vertex is added.
            DPoint[] pts = new DPoint[count];
            for (int i = 0; i < count; i++)
            {
                // In R2000 only the first point is raw; each later one is a default-double pair
                // against the point before.
                if (IsR2000 && i > 0)
                {
                    pts[i] = Point2DD(pts[i - 1]);
                }
                else
                {
                    pts[i] = Point2RD();
                }
            }
            double[] bulges = new double[count];
            // Bulges beyond the point count are still read, so the stream stays aligned, and then
            // dropped. Points without one keep bulge 0.
            for (int i = 0; i < bulgeCount; i++)
            {
                double b = BD();
                if (i < count)
                {
                    bulges[i] = b;
                }
            }
            // Two entries per vertex: start width at 2i, end width at 2i+1. Three points give six
            // entries.
            double[] widths = new double[count * 2];
            for (int i = 0; i < widthCount; i++)
            {
                double w1 = BD();
                double w2 = BD();
                if (i < count)
                {
                    widths[i * 2] = w1;
                    widths[i * 2 + 1] = w2;
                }
            }
            // Bit 0x200 is the closed flag, bit 0x100 PLINEGEN.
            poly.Flags = (byte)(((flag & 0x200) != 0 ? 1 : 0) | ((flag & 0x100) != 0 ? 128 : 0));
            // GlobalWidth is set only for a nonzero constant width.
            if (constWidth != 0)
            {
                poly.GlobalWidth = (float)constWidth;
            }
            poly.elevation = elevation;
            for (int i = 0; i < count; i++)
            {
                // These vertices are made here, not read as objects of their own. Each takes the
                // elevation as z.
                CADVertex v = new CADVertex();
                v.Point = new DPoint(pts[i].X, pts[i].Y, elevation);
                // Once any widths are stored, vertices past the width count get 0, not the
                // constant width.
                v.StartWidth = (float)(widthCount > 0 ? widths[i * 2] : constWidth);
                v.EndWidth = (float)(widthCount > 0 ? widths[i * 2 + 1] : constWidth);
                v.Bulge = bulges[i];
                poly.AddEntity(v);
            }
        }

        protected override void ResolveData(DwgReader r)
        {
            CADLWPolyLine poly = (CADLWPolyLine)Entity;
            poly.Extrusion = Extrusion;
            if (poly.Vertexes != null)
            {
                // The vertices made in ReadData have no layer of their own; each takes the
                // polyline's.
                for (int i = 0; i < poly.Vertexes.Count; i++)
                {
                    poly.Vertexes[i].Layer = poly.Layer;
                }
            }
        }
    }

    [Serializable]
    internal class LeaderObjectReader : EntityObjectReader
    {
        private ulong dimStyleHandle;

        protected override void ReadData()
        {
            CADLeader leader = (CADLeader)Entity;
            // Most fields here are read only to stay in step.
            B(); // unknown
            BS(); // annotation type
            int pathType = BS();
            int count = BL();
            for (int i = 0; i < count; i++)
            {
                DPoint p = Point3BD();
                leader.Controls.Add(p);
                // With path type 1 the leader is a spline, and each point is both a control and a
                // fit point.
                if (pathType == 1)
                {
                    leader.Fit.Add(p);
                }
            }
            leader.IsSpline = pathType == 1;
            leader.Degree = (byte)(leader.IsSpline ? 3 : 1);
            Point3BD(); // end point projection / origin
            Extrusion = Point3BD();
            Point3BD(); // x direction
            Point3BD(); // offset to block insertion point
            // This end point projection is stored from R14 on.
            if (Version >= DWGVersion.ACR14)
            {
                Point3BD(); // end point projection
            }
            if (!IsR2000)
            {
                BD(); // DIMGAP
            }
            BD(); // box height
            BD(); // box width
            B(); // hook line on x direction
            leader.Arrowhead = B();
            // Before R2000 the arrow size is stored here; in R2000 it stays 0 and is taken from
            // the style in ResolveData.
            if (!IsR2000)
            {
                BS(); // arrowhead type
                leader.ArrowSize = (float)BD();
                B();
                B();
                BS();
                BS(); // by block colour
                B();
                B();
            }
            else
            {
                BS();
                B();
                B();
            }
        }

        protected override void ReadHandleData()
        {
            H(); // annotation
            dimStyleHandle = H();
        }

        protected override void ResolveData(DwgReader r)
        {
            CADLeader leader = (CADLeader)Entity;
            CADDimensionStyle style = Find<CADDimensionStyle>(dimStyleHandle);
            if (style == null)
            {
                // When the handle finds no style, the default dimension style is taken by name.
                style = r.Converter.DimensionStyleByName(CADConst.clDimensionDefStyleName);
            }
            if (style != null && leader.ArrowSize == 0)
            {
                leader.ArrowSize = (float)style.ArrowSize;
            }
        }
    }

    [Serializable]
    internal class ViewportObjectReader : EntityObjectReader
    {
        protected override void ReadData()
        {
            CADViewPort vp = (CADViewPort)Entity;
            vp.PSpaceCenter = Point3BD();
            vp.PSpaceWidth = BD();
            vp.PSpaceHeight = BD();
            // Model space height starts as the paper height; R2000 overwrites it.
            vp.MSpaceHeight = vp.PSpaceHeight;
            if (IsR2000)
            {
                vp.ViewTarget = Point3BD();
                vp.ViewDirection = Point3BD();
                vp.ViewTwistAngle = (float)(BD() * 180.0 / Math.PI);
                vp.MSpaceHeight = BD();
                BD(); // lens length
                BD(); // front clip
                BD(); // back clip
                BD(); // snap angle
                vp.MSpaceCenter = Point2RD();
                Point2RD(); // snap base
                Point2RD(); // snap spacing
                Point2RD(); // grid spacing
                BS(); // circle zoom
                // The frozen layer count sets how many handles ReadHandleData reads.
                int frozen = BL();
                vp.Flags = BL();
                TV(); // style sheet
                RC(); // render mode
                B();
                B();
                Point3BD(); // ucs origin
                Point3BD();
                Point3BD();
                BD();
                BS();
                // Outside R2000 this stays 0, and ReadHandleData reads no handles.
                frozenLayers = frozen;
            }
        }

        private int frozenLayers;

        protected override void ReadHandleData()
        {
            // R2000: viewport entity header, frozen layers, clip boundary, named UCS, base UCS.
            if (IsR2000)
            {
                H();
                // One handle per frozen layer. The count comes from ReadData, which must run
                // first.
                for (int i = 0; i < frozenLayers; i++)
                {
                    H();
                }
            }
        }
    }

    /// <summary>IMAGE; WIPEOUT reads the same fields.</summary>
    [Serializable]
    internal class ImageObjectReader : EntityObjectReader
    {
        private ulong imageDefHandle;

        protected override void ReadData()
        {
            // IMAGE and WIPEOUT both read into CADWipeout; only a CADImageEnt keeps the display
            // flags and the image definition.
            CADWipeout w = (CADWipeout)Entity;
            BL(); // class version
            w.Point = Point3BD();
            w.UVector = Point3BD();
            w.VVector = Point3BD();
            w.Size = Point2RD();
            int display = BS();
            w.IsUseClipping = B();
            RC(); // brightness
            RC(); // contrast
            RC(); // fade
            int clipType = BS();
            w.ClippingBoundaryType = (byte)clipType;
            // Clip type 1 is a rectangle stored as two corners. Any other type stores a count and
            // then the points.
            if (clipType == 1)
            {
                w.ClipPoints.Add(Point2RD());
                w.ClipPoints.Add(Point2RD());
            }
            else
            {
                int n = BL();
                for (int i = 0; i < n; i++)
                {
                    w.ClipPoints.Add(Point2RD());
                }
            }
            CADImageEnt img = w as CADImageEnt;
            if (img != null)
            {
                img.FlagsEx = (byte)display;
            }
        }

        protected override void ReadHandleData()
        {
            imageDefHandle = H();
            H(); // image def reactor
        }

        protected override void ResolveData(DwgReader r)
        {
            CADImageEnt img = Entity as CADImageEnt;
            if (img != null)
            {
                img.ImageDef = Find<CADImageDef>(imageDefHandle);
            }
        }
    }

    [Serializable]
    internal class WipeoutObjectReader : ImageObjectReader
    {
    }

    [Serializable]
    internal class Ole2FrameObjectReader : EntityObjectReader
    {
        protected override void ReadData()
        {
            CADOLE2Frame frame = (CADOLE2Frame)Entity;
            frame.FormatVersion = (byte)BS();
            if (IsR2000)
            {
                BS(); // mode
            }
            int length = BL();
            // Exactly length bytes are copied; a length of 0 gives an empty list.
            frame.OleData = new List<byte>(RCs(length));
            if (IsR2000)
            {
                // R2000 has one more byte after the data, read only to stay in step.
                RC();
            }
        }
    }

    /// <summary>A proxy entity: the class id; its graphics were read with the common data.</summary>
    [Serializable]
    internal class ProxyObjectReader : EntityObjectReader
    {
        /// <summary>
        /// The proxy graphics are parsed into the entities of the CADProxy, not skipped.
        /// </summary>
        internal override void ReadEntProxyData(DwgReader r_r)
        {
            // A raw unsigned int ahead of the graphics is consumed first, moving BitPosition to
            // them.
            r_r.ReadRawUInt(ref r_r.BitPosition);
            // Parsing sets BitPosition to the end of the graphics, so reading goes on after them.
            ObjectTypeRegistry.ParseProxyGraphics((CADProxy)Entity, r_r.ProxyStream, ref r_r.BitPosition, r_r.Converter);
        }

        protected override void ReadData()
        {
            // The class id and the R2000 version are read and dropped.
            BL(); // class id
            if (IsR2000)
            {
                BL(); // version
            }
        }
    }
}
