using CADImport;
using CADImport.Export;
using CADImport.Export.MetaExport;
using CADImport.Export.SimpleCADtoDXF;
using System.Collections;
using System.Drawing;
using MetaExport = CADImport.Export.MetaExport;


namespace GdiObjects
{
	/// <summary>
	/// This is base class for all metafile record readers
	/// </summary>
    internal abstract class RecordReader
    {
        /// <summary>
        /// Reads WMF record
        /// </summary>
        /// <param name="arr"></param>
        public virtual void ReadWMFRecord(byte[] arr)
        {
            // Empty by default so a reader only overrides the formats it understands; other
            // formats are ignored.
            return;
        }

        /// <summary>
        /// Reads EMF record
        /// </summary>
        /// <param name="arr"></param>
        public virtual void ReadEMFRecord(byte[] arr)
        {
            return;
        }

        /// <summary>
        /// Reads EMF+ record
        /// </summary>
        /// <param name="arr"></param>
        public virtual void ReadEMFPlusRecord(byte[] arr)
        {
            return;
        }
        /// <summary>
        /// Reads a record of the given type
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="emfTpRec"></param>
        public virtual void ReadRecord(byte[] arr, MetaExport.EmfTypeRecords emfTpRec)
        {
            // A record type outside the three cases is skipped silently with no exception.
            switch (emfTpRec)
            {
                case MetaExport.EmfTypeRecords.Wmf:
                    {
                        ReadWMFRecord(arr); break;
                    }
                case MetaExport.EmfTypeRecords.Emf:
                    {
                        ReadEMFRecord(arr); break;
                    }
                case MetaExport.EmfTypeRecords.EmfPlus:
                    {
                        ReadEMFPlusRecord(arr); break;
                    }
            }
        }

        /// <summary>
        /// Maps a logical point to device space through the form's window, viewport, map mode and
        /// world transform.
        /// </summary>
        internal static PointF ToDevice(MetaForm form, int x, int y)
        {
            return new PointF(form.TransformX(x), form.TransformY(y));
        }

        /// <summary>
        /// Device Y grows downward and DXF Y upward, so Y is flipped against the canvas height,
        /// the same way the form flips its own EMF+ output.
        /// </summary>
        internal static DXFPoint ToOutput(MetaForm form, PointF point)
        {
            return new DXFPoint(point.X, -point.Y + form.canvasHeight, 0);
        }

        /// <summary>
        /// Puts device points into the form's data record as one point list.
        /// </summary>
        private static DXFData FillPoints(MetaForm form, PointF[] points, int color)
        {
            DXFData data = form.dxfData;
            data.Clear();
            data.color = color;
            data.points.Add(new ArrayList());
            foreach (PointF point in points)
                ((ArrayList)data.points[0]).Add(ToOutput(form, point));
            data.count = points.Length;
            return data;
        }

        /// <summary>
        /// Emits device points as one polyline in the pen colour; a closed outline repeats its
        /// first point at the end. With no pen (null) or the null pen (colour -1) nothing is
        /// drawn.
        /// </summary>
        internal static void AddPolyline(MetaForm form, PointF[] points, bool closed)
        {
            if (form.penState == null || form.penState.LineStyle < 0 || points.Length < 2)
                return;
            if (closed)
            {
                PointF[] ring = new PointF[points.Length + 1];
                points.CopyTo(ring, 0);
                ring[points.Length] = points[0];
                points = ring;
            }
            form.dxfExporter.AddPolyLine(FillPoints(form, points, form.penState.LineStyle), 0);
        }

        /// <summary>
        /// Emits device points (start point, then three points per segment) as a poly-Bezier in
        /// the pen colour.
        /// </summary>
        internal static void AddBezier(MetaForm form, PointF[] points)
        {
            if (form.penState == null || form.penState.LineStyle < 0 || points.Length < 4)
                return;
            form.dxfExporter.AddPolyBezier(FillPoints(form, points, form.penState.LineStyle), 0);
        }

        /// <summary>
        /// Fills the outline with the selected brush: one hatch loop in the brush colour
        /// (HatchIndex) with the brush pattern. A null brush or one with no colour (-1, the
        /// hollow brush) fills nothing.
        /// </summary>
        internal static void AddFill(MetaForm form, PointF[] points)
        {
            GdiBrush brush = form.brushState;
            if (brush == null || brush.HatchIndex < 0 || points.Length < 3)
                return;
            DXFData data = FillPoints(form, points, brush.HatchIndex);
            data.count = 1;
            form.SetHatchStyle(brush.PatternStyle);
            data.selfType = 0;
            form.dxfExporter.AddHatch(data);
        }
    }
}
