using System;

using CADImport;
using CADImport.DWG;

namespace CadImport.Core
{
    /// <summary>
    /// HATCH of R13 to R2000: elevation, extrusion, pattern name, solid and associative bits, the
    /// boundary paths (ReadBoundaryData), the pattern lines of a pattern fill, then the seed
    /// points when a path was derived. The edges go into the last boundary list of CurvePolygon,
    /// with the angles of arcs in degrees as the DXF reader keeps them.
    /// </summary>
    internal partial class HatchReader
    {
        protected DPoint HatchExtrusion = new DPoint(0, 0, 1);

        protected override void ReadData()
        {
            Reader = Input;
            hatch = (CADHatch)Entity;
            CurvePolygon = hatch;
            double elevation = BD();
            HatchExtrusion = Point3BD();
            string name = TV().Trim();
            isSolid = B();
            ReadAssociative();
            bool derived = ReadBoundaryData();
            if (!isSolid)
            {
                ReadPattern();
            }
            ReadFillColorAndOffset();
            if (derived)
            {
                BD(); // pixel size
            }
            int seeds = BL();
            for (int i = 0; i < seeds; i++)
            {
                Point2RD();
            }
            if (isSolid || name == string.Empty)
            {
                name = "SOLID";
            }
            hatch.HatchName = name;
            hatch.Elevation = new DPoint(0, 0, elevation);
            hatch.HatchStyle = isSolid || hatch.HatchPatternData.Count == 0 ? CADHatchStyle.Solid : CADHatchStyle.PatternData;
        }

        /// <summary>Angle, scale, double flag and the pattern lines.</summary>
        void ReadPattern()
        {
            BD(); // angle
            BD(); // scale or spacing
            B(); // double
            int n = BS();
            for (int i = 0; i < n; i++)
            {
                patternData = new HatchPatternData();
                patternData.lineAngle = (float)(BD() * 180.0 / Math.PI);
                patternData.baseP = Point2BD();
                patternData.offset = Point2BD();
                patternData.dashNum = BS();
                patternData.isDash = patternData.dashNum > 0;
                patternData.lines = new CADCollection<double>();
                for (int j = 0; j < patternData.dashNum; j++)
                {
                    patternData.lines.Add(BD());
                }
                hatch.HatchPatternData.Add(patternData);
            }
        }

        internal override void Resolve(DwgReader r)
        {
            if (hatch == null)
            {
                return;
            }
            ApplyCommon(r);
            hatch.Extrusion = HatchExtrusion;
            CADEntity owner = FindOwner(r);
            if (owner != null && owner != hatch)
            {
                owner.AddEntity(hatch);
            }
        }

        CAD2DBoundaryList CurrentList
        {
            get { return CurvePolygon.BoundaryData[CurvePolygon.BoundaryData.Count - 1]; }
        }

        CAD2DPoint Point2D()
        {
            double x = RD();
            double y = RD();
            return new CAD2DPoint(x, y);
        }

        /// <summary>A line edge: two 2RD points.</summary>
        void gap()
        {
            CAD2DLine line = new CAD2DLine();
            line.StartPoint = Point2D();
            line.EndPoint = Point2D();
            CurrentList.Add(line);
        }

        /// <summary>
        /// A circular arc edge (centre, radius, start and end angle, counter-clockwise bit) or an
        /// elliptic one (centre, end point of the major axis, axis ratio, start and end, bit).
        /// </summary>
        void gaq(bool circular)
        {
            CAD2DArc arc;
            if (circular)
            {
                arc = new CAD2DArc();
                arc.CenterPoint = Point2D();
                arc.Radius = BD();
            }
            else
            {
                CAD2DEllipse ell = new CAD2DEllipse();
                ell.CenterPoint = Point2D();
                ell.MajorPoint = Point2D();
                ell.Radius = BD();
                arc = ell;
            }
            arc.StartParam = BD() * 180.0 / Math.PI;
            arc.EndParam = BD() * 180.0 / Math.PI;
            arc.CounterClockWise = B();
            CurrentList.Add(arc);
        }

        /// <summary>A spline edge: degree, rational and periodic bits, knots, control points.</summary>
        void gar()
        {
            CAD2DSpline spl = new CAD2DSpline();
            spl.Degree = BL();
            spl.Rational = B();
            B(); // periodic
            int knots = BL();
            int controls = BL();
            for (int i = 0; i < knots; i++)
            {
                spl.knots.Add(BD());
            }
            for (int i = 0; i < controls; i++)
            {
                spl.controlPoints.Add(Point2D());
                if (spl.Rational)
                {
                    BD(); // weight
                }
            }
            CurrentList.Add(spl);
        }

        /// <summary>A polyline path: bulges bit, closed bit, vertex count, vertices (and bulges).</summary>
        void gas()
        {
            CAD2DPolyline path = new CAD2DPolyline();
            bool hasBulges = B();
            path.Closed = B();
            int n = BL();
            for (int i = 0; i < n; i++)
            {
                path.AddVertex(Point2D());
                if (hasBulges)
                {
                    path.AddBulge((float)BD());
                }
            }
            CurrentList.Add(path);
        }

        /// <summary>One boundary path into the last boundary list: its flags, then edges or a polyline.</summary>
        protected void ReadBoundaryPath()
        {
            pathFlags = BL();
            CurrentList.boundaryFlags = (byte)pathFlags;
            if ((pathFlags & 2) == 0)
            {
                int n = BL();
                for (int i = 0; i < n; i++)
                {
                    switch (RC())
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
                    }
                }
            }
            else
            {
                gas();
            }
        }
    }
}
