/*
 * Turns mouse input on a host control into new drawing entities and adds them to a linked
 * CADImage. The constructor hooks the control's mouse and focus events, and EnableCreator arms one
 * creator type. Left-button presses go through BeginEntity, and mouse moves update a rubber-band
 * preview drawn with XOR lines. A second click or a mouse release finishes most shapes. Screen
 * points collect in FPoints, with snapped real coordinates in FRealPoints; GetRealPoints turns
 * them into drawing coordinates, converting through the GetRealPointEvent handler when no stored
 * real points fit. The Add* methods build an entity, load it through the image's Converter and
 * hand it to AddToCADImage, and Disable clears the state and raises EndEntityDraw(false).
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using CADImport;
using CADImport.FaceModule;
using CADImport.CADImportForms;
using BSplines;

namespace CADImport.Professional
{
    /// <summary>
    /// Holds one creation session at a time: the creator type, whether it is armed (FEnabled),
    /// whether a shape is in progress (FCreating) and the clicked points. A session ends through
    /// RemoveCreators and Disable.
    /// </summary>
    public class EntitiesCreator
    {
        /// <summary>
        /// Control whose mouse and focus events drive creation. It is also the surface for XOR
        /// previews and invalidation, so most methods assume it is not null.
        /// </summary>
        private Control FParent;

        /// <summary>
        /// Set from GetOrto on each button press and true only when the parent is a CADPictureBox
        /// with Ortho on. While it is true, the snap branches in the point helpers are skipped,
        /// CheckOrto and AddPoly apply orthogonal correction, and GetRealPoints always converts
        /// screen points.
        /// </summary>
        private bool FUsingSnap;
        /// <summary>
        /// True between the first press of a shape and its completion; mouse moves are ignored
        /// while it is false.
        /// </summary>
        private bool FCreating;
        /// <summary>
        /// Screen points of the shape in progress. Two-click shapes keep the fixed corner at index
        /// 0 and the point following the cursor at index 1. The list is null when no shape is being
        /// collected.
        /// </summary>
        private ArrayList FPoints;
        /// <summary>
        /// Real coordinates matching FPoints. They are filled only on the snap path of the point
        /// helpers, so outside snap mode this list stays shorter than FPoints and GetRealPoints
        /// falls back to converting screen points.
        /// </summary>
        private ArrayList FRealPoints;
        /// <summary>
        /// Armed state, set by EnableCreator and cleared by Disable. Every mouse handler returns at
        /// once while it is false.
        /// </summary>
        private bool FEnabled;
        private CreatorType FType;

        /// <summary>
        /// The handler delegates are kept in fields so Dispose can detach the same instances the
        /// constructor attached.
        /// </summary>
        private MouseEventHandler m_MouseDown;
        private MouseEventHandler m_MouseUp;
        private MouseEventHandler m_MouseDrag;
        private System.EventHandler m_LostFocus;
        /// <summary>
        /// Set to false when a polyline starts in AddPoly and back to true after AddPolyLine builds
        /// an entity.
        /// </summary>
        private bool FEndPoly = true;
        private CADImage FImage;
        /// <summary>
        /// The options dialog is the backing store for colour, text and hatch settings. The public
        /// properties read and write through it, so assigning OptionsForm swaps all of those values
        /// at once.
        /// </summary>
        private EditorOptions FOptionsForm = new EditorOptions();
        /// <summary>
        /// When false, AddMText skips the dialog and builds the text from whatever MText entries
        /// the options form already holds.
        /// </summary>
        private bool FShowOptionsForm = true;
        private CreateNewObjectEventHandler m_CreateNewCADImage;
        private ChangeOptionsEventHandler m_EndEntityDraw;

        /// <summary>
        /// Occurs when the new <see cref="CADImage"/> has been created.
        /// </summary>
        public event CreateNewObjectEventHandler CreateNewCADImageEvent
        {
            // The explicit accessors keep handlers in a private delegate field, so the On* methods
            // can test it for null before invoking.
            add
            {
                this.m_CreateNewCADImage = (CreateNewObjectEventHandler)Delegate.Combine(this.m_CreateNewCADImage, value);
            }
            remove
            {
                this.m_CreateNewCADImage = (CreateNewObjectEventHandler)Delegate.Remove(this.m_CreateNewCADImage, value);
            }
        }

        /// <summary>
        /// Occurs when the user finishes drawing new entity.
        /// </summary>
        public event ChangeOptionsEventHandler EndEntityDraw
        {
            add
            {
                this.m_EndEntityDraw = (ChangeOptionsEventHandler)Delegate.Combine(this.m_EndEntityDraw, value);
            }
            remove
            {
                this.m_EndEntityDraw = (ChangeOptionsEventHandler)Delegate.Remove(this.m_EndEntityDraw, value);
            }
        }

        /// <summary>
        /// Handler that maps screen pixels to drawing coordinates. GetRealPoints and AddImage
        /// depend on it whenever stored real points cannot be used.
        /// </summary>
        private GetRealPointEvent m_GetRealPoint;
        /// <summary>
        /// Occurs when the real coordinates of the point are needed.
        /// </summary>
        public event GetRealPointEvent GetRealPointEvent
        {
            add
            {
                this.m_GetRealPoint = (GetRealPointEvent)Delegate.Combine(this.m_GetRealPoint, value);
            }
            remove
            {
                this.m_GetRealPoint = (GetRealPointEvent)Delegate.Remove(this.m_GetRealPoint, value);
            }
        }

        /// <summary>
        /// This function is used for raising the <see cref="GetRealPointEvent"/> event.
        /// </summary>
        /// <param name="x">A x real coordinate of the point.</param>
        /// <param name="y">A y real coordinate of the point.</param>
        /// <returns></returns>
        public CADImport.DPoint OnGetRealPoint(int x, int y)
        {
            // With no subscriber the result is DPoint.Empty, so entities built without a handler
            // receive that value as their coordinates.
            if (m_GetRealPoint != null)
            {
                return m_GetRealPoint(x, y,false);
            }
            else
            {
                return DPoint.Empty;
            }
        }

        /// <summary>
        /// This function is used for raising the <see cref="EntitiesCreator.CreateNewCADImageEvent"/> event.
        /// </summary>
        public void OnCreateNewCADImage()
        {
            // The Add* methods call this when Image or its Converter is missing and then use
            // FImage.Converter directly, so Image must hold a Converter once the handlers return.
            if (m_CreateNewCADImage != null)
            {
                m_CreateNewCADImage();
            }
        }

        /// <summary>
        /// Gets or sets value which specify True if the hatch should be solid (filled) and False otherwise.
        /// </summary>
        /// <remarks>
        /// The filled hatch can significantly reduce the performance of AutoCAD editor when it frequently (e.g. after each mouse up event) rebuilds the view.
        /// Thus the user should use the hatch in this case only if it is absolutely necessary.
        /// </remarks>
        public bool SolidHatch
        {
            get
            {
                // The value is read from the options dialog rather than a field, so it is whatever
                // the dialog last held. BeginEntity passes it to AddHatch when a Hatch press
                // arrives.
                return FOptionsForm.SolidHatch;
            }
            set
            {
                FOptionsForm.SolidHatch = value;
            }
        }

        /// <summary>
        /// Gets or sets the value which indicate the hatch name which is used when the hatch is not solid.
        /// </summary>
        public string HatchName
        {
            get 
            { 
                return FOptionsForm.HatchName; 
            }
            set 
            {
                FOptionsForm.HatchName = value; 
                return;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Color"/> of the new entity.
        /// </summary>
        public Color ColorEntity
        {
            get
            {
                return FOptionsForm.ColorEntity;
            }
            set
            {
                FOptionsForm.ColorEntity = value;
            }
        }

        /// <summary>
        /// Gets or sets the text height.
        /// </summary>
        public float TextHeight
        {
            get
            {
                return FOptionsForm.TextHeight;
            }
            set
            {
                FOptionsForm.TextHeight = value;
            }
        }

        /// <summary>
        /// Gets and sets the text rotation.
        /// </summary>
        public float TextRotation
        {
            get
            {
                return FOptionsForm.TextRotation;
            }
            set
            {
                FOptionsForm.TextRotation = value;
            }
        }

        /// <summary>
        /// Gets or sets the value which specifies True if the options form (the <see cref="EditorOptions"/>) should be used for ediring the new text.
        /// </summary>
        public bool ShowOptionsForm
        {
            get
            {
                return FShowOptionsForm;
            }
            set
            {
                FShowOptionsForm = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="EditorOptions"/> class.
        /// </summary>
        /// <remarks>
        /// The <see cref="EditorOptions"/> is user's control which is using for editing the new text entity (<see cref="AutoCADControl.CADEdit"/>) and the new <see cref="CADImage.Hatch(bool)"/>.
        /// </remarks>
        public EditorOptions OptionsForm
        {
            get
            {
                return FOptionsForm;
            }
            set
            {
                FOptionsForm = value;
            }
        }

        /// <summary>
        /// This function is used for raising the <see cref="EndEntityDraw"/> event.
        /// </summary>
        /// <param name="val"></param>
        public void OnEndEntityDraw(bool val)
        {
            // Disable raises this with false when an armed session stops.
            if (m_EndEntityDraw != null)
            {
                m_EndEntityDraw(val);
            }
        }

        /// <summary>
        /// Appends one point. With snapping enabled on the image and ortho mode off, the cursor
        /// coordinates are ignored: the image's current snap point supplies both the real and the
        /// screen point. The exception is the very first point on a gridded image, whose screen
        /// point is recomputed from the snap real point with GetPoint. Otherwise the coordinates
        /// are moved onto the grid when one exists, and only the screen point is stored.
        /// </summary>
        private void AddToPoints(int a, int b)
        {
            // Both lists are created together, so FRealPoints exists whenever FPoints does.
            if (FPoints == null)
            {
                FPoints = new ArrayList();
                FRealPoints = new ArrayList();
            }
            if (FImage != null)
            {
                if (FImage.EnableSnap && !FUsingSnap)
                {
                    FRealPoints.Add(FImage.SnapRealPoint);
                    if (FImage.LWGrid != null && FPoints.Count == 0)
                    {
                        FPoints.Add(FImage.GetPoint(FImage.SnapRealPoint));
                        return;
                    }
                    FPoints.Add(FImage.SnapScreenPoint);
                    return;
                }
                if (FImage.LWGrid != null)
                {
                    FImage.CorrectByGrid(ref a, ref b);
                }
            }
            FPoints.Add(new Point(a, b));
        }

        /// <summary>
        /// Replaces point i, choosing the source the same way AddToPoints does: the snap point when
        /// snapping applies, otherwise the grid-corrected cursor. The real point is overwritten
        /// only when FRealPoints already has an entry at i, because outside snap mode that list can
        /// be shorter.
        /// </summary>
        private void ChangePoints(int i, int a, int b)
        {
            if (FImage != null)
            {
                if (FImage.EnableSnap && !FUsingSnap)
                {
                    FPoints[i] = FImage.SnapScreenPoint;
                    if (i < FRealPoints.Count) FRealPoints[i] = FImage.SnapRealPoint;
                    return;
                }
                if (FImage.LWGrid != null)
                {
                    FImage.CorrectByGrid(ref a, ref b);
                }
            }
            FPoints[i] = new Point(a, b);
        }

        /// <summary>
        /// Inserting variant used by AddPoly. Unlike the appending overload it has no first-point
        /// grid case. On the snap path it inserts into both lists at the same index, which keeps
        /// them aligned.
        /// </summary>
        private void AddToPoints(int i, int a, int b)
        {
            if (FImage != null)
            {
                if (FImage.EnableSnap && !FUsingSnap)
                {
                    FPoints.Insert(i, FImage.SnapScreenPoint);
                    FRealPoints.Insert(i, FImage.SnapRealPoint);
                    return;
                }
                if (FImage.LWGrid != null)
                {
                    FImage.CorrectByGrid(ref a, ref b);
                }
            }
            FPoints.Insert(i, new Point(a, b));
        }

        /// <summary>
        /// Routes a Point through the snap and grid rules of AddToPoints(int, int).
        /// </summary>
        private void AppendPoint(Point a)
        {
            AddToPoints(a.X, a.Y);
        }

        /// <summary>
        /// Gets or sets the value which indicates the <see cref="CADImage"/> instance linked with this <see cref="EntitiesCreator"/>.
        /// </summary>
        public CADImage Image
        {
            get
            {
                return FImage;
            }
            set
            {
                // Image is assigned from outside; the Add* methods raise CreateNewCADImageEvent
                // when it is null.
                FImage = value;
            }
        }

        /// <summary>
        /// Gets or sets the value which indicates True if the polyline(s) (<see cref="CADPolyLine"/>) should be closed.
        /// </summary>
        public bool EndPoly
        {
            get
            {
                return FEndPoly;
            }
            set
            {
                FEndPoly = value;
            }
        }

        /// <summary>
        /// Gets or sets the screen coordinates collection (<see cref="Point"/>) of the new entity.
        /// </summary>
        public ArrayList Points
        {
            get
            {
                return FPoints;
            }
            set
            {
                FPoints = value;
            }
        }

        /// <summary>
        /// Gets or sets the real coordinates collection (<see cref="DPoint"/>) of the new entity.
        /// </summary>
        public ArrayList RealPoints
        {
            get
            {
                return FRealPoints;
            }
            set
            {
                FRealPoints = value;
            }
        }

        /// <summary>
        /// Gets or sets the value which indicates the <see cref="CreatorType"/> of the new entity.
        /// </summary>
        public CreatorType Type
        {
            get
            {
                return FType;
            }
            set
            {
                FType = value;
            }
        }

        /// <summary>
        /// Gets the Enabled value.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return FEnabled;
            }
        }

        /// <summary>
        /// Creates a new object of the <see cref="EntitiesCreator"/>.
        /// </summary>
        /// <param name="aParent"></param>
        /// <param name="aColor"></param>
        public EntitiesCreator(Control aParent, Color aColor)
        {
            // Creation stays disarmed until EnableCreator is called. The handlers below are
            // attached immediately and stay attached until Dispose.
            FParent = aParent;
            FEnabled = false;

            m_MouseDown = new MouseEventHandler(StartEntity);
            m_MouseUp = new MouseEventHandler(CreatorMouseUp);
            m_MouseDrag = new MouseEventHandler(CreatorMouseMove);
            m_LostFocus = new System.EventHandler(CreatorLostFocus);

            FParent.MouseDown += m_MouseDown;
            FParent.MouseUp += m_MouseUp;
            FParent.MouseMove += m_MouseDrag;
            FParent.LostFocus += m_LostFocus;
            FEndPoly = true;
        }

        /// <summary>
        /// Ortho mode is read from the parent only when it is a CADPictureBox; any other control
        /// yields false.
        /// </summary>
        private bool GetOrto()
        {
            bool a = false;
            a = FParent is CADPictureBox;
            if (a)
            {
                a = (FParent as CADPictureBox).Ortho;
            }
            return a;
        }

        #region Inner Entity Creator

        /// <summary>
        /// This function enables the creation of the new entity.
        /// </summary>
        /// <param name="entityType">The <see cref="CreatorType"/> of the new entity.</param>
        public void EnableCreator(CreatorType entityType)
        {
            // A blocked operation or a missing parent leaves the current type and state untouched.
            if (CADImage.IsOperationBlocked()) return;
            if (FParent == null)
            {
                return;
            }
            FType = entityType;
            FEnabled = true;
            FCreating = false;
        }
        /// <summary>
        /// Just is the shadow function for the <see cref="Control.Invalidate()"/>.
        /// </summary>
        private void RefreshControl()
        {
            FParent.Invalidate();
        }

        /// <summary>
        /// Draw the new enitity to the screen using the <see cref="PenXorDrawing"/> function which can be used for drawing XOR lines.
        /// </summary>
        public void DrawNewEntityCreator()
        {
            // There is nothing to preview until the creator is armed and holds at least an anchor
            // and a moving point.
            if (FPoints == null || !FEnabled)
            {
                return;
            }
            if (FPoints.Count < 2)
            {
                return;
            }
            Point p1 = (Point)FPoints[0];
            Point p2 = (Point)FPoints[1];
            Rectangle rc;
            // Every branch uses XOR drawing, so drawing the same points twice erases the preview.
            // CreatorMouseMove relies on this by drawing before and after moving index 1. Ellipses
            // preview as their bounding rectangle, and types not listed draw nothing.
            switch (FType)
            {
                case CreatorType.Solid:
                case CreatorType.Line:
                    PenXorDrawing.DrawXORLine(p1.X, p1.Y, p2.X, p2.Y, FParent, true);
                    break;
                case CreatorType.Ellipse:
                    rc = CADConst.SetNewRect(p1, p2);
                    PenXorDrawing.DrawXORRectangle(rc.Left, rc.Top, rc.Right, rc.Bottom, false, true, FParent, false);
                    break;
                case CreatorType.Image:
                case CreatorType.Rectangle:
                    rc = CADConst.SetNewRect(p1, p2);
                    PenXorDrawing.DrawXORRectangle(rc.Left, rc.Top, rc.Right, rc.Bottom, false, true, FParent, false);
                    break;
                case CreatorType.Polyline:
                case CreatorType.Pen:
                case CreatorType.Cloud:
                    PenXorDrawing.DrawXORLine(p1.X, p1.Y, p2.X, p2.Y, FParent, true);
                    break;
            }
        }

        private void CreatorLostFocus(object Sender, System.EventArgs e)
        {
            // Focus moving to a CreatorHostForm keeps the session alive, and any other active form
            // disables it. When no form of the application is active, the session is kept. The
            // control is repainted in every case.
            if (Form.ActiveForm != null)
            {
                if (Form.ActiveForm.GetType() != typeof(CreatorHostForm))
                {
                    Disable();
                }
            }
            RefreshControl();
        }

        /// <summary>
        /// Stops the creation of the new entity and clears the collected points.
        /// </summary>
        public void Disable()
        {
            // Only an armed creator reacts, so repeated calls raise EndEntityDraw(false) just once
            // until the creator is enabled again.
            if (FParent == null)
            {
                return;
            }
            if (!FEnabled)
            {
                return;
            }
            FCreating = false;
            FEnabled = false;
            OnEndEntityDraw(false);
            if (FPoints != null)
            {
                FPoints.Clear();
                FRealPoints.Clear();
            }
            FPoints = null;
            FRealPoints = null;
            FCreating = false;
        }

        /// <summary>
        /// Detaches the mouse and focus handlers from the parent control.
        /// </summary>
        public virtual void Dispose()
        {
            // After this the parent's mouse and focus events no longer reach the creator. FParent
            // must still be the control passed to the constructor.
            FParent.MouseDown -= m_MouseDown;
            FParent.MouseUp -= m_MouseUp;
            FParent.MouseMove -= m_MouseDrag;
            FParent.LostFocus -= m_LostFocus;
        }

        /// <summary>
        /// Pen and Cloud record every move as a new point and draw only the newest segment, so the
        /// trace builds up on screen. Other types only move the rubber-band point at index 1.
        /// </summary>
        private void CreatorMouseMove(object sender, MouseEventArgs e)
        {
            if (!FCreating || !FEnabled)
            {
                return;
            }
            switch (FType)
            {
                case CreatorType.Pen :
                case CreatorType.Cloud :
                    AddToPoints(e.X, e.Y);
                    RefreshPoint(FPoints.Count);
                    break;
                default:
                    this.CreatorMouseMove(e.X, e.Y);
                    return;
            }
        }

        /// <summary>
        /// The order is draw, change, draw. The first XOR call erases the old preview and the
        /// second shows the new one; changing index 1 without the first draw would leave the old
        /// line on screen.
        /// </summary>
        private void CreatorMouseMove(int x, int y)
        {
            DrawNewEntityCreator();
            ChangePoints(1, x, y);
            DrawNewEntityCreator();
        }

        /// <summary>
        /// Takes the point count and draws the XOR segment between the last two points; a count of
        /// 5 joins indices 3 and 4. At least two points are needed, and the two copies added on the
        /// press provide them.
        /// </summary>
        private void RefreshPoint(int points)
        {
            Point startPoint = (Point)FPoints[points - 2];
            Point endPoint = (Point)FPoints[points - 1];
            PenXorDrawing.DrawXORLine(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y, FParent, true);
        }

        /// <summary>
        /// Orders the two points so x and y take the smaller coordinates and d1 and d3 the larger
        /// ones, then invalidates a rectangle built from those four values.
        /// </summary>
        private void RefreshPoint(Point p1, Point p2)
        {
            int x ;
            int d1 ;
            int d2 ;
            if (p2.X > p1.X)
            {
                x = p1.X;
                d1 = p2.X;
            }
            else
            {
                x = p2.X;
                d1 = p1.X;
            }
            int y ;
            int d3 ;
            if (p2.Y > p1.Y)
            {
                y = p1.Y;
                d3 = p2.Y;
            }
            else
            {
                y = p2.Y;
                d3 = p1.Y;
            }
            FParent.Invalidate(new Rectangle(x, y, d1, d3));
        }

        /// <summary>
        /// Applies only in ortho mode with both points present, adjusting FPoints[1] against
        /// FPoints[0]. Only the screen point changes. That is enough because GetRealPoints converts
        /// screen points whenever FUsingSnap is true.
        /// </summary>
        private void CheckOrto()
        {
            if (FPoints == null ? true : FPoints.Count < 2)
            {
                return;
            }
            if (!FUsingSnap)
            {
                return;
            }
            Point p1 = (Point)FPoints[0];
            Point p2 = (Point)FPoints[1];
            CADConst.ortoCorrect(ref p2, p1);
            FPoints[1] = p2;
        }

        private void StartEntity(object sender, MouseEventArgs e)
        {
            if (!FEnabled)
            {
                return;
            }
            BeginEntity(e.Button, e.X, e.Y);
        }

        /// <summary>
        /// Begin the new enitity creating at the specified screen position.
        /// </summary>
        /// <param name="bt">A mouse button which was been pressed.</param>
        /// <param name="x">A X screen coordinate.</param>
        /// <param name="y">A Y screen coordinat.</param>
        public void BeginEntity(MouseButtons bt, int x, int y)
        {
            // Only the left button starts or advances a shape; right-button handling lives in
            // CreatorMouseUp.
            if (bt != MouseButtons.Left)
            {
                return;
            }
            // Ortho state is sampled on each press, so toggling Ortho on the parent takes effect
            // at the next click.
            FUsingSnap = GetOrto();
            // Text, MText, Point and Hatch finish on this one press, and Polyline adds a vertex.
            // Two-click types end the shape if a second, different point exists. Otherwise they
            // fall through, with every other type, to start a new anchor.
            switch (FType)
            {
                case CreatorType.Text:
                    AddText(x, y);
                    return;
                case CreatorType.MText:
                    {
                        // MText collects [p, p] here and AddMText appends a third copy; only index
                        // 0 is converted.
                        AddToPoints(new Point(x, y));
                        AddMText(x, y);
                        return;
                    }
                case CreatorType.Point:
                    {
                        AddToPoints(x, y);
                        AddPoint();
                        return;
                    }
                case CreatorType.Hatch:
                    AddHatch(SolidHatch, HatchName);
                    return;
                case CreatorType.Polyline:
                    AddPoly(x, y);
                    return;
                case CreatorType.Solid:
                case CreatorType.Line:
                    // On the second click the moving point is squared orthogonally before
                    // TryEndEntity compares and converts it. On the first click FPoints is null
                    // and CheckOrto returns.
                    CheckOrto();
                    if (TryEndEntity())
                    {
                        return;
                    }
                    break;
                case CreatorType.Image:
                case CreatorType.Rectangle:
                case CreatorType.Ellipse:
                    if (TryEndEntity())
                    {
                        return;
                    }
                    break;
            }

            // Starts a fresh list holding the press point twice: index 0 stays as the anchor and
            // index 1 follows the cursor. For Pen and Cloud both copies are skipped later, because
            // EndDrawPolyline starts AddPolyLine at index 2.
            AddToPoints(new Point(x, y));
            FCreating = true;
            return;
        }

        /// <summary>
        /// Polyline vertices are inserted at index 0, so the list runs newest first while
        /// CreatorMouseMove keeps moving index 1. The first press creates [p, p] and clears
        /// FEndPoly before the insert adds a third copy.
        /// </summary>
        private void AddPoly(int a, int b)
        {
            Point p1 = new Point(a, b);
            if (FPoints == null)
            {
                FEndPoly = false;
                AddToPoints(p1);
            }
            // In ortho mode the click is grid-corrected, squared against the current front point
            // and inserted in front. Index 2 is then set to the same value as index 0.
            if (FUsingSnap)
            {
                if (FImage != null && FImage.LWGrid != null)
                {
                    FImage.CorrectByGrid(ref a, ref b);
                }
                p1 = new Point(a, b);
                CADConst.ortoCorrect(ref p1, (Point)FPoints[0]);
                FPoints.Insert(0, p1);
                FPoints[2] = FPoints[0];
            }
            else
            {
                AddToPoints(0, p1.X, p1.Y);
            }
            // With four or more points, the XOR segment between indices 2 and 3 is drawn again.
            // Because XOR toggles pixels, this flips that segment's state on screen.
            if (FPoints.Count > 3)
            {
                Point p3 = (Point)FPoints[2];
                Point p4 = (Point)FPoints[3];
                PenXorDrawing.DrawXORLine(p3.X, p3.Y, p4.X, p4.Y, FParent, true);
            }
            FCreating = true;
            return;
        }

        /// <summary>
        /// Ends a two-click shape only when two points exist and they differ on screen. A second
        /// click on the same pixel as the first returns false, so BeginEntity restarts the shape at
        /// that point. On success the entity is built first, then the lists are cleared and Disable
        /// raises EndEntityDraw(false).
        /// </summary>
        private bool TryEndEntity()
        {
            if (FPoints != null && FPoints.Count > 1)
            {
                Point p1 = (Point)FPoints[0];
                Point p2 = (Point)FPoints[1];
                if (p1 != p2)
                {
                    switch (FType)
                    {
                        case CreatorType.Line:
                            AddLine();
                            break;
                        case CreatorType.Solid:
                            AddSolid();
                            break;
                        case CreatorType.Ellipse:
                            AddEllipse();
                            break;
                        case CreatorType.Rectangle:
                            AddRectangle();
                            break;
                        case CreatorType.Image:
                            AddImage();
                            break;
                    }
                    FCreating = false;
                    RemoveCreators();
                    Disable();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Resets both lists, then appends the point twice through the snap and grid rules, giving
        /// the anchor and moving-point pair.
        /// </summary>
        private void AddToPoints(Point p)
        {
            FPoints = new ArrayList();
            FRealPoints = new ArrayList();
            AppendPoint(p);
            AppendPoint(p);
        }

        private void CreatorMouseUp(object sender, MouseEventArgs e)
        {
            if (!FEnabled)
            {
                return;
            }
            // Polylines end only on a right-button release. For other types EndEntity acts only on
            // Pen and Cloud, so a release during Line, Rectangle and similar types does nothing.
            if (FType == CreatorType.Polyline && e.Button != MouseButtons.Right)
            {
                return;
            }
            EndEntity();
        }

        /// <summary>
        /// End the current new entity for the special cases.
        /// </summary>
        /// <remarks>
        /// Special cases are placed only for the polylines, polygons and so on vertices collections and have been introduced for creatinng user's graphics lines - user could create those lines by his own, but this function would be more easly to use.
        /// </remarks>
        public void EndEntity()
        {
            // Types other than Polyline, Pen and Cloud are ignored, so callers can invoke this
            // whatever the active type is.
            switch (FType)
            {
                case CreatorType.Polyline:
                case CreatorType.Pen:
                case CreatorType.Cloud:
                    EndDrawPolyline();
                    break;
            }
        }

        /// <summary>
        /// End the current polyline drawing. 
        /// </summary>
        public void EndDrawPolyline()
        {
            // Vertices are taken from index 2 onward, skipping the first two collected points. The
            // lists are then cleared and the creator disarmed.
            AddPolyLine(false, 2);
            RemoveCreators();
            Disable();
        }

        private void RemoveCreators()
        {
            // FCreating is cleared even when there are no points, so later mouse moves stop
            // updating a preview.
            FCreating = false;
            if (FPoints == null)
            {
                return;
            }
            FPoints.Clear();
            FRealPoints.Clear();
            FPoints = null;
            FRealPoints = null;
        }

        #endregion Inner Entity Creator

        #region Entity Drawing

        private void AddLine()
        {
            if (FImage == null || FImage.Converter == null)
            {
                OnCreateNewCADImage();
            }

            // Takes the anchor and the second point, either as stored snap coordinates or as
            // conversions of the screen points.
            DPoint[] drpoints = GetRealPoints(2);
            CADLine cadLine = new CADLine();
            cadLine.Color = this.ColorEntity;
            cadLine.Point = drpoints[0];
            cadLine.Point1 = drpoints[1];
            cadLine.LineWeight = 0.1;
            FImage.Converter.Loads(cadLine);
            AddToCADImage(cadLine);
        }

        /// <summary>
        /// The entity is added to the current layout and reported to the converter. Next the
        /// previous selection and its markers are dropped, so the new entity ends up as the only
        /// selection. Finally it is recorded in the undo list.
        /// </summary>
        private void AddToCADImage(CADEntity ent)
        {
            FImage.CurrentLayout.Entities.Add(ent);
            FImage.Converter.OnCreate(ent);
            FImage.Selector.UndoSelect();
            FImage.Selector.Markers.Clear();
            FImage.Selector.AddEntityToSelectCollection(ent);
            CADImportFace.SelectObject(ent);
            FImage.Selector.DoSelectEntity(ent);
            FImage.AddToUndoList(ent);
        }

        private void AddPoint()
        {
            if (FImage == null || FImage.Converter == null)
            {
                OnCreateNewCADImage();
            }

            // Only the first collected point is used, and its Z is replaced by 0.
            DPoint[] drpoints = GetRealPoints(1);
            CADPoint cadPoint = new CADPoint();
            cadPoint.Color = this.ColorEntity;
            cadPoint.Point = new DPoint(drpoints[0].X, drpoints[0].Y, 0);
            cadPoint.LineWeight = 0.1;
            FImage.Converter.Loads(cadPoint);
            AddToCADImage(cadPoint);
            // A point is finished on a single press, so the session is disarmed right away.
            Disable();
            return;
        }

        private void AddText(int a, int b)
        {
            FOptionsForm.SelectTextTab();
            // Text is created only after the dialog returns OK with text that is not blank after
            // trimming; otherwise nothing is collected or added.
            if (FOptionsForm.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            string strText = FOptionsForm.TextEntText;
            if (strText.Trim() == string.Empty)
            {
                return;
            }
            // nwImg records whether the image was created here; only a pre-existing image gets an
            // explicit Invalidate at the end.
            bool nwImg = false;
            if (FImage == null || FImage.Converter == null)
            {
                nwImg = true;
                AddToPoints(a, b);
                OnCreateNewCADImage();
            }
            else
            {
                AddToPoints(a, b);
            }
            DPoint[] drpoints = GetRealPoints(1);
            CADText cadText = new CADText();
            cadText.FontName = "Txt";
            cadText.Color = this.ColorEntity;
            // Shifts the insertion point from the clicked point by 0.2 of the text height to the
            // left and 1/1.2 of it downward. With TextHeight 12 that is 2.4 units in X and 10
            // units in Y.
            cadText.Point = new DPoint(drpoints[0].X - TextHeight * 0.2f, drpoints[0].Y - TextHeight / 1.2f, drpoints[0].Z);
            cadText.Height = TextHeight;
            cadText.Rotation = TextRotation;
            // Line feed characters are removed, so multi-line input becomes one line.
            cadText.Text = strText.Replace(string.Format("{0}", '\n'), "");
            cadText.LineWeight = 0.1;
            // The text goes on the converter's first layer, so at least one layer must exist.
            cadText.Layer = FImage.Converter.Layers[0] as CADLayer;
            FImage.Converter.Loads(cadText);
            AddToCADImage(cadText);
            // The lists are cleared but the session stays armed, so the next press places another
            // text.
            RemoveCreators();
            if (!nwImg)
            {
                FParent.Invalidate();
            }
        }

        private void AddMText(int a, int b)
        {
            FOptionsForm.SelectMTextTab();
            // When ShowOptionsForm is false the dialog is skipped and the form's current contents
            // are used as they are.
            if (FShowOptionsForm && FOptionsForm.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            string strText = string.Empty;
            MTextProp mTextProp;
            // Each MText entry is combined with the page at the same index into one formatted
            // piece. The pieces are concatenated and wrapped in braces, and an empty result adds
            // nothing.
            for (int i = 0; i < FOptionsForm.MTexts.Count; i++)
            {
                mTextProp = (MTextProp)FOptionsForm.MTexts[i];
                strText += EditorOptions.AddNewMTextString(FOptionsForm.MTextPages[i], mTextProp.fontName, mTextProp.font, mTextProp.intColor);
            }
            if (strText == string.Empty)
            {
                return;
            }
            strText = "{" + strText + "}";
            bool nwImg = false;
            if (FImage == null || FImage.Converter == null)
            {
                nwImg = true;
                AddToPoints(a, b);
                OnCreateNewCADImage();
            }
            else
            {
                AddToPoints(a, b);
            }
            DPoint[] drpoints = GetRealPoints(1);
            CADMText cadText = new CADMText();
            cadText.Point = drpoints[0];
            cadText.Text = strText.Replace(string.Format("{0}", '\n'), "");
            cadText.LineWeight = 0.1;
            cadText.Angle = FOptionsForm.MTextRotation;
            cadText.Color = this.ColorEntity;
            FImage.Converter.Loads(cadText);
            AddToCADImage(cadText);
            if (!nwImg)
            {
                FParent.Invalidate();
            }
        }

        /// <summary>
        /// Rebuilds the list as an outline from the two corners: [p1, p1, (p2.X,p1.Y), p2,
        /// (p1.X,p2.Y)]. AddPolyLine(true, 1) starts at index 1, dropping the duplicate, so the
        /// four corners form a closed polyline. For corners (0,0) and (10,5) these are (0,0),
        /// (10,0), (10,5) and (0,5).
        /// </summary>
        private void AddRectangle()
        {
            if (FImage == null || FImage.Converter == null)
            {
                OnCreateNewCADImage();
            }
            Point p1 = (Point)FPoints[0];
            Point p2 = (Point)FPoints[1];
            FPoints.Clear();
            FPoints.Add(p1);
            FPoints.Add(p1);
            FPoints.Add(new Point(p2.X, p1.Y));
            FPoints.Add(p2);
            FPoints.Add(new Point(p1.X, p2.Y));
            // Unless FRealPoints holds at least five entries, GetRealPoints converts all five
            // screen points through the handler.
            AddPolyLine(true, 1);
        }

        private void AddImage()
        {
            if (FImage == null || FImage.Converter == null)
            {
                OnCreateNewCADImage();
            }

            // The drag rectangle is normalised first, so p1 is the real point of its top-left
            // screen corner and p2 of its bottom-right one.
            Rectangle recS = CADConst.SetNewRect((Point)FPoints[0], (Point)FPoints[1]);
            DPoint p1 = this.OnGetRealPoint(recS.X, recS.Y);
            DPoint p2 = this.OnGetRealPoint(recS.Right, recS.Bottom);
            DRect recR = new DRect(p1.X, p1.Y, p2.X, p2.Y);

            CADImageEnt imge = new CADImageEnt();
            string fname = FOptionsForm.FileName;
            // Opening the source as a Bitmap decides whether to continue. A web path that fails to
            // load, a missing local file or any exception while loading returns without adding
            // anything.
            if (CADConst.IsWebPath(fname))
            {
                try
                {
                    System.IO.Stream ms = CADConst.LoadDataFromWeb(fname);
                    Bitmap img = new Bitmap(ms);
                    ms.Close();
                }
                catch
                {
                    return;
                }
            }
            else
            {
                if (!System.IO.File.Exists(fname))
                {
                    return;
                }
                try
                {
                    Bitmap img = new Bitmap(fname);
                }
                catch
                {
                    return;
                }
            }
            CADImageDef imgDef = new CADImageDef();
            imgDef.FileName = fname;
            FImage.Converter.Loads(imgDef);
            imge.ImageDef = imgDef;
            imge.Color = this.ColorEntity;
            // k compares the picture's height-to-width ratio with the rectangle's. Above 1 the
            // picture is relatively taller, so the full height is kept and the width is divided by
            // k; otherwise the width is kept and the height is multiplied by k. Example: a 200x100
            // picture in a 10x10 rectangle gives k = (100*10)/(200*10) = 0.5 and a size of 10 by
            // 5.
            double k = (imgDef.Picture.Height * recR.Width) / (imgDef.Picture.Width * recR.Height);
            if (k > 1)
            {
                imge.Size = new DPoint(recR.Width / k, recR.Height, 0);
            }
            else
            {
                imge.Size = new DPoint(recR.Width, recR.Height * k, 0);
            }
            // The insertion point is moved from p1 by the image height in negative Y.
            imge.Point = new DPoint(p1.X, p1.Y - imge.Height, 0);
            FImage.Converter.Loads(imge);
            // The definition is registered in the converter's ImageDefs after the entity is
            // loaded.
            FImage.Converter.ImageDefs.Add(imge.ImageDef);
            AddToCADImage(imge);
        }

        private void AddHatch(bool isSolid, string s)
        {
            // Only a null image triggers creation here; a missing Converter is not checked.
            if (FImage == null)
            {
                OnCreateNewCADImage();
            }
            CADCurvePolygon poly;
            // Solid hatches use a plain CADCurvePolygon. Patterned ones use CADHatch, which gets a
            // pattern below.
            if (isSolid)
            {
                poly = new CADCurvePolygon();
            }
            else
            {
                poly = new CADHatch();
            }
            CAD2DBoundaryList boundaryData = null;
            HatchPatternData hpd;
            // Boundaries come from the current selection. Each entity that is not a CADLine starts
            // a new boundary list. Lines reuse the current list and create one only when none
            // exists, so consecutive lines, or lines following another entity, end up in the same
            // boundary.
            for (int i = 0; i < FImage.Selector.m_selectedEntity.Count; i++)
            {
                CADEntity ent = FImage.Selector.m_selectedEntity[i];
                if (!(ent is CADLine))
                {
                    boundaryData = new CAD2DBoundaryList();
                    poly.BoundaryData.Add(boundaryData);
                }
                switch (ent.EntType)
                {
                    case EntityType.Polyline:
                    case EntityType.LWPolyline:
                        AddCADpolylineBoundary(ent as CADPolyLine, boundaryData);
                        break;
                    case EntityType.Line:
                        if (boundaryData == null)
                        {
                            boundaryData = new CAD2DBoundaryList();
                            poly.BoundaryData.Add(boundaryData);
                        }
                        AddCADLineBoundary(ent as CADLine, boundaryData);
                        break;
                    case EntityType.Arc:
                        AddCADArcBoundary(ent as CADArc, boundaryData);
                        break;
                    case EntityType.Circle:
                        AddCADArcBoundary(ent as CADCircle, boundaryData);
                        break;
                    case EntityType.Ellipse:
                        AddCADEllipseBoundary(ent as CADEllipse, boundaryData);
                        break;
                    case EntityType.Spline:
                        AddCADSplineBoundary(ent as CADSpline, boundaryData);
                        break;
                    // An unsupported type disarms the creator, but the loop continues with the
                    // rest of the selection.
                    default:
                        Disable();
                        break;
                }
            }

            poly.Color = this.ColorEntity;

            // for CADHatch
            if (!isSolid)
            {
                ((CADHatch)poly).HatchName = "USER";
                // One continuous line family is added to the pattern, with its base at the origin
                // and an offset of (1,1), and the hatch name is set to USER.
                hpd = new HatchPatternData();
                hpd.baseP = new DPoint(0, 0, 0);
                hpd.offset = new DPoint(1, 1, 0);
                hpd.lineAngle = 10;
                hpd.isDash = false;
                hpd.lines = null;
                hpd.dashNum = 1;
                ((CADHatch)poly).HatchPatternData.Add(hpd);
            }

            // The hatch goes through the same path as other entities, so it becomes the only
            // selected entity and replaces the boundary selection it was built from.
            FImage.Converter.Loads(poly);
            AddToCADImage(poly);
            Disable();
        }

        /// <summary>
        /// Copies each vertex's X and Y into a 2D polyline, skipping a vertex equal to the one just
        /// added. If the first and last kept points match, Closed is false because the outline
        /// already returns to its start; otherwise Closed is true.
        /// </summary>
        private void AddCADpolylineBoundary(CADPolyLine poly3D, CAD2DBoundaryList boundaryData)
        {
            CAD2DPolyline polyline2d = new CAD2DPolyline();
            boundaryData.BoundaryType = 7;
            int Vertexnumber = poly3D.Count;
            CADVertex vertex;
            CAD2DPoint p;
            p = new CAD2DPoint();
            polyline2d.Bulges = new CADCollection<float>();
            for (int i = 0; i < Vertexnumber; i++)
            {
                vertex = poly3D.Entities[i] as CADVertex;
                p.X = vertex.Point.X;
                p.Y = vertex.Point.Y;

                if (i > 0 && p == polyline2d.EndPoint)
                {
                    continue;
                }
                polyline2d.AddVertex(p);
            }
            // Example: vertices (0,0), (5,0), (5,5), (0,0) end where they start, so Closed is
            // false; without the last vertex Closed would be true.
            polyline2d.Closed = (polyline2d.StartPoint == polyline2d.EndPoint) ? false : true;
            boundaryData.Add(polyline2d);
        }

        /// <summary>
        /// A line edge keeps only X and Y of both ends; Z is dropped.
        /// </summary>
        private void AddCADLineBoundary(CADLine Line3D, CAD2DBoundaryList boundaryData)
        {
            CAD2DLine line2d = new CAD2DLine();
            boundaryData.BoundaryType = 1;
            line2d.StartPoint = new CAD2DPoint(Line3D.Point.X, Line3D.Point.Y);
            line2d.EndPoint = new CAD2DPoint(Line3D.Point1.X, Line3D.Point1.Y);
            boundaryData.Add(line2d);
        }

        /// <summary>
        /// Arc angles are copied as StartParam and EndParam, and the edge is marked
        /// counter-clockwise.
        /// </summary>
        private void AddCADArcBoundary(CADArc Arc3D, CAD2DBoundaryList boundaryData)
        {
            boundaryData.BoundaryType = 1;
            CAD2DArc Arc2d = new CAD2DArc();
            Arc2d.CenterPoint = new CAD2DPoint(Arc3D.Point.X, Arc3D.Point.Y);
            Arc2d.Radius = Arc3D.Radius;
            Arc2d.StartParam = Arc3D.StartAngle;
            Arc2d.EndParam = Arc3D.EndAngle;
            Arc2d.CounterClockWise = true;
            boundaryData.Add(Arc2d);
        }

        /// <summary>
        /// A circle becomes a full arc edge running from 0 to 360.
        /// </summary>
        private void AddCADArcBoundary(CADCircle Arc3D, CAD2DBoundaryList boundaryData)
        {
            boundaryData.BoundaryType = 1;
            CAD2DArc Arc2d = new CAD2DArc();
            Arc2d.CenterPoint = new CAD2DPoint(Arc3D.Point.X, Arc3D.Point.Y);
            Arc2d.Radius = Arc3D.Radius;
            Arc2d.StartParam = 0;
            Arc2d.EndParam = 360;
            Arc2d.CounterClockWise = true;
            boundaryData.Add(Arc2d);
        }

        /// <summary>
        /// The ellipse's Ratio goes into the Radius field and its RadPt into MajorPoint. Its angles
        /// are marked as not being parameters.
        /// </summary>
        private void AddCADEllipseBoundary(CADEllipse Ellipse3D, CAD2DBoundaryList boundaryData)
        {
            boundaryData.BoundaryType = 1;
            CAD2DEllipse ellipse2d = new CAD2DEllipse();
            ellipse2d.CenterPoint = new CAD2DPoint(Ellipse3D.Point.X, Ellipse3D.Point.Y);
            ellipse2d.MajorPoint = new CAD2DPoint(Ellipse3D.RadPt.X, Ellipse3D.RadPt.Y);
            ellipse2d.Radius = Ellipse3D.Ratio;
            ellipse2d.StartParam = Ellipse3D.StartAngle;
            ellipse2d.EndParam = Ellipse3D.EndAngle;
            ellipse2d.IsAngleInParam = false;
            ellipse2d.CounterClockWise = true;
            boundaryData.Add(ellipse2d);
        }

        /// <summary>
        /// Control points lose Z; knots are copied in order and narrowed to float.
        /// </summary>
        private void AddCADSplineBoundary(CADSpline Spline3D, CAD2DBoundaryList boundaryData)
        {
            boundaryData.BoundaryType = 1;
            CAD2DSpline spline2d = new CAD2DSpline();

            int num = Spline3D.Controls.Count;
            DPoint pd;
            for (int i = 0; i < num; i++)
            {
                pd = Spline3D.Controls[i];
                spline2d.AddControl(new CAD2DPoint(pd.X, pd.Y));
            }

            num = Spline3D.Knots.Count;
            for (int i = 0; i < num; i++)
            {
                spline2d.AddKnot((float)Spline3D.Knots[i]);
            }
            boundaryData.Add(spline2d);
        }

        /// <summary>
        /// aadd is the first index used. Pen keeps only even indices, halving the freehand points.
        /// Cloud keeps only multiples of 8, gives them a bulge of -0.3 and always closes. Example:
        /// 20 Cloud points with aadd 2 give vertices from indices 8 and 16 only.
        /// </summary>
        private void AddPolyLine(bool aClosed, int aadd)
        {
            if (FPoints == null)
            {
                return;
            }
            if (FImage == null || FImage.Converter == null)
            {
                OnCreateNewCADImage();
            }
            CADPolyLine polyline = new CADPolyLine();
            polyline.Color = this.ColorEntity;
            CADVertex vertex;
            // All points are converted even though those before aadd are skipped, so drpoints
            // stays index-aligned with FPoints.
            DPoint[] drpoints = GetRealPoints(FPoints.Count);
            for (int i = aadd; i < FPoints.Count; i++)
            {
                vertex = new CADVertex();
                switch (FType)
                {
                    case CreatorType.Pen:
                        if (i % 2 != 0)
                        {
                            continue;
                        }
                        break;
                    case CreatorType.Cloud:
                        vertex.Bulge = -0.3;
                        if (i % 8 != 0)
                        {
                            continue;
                        }
                        break;
                }
                vertex.Point = drpoints[i];
                polyline.Entities.Add(vertex);
            }
            polyline.LineWeight = 0.1;
            if (FType == CreatorType.Cloud)
            {
                polyline.Closed = true;
            }
            else
            {
                polyline.Closed = aClosed;
            }
            FImage.Converter.Loads(polyline);
            AddToCADImage(polyline);
            // The selection is redrawn on the parent and then the screen points are cleared;
            // FRealPoints is left for RemoveCreators.
            FImage.Selector.InvalidateSelectEntity(FParent, 1f);
            FPoints.Clear();
            FEndPoly = true;
            return;
        }

        /// <summary>
        /// Stored real points are used only when there are at least count of them and ortho mode is
        /// off. Otherwise each of the first count screen points is converted through
        /// OnGetRealPoint, so count must not exceed FPoints.Count.
        /// </summary>
        private DPoint[] GetRealPoints(int count)
        {
            DPoint[] drpoints = new DPoint[count];
            if (FRealPoints == null || FRealPoints.Count < count || FUsingSnap)
            {
                Point p;
                for (int i = 0; i < count; i++)
                {
                    p = (Point)FPoints[i];
                    drpoints[i] = this.OnGetRealPoint(p.X, p.Y);
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    drpoints[i] = (DPoint)FRealPoints[i];
                }
            }
            return drpoints;
        }

        /// <summary>
        /// The Solid creator type produces a two-point CADLeader with an arrowhead, built from the
        /// anchor and the second click.
        /// </summary>
        private void AddSolid()
        {
            if (FPoints == null)
            {
                return;
            }
            if (FPoints.Count < 2)
            {
                return;
            }
            if (FImage == null || FImage.Converter == null)
            {
                OnCreateNewCADImage();
            }
            CADLeader leader = new CADLeader();
            leader.ArrowSize = 2.5f;
            leader.Arrowhead = true;
            leader.ArrowScale = 1f;
            DPoint[] drpoints = GetRealPoints(2);
            leader.Controls.Add(drpoints[0]);
            leader.Controls.Add(drpoints[1]);
            leader.Color = this.ColorEntity;
            leader.LineWeight = 0.1;
            FImage.Converter.Loads(leader);
            AddToCADImage(leader);
        }

        private void AddEllipse()
        {
            if (FPoints == null)
            {
                return;
            }
            if (FPoints.Count < 2)
            {
                return;
            }
            if (FImage == null || FImage.Converter == null)
            {
                OnCreateNewCADImage();
            }
            DPoint[] p = GetRealPoints(2);
            // Half of the drag extent in X and Y. The centre is the midpoint of the two corners;
            // the longer half-extent is the major axis and Ratio is the shorter over the longer.
            double m3 = (p[1].X - p[0].X) / 2;
            double m4 = (p[1].Y - p[0].Y) / 2;

            CADEllipse cadElipse = new CADEllipse();
            cadElipse.Point = new DPoint(p[0].X + m3, p[0].Y + m4, 0);
            // Example: real corners (0,0) and (10,4) give m3 = 5 and m4 = 2, so the centre is
            // (5,2). Since 5 >= 2, the major axis point is (5,0) and Ratio is 0.4. A drag taller
            // than it is wide swaps the roles of X and Y.
            if (Math.Abs(m3) >= Math.Abs(m4))
            {
                cadElipse.RadPt = new DPoint(m3, 0, 0);
                cadElipse.Ratio = Math.Abs(m4 / m3);
            }
            else
            {
                cadElipse.RadPt = new DPoint(0, m4, 0);
                cadElipse.Ratio = Math.Abs(m3 / m4);
            }
            cadElipse.LineWeight = 0.1;
            cadElipse.StartAngle = 360;
            cadElipse.EndAngle = 0;
            cadElipse.Color = this.ColorEntity;
            FImage.Converter.Loads(cadElipse);
            AddToCADImage(cadElipse);
        }

        #endregion Entity Drawing

    }
}
