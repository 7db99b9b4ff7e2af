using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using CADImport.Extensions.WinApiModule;
using System.IO;

namespace CADImport
{
    /// <summary>
    ///     Implementation of the class CADGraphics2D  for .NET.
    /// </summary>
    public partial class CADGraphicsGDI : CADGraphics2D<Point>
    {
        #region private class fields

        /// <summary>
        ///     Color of a point in buffer Bitmap.
        /// </summary>
        Color clr;

        /// <summary>
        ///     Buffer Bitmap for drawing a single point.
        /// </summary>
        Bitmap bmp;

        /// <summary>
        ///     Current drawing color.
        /// </summary>
        Color fillCurrentColor;

        /// <summary>
        ///     Brush for drawing a single point.
        /// </summary>
        SolidBrush pointBrush;

        /// <summary>
        ///     buffer Metafile.
        /// </summary>
        Metafile bufMetafile;

        /// <summary>
        ///     Buffer mode of drawing.
        /// </summary>
        bool useDoubleBuff = false;

        /// <summary>
        ///     Drawing interpolation mode.
        /// </summary>
        InterpolationMode interpolationMode = InterpolationMode.Default;

        /// <summary>
        ///     Graphics object on the surface of which the drawing is done.
        /// </summary>
        internal Graphics drawGraphics = null;

        #endregion // end of private class fields

        #region constructor

        /// <summary>
        ///     Creates a GDI+ painter; the point brush starts in the current drawing color and
        ///     CurrentDrawingColor keeps it in step from then on.
        /// </summary>
        public CADGraphicsGDI()
        {
            fillCurrentColor = CurrentDrawingColor;
            pointBrush = new SolidBrush(fillCurrentColor);
        }

        #endregion // end of constructor

        #region public properties

        /// <summary>
        ///     Inner CADGraphicsGDI current drawing color.
        /// </summary>
        internal override Color CurrentDrawingColor
        {
            get
            {
                return base.CurrentDrawingColor;
            }
            set
            {
                // The base value is set first and then read back through CurrentDrawingColor, so
                // the brush follows whatever the base property stores.
                base.CurrentDrawingColor = value;
                if (fillCurrentColor != CurrentDrawingColor)
                {
                    fillCurrentColor = CurrentDrawingColor;
                    // The brush is updated only when the color actually changes, so repeated sets
                    // of the same color do no work on the brush.
                    pointBrush.Color = fillCurrentColor;
                }
            }
        }

        /// <summary>
        ///     DrawTarget - a Graphics object on the surface of which the drawing.
        /// </summary>
        public override Graphics DrawTarget
        {
            get
            {
                return drawGraphics;
            }
            set
            {
                drawGraphics = value;
            }
        }

        /// <summary>
        ///     Buffered? (MetaFile).
        /// </summary>
        public override bool UseDoubleBuffering
        {
            get { return useDoubleBuff; }
            set
            {
            
                try
                {
                   // ChangeUpdateRegion is raised for the whole switch and lowered again at the
                   // end, so the image sees the mode change as one update.
                   if (currentImage != null)
                    {
                        currentImage.ChangeUpdateRegion = true;
                    }
                   
                    // The old buffer is dropped before the mode flips, so a metafile recorded in
                    // one mode is never replayed in the other.
                    ClearBuffer();
                    // Turning buffering on clears both the selected and preselected sets, because
                    // highlights drawn before the switch would not be part of the new buffer.
                    if (value && currentImage != null)
                    {
                        if (currentImage.Selector.SelectedCollection != null)
                        {
                            currentImage.Selector.SelectedCollection.Clear();
                        }
                        if (currentImage.Selector.PreselectedCollection != null)
                        {
                            currentImage.Selector.PreselectedCollection.Clear();
                        }
                    }
                    ClearMarkers();
                    useDoubleBuff = value;
                    // With buffering on, duplicate merging is switched off, so CalcPoint truncates
                    // coordinates instead of rounding them.
                    MergeDuplicates = !useDoubleBuff;
                    fastDrawPointEnabled = useDoubleBuff;

                    if (currentImage != null)
                        currentImage.ChangeUpdateRegion = false;
                }
                catch
                {
                    // Disable double buffering
                    useDoubleBuff = false;
                    // On any failure the object falls back to unbuffered drawing with merging on,
                    // which is the same state as buffering off.
                    MergeDuplicates = true;
                }
            }
        }

        /// <summary>
        ///     Interpolation Mode of drawing.
        /// </summary>
        public InterpolationMode InterpolationMode
        {
            get
            {
                return interpolationMode;
            }
            set
            {
                interpolationMode = value;
            }
        }
        #endregion // end of public properties

        #region public methods

        /// <summary>
        ///     Disposes all resourses used by this object.
        /// </summary>
        public override void Dispose()
        {
            // The GDI objects are released first and the fields nulled after, so a second Dispose
            // passes null to DisposeObject instead of a released object.
            CADConst.DisposeObject(bmp);
            CADConst.DisposeObject(pointBrush);
            CADConst.DisposeObject(bufMetafile);
            CADConst.DisposeObject(drawGraphics);
            CADConst.DisposeObject(drawPen);

            bmp = null;
            pointBrush = null;
            // Resetting the cached color to clNone makes the next color set differ from it, so the
            // brush color would be written again.
            fillCurrentColor = CADConst.clNone;
            bufMetafile = null;
            drawGraphics = null;
            drawPen = null;

            base.Dispose();
        }

        /// <summary>
        ///     Switch render mode.
        /// </summary>
        protected override void SetRenderMode(RenderMode rMode)
        {
        }
     
        /// <summary>
        ///     Flag is drawn in the Bitmap? 
        /// </summary>
        internal override bool IsDrawOnBitMap
        {
            get
            {
                if (currentImage != null)
                {
                    if (currentImage.Converter != null)
                    {
                        
                        // In a layout (not model space) with selection enabled, drawing goes to a
                        // bitmap; without a converter only the selection mode decides.
                        return !currentImage.Converter.IsModelSpace && currentImage.Selector.SelectionMode != SelectionEntityMode.Disabled;
                        
                    }
                    else
                        return currentImage.Selector.SelectionMode != SelectionEntityMode.Disabled;
                }
                return base.IsDrawOnBitMap;
            }
        }
               
        /// <summary>
        ///     Clear the cache.
        /// </summary>
        public override void ClearBuffer()
        {
            DisposeMetafile();
        }

        /// <summary>
        ///     Draw the background to target Graphics 
        /// </summary>
        public override void Draw(DRect sourceRect, RectangleF destinationRect)
        {
        }

        /// <summary>
        ///     Scaling object
        /// </summary>
        public override void Scale(DPoint center, float scale)
        {
        }

        /// <summary>
        ///  Aligning the center of the drawing.
        /// </summary>
        public override void Translation(PointF begin, PointF end)
        {
        }

        /// <summary>
        /// Draw buffer-Metafile
        /// </summary>
        protected override bool DrawBufMetafile(RectangleF Rect)
        {
            if (bufMetafile == null || !UseDoubleBuffering)
            {
                return false;
            }

            // A buffer smaller than the target in either dimension is not stretched; false tells
            // the caller to redraw normally.
            if (bufMetafile.Width < Rect.Width || bufMetafile.Height < Rect.Height)
            {
                return false;
            }

			// A height or width under 2 is widened by 2, so a nearly flat target still gets a
			// visible image.
			if (Rect.Height < 2)
			{
				Rect.Height += 2;
			}
			if (Rect.Width < 2)
			{
				Rect.Width += 2;
			}
            drawGraphics.DrawImage(bufMetafile, Rect);

            return true;
        }

        /// <summary>
        ///     Clear buffer-Metafile
        /// </summary>
        internal void DisposeMetafile()
        {
            // Disposing a metafile can throw; the error is swallowed so the field is always
            // cleared afterwards.
            try
            {
                if (bufMetafile != null)
                {
                    bufMetafile.Dispose();
                }
            }
            catch { }
            bufMetafile = null;
        }

        /// <summary>
        ///     Setting contex-depended parameters.
        /// </summary>
        protected override bool SetSpecialparameters()
        {
            // Render settings and the device scale are set only when drawing live (no buffer yet)
            // or while painting. drawGraphics is dereferenced inside, so it must be set whenever
            // isPainting is true.
            if ((drawGraphics != null && bufMetafile == null) || isPainting)
            {
                if (drawGraphics.InterpolationMode != interpolationMode)
                {
                    drawGraphics.InterpolationMode = interpolationMode;
                }
               
                drawGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                drawGraphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighSpeed;
                drawGraphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
                drawGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;

                // The device context is held only for the two GetDeviceCaps calls, because the
                // Graphics object cannot be used while the handle is out.
                IntPtr hDC = drawGraphics.GetHdc();

                // The millimetres per pixel come from the ratio of the two device capabilities
                // read from this device context (HORZSIZE in mm over HORZRES in pixels), as
                // CADImage computes it; line weights in mm are divided by it.
                currentImage.MMToPixelX = (float)GDIApi.GetDeviceCaps(hDC, 4) / (float)GDIApi.GetDeviceCaps(hDC, 8);

                drawGraphics.ReleaseHdc(hDC);
            }

            // Raster images never replay the buffer. Returning false means the buffer was drawn
            // and the entities need no redraw; true means they must be drawn.
            if (currentImage is CADImport.RasterImage.CADRasterImage == false)
                if (IsReadyMetafile())
                {
                    if (DrawBufMetafile((RectangleF)viewBounds))
                    {
                        DrawTrialOverlay(viewBounds);
                        return false;
                    }
                    else
                        return true;
                }
                else
                {
                    return true;
                }

            return true;
        }


        /// <summary>
        ///     Records the drawing into the buffer metafile, sized to the current view, which this
        ///     frame and the following repaints replay.
        /// </summary>
        internal override void FlushBuffer()
        {
            DRect view = viewBounds;
            if (drawGraphics == null || currentImage == null || view.Width < 1 || view.Height < 1)
            {
                return;
            }
            Rectangle r = new Rectangle(0, 0, (int)Math.Ceiling(view.Width), (int)Math.Ceiling(view.Height));
            Metafile buffer = null;
            try
            {
                IntPtr ipHdc = drawGraphics.GetHdc();
                try
                {
                    buffer = new Metafile(new MemoryStream(), ipHdc, r, MetafileFrameUnit.Pixel, EmfType.EmfPlusDual);
                }
                finally
                {
                    drawGraphics.ReleaseHdc(ipHdc);
                }
                // The buffer becomes current only once recorded, so the drawing into it neither
                // replays nor clears it.
                Export((Image)buffer, view, Rectangle.Empty);
            }
            catch (Exception)
            {
                // Where no metafile can be recorded, the entities are drawn straight to the
                // target, as without buffering.
                CADConst.DisposeObject(buffer);
                DrawEnt(null);
                return;
            }
            bufMetafile = buffer;
        }

        /// <summary>
        ///     Ready metafile for quick repainting?
        /// </summary>
        protected override bool IsReadyMetafile()
        {
            return (bufMetafile != null);
        }

        /// <summary>
        ///     Get current drawing rectangle.
        /// </summary>
        protected override RectangleF GetDrawingRect(RectangleF Rect)
        {
            RectangleF tRect = base.GetDrawingRect(Rect);
            int delta = 0;
            if (IsReadyMetafile())
            {
                // With a buffer ready, the rect is shrunk by 0.5% of its smaller side on every
                // edge; e.g. for 800x600, delta is 3, giving 794x594.
                delta = CADConst.ToInt(Math.Min(tRect.Width, tRect.Height) * 0.005);
                tRect.Inflate(-delta, -delta);
            }
            else
            {
                // Without a buffer, the width and height are reduced by whatever CADConst.ToInt
                // gives for 0.5.
                delta = CADConst.ToInt(0.5);
                tRect.Width -= delta;
                tRect.Height -= delta;
            }

            return tRect;
        }

        /// <summary>
        ///     Get point for region of points.
        /// </summary>
        protected override Point GetRgnPoint(DPoint P, DPoint ADD)
        {
            Point fp = GetPoint(P);
            Point sp;
            // The offset is doubled until the projected point has moved on each axis, and each
            // axis keeps the direction of its first move, so a tiny offset still gives a usable
            // direction. An axis the offset cannot move (e.g. in a side view) stops after 64 steps.
            int dirX = 0;
            int dirY = 0;
            for (int i = 0; i < 64 && (dirX == 0 || dirY == 0); i++)
            {
                sp = GetPoint(P + ADD);
                if (dirX == 0)
                {
                    dirX = Math.Sign(sp.X - fp.X);
                }
                if (dirY == 0)
                {
                    dirY = Math.Sign(sp.Y - fp.Y);
                }
                ADD *= 2;
            }
            // The result is the start point moved 4 pixels toward the offset direction on each
            // axis.
            fp.X = fp.X + (dirX > 0 ? 4 : -4);
            fp.Y = fp.Y + (dirY > 0 ? 4 : -4);
            return fp;
        }

        /// <summary>
        ///     Get the visibility of the object.
        /// </summary>
        protected override CADImport.CADPresenter.CADViewMode IsInViewVolume(CADEntity Ent)
        {
            CADImport.CADPresenter.CADViewMode result = CADPresenter.CADViewMode.Invisible;
            
            RectangleF objectRect = GetVisibleBox(Ent);
            
            // Attribute definitions are always drawn, whatever the clip; all other entities are
            // drawn only when their visible box meets the clip region.
            if (Ent is CADAttdef)
            {
                result = CADPresenter.CADViewMode.Draw;
            }
            else
            {
                if (drawGraphics.Clip.IsVisible(objectRect))
                {
                    result = CADPresenter.CADViewMode.Draw;
                }
            }
            return result;
        }

        /// <summary>
        ///     Drawing entity on graph.
        /// </summary>
        protected override void DrawEntity(CADEntity Ent, Graphics graph)
        {
            // The given Graphics replaces the current target before any drawing, so the later
            // calls draw on it.
            drawGraphics = graph;

            // In buffered mode with no metafile yet, the buffer is flushed and this entity is not
            // drawn directly.
            if (useDoubleBuff && bufMetafile == null)
            {
                FlushBuffer();
                return;
            }

            DrawEntity(Ent);
        }

        /// <summary>
        ///     Drawing entities as a single point.
        /// </summary>
        protected override void DoDrawAsPoint(CADEntity Ent)
        {
            base.DoDrawAsPoint(Ent);

            DrawPixel(GetPoint(Ent.Box.TopLeft));
        }

        /// <summary>
        ///     Compare colors.
        /// </summary>
        private bool IsEqual(Color A, Color B)
        {
            // Only the RGB channels are compared; alpha is ignored.
            if (A.R == B.R && A.G == B.G && A.B == B.B)
                return true;
            else
                return false;
        }

        /// <summary>
        ///     Set the style of the outline selected object.
        /// </summary>
        protected override void SetSelectedStyle(object sender)
        {
            base.SetSelectedStyle(sender);
            if (((CADEntity)sender).Selected)
            {
                // Inserts and gradient polygons get a rectangle 2 pixels outside their box on each
                // side, and nothing else is drawn for them.
                if ((sender is CADInsert) || (sender is CADGradientPolygon))
                {
                    Point TL = GetPoint((sender as CADEntity).Box.TopLeft);
                    Point BR = GetPoint((sender as CADEntity).Box.BottomRight);
                    // The frame uses the image painter's pen, not this object's drawPen.
                    drawGraphics.DrawRectangle(currentImage.Painter.drawPen, TL.X - 2, TL.Y - 2, BR.X - TL.X + 4, BR.Y - TL.Y + 4);
                    return;
                }

                // Gradient polygons have already returned above, so in practice every other
                // selected entity gets a 5-on, 5-off dashed pen.
                if ((!(sender is CADGradientPolygon)) || (sender is CADHatch))
                {
                    drawPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    drawPen.DashPattern = new Single[] { 5, 5 };
                }

                if (sender is CADText)
                {
                    Point TL = GetPoint((sender as CADEntity).Box.TopLeft);
                    Point BR = GetPoint((sender as CADEntity).Box.BottomRight);
                    drawGraphics.DrawRectangle(currentImage.Painter.drawPen, TL.X, TL.Y, BR.X - TL.X, BR.Y - TL.Y);
                }
            }
            else
            {
                // Unselected entities restore the solid pen, undoing a dash left by an earlier
                // selected entity.
                drawPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            }
        }

        /// <summary>
        /// Draws the circle centred on (xC, yC) with the given radius; zC is not used. A new pen is
        /// made for each call.
        /// </summary>
        protected override void DrawOrbitCircle(double xC, double yC, double zC, float radius, Color color, Object graphics)
        {
            (graphics as System.Drawing.Graphics).DrawEllipse(new Pen(color),
                (float)(xC - radius), (float)(yC - radius), radius * 2, radius * 2);
        }

        #region Drawers

        /// <summary>
        ///     Prepare data for drawing filled polygons.
        /// </summary>
        protected override object[] PrepareHatchData(CADCollection<CADCollection<CAD2DPoint>> vPolygonBoundaries)
        {
            Point[] intPoints = null;
            int[] counts = null;
            byte[] types = null;
            object[] o = null;
            try
            {

                o = base.PrepareHatchData(vPolygonBoundaries);

                // Path types are built only when the base left slot 0 empty. Slot 1 holds the
                // points and slot 2 the point count of each contour.
                if (o[0] == null)
                {
                    intPoints = o[1] as Point[];
                    counts = o[2] as int[];

                    types = new byte[intPoints.Length];
                    o[0] = types;
                    int j = 0;
                    for (int i = 0; i < counts.Length; i++)
                    {
                        // Each contour starts with type 0 (start), has type 1 (line) in between
                        // and ends with 0x81 (line plus close subpath). For counts {4}, the types
                        // are 0,1,1,0x81.
                        types[j] = 0;
                        // A contour of one point is given 0 and then 0x81 at the same index, so
                        // its single point ends up as 0x81.
                        for (int k = j + 1; k < j + counts[i] - 1; k++)
                        {
                            types[k] = 1;
                        }
                        types[j + counts[i] - 1] = 0x81;
                        j += counts[i];
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                intPoints = null;
                counts = null;
                types = null;
            }

            return o;
        }

        /// <summary>
        ///     Fills a gradient polygon from its own color to GradientColor along its gradient
        ///     angle (degrees counterclockwise in the drawing, so clockwise on the Y-down screen);
        ///     reversed gradients swap the two colors. Without a second color the fill is solid.
        /// </summary>
        protected override void DrawGradient(CADGradientPolygon cADGradientPolygon, object[] objs)
        {
            if (objs == null || objs.Length < 3 || drawGraphics == null)
            {
                return;
            }
            Point[] intPoints = objs[1] as Point[];
            int[] counts = objs[2] as int[];
            byte[] types = objs[0] as byte[];
            if (intPoints == null || counts == null || types == null || intPoints.Length == 0)
            {
                return;
            }
            GraphicsPath gpath = null;
            Brush brush = null;
            try
            {
                gpath = new GraphicsPath(intPoints, types, FillMode.Alternate);
                RectangleF bounds = gpath.GetBounds();
                Color first = CurrentDrawingColor;
                Color second = cADGradientPolygon.GradientColor;
                if (second.IsEmpty || bounds.Width < 1 || bounds.Height < 1)
                {
                    Export(pointBrush, gpath);
                    return;
                }
                if (cADGradientPolygon.gradientReversed)
                {
                    Color c = first;
                    first = second;
                    second = c;
                }
                brush = new LinearGradientBrush(bounds, first, second, -(float)cADGradientPolygon.gradientAngle, true);
                Export(brush, gpath);
            }
            catch (Exception)
            {
            }
            finally
            {
                CADConst.DisposeObject(brush);
                CADConst.DisposeObject(gpath);
            }
        }

        /// <summary>
        ///     Begin of clipping
        /// </summary>
        protected override object BeginClip(DynamicArray<Point> points)
        {
            Region retRegion = null;
            GraphicsPath gp = null;
            try
            {
                // Two points or fewer cannot form a polygon, so no clip is set and null is
                // returned.
                if (points.Length > 2)
                {
                    gp = new GraphicsPath();
                    gp.AddPolygon(points.GetBuffer());
                    gp.FillMode = FillMode.Alternate;
                    if (drawGraphics != null)
                    {
                        // The old clip is returned so EndClip can restore it, and EndClip then
                        // disposes it; callers must not reuse it afterwards.
                        retRegion = drawGraphics.Clip;
                        drawGraphics.SetClip(gp);
                    }
                }
            }
            catch (Exception)
            {
                
            }
            finally
            {
                CADConst.DisposeObject(gp);
                gp = null;
            }
            return retRegion;
        }

        /// <summary>
        ///     End of clipping.
        /// </summary>
        protected override void EndClip(object sender)
        {
            // Only a Region from BeginClip is restored; a null from BeginClip makes this do
            // nothing.
            if (sender != null && sender is Region)
            {
                try
                {
                    drawGraphics.SetClip(sender as Region, CombineMode.Replace);
                }
                catch (Exception)
                {
                }
                finally 
                {
                    CADConst.DisposeObject(sender as IDisposable);
                }
            }

            sender = null;
        }

        /// <summary>
        ///     Add point for edge for drawing filled area
        /// </summary>
        protected override void AddEdge(int first, int last, int maxIndex, object indexList)
        {
            CADPolyLine tmp = indexList as CADPolyLine;
            // Indices are 1-based, and the sign of last is dropped; 0 or anything beyond maxIndex
            // is ignored.
            if (tmp != null &&
                first > 0 && last != 0 && first <= maxIndex && Math.Abs(last) <= maxIndex)
            {
                AddEdgePoints(tmp.PolyPoints[first - 1], tmp.PolyPoints[Math.Abs(last) - 1]);
            }
        }

        /// <summary>
        ///    Drawing axis.
        /// </summary>
        protected override void DrawAxis(string AName, DPoint AAxis, Point PtCntr, Graphics graph, Pen aPen, Brush aBrush)
        {
            Point PtAxis = GetPoint(new DPoint(currentImage.cameraPoint.X + AAxis.X,
                currentImage.cameraPoint.Y + AAxis.Y, currentImage.cameraPoint.Z + AAxis.Z));
            Font aNameFont = null;

            // If the default font from the SHX settings cannot be created, 12-point Arial is used.
            try
            {
                // filling draw factors
                aNameFont = new Font(currentImage.Converter.SHXSettings.DefaultSHXTTFFont, 12);
            }
            catch (Exception)
            {
                aNameFont = new Font("Arial", 12);
            }

            try
            {
                graph.DrawLine(aPen, PtCntr.X, PtCntr.Y, PtAxis.X, PtAxis.Y);
                graph.DrawString(AName, aNameFont, aBrush, PtAxis.X, PtAxis.Y);
            }
            catch (Exception)
            {
            }
            finally
            {
                // The font is disposed even when the drawing throws.
                CADConst.DisposeObject(aNameFont);
            }
        }

        /// <summary>
        ///     Export to metafile.
        /// </summary>
        protected override void ExportToMetafile(Stream stream, DRect aCurRect)
        {
            Graphics gr = CADConst.Graph;
            // The reference Graphics from CADConst sets the metafile's device resolution, so
            // without one the export cannot run.
            if (gr == null)
                throw new ArgumentNullException("Not set System.Drawing.Graphics object for this CADImage object");

            DRect curRect = FitToAspectRatio(aCurRect);
            Rectangle r = new Rectangle(0, 0, (int)curRect.Width, (int)curRect.Height);
            IntPtr ipHdc = gr.GetHdc();
            // The metafile is stored in bufMetafile, so after this export IsReadyMetafile reports
            // a buffer ready for repaints.
            bufMetafile = new Metafile(stream, ipHdc, r, MetafileFrameUnit.Pixel, EmfType.EmfPlusDual);
            gr.ReleaseHdc(ipHdc);
            r = new Rectangle(r.Left, r.Top, r.Width, r.Height);
            Export((Image)bufMetafile, (DRect)r, Rectangle.Empty);
        }
        
        /// <summary>
        ///     Export to metafile with clip area
        /// </summary>
        public override void ExportToMetafile(string aName, DRect aCurRect, Rectangle clipRect)
        {
            ExportToMetafile(aName, aCurRect, clipRect, true);
        }

        /// <summary>
        ///     Export to metafile with clip area
        /// </summary>
        public override void ExportToMetafile(string aName, DRect aCurRect, Rectangle clipRect, bool callGetExtents)
        {

            if (callGetExtents)
            {
                // Extents are refreshed first unless the caller says they are already current.
                GetExtents();
            }
            DRect curRect = FitToAspectRatio(aCurRect);
            // An existing file is deleted first so the new metafile starts empty.
            if (File.Exists(aName))
            {
                File.Delete(aName);
            }

            Rectangle r = new Rectangle(0, 0,
                (int)curRect.Width, (int)curRect.Height);
            
            // A non-empty clip rectangle sets the metafile frame size instead of the fitted
            // drawing size.
            if (clipRect != DRect.Empty)
            {
                r = new Rectangle(0, 0,
                clipRect.Width, clipRect.Height);
            }

            Graphics gr = CADConst.Graph;
            IntPtr ipHdc = gr.GetHdc();
            Metafile metafile = new Metafile(aName,
                ipHdc, r, MetafileFrameUnit.Pixel, EmfType.EmfPlusDual);
            gr.ReleaseHdc(ipHdc);
            // The shared CADConst.Graph object is disposed here after its device context is
            // released.
            gr.Dispose();
              		
            try
            {
                Export((Image)metafile, curRect, clipRect);
            }
            finally
            {
                // The metafile is always disposed, even if the export throws, so the file handle
                // is released.
                metafile.Dispose();
            }
        }

        /// <summary>
        ///     Export to metafile
        /// </summary>
        public override void ExportToMetafile(string aName, DRect aCurRect)
        {
            ExportToMetafile(aName, aCurRect, Rectangle.Empty, true);
        }

        /// <summary>
        ///     Export bitmap adjust aspect ratio
        /// </summary>
        protected DRect FitToAspectRatio(DRect srcRect)
        {
            // The rect is shrunk on one side to match the image's width/height ratio. For a 2:1
            // image in an 800x600 rect, the height becomes 400.
            DRect curRect = srcRect;
            // Calculate current aspect ratio
            double wantedRatio = currentImage.AbsWidth / currentImage.AbsHeight;
            double imageRatio = curRect.Width / curRect.Height;
            if (imageRatio > wantedRatio)
            {
                // Image too wide, reduce width based on ratio.
                curRect.Width = curRect.Height * wantedRatio;
            }
            else
                if (imageRatio < wantedRatio)
                {
                    // Image too high, reduce height based on ratio
                    curRect.Height = curRect.Width / wantedRatio;
                }
                else
                {
                    // Ratio's are already the same just use current values.
                    curRect = srcRect;
                }
            return curRect;
        }

        /// <summary>
        ///     Draws the drawing on an image (a bitmap or a metafile being recorded).
        /// </summary>
        /// <param name="image">Target image.</param>
        /// <param name="curRect">Drawing rectangle.</param>
        /// <param name="clipRect">Clip rectangle; when not empty the image shows the part of the
        /// drawing under it, otherwise the drawing starts at the image origin.</param>
        private void Export(Image image, DRect curRect, Rectangle clipRect)
        {
            RectangleF r = new RectangleF(0, 0, (float)curRect.Width, (float)curRect.Height);
            if (clipRect != Rectangle.Empty)
            {
                r.X = (float)curRect.left - clipRect.Left;
                r.Y = (float)curRect.top - clipRect.Top;
            }
            bool buffered = useDoubleBuff;
            // The frame and scale of the view are kept, so drawing on an image in the middle of a
            // frame leaves the frame's own state as it was.
            DRect savedBounds = viewBounds;
            CADMatrix savedMatrix = iterationState != null ? iterationState.matrix : null;
            PushDrawTarget();
            Graphics g = Graphics.FromImage(image);
            try
            {
                // The entities themselves are drawn on the image: the buffer is neither replayed
                // into it nor flushed while the image is the target.
                useDoubleBuff = false;
                // A raster has no background of its own, so it gets the drawing's background
                // colour; a metafile gets only what BeforeDraw records.
                if (!(image is Metafile))
                {
                    g.Clear(Color.FromArgb(Settings.BackgroundColor));
                }
                Draw(g, r);
            }
            finally
            {
                useDoubleBuff = buffered;
                g.Dispose();
                PopDrawTarget();
                viewBounds = savedBounds;
                if (iterationState != null)
                {
                    iterationState.matrix = savedMatrix;
                }
            }
        }

        /// <summary>
        ///     Create an empty bitmap; indexed formats are created as 32 bpp.
        /// </summary>
        /// <param name="aCurRect">Current drawing rectangle.</param>
        /// <param name="pixelFormat">Format of pixel.</param>
        /// <returns></returns>
        private Bitmap GetBitmap(DRect aCurRect, PixelFormat pixelFormat)
        {
            // Indexed formats cannot be drawn on with GDI+, so they are rendered in 32 bpp and
            // converted afterwards.
            switch (pixelFormat)
            {
                case PixelFormat.Format1bppIndexed:
                case PixelFormat.Format4bppIndexed:
                case PixelFormat.Format8bppIndexed:
                    return new Bitmap((int)aCurRect.Width,
                        (int)aCurRect.Height, PixelFormat.Format32bppRgb);
                default:
                    return new Bitmap((int)aCurRect.Width,
                        (int)aCurRect.Height, pixelFormat);
            }

        }

        private Bitmap RenderToBitmap(DRect aCurRect, PixelFormat pixelFormat)
        {
            return RenderToBitmap(aCurRect, Rectangle.Empty, pixelFormat);
        }

        /// <summary>
        ///     Render the drawing to a bitmap.
        /// </summary>
        /// <param name="aCurRect">Current drawing rectangle.</param>
        /// <param name="r">Clip rectangle.</param>
        /// <param name="pixelFormat">Format of pixel.</param>
        /// <returns></returns>
        protected Bitmap RenderToBitmap(DRect aCurRect, Rectangle r, PixelFormat pixelFormat)
        {
            // Extents are always refreshed before rendering, unlike the metafile export where this
            // can be skipped.
            GetExtents();

            DRect curRect = FitToAspectRatio(aCurRect);

            DRect tmpR = curRect;

            // With a clip rectangle the bitmap takes the clip size, while drawing still uses the
            // fitted rect.
            if (r != DRect.Empty)
            {
                tmpR.Width = r.Width;
                tmpR.Height = r.Height;
            }

            Bitmap TmpBmp = GetBitmap(tmpR, pixelFormat);

            Export((Image)TmpBmp, curRect, r);

            // The converted bitmap is a new object, so the temporary one can be disposed and the
            // caller owns the result.
            Bitmap Img = ConvertBitmapFormat(TmpBmp, pixelFormat);

            TmpBmp.Dispose();
            return Img;
        }

        /// <summary>
        ///     Save to the Stream
        /// </summary>
        public override void SaveToStream(Stream str, ImageFormat ImgFormat, DRect aCurRect, Rectangle clipRect,
            PixelFormat pixelFormat)
        {
            Bitmap Img = RenderToBitmap(aCurRect, clipRect, pixelFormat);

            Img.Save(str, ImgFormat);
            CADConst.DisposeObject(Img);
            Img = null;
        }

        /// <summary>
        ///     Save to the Stream
        /// </summary>
        public override void SaveToStream(Stream str, ImageFormat ImgFormat, DRect aCurRect, Rectangle clipRect)
        {
            SaveToStream(str, ImgFormat, aCurRect, clipRect, PixelFormat.Format24bppRgb);
        }

        /// <summary>
        ///     Save to the file
        /// </summary>
        public override void SaveToFile(string FileName, ImageFormat ImgFormat, DRect curRect, RectangleF rect, Graphics e)
        {
            SaveToFile(FileName, ImgFormat, curRect, PixelFormat.Format32bppArgb, rect, e);
        }

        /// <summary>
        ///     Save to the file
        /// </summary>
        public override void SaveToFile(string FileName, ImageFormat ImgFormat, DRect curRect, PixelFormat pixelFormat, RectangleF rect, Graphics e)
        {
            Bitmap Img = RenderToBitmap(curRect, pixelFormat);

            Img.Save(FileName, ImgFormat);
            CADConst.DisposeObject(Img);

            Img = null;
        }

        /// <summary>
        ///     Save to the Stream by format.
        /// </summary>
        public override void SaveToStream(Stream aSt, ImageFormat ImgFormat, DRect curRect)
        {
            SaveToStream(aSt, ImgFormat, curRect, PixelFormat.Format32bppArgb);
        }

        /// <summary>
        ///     Save to the Stream by format.
        /// </summary>
        public override void SaveToStream(Stream aSt, ImageFormat ImgFormat, DRect curRect, PixelFormat pixelFormat)
        {
            Bitmap Img = RenderToBitmap(curRect, pixelFormat);
        
            Img.Save(aSt, ImgFormat);
            CADConst.DisposeObject(Img);
        }

        /// <summary>
        ///     Save image to clipboard.
        /// </summary>
        public override void SaveImageToClipboard(DRect curRect, PixelFormat pixelFormat)
        {
            Bitmap Img = RenderToBitmap(curRect, pixelFormat);
            // The bitmap goes to the clipboard and is not disposed here.
            System.Windows.Forms.Clipboard.SetDataObject(Img);

        }

        /// <summary>
        ///     Save image to clipboard.
        /// </summary>
        public override void SaveImageToClipboard(DRect curRect, Rectangle clipRect)
        {
            SaveImageToClipboard(curRect, clipRect, PixelFormat.Format32bppArgb);
        }

        /// <summary>
        ///     Save image to clipboard.
        /// </summary>
        public override void SaveImageToClipboard(DRect curRect, Rectangle clipRect, PixelFormat pixelFormat)
        {
            Bitmap Img = RenderToBitmap(curRect, clipRect, pixelFormat);
            System.Windows.Forms.Clipboard.SetDataObject(Img);

        }

        /// <summary>
        ///     Convert a bitmap to the given pixel format.
        /// </summary>
        internal static Bitmap ConvertBitmapFormat(Bitmap bmp, PixelFormat pixelFormat)
        {
            switch (pixelFormat)
            {
                case PixelFormat.Format1bppIndexed:
                case PixelFormat.Format4bppIndexed:
                case PixelFormat.Format8bppIndexed:         
                    // Indexed formats go through the palette converter; every other format is
                    // returned as a clone, so the input can be disposed.
                    return BitmapConversion.BitmapConverter.Convert(bmp, pixelFormat);
                default:
                    return bmp.Clone() as Bitmap;
            }
        }

        /// <summary>
        ///     Save image to clipboard.
        /// </summary>
        public override void SaveImageToClipboard(DRect curRect)
        {
            SaveImageToClipboard(curRect, PixelFormat.Format32bppArgb);
        }


        /// <summary>
        ///     Calc point.
        /// </summary>
        protected override Point CalcPoint(DPoint point, CADMatrix matrix)
        {
            double X = 0.0;
            double Y = 0.0;

            CADMath.TransformPoint3DToXY(point, matrix, ref X, ref Y);
            // Merging rounds to the nearest pixel so nearby points land on the same pixel; without
            // merging the coordinates are truncated toward zero.
            if (MergeDuplicates)
            {
                return new Point(CADConst.ToInt(X), CADConst.ToInt(Y));
            }
            else
            {
                return new Point((int)X,(int)Y);
            }
        }

        /// <summary>
        ///     Get points between.
        /// </summary>
        protected override Point GetAdditionalPoint(Point point)
        {
            // Returns the pixel just to the right, making a one-pixel span out of a single point.
            return new Point(point.X + 1, point.Y);
        }

        /// <summary>
        ///     Draw image background.
        /// </summary>
        protected override void DrawBackground(int backColor, DRect rect)
        {
            drawGraphics.Clear(Color.FromArgb(backColor));
        
        }

        /// <summary>
        ///     Set point types for GDI+.
        /// </summary>
        /// <param name="Contours">Count of points in contours.</param>
        /// <param name="pointsLength">Count of points.</param>
        /// <param name="isClosed">Is polygon closed?</param>
        /// <returns></returns>
        protected byte[] BuildPathTypes(int[] Contours, int pointsLength, bool isClosed)
        {
            // Open contours end with Start | Line, which equals Line, and closed ones end with
            // CloseSubpath | Line.
            PathPointType pType = PathPointType.Start;
            if (isClosed)
            {
                pType = PathPointType.CloseSubpath;
            }

            int j = 0;
            byte[] types = new byte[pointsLength];
            for (int i = 0; i < Contours.Length; i++)
            {
                // The first point of each contour keeps 0 (Start), because the array starts
                // zero-filled.
                for (int k = j + 1; k < j + Contours[i] - 1; k++)
                {
                    types[k] = (byte)PathPointType.Line;
                }
                j += Contours[i];
                types[j - 1] = (byte)(pType | PathPointType.Line);

            }
            return types;
        }

        /// <summary>
        ///     Fill a path on the current target.
        /// </summary>
        private void Export(Brush aBrush, GraphicsPath gpath)
        {
            if (drawGraphics != null)
            {
                drawGraphics.FillPath(aBrush, gpath);
            }
        }

        /// <summary>
        ///     Outline a path on the current target.
        /// </summary>
        private void Export(Pen aPen, GraphicsPath gpath)
        {
            if (drawGraphics != null)
            {
                drawGraphics.DrawPath(aPen, gpath);
            }
        }

        /// <summary>
        ///     Fill a polygon and optionally outline it.
        /// </summary>
        private void FillPolygon(Pen aPen, Brush aBrush,
            DynamicArray<Point> intPoints, int[] counts, bool isClosed)
        {
            GraphicsPath gpath = null;
            try
            {
                gpath = new GraphicsPath(intPoints.GetBuffer(),
                BuildPathTypes(counts, intPoints.Length, isClosed));

                Export(aBrush, gpath);
                // The outline is drawn only while isBusy is set; otherwise only the fill is drawn.
                if (isBusy)
                {
                    Export(aPen, gpath);
                }
            }
            catch (Exception){}
            finally
            {
                CADConst.DisposeObject(gpath);
            }
        }

        /// <summary>
        ///     Build graphic path.
        /// </summary>
        internal GraphicsPath BuildGraphicsPath(Point[] intPoints, int[] counts, PrimitiveType ptType)
        {
            GraphicsPath gpath = new GraphicsPath();
            Point[] pts = null;
            int m = 0;
            try
            {
                for (int k = 0; k < counts.Length; k++)
                {
                    pts = new Point[counts[k]];
                    // intPoints holds all contours back to back; m is where the current contour
                    // starts.
                    Array.Copy(intPoints, m, pts, 0, pts.Length);
                    m += pts.Length;
                    switch (ptType)
                    {
                        case PrimitiveType.Polygon://множество замкнутых точек
                            switch (pts.Length)
                            {
                                case 0://нет точек
                                    break;
                                case 1://одна точка - ничего не делаем
                                    break;
                                case 2://две точки
                                    // A single two-point contour is drawn as a line. Inside
                                    // several contours it becomes a closed zero-area polygon, so
                                    // it stays part of the figure.
                                    if (counts.Length == 1)// поликонтур из двух точек - рисуем линию
                                    {
                                        gpath.AddLines(pts);
                                    }
                                    else// сегмент полигона - нужно замкнуть как полигон
                                    {
                                        gpath.AddPolygon(new Point[] { pts[0], pts[0], pts[1], pts[1] });
                                    }
                                    break;
                                default://три и больше точек - замкнутый полигон
                                    gpath.AddPolygon(pts);
                                    break;
                            }
                            break;
                        case PrimitiveType.Lines:
                        case PrimitiveType.LineStrip:
                            if (pts.Length > 1)
                            {
                                // StartFigure keeps one polyline from joining the previous one.
                                gpath.StartFigure();
                                gpath.AddLines(pts);
                            }
                            break;
                    }

                    pts = null;
                }
            }
            catch (Exception)
            {
                // On failure the partly built path is disposed but still returned, so callers get
                // a disposed object.
                CADConst.DisposeObject(gpath);
                pts = null;
            }
            
            return gpath;
        }

        /// <summary>
        ///     Building polygonal lines.
        /// </summary>
        public override void DrawPolyPolyLine(Point[] intPoints, int[] counts, bool allClosed)
        {
            GraphicsPath gpath = null;
            try
            {
                base.DrawPolyPolyLine(intPoints, counts, allClosed);

                if (allClosed)
                {
                    gpath = BuildGraphicsPath(intPoints, counts, PrimitiveType.Polygon);
                }
                else
                {
                    gpath = BuildGraphicsPath(intPoints, counts, PrimitiveType.LineStrip);
                }

                Export(drawPen, gpath);
               
                // Pixels collected by the base call are drawn after the lines.
                DrawPixelBuffer();
            }
            catch (Exception)
            {
            }
            finally
            {
                CADConst.DisposeObject(gpath);
            }
        }

        /// <summary>
        ///     Drawing a polyline; closed ones are drawn as polygons.
        /// </summary>
        public override void DrawPolyline(Point[] points, bool closed)
        {
            if (points == null || points.Length == 0 || drawGraphics == null)
            {
                return;
            }
            // A single point has no segment to draw, so it is drawn as a pixel.
            if (points.Length == 1)
            {
                DrawPixel(points[0]);
                return;
            }
            try
            {
                if (closed && points.Length > 2)
                {
                    drawGraphics.DrawPolygon(drawPen, points);
                }
                else
                {
                    drawGraphics.DrawLines(drawPen, points);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///     Drawing a filled polygon in the current color.
        /// </summary>
        public override void FillPolyline(Point[] points)
        {
            if (points == null || points.Length == 0 || drawGraphics == null)
            {
                return;
            }
            DynamicArray<Point> intPoints = new DynamicArray<Point>(points.Length);
            intPoints.AddRange(points);
            FillPolygon(drawPen, pointBrush, intPoints, new int[] { points.Length }, true);
        }

        /// <summary>
        ///     Drawing an image into the parallelogram given by its upper-left, upper-right and
        ///     lower-left corners; with transparent set, transparentColor is not drawn.
        /// </summary>
        public override void DrawImage(Image image, Point[] points, bool transparent, Color transparentColor)
        {
            if (image == null || points == null || points.Length < 3 || drawGraphics == null)
            {
                return;
            }
            ImageAttributes attributes = null;
            try
            {
                if (transparent)
                {
                    attributes = new ImageAttributes();
                    attributes.SetColorKey(transparentColor, transparentColor);
                    drawGraphics.DrawImage(image, new Point[] { points[0], points[1], points[2] },
                        new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel, attributes);
                }
                else
                {
                    drawGraphics.DrawImage(image, new Point[] { points[0], points[1], points[2] });
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                CADConst.DisposeObject(attributes);
            }
        }

        /// <summary>
        ///     Drawing a single point.
        /// </summary>
        public override void DrawPixel(Point p)
        {
            int w = CADConst.ToInt(drawWidth);
            // Wider pens draw a filled circle of radius width/2; e.g. width 6 gives a 6x6 ellipse
            // centred on p.
            if (w > 1)
            {
                w = w / 2;
                Rectangle r = new Rectangle(p.X, p.Y, 0, 0);
                r.Inflate(w, w);
                drawGraphics.FillEllipse(pointBrush, r);
            }
            else
            {
                // Width 1 or less draws a cached 1x1 bitmap, whose pixel is rewritten only when
                // the color changes.
                if (bmp == null)
                {
                    bmp = new Bitmap(1, 1);
                    clr = bmp.GetPixel(0, 0);
                }
                if (clr != CurrentDrawingColor)
                {
                    clr = CurrentDrawingColor;
                    bmp.SetPixel(0, 0, clr);
                }

                drawGraphics.DrawImageUnscaled(bmp, p.X, p.Y);
            }
        }

        /// <summary>
        ///     Drawing filled polygons.
        /// </summary>
        public override void FillPolyPolyLine(Point[] intPoints, int[] counts)
        {
            // Null or empty input returns at once; nothing is drawn.
            if (intPoints == null || counts == null || intPoints.Length == 0 || counts.Length == 0)
            {
                return;
            }

            GraphicsPath gpath = null;
            try
            {
                base.FillPolyPolyLine(intPoints, counts);
                gpath = BuildGraphicsPath(intPoints, counts, PrimitiveType.Polygon);
                if (gpath != null)
                {
                    Export(pointBrush, gpath);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                CADConst.DisposeObject(gpath);
            }
        }

        /// <summary>
        ///     Drawing string at the point of color.
        /// </summary>
        public override void DrawString(string text, Font font, int color,
            Point point, CADTextHorizontalAlign align)
        {
            // Setting the color here also updates pointBrush, which is the brush used to draw the
            // text.
            CurrentDrawingColor = Color.FromArgb(color);
            if (drawGraphics != null)
            {
                // Center moves the text left by half its measured width, and any other non-left
                // alignment by the whole width.
                if (align != CADTextHorizontalAlign.Left)
                {
                    double w = drawGraphics.MeasureString(text, font).Width;
                    if (align == CADTextHorizontalAlign.Center)
                        w *= 0.5;
                    point.X -= (int)w;
                }
                drawGraphics.DrawString(text, font, pointBrush, point.X, point.Y);
            }
        }

        /// <summary>
        ///     Sum of two points.
        /// </summary>
        public override Point Add_T(Point p1, Point p2)
        {
            return new Point(p1.X + p2.X, p1.Y + p2.Y);
        }

        /// <summary>
        ///     Difference of two points.
        /// </summary>
        public override Point Sub_T(Point p1, Point p2)
        {
            return new Point(p1.X - p2.X, p1.Y - p2.Y);
        }

        /// <summary>
        ///     Is equal two points?
        /// </summary>
        public override bool IsEqual_T(Point p1, Point p2)
        {
            return p1.X == p2.X && p1.Y == p2.Y;
        }

        /// <summary>
        ///     Convert a DPoint to a rounded Point.
        /// </summary>
        public override Point ConvertTo_T(DPoint p)
        {
            return new Point(CADConst.ToInt(p.X), CADConst.ToInt(p.Y));
        }

        #endregion //end of drawers

        #endregion // end of public methods
    }
}
