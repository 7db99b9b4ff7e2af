/*
 * Tests editing the way a host program drives it, by feeding synthetic mouse events into a hosted
 * CADPictureBox whose EntitiesCreator turns clicks into lines, polylines, ellipses, text and
 * hatches. Every test gets a fresh form, box, drawing and creator from the constructor, and
 * Dispose tears them down. Drawing coordinates become pixels through S, and results are checked
 * against the clicked points to within a pixel. The remaining tests call CADImage directly for
 * picking, grip dragging, moving, deleting, the undo/redo stack, the shared entity buffer,
 * snapping, grid rounding and ortho, sometimes rendering with Paint to check pixels.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CADImport;
using CADImport.FaceModule;
using CADImport.Professional;
using Xunit;

namespace CADImport.Tests
{
    // Editing as a host program does it: a form with the library's picture box, whose mouse events
    // drive EntitiesCreator, and the CADImage calls for selecting, moving, deleting, undo/redo,
    // copy/paste, markers, snapping, grid and ortho. The drawing (0..100 both ways) fills 400x400 px.
    public class EditingTests : IDisposable
    {
        /// <summary>
        /// Subclass that exposes the box's protected mouse handlers so tests can raise events
        /// without a real pointer.
        /// </summary>
        class HostBox : CADPictureBox
        {
            /// <summary>
            /// Image and Rect are read by every mouse move, so they are set in the constructor
            /// before the form is shown.
            /// </summary>
            public CADImage Image;
            public RectangleF Rect;

            // As a host's mouse-move handler: the snap trace first, then the creator's handler.
            protected override void OnMouseMove(MouseEventArgs e)
            {
                Image.DrawSnapTrace(e.X, e.Y, this, Rect);
                base.OnMouseMove(e);
            }

            /// <summary>
            /// Down and Up report one click of the given button at the pixel; Up with the right
            /// button is what ends a polyline.
            /// </summary>
            public void Down(Point p, MouseButtons b) { OnMouseDown(new MouseEventArgs(b, 1, p.X, p.Y, 0)); }
            public void Up(Point p, MouseButtons b) { OnMouseUp(new MouseEventArgs(b, 1, p.X, p.Y, 0)); }
            /// <summary>
            /// The new keyword hides the inherited Move member; a move carries no button and zero
            /// clicks.
            /// </summary>
            public new void Move(Point p) { OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0)); }
            /// <summary>
            /// Moving first makes the snap trace run at the click point before the press, as a real
            /// pointer would.
            /// </summary>
            public new void Click(Point p) { Move(p); Down(p, MouseButtons.Left); Up(p, MouseButtons.Left); }
        }

        readonly Form form = new Form();
        readonly HostBox box = new HostBox();
        readonly CADImage img = CoreTests.NewDrawing();
        /// <summary>
        /// Same 400x400 as the client area; Paint and GetRealPoint both map through it.
        /// </summary>
        readonly RectangleF rect = new RectangleF(0, 0, 400, 400);
        readonly EntitiesCreator creator;

        public EditingTests()
        {
            form.ClientSize = new Size(400, 400);
            box.Dock = DockStyle.Fill;
            box.Image = img;
            box.Rect = rect;
            form.Controls.Add(box);
            // Shown and pumped so the box has a handle and its docked size before anything draws
            // or raises events.
            form.Show();
            Application.DoEvents();
            // Selection is switched on here because the tests call Select and MultipleSelect
            // directly.
            img.SelectionMode = SelectionEntityMode.Enabled;
            // One draw into the rect happens before any screen point is mapped or clicked.
            Paint().Dispose();
            // One creator for the host; each tool button enables it for its entity type.
            creator = new EntitiesCreator(box, Color.Red);
            creator.Image = img;
            creator.ColorEntity = Color.Red;
            // Each click's pixel is turned into a drawing point through the same rect; the useGrid
            // flag is ignored here.
            creator.GetRealPointEvent += (x, y, useGrid) => CADConst.GetRealPoint(x, y, img, rect);
        }

        public void Dispose()
        {
            // The creator goes first, while the box it was built on still exists; disposing the
            // form disposes the box.
            creator.Dispose();
            form.Dispose();
        }

        // Draws the image as the host's paint handler would (this is where the grid is taken from the box).
        Bitmap Paint()
        {
            // Same size as rect, so a pixel read from the bitmap lines up with S.
            Bitmap bmp = new Bitmap(400, 400);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                img.Draw(g, rect, box);
            }
            return bmp;
        }

        /// <summary>
        /// Maps a drawing point to the whole pixel the image draws it at.
        /// </summary>
        Point S(double x, double y) { return img.GetPoint(new DPoint(x, y, 0)); }

        // Within a pixel (0.3125 drawing units): screen points are whole pixels.
        static void Near(double x, double y, DPoint p)
        {
            // 0.32 is just over one pixel's width in drawing units, so a click rounded to a pixel
            // still passes.
            Assert.InRange(p.X, x - 0.32, x + 0.32);
            Assert.InRange(p.Y, y - 0.32, y + 0.32);
        }

        /// <summary>
        /// Entities keep their insertion order, so this returns the most recently added entity of
        /// type T.
        /// </summary>
        T Last<T>() where T : CADEntity { return img.CurrentLayout.Entities.OfType<T>().Last(); }

        bool InDrawing(CADEntity ent) { return img.CurrentLayout.Entities.Contains(ent); }

        /// <summary>
        /// Two clicks make one line from (10,10) to (60,10); snap is left as the caller set it.
        /// </summary>
        CADLine NewLine()
        {
            creator.EnableCreator(CreatorType.Line);
            box.Click(S(10, 10));
            box.Click(S(60, 10));
            return Last<CADLine>();
        }

        [Fact]
        public void CreatorPutsLinePolylineCircleTextAndHatchAtTheClickedPoints()
        {
            // Without snap the creator asks the host for the drawing point of each click.
            img.EnableSnap = false;
            CADLine line = NewLine();
            Near(10, 10, line.Point);
            Near(60, 10, line.Point1);

            CADPolyLine poly = NewPolyline();
            Assert.False(creator.Enabled);
            // Ordering by X+Y fixes the order: (10,30) gives 40, (40,30) gives 70, (40,60) gives
            // 100.
            DPoint[] v = poly.Entities.Cast<CADVertex>().Select(x => x.Point).OrderBy(p => p.X + p.Y).ToArray();
            Assert.Equal(3, v.Length);
            Near(10, 30, v[0]);
            Near(40, 30, v[1]);
            Near(40, 60, v[2]);

            // Two clicks span the bounding box: (60,50) and (80,30) give centre (70,40), a 10-unit
            // radius and a ratio near 1.
            creator.EnableCreator(CreatorType.Ellipse);
            box.Click(S(60, 50));
            box.Click(S(80, 30));
            CADEllipse circle = Last<CADEllipse>();
            Near(70, 40, circle.Point);
            Assert.InRange(Math.Abs(circle.RadPt.X), 9.68, 10.32);
            Assert.InRange(Math.Abs(circle.Ratio), 0.95, 1.05);

            creator.EnableCreator(CreatorType.Text);
            creator.OptionsForm.TextEntText = "AB";
            creator.TextHeight = 6;
            // The text comes from the options dialog: the user presses OK.
            using (Timer ok = new Timer())
            {
                ok.Interval = 20;
                // The timer ticks on the UI thread while the modal options dialog runs, and
                // setting DialogResult closes it.
                ok.Tick += (s, e) => { if (creator.OptionsForm.Visible) creator.OptionsForm.DialogResult = DialogResult.OK; };
                ok.Start();
                box.Click(S(20, 80));
            }
            CADText text = Last<CADText>();
            Assert.Equal("AB", text.Text);
            // The stored insertion point sits 1.2 left of and 5 below the click for height 6.
            Near(20 - 1.2, 80 - 5, text.Point);

            // The hatch fills the selected entities' outline.
            img.MultipleSelect(new DRect(55, 55, 85, 25), true, true);
            Assert.Same(circle, Assert.Single(img.SelectedEntities));
            creator.EnableCreator(CreatorType.Hatch);
            creator.SolidHatch = true;
            box.Click(S(5, 95));
            CADCurvePolygon hatch = Last<CADCurvePolygon>();
            Assert.Single(hatch.BoundaryData);
            Assert.Same(hatch, Assert.Single(img.SelectedEntities));

            // Line, polyline, circle, text and hatch.
            Assert.Equal(5, img.CurrentLayout.Entities.Count);
            using (Bitmap bmp = Paint())
            {
                Point mid = S(70, 40);
                // The circle's centre is inside the solid red hatch, so it paints red.
                Assert.True(CoreTests.Red(bmp.GetPixel(mid.X, mid.Y)));
                Point onLine = S(35, 10), onPoly = S(40, 45);
                // A 5x5 patch around a point on each segment must show some red.
                Assert.True(CoreTests.Count(bmp.Clone(new Rectangle(onLine.X - 2, onLine.Y - 2, 5, 5), bmp.PixelFormat), CoreTests.Red) > 0);
                Assert.True(CoreTests.Count(bmp.Clone(new Rectangle(onPoly.X - 2, onPoly.Y - 2, 5, 5), bmp.PixelFormat), CoreTests.Red) > 0);
            }
        }

        /// <summary>
        /// Three clicks place the vertices and the right-button release finishes the polyline; snap
        /// is off so clicks land exactly.
        /// </summary>
        CADPolyLine NewPolyline()
        {
            img.EnableSnap = false;
            creator.EnableCreator(CreatorType.Polyline);
            foreach (Point p in new[] { S(10, 30), S(40, 30), S(40, 60) })
                box.Click(p);
            box.Up(S(40, 60), MouseButtons.Right);
            return Last<CADPolyLine>();
        }

        [Fact]
        public void PolylineIsPickedNearItsSegmentsOnly()
        {
            CADPolyLine poly = NewPolyline();
            // Inside its box, 15 units from either segment: nothing; beside a segment: the polyline.
            Assert.False(img.Select(S(25, 45).X, S(25, 45).Y));
            Assert.Empty(img.SelectedEntities);
            // Two pixels below the lower segment still picks it.
            Assert.True(img.Select(S(25, 30).X, S(25, 30).Y + 2));
            Assert.Same(poly, Assert.Single(img.SelectedEntities));
        }

        [Fact]
        public void DraggingAPolylineGripMovesThatVertexOnly()
        {
            CADPolyLine poly = NewPolyline();
            // The first click selects the polyline; the second, on a vertex, makes that vertex's
            // grip the current marker.
            Assert.True(img.Select(S(25, 30).X, S(25, 30).Y));
            Assert.True(img.Select(S(40, 30).X, S(40, 30).Y));
            Assert.Same(poly, img.CurrentMarker.Entity);
            img.DrawChangeEntity(0, 0, box);
            // The offset is in drawing units: the grip at (40,30) goes to (50,10).
            img.SetNewEntityMarkerPos(10, -20, 0);

            // Sorted by Y, giving 10, 30 and 60 before and after the edit.
            Func<CADPolyLine, DPoint[]> vertices = p => p.Entities.Cast<CADVertex>().Select(v => v.Point).OrderBy(v => v.Y).ToArray();
            DPoint[] moved = vertices(poly);
            Near(50, 10, moved[0]);
            Near(10, 30, moved[1]);
            Near(40, 60, moved[2]);
            // The DXF written after the edit holds the moved vertex.
            string file = CoreTests.TempFile("edited.dxf");
            new CADImport.Export.DirectCADtoDXF.CADtoDXF(img).SaveToFile(file);
            form.Dispose(); // read with no form open, so no evaluation notice waits for an answer
            CADImage read = CADImage.CreateImageByExtension(file);
            read.LoadFromFile(file);
            // The vertices read back are sorted the same way, so index i compares the same vertex.
            DPoint[] written = vertices(read.CurrentLayout.Entities.OfType<CADPolyLine>().Single());
            for (int i = 0; i < 3; i++)
                Near(moved[i].X, moved[i].Y, written[i]);
        }

        [Fact]
        public void SelectMoveDeleteAndUndoRedoBringEachStateBack()
        {
            CADLine line = NewLine();
            // Spanning y 50..70, the circle stays outside both the click at (35,10) and the select
            // rectangle below y 20.
            CADCircle other = new CADCircle();
            other.Point = new DPoint(50, 60, 0);
            other.Radius = 10;
            CoreTests.Add(img, other);

            Assert.True(img.Select(S(35, 10).X, S(35, 10).Y + 2));
            Assert.Same(line, Assert.Single(img.SelectedEntities));
            // A click on empty space returns false and clears the selection.
            Assert.False(img.Select(S(35, 30).X, S(35, 30).Y));
            Assert.Empty(img.SelectedEntities);
            img.MultipleSelect(new DRect(0, 20, 70, 0), true, true);
            Assert.Same(line, Assert.Single(img.SelectedEntities));

            using (Graphics g = box.CreateGraphics())
                img.ChangePositionSelectedEntities(5, 20, 0, g, true);
            Near(15, 30, line.Point);
            Near(65, 30, line.Point1);
            Assert.True(img.RemoveEntity());
            Assert.False(InDrawing(line));
            Assert.True(InDrawing(other));

            // Undo unwinds delete, move and the creator's add, most recent first; Redo replays
            // them in the original order.
            img.Undo();
            Assert.True(InDrawing(line));
            img.Undo();
            Near(10, 10, line.Point);
            img.Undo();
            Assert.False(InDrawing(line));
            img.Redo();
            Assert.True(InDrawing(line));
            img.Redo();
            Near(15, 30, line.Point);
            Near(65, 30, line.Point1);
            img.Redo();
            Assert.False(InDrawing(line));
        }

        [Fact]
        public void InTrialCopyCutAndPasteWorkThroughTheSharedBuffer()
        {
            // Unregistered (trial), the licence gate lets editing and the clipboard calls run.
            CADLine line = NewLine();
            img.MultipleSelect(new DRect(0, 20, 70, 0), true, true);
            Assert.Equal(1, img.CopyEntities());
            // The paste empties the buffer after a copy, and the copy lands at the source's
            // coordinates and becomes the selection.
            Assert.Equal(1, img.PasteEntities());
            Assert.Empty(CADImage.EntityBuffer);
            CADLine copy = Last<CADLine>();
            Assert.NotSame(line, copy);
            Assert.Same(copy, Assert.Single(img.SelectedEntities));
            Near(10, 10, copy.Point);
            Near(60, 10, copy.Point1);

            // A cut leaves its entity in the buffer, so it can be pasted again.
            Assert.Equal(1, img.CutEntities());
            Assert.False(InDrawing(copy));
            Assert.Single(CADImage.EntityBuffer);
            Assert.Equal(1, img.PasteEntities());
            Assert.Equal(2, img.CurrentLayout.Entities.OfType<CADLine>().Count());
            // Undo takes back only the last paste, leaving the original line.
            img.Undo();
            Assert.Single(img.CurrentLayout.Entities.OfType<CADLine>());

            // A solid upright in the XZ plane (normal -Y) has its corners mapped from its own frame
            // once: its copy and a move keep their height.
            CADSolid solid = new CADSolid();
            solid.Extrusion = new DPoint(0, -1, 0);
            solid.Point = new DPoint(80, 0, 0);
            solid.Point1 = new DPoint(90, 0, 0);
            solid.Point2 = new DPoint(80, 5, 0);
            solid.Point3 = new DPoint(90, 5, 0);
            CoreTests.Add(img, solid);
            // With extrusion (0,-1,0) the own-frame Y of 5 comes out as world Z once the solid is
            // added.
            Assert.Equal(5, solid.Point3.Z, 6);
            // The rectangle spans y -5..5 around the solid's corners, whose world Y is 0.
            img.MultipleSelect(new DRect(75, 5, 95, -5), true, true);
            Assert.Equal(1, img.CopyEntities());
            Assert.Equal(1, img.PasteEntities());
            CADSolid pasted = Last<CADSolid>();
            Assert.NotSame(solid, pasted);
            Assert.Equal(5, pasted.Point3.Z, 6);
            using (Graphics g = box.CreateGraphics())
                img.ChangePositionSelectedEntities(-5, 20, 0, g, true);
            Near(85, 20, pasted.Point3);
            Assert.Equal(5, pasted.Point3.Z, 6);

            // A pasted point with a thickness draws, and so does what follows it.
            CADPoint point = new CADPoint();
            point.Point = new DPoint(20, 80, 0);
            point.ZThick = 5;
            CoreTests.Add(img, point);
            img.MultipleSelect(new DRect(15, 85, 25, 75), true, true);
            Assert.Equal(1, img.CopyEntities());
            Assert.Equal(1, img.PasteEntities());
            Assert.Equal(2, img.CurrentLayout.Entities.OfType<CADPoint>().Count());
            // Added after the pasted point, the blue circle only shows in the render if drawing
            // went on past that point.
            CADCircle circle = new CADCircle();
            circle.Point = new DPoint(50, 60, 0);
            circle.Radius = 10;
            circle.Color = Color.Blue;
            CoreTests.Add(img, circle);
            using (Bitmap bmp = Paint())
                Assert.True(CoreTests.Count(bmp, CoreTests.Blue) > 50);
        }

        [Fact]
        public void CutEntitiesRemovesThePassedEntitiesAndKeepsTheSelection()
        {
            CADLine selected = NewLine();
            creator.EnableCreator(CreatorType.Line);
            box.Click(S(10, 40));
            box.Click(S(60, 40));
            CADLine other = Last<CADLine>();
            img.MultipleSelect(new DRect(0, 20, 70, 0), true, true);
            Assert.Same(selected, Assert.Single(img.SelectedEntities));
            CADEntityCollection cut = new CADEntityCollection();
            cut.Add(other);
            // Given a collection, only its entities are cut; the current selection is not.
            Assert.Equal(1, img.CutEntities(cut));
            Assert.False(InDrawing(other));
            Assert.True(InDrawing(selected));
        }

        [Fact]
        public void SnapFindsTheEndpointAndGridAndOrthoRoundAsSet()
        {
            CADLine line = NewLine();
            Point end = S(60, 10);
            // Three pixels right and two up from the endpoint falls within snap reach of it.
            img.DrawSnapTrace(end.X + 3, end.Y - 2, box, rect);
            Assert.True(img.IsSnapObject);
            Assert.Equal(line.Point1.X, img.SnapRealPoint.X, 9);
            Assert.Equal(line.Point1.Y, img.SnapRealPoint.Y, 9);
            // The snapped screen point is exactly the endpoint's pixel, not the cursor's.
            Assert.Equal(S(line.Point1.X, line.Point1.Y), img.SnapScreenPoint);
            // A new line clicked near the end starts exactly there.
            creator.EnableCreator(CreatorType.Line);
            box.Click(new Point(end.X + 3, end.Y - 2));
            box.Click(S(60, 40));
            // Exact equality: the snapped start is the endpoint itself, not a rounded pixel.
            Assert.Equal(line.Point1, Last<CADLine>().Point);

            // A marker dragged under ortho keeps to the axis the drag is nearer to.
            box.Ortho = true;
            Assert.True(img.Select(S(35, 10).X, S(35, 10).Y));
            Assert.True(img.Select(end.X, end.Y));
            Assert.Same(line, img.CurrentMarker.Entity);
            img.DrawChangeEntity(0, 0, box);
            DPoint e = line.Point1;
            // A drag of (3,20) is nearer the Y axis, so X is dropped; the next, (20,3), adds 20 to
            // X from where the first left it.
            img.SetNewEntityMarkerPos(3, 20, 0);
            Assert.Equal(new DPoint(e.X, e.Y + 20, 0), line.Point1);
            img.SetNewEntityMarkerPos(20, 3, 0);
            Assert.Equal(new DPoint(e.X + 20, e.Y + 20, 0), line.Point1);
            // Undo takes back only the last marker move.
            img.Undo();
            Assert.Equal(new DPoint(e.X, e.Y + 20, 0), line.Point1);

            box.Grid.IsActive = true;
            box.Grid.StepX = 10;
            box.Grid.StepY = 5;
            // The grid settings reach the image through this draw.
            Paint().Dispose();
            Point p = S(23, 38);
            int x = p.X, y = p.Y;
            // With steps 10 and 5, (23,38) rounds to (20,40); the drawing-point overload takes
            // (26,36) to (30,35).
            img.CorrectByGrid(ref x, ref y);
            Assert.Equal(S(20, 40), new Point(x, y));
            DPoint real = new DPoint(26, 36, 0);
            img.CorrectByGrid(ref real);
            Assert.Equal(30, real.X, 9);
            Assert.Equal(35, real.Y, 9);

            // From (21,21) the drag is rounded to whole steps, then held to its main axis.
            Point old = S(21, 21);
            Point pt = S(48, 24);
            // The drag of (27,3) rounds to (30,5); X is larger, so Y stays at the old pixel and X
            // lands near 51.
            img.CorrectByGridAndOrtho(ref pt, old.X, old.Y, true);
            Assert.Equal(old.Y, pt.Y);
            Assert.InRange(pt.X, S(51, 21).X - 1, S(51, 21).X + 1);
            pt = S(23, 60);
            // A drag of (2,39) rounds to (0,40) on the 5-unit Y step; Y is larger, so X stays and
            // Y lands near 61.
            img.CorrectByGridAndOrtho(ref pt, old.X, old.Y, true);
            Assert.Equal(old.X, pt.X);
            Assert.InRange(pt.Y, S(21, 61).Y - 1, S(21, 61).Y + 1);
        }
    }
}
