/*
 * Base for output presenters. It holds the image being shown, an iteration state whose matrix maps
 * drawing points to screen pixels, a pen with its colour and width, settings created lazily, and a
 * stack of draw targets. Most drawing, saving and clipboard members are empty virtual hooks that a
 * concrete presenter overrides, while the concrete methods here do the shared work.
 * IsEntityVisible combines the entity, layer, plotting and point rules. Rotate and RotToView build
 * rotation matrices and multiply them into the current layout's transform, and SaveToFile opens a
 * file and passes it to the matching SaveToStream overload.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using CADImport.FaceModule;
using CADImport.Sorting;
using System.Windows.Forms;

namespace CADImport
{
	/// <summary>
	/// Abstract class with virtual methods that are should be implemented to
	/// work with output graphics devices.
	/// </summary>
	public abstract class CADPresenter : IDisposable, IPainter<DPoint>, IDrawSurface<DPoint>
	{
		#region NESTED TYPES

		public enum CADViewMode { Draw, DrawAsPoint, Invisible };


		#endregion NESTED TYPES


		#region CONSTANTS

		internal const int DefaultHitRadius = 41;

		#endregion CONSTANTS

		#region FIELDS
		//Initial presenter settings
		protected CADImport.CADPresenterSettings presenterSettings;
		/// <summary>
		/// Set to true by the constructor and exposed through FastDrawPoint.
		/// </summary>
		protected bool fastDrawPointEnabled;
		internal bool isPainting;
		protected bool isBusy;
		//Reference to the Container that holds Drawing Targets
		private List<Graphics> fDrawTargets = new List<Graphics> ();
		//Image that currently presented
		protected CADImage currentImage;
		/// <summary>
		/// Its matrix is read by ToScreenPoint, and its insert field changes how SetCursorTarget
		/// and IsEntityVisible treat point entities.
		/// </summary>
		internal CADIterate iterationState;

		internal List<CADXRef> xrefs = new List<CADXRef> ();

		internal Pen drawPen;
		internal Color drawColor;
		internal float drawWidth;
		protected RenderMode renderMode = RenderMode.Solid;
		protected Double zRotation;
		internal DRect viewBounds;
		internal CADCollection<EventHandler> eventHandlers;

		#endregion FIELDS

		#region PROPERTIES

		abstract protected DPoint DirectionalAxis { get; }

		internal CADImport.CADImage Image
		{
			get { return currentImage; }
			set { currentImage = value; }
		}

		// Names the 002 callers (CADImage, HPGLImage, Marker) use for the fields above.
		internal bool SkipRedraw { get { return isPainting; } set { isPainting = value; } }
		internal CADIterate Iterator { get { return iterationState; } set { iterationState = value; } }
		/// <summary>
		/// Returns a reference to the field itself, so a caller can assign or change iterationState
		/// through it without a setter.
		/// </summary>
		internal ref CADIterate IterationStateRef { get { return ref iterationState; } }
		internal Pen DrawPen { get { return drawPen; } set { drawPen = value; } }
		internal DRect ExtentBox { get { return viewBounds; } }
		internal CADCollection<EventHandler> HandlerList { get { return eventHandlers; } }
		internal void ReportCursorTarget (object obj) { SetCursorTarget (obj); }

		/// <summary>
		/// In this base class the getter returns null and the setter ignores its value, so Push and
		/// Pop store and restore null unless a subclass overrides this property.
		/// </summary>
		public virtual Graphics DrawTarget { get { return null; } set { } }

		/// <summary>
		/// Works as a stack: the most recently pushed target is restored first. When the stack is
		/// empty, the target is set to null.
		/// </summary>
		protected void PopDrawTarget ()
		{
			if (fDrawTargets.Count > 0) {
				int i = fDrawTargets.Count - 1;
				DrawTarget = fDrawTargets [i];
				fDrawTargets.RemoveAt (i);
			}
			else {
				DrawTarget = null;
			}
		}

		protected void PushDrawTarget ()
		{
			fDrawTargets.Add (DrawTarget);
		}

		internal bool FastDrawPoint
		{
			get { return fastDrawPointEnabled; }
			set { fastDrawPointEnabled = value; }
		}

		public RenderMode RenderMode
		{
			get { return renderMode; }
			// The setter goes through SetRenderMode, which is empty here, so renderMode keeps its
			// value unless a subclass stores it.
			set { SetRenderMode (value); }
		}



		public CADPresenterSettings Settings
		{
			get
			{
				// Created on first read from the default settings, so the getter never returns
				// null.
				if (presenterSettings == null)
					presenterSettings = new CADPresenterSettings (CADImport.CADConst.DefaultPresenterSettings);
				return presenterSettings;
			}
			internal set
			{
				// A null value is ignored. Otherwise an existing settings object is kept and
				// Assign is called on it rather than the reference being replaced.
				if (value == null) {
					return;
				}
				if (presenterSettings != null) {
					presenterSettings.Assign (value);
				}
				else {
					presenterSettings = new CADPresenterSettings (value);
				}
			}
		}

		internal virtual Color CurrentDrawingColor
		{
			get { return drawColor; }
			set
			{
				// Acts only when the value changes. clNone, or Black draw mode, is replaced by the
				// settings' default colour before the pen is updated, so drawPen must exist when
				// the colour changes.
				if (drawColor != value) {
					drawColor = value;

					if (value == CADConst.clNone || (Image != null && Image.DrawMode == CADDrawMode.Black))
						drawColor = Color.FromArgb (Image.Painter.Settings.DefaultColor);

					drawPen.Color = drawColor;
				}
			}

		}

		internal virtual float CurrentDrawingWidth
		{
			get { return drawWidth; }
			set
			{
				// Setting the same width again leaves the pen alone; a new width needs a live
				// drawPen.
				if (drawWidth != value) {
					drawWidth = value;
					drawPen.Width = (float)drawWidth;
				}
			}
		}

		#endregion PROPERTIES



		#region CONSTRUCTORS

		public CADPresenter ()
		{
			fastDrawPointEnabled = true;
		}

		#endregion CONSTRUCTORS


		#region METHODS


		public void GetExtents ()
		{
			if (Image != null) {
				Image.Converter.DoExtents ();
				// Layouts[0] is used when no layout is selected, so at least one layout must exist
				// at that point.
				if (Image.wldSelected == null)
					Image.CurrentLayout = Image.Converter.Layouts [0] as CADLayout;
				else
					Image.CurrentLayout = Image.wldSelected;
			}
		}

		internal Point ToScreenPoint (DPoint a)
		{
			int x = 0; int y = 0;
			// Treats matrix data as a row-major 4×4 with the translation in elements 12 and 13.
			// Example: data[0]=2, data[5]=2, data[12]=10, data[13]=20 maps (3,4,0) to (16,28). The
			// int cast truncates toward zero.
			x = (int)(a.X * iterationState.matrix.data [0] + a.Y * iterationState.matrix.data [4] + a.Z * iterationState.matrix.data [8] + iterationState.matrix.data [12]);
			y = (int)(a.X * iterationState.matrix.data [1] + a.Y * iterationState.matrix.data [5] + a.Z * iterationState.matrix.data [9] + iterationState.matrix.data [13]);

			return new Point (x, y);
		}

		/// <summary>
		/// Checking visibility parameter for an entity with other entity
		/// properties taken into account
		/// </summary>
		internal bool IsEntityVisible (CADEntity ent, CADInsert ins, bool isParent)
		{
			// An entity that is hidden or has an invalid box fails at once, and the remaining
			// checks are skipped.
			bool fResult = ent.Visibility && !DRect.IsBadRect (ent.Box);
			if (fResult) {
				CADLayer FLayer = CADConst.EntLayer (ent, ins);
				//if FLayer does not exist then result = true
				fResult = fResult && ((FLayer == null) || (FLayer != null && FLayer.Visible));
				// if Insert should not be checked then result = true
				if (!isParent)
					fResult = fResult || ent.IsInsert;
				// When not plotting this check passes; when plotting, the layer must be absent or
				// marked for plotting.
				fResult = fResult && (currentImage != null && !currentImage.IsPlotting || (currentImage.IsPlotting && (FLayer == null || (FLayer != null && FLayer.IsPlotting))));
				if (FLayer != null) {
					if (FLayer.Frozen || FLayer.IsFrozenByViewPort)
						fResult = false;
				}
				// A point is hidden when PointDisplayMode equals 1. Inside a dimension insert, the
				// insert itself must also be visible, which is checked by recursing with isParent
				// true.
				if (ent.EntType == EntityType.Point) {
					fResult = fResult && !(currentImage.Converter.CADSettings.PointDisplayMode == 1);
					if (iterationState.insert != null && iterationState.insert.EntType == EntityType.Dimension)
						fResult = fResult && IsEntityVisible (ins, ins.Owner, true);
				} //point
			}
			return fResult;
		}

		public virtual void Scale (DPoint center, float scale)
		{
		}


		public virtual void Translation (System.Drawing.PointF begin, System.Drawing.PointF end)
		{
		}

		public virtual void Draw (Graphics e, RectangleF Rect, Region visibleRegion)
		{
		}

		public virtual void Draw (Graphics e, RectangleF Rect)
		{
			Draw (e, Rect, null);
		}

		public virtual void Draw (DRect sourceRect, RectangleF destinationRect)
		{
		}


		internal void SetCursorTarget (object obj)
		{
			// The object is reported only at top level; while iterating inside an insert, null is
			// passed instead.
			if (iterationState.insert == null)
				currentImage.Selector.SelectionList.PointExchanged (obj);
			else
				currentImage.Selector.SelectionList.PointExchanged (null);
		}

		protected virtual void DrawOrbitCircle (double xC, double yC, double zC, float radius, Color color, Object graphics)
		{ }

		/// <summary>
		/// Draws the big circle at the centre and small circles at two horizontal and two vertical
		/// points, so ptHoriz and ptVert each need at least two elements.
		/// </summary>
		public void DrawOrbit (DPoint ptCenter, DPoint [] ptHoriz, DPoint [] ptVert, float bigRadius, float smallRadius, Color color, Object graphics)
		{
			DrawOrbitCircle (ptCenter.X, ptCenter.Y, ptCenter.Z, bigRadius, color, graphics);
			DrawOrbitCircle (ptHoriz [0].X, ptHoriz [0].Y, ptHoriz [0].Z, smallRadius, color, graphics);
			DrawOrbitCircle (ptHoriz [1].X, ptHoriz [1].Y, ptHoriz [1].Z, smallRadius, color, graphics);
			DrawOrbitCircle (ptVert [0].X, ptVert [0].Y, ptVert [0].Z, smallRadius, color, graphics);
			DrawOrbitCircle (ptVert [1].X, ptVert [1].Y, ptVert [1].Z, smallRadius, color, graphics);
		}

		public virtual void ClearBuffer ()
		{
		}


		public void ClearMarkers ()
		{
			// Nothing is cleared while SplashImage returns true.
			if (CADImage.SplashImage ()) {
				return;
			}

			if (currentImage != null) {
				currentImage.Selector.SelectionCandidateList.Clear ();
			}
		}

		public virtual void Dispose ()
		{
			// Pen, colour and width are reset. Setting a different colour or width after this
			// would use the null pen.
			CADConst.DisposeObject (iterationState);
			iterationState = null;
			if (eventHandlers != null)
				eventHandlers.Clear ();
			eventHandlers = null;
			drawPen = null;
			drawColor = CADConst.clNone;
			drawWidth = 0f;
		}

		protected virtual void SetRenderMode (RenderMode rMode)
		{
		}

		/// <summary>
		/// True - Usage of drawing bitmaps when drawing
		/// </summary>
		internal virtual bool IsDrawOnBitMap
		{ get { return false; } }

		/// <summary>
		/// True - Usage Double Buffering when drawing
		/// </summary>
		public virtual bool UseDoubleBuffering
		{
			get { return false; }
			set { }
		}

		protected void RotateInPlane (int a, int e, Axes axis, float f)
		{
			CADMatrix aMatr = new CADMatrix ();
			aMatr.IdentityMat ();
			// Builds a rotation in the plane of indices a and e; for Y the sine is negated.
			// Example: a=0, e=1, f=90 sets [0,0]=0, [1,1]=0, [0,1]=1, [1,0]=-1.
			double aSin = System.Math.Sin (CADMath.Radian (f));
			double aCos = System.Math.Cos (CADMath.Radian (f));
			if (axis == Axes.Y) {
				aSin = -aSin;
			}

			aMatr [a, a] = aCos;
			aMatr [e, e] = aCos;
			aMatr [a, e] = aSin;
			aMatr [e, a] = -aSin;

			// The rotation is multiplied after the existing transform, so successive calls compose
			// in call order.
			currentImage.CurrentLayout.SetTransform (CADMatrix.MatXMat (currentImage.CurrentLayout.transform, aMatr));
		}

		public virtual void Rotate (Axes Axis, float Angle)
		{
			// Angles beyond ±2^31 are ignored entirely.
			if (Math.Abs (Angle) > 2147483648.0f) {
				return;
			}
			// Unless the converter uses a crossover matrix, Y and Z angles are negated before use.
			if (currentImage.Converter != null && !currentImage.Converter.IsCrossoverMatrix) {
				if (Axis != Axes.X) {
					Angle = -Angle;
				}
			}

			// X and Y rotate on any non-zero angle. Z rotates only when the rounded absolute angle
			// is non-zero: 0.4 rounds to 0 and is skipped, while 0.6 gives 1/90 and is applied.
			if ((Axis != Axes.Z) && (Angle != 0) || (Axis == Axes.Z) && (Convert.ToSingle (Math.Round (Math.Abs ((Angle)))) / 90 != 0)) {
				switch (Axis) {
					case Axes.X:
						RotateInPlane (1, 2, Axis, Angle);
						break;
					case Axes.Y:
						RotateInPlane (0, 2, Axis, Angle);
						break;
					case Axes.Z:
						// zRotation accumulates Z rotations only.
						zRotation += Angle;
						RotateInPlane (0, 1, Axis, Angle);
						break;
					default:
						break;
				}//switch
			}

		}

		public virtual void RotToView (CADViewDirection A3DView)
		{

			if (A3DView == CADViewDirection.Default) {
				// A zero stored view direction is replaced by (0,0,1) before it becomes the
				// viewport.
				if (currentImage.aIOat.X == 0 && currentImage.aIOat.Y == 0 && currentImage.aIOat.Z == 0)
					currentImage.aIOat.Z = 1;
				currentImage.Converter.VPort = currentImage.aIOat;
				currentImage.Converter.Angle = currentImage.aIOar;
			}
			else {
				currentImage.Converter.VPort = new DPoint (0, 0, 1);
				currentImage.Converter.Angle = 0;
			}
			currentImage.Converter.DoExtents ();
			CADMatrix aMatr = new CADMatrix ();
			aMatr.IdentityMat ();
			// The transform is reset to identity before the view's rotations are applied, so each
			// view starts from the same state rather than from the previous one.
			currentImage.CurrentLayout.SetTransform (aMatr);

			switch (A3DView) {
				case CADViewDirection.Front:
					Rotate (Axes.X, -90);
					break;
				case CADViewDirection.Top:
				case CADViewDirection.Default:
					// Top and Default apply no matrix rotation; they only record the negated
					// layout Z angle.
					zRotation = -currentImage.CurrentLayout.RotZAngle;
					break;
				case CADViewDirection.Bottom:
					Rotate (Axes.Y, 180);
					break;
				case CADViewDirection.Left:
					Rotate (Axes.Y, 90);
					Rotate (Axes.Z, 90);
					break;
				case CADViewDirection.Right:
					Rotate (Axes.Y, -90);
					Rotate (Axes.Z, -90);
					break;
				case CADViewDirection.Back:
					Rotate (Axes.X, 90);
					Rotate (Axes.Z, 180);
					break;
				// Each isometric view rotates about Z first and then about X; because rotations
				// compose in call order, swapping them gives a different view.
				case CADViewDirection.SWIsometric:
					Rotate (Axes.Z, 45);
					Rotate (Axes.X, -54.735610f);
					break;
				case CADViewDirection.SEIsometric:
					Rotate (Axes.Z, -45);
					Rotate (Axes.X, -54.735610f);
					break;
				case CADViewDirection.NWIsometric:
					Rotate (Axes.Z, 135);
					Rotate (Axes.X, -54.735610f);
					break;
				case CADViewDirection.NEIsometric:
					Rotate (Axes.Z, -135);
					Rotate (Axes.X, -54.735610f);
					break;
			}


			// Zooms to the layout box, with the second argument true whenever the layout space is
			// defined, and then clears the buffer.
			currentImage.DoZoomExtents (currentImage.CurrentLayout.Box, !(currentImage.CurrentLayout.Space == CADSpace.Undefined));
			ClearBuffer ();
		}

		public virtual void RotDefault ()
		{
			CADMatrix BM = new CADMatrix ();
			BM.IdentityMat ();
			// Resets wldSelected rather than CurrentLayout, then restores the stored viewport
			// direction and angle as RotToView does for Default.
			currentImage.wldSelected.SetTransform (BM);

			if (currentImage.aIOat.X == 0 && currentImage.aIOat.Y == 0 && currentImage.aIOat.Z == 0)
				currentImage.aIOat.Z = 1;
			currentImage.Converter.VPort = currentImage.aIOat;
			currentImage.Converter.Angle = currentImage.aIOar;
			currentImage.Converter.DoExtents ();
			ClearBuffer ();
		}

		public virtual void SaveImageToClipboard (DRect curRect)
		{
		}

		public virtual void SaveImageToClipboard (DRect curRect, PixelFormat pixelFormat)
		{
		}

		public void SaveToFile (string FileName, ImageFormat ImgFormat, DRect aCurRect, Rectangle clipRect)
		{
			// Create truncates an existing file, so no trailing bytes from an older, longer file
			// remain.
			var saveStream = File.Open (FileName, FileMode.Create);
			// The stream is closed even if SaveToStream throws. Here that overload is empty, so
			// the file is left empty unless a subclass overrides it.
			try {
				SaveToStream (saveStream, ImgFormat, aCurRect, clipRect);
			}
			finally {
				saveStream.Close ();
			}
		}

		public virtual void SaveToStream (Stream aSt, ImageFormat ImgFormat, DRect curRect)
		{
		}

		public virtual void SaveToStream (Stream aSt, ImageFormat ImgFormat, DRect curRect, PixelFormat pixelFormat)
		{
		}

		public virtual void SaveImageToClipboard (DRect curRect, Rectangle clipRect)
		{			
		}

		public virtual void SaveImageToClipboard (DRect curRect, Rectangle clipRect, PixelFormat pixelFormat)
		{
		}

		public virtual void SaveToStream (Stream str, ImageFormat ImgFormat, DRect aCurRect, Rectangle clipRect, PixelFormat format)
		{
		}

		public virtual void SaveToStream (Stream str, ImageFormat ImgFormat, DRect aCurRect, Rectangle clipRect)
		{
		}


		public void SaveToFile (string FileName, ImageFormat ImgFormat, DRect aCurRect, Rectangle clipRect, PixelFormat pixelFormat)
		{
			var saveStream = File.Open (FileName, FileMode.Create);
			try {
				// Same pattern as the overload above, passing the pixel format through to
				// SaveToStream.
				SaveToStream (saveStream, ImgFormat, aCurRect, clipRect, pixelFormat);
			}
			finally {
				saveStream.Close ();
			}
		}

		public virtual void SaveToFile (string FileName, ImageFormat ImgFormat, DRect curRect, RectangleF rect, Graphics e)
		{
		}

		public virtual void SaveToFile (string FileName, ImageFormat ImgFormat, DRect curRect, PixelFormat pixelFormat, RectangleF rect, Graphics e)
		{
		}


		public virtual void DrawImage (Image image, DPoint [] points, bool transparent, Color transparentColor)
		{

		}

		public virtual void DrawPolyPolyLine (DPoint [] intPoints, int [] counts, bool allClosed)
		{
		}

		public virtual void DrawLine (DPoint p1, DPoint p2)
		{
			DrawPolyline (new DPoint [] { p1, p2 }, false);
		}

		public virtual void DrawPixel (DPoint p)
		{
			// The base GetAdditionalPoint returns p, so this draws a zero-length line unless a
			// subclass supplies a second point.
			DrawLine (p, GetAdditionalPoint (p));
		}

		protected virtual DPoint GetAdditionalPoint (DPoint p)
		{
			return p;
		}

		public virtual void DrawPolyline (DPoint [] points, bool closed)
		{
		}

		public virtual void FillPolyline (DPoint [] points)
		{
		}

		public virtual void FillPolyPolyLine (DPoint [] intPoints, int [] counts)
		{
		}

		public virtual void DrawString (string text, Font font, int color, DPoint point, CADTextHorizontalAlign align)
		{
		}

		//techs methods
		public virtual DPoint Add_T (DPoint p1, DPoint p2)
		{
			throw new Exception ("The method or operation is not implemented.");
		}

		public virtual DPoint Sub_T (DPoint p1, DPoint p2)
		{
			throw new Exception ("The method or operation is not implemented.");
		}

		public virtual bool IsEqual_T (DPoint p1, DPoint p2)
		{
			throw new Exception ("The method or operation is not implemented.");
		}


		public virtual DPoint ConvertTo_T (DPoint p)
		{
			// Returns a new DPoint constructed from p, not p itself.
			return new DPoint (p);
		}


		#endregion METHODS

	}

}
