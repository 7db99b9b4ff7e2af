/*
 * Abstract base for presenters that draw a CAD image onto a target. It holds the current image,
 * the iterator whose matrix maps model points to the screen, and the pen state (color and width)
 * that derived drawers use. Most drawing, saving and clipboard methods are empty here and are
 * supplied by subclasses. The base supplies the shared logic: entity visibility tests, a stack of
 * graphics targets, and view rotation. View rotation composes rotation matrices into the current
 * layout's matrix, then refreshes extents, the border and the buffer.
 */
using System.Drawing.Imaging;
using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using BSplines;

namespace CADImport
{
	public abstract class CADPresenter : IDisposable, IGraphicsCanvas<DPoint>, IPointMath<DPoint>
	{
		internal const int DefaultLayerCode = 41;
		protected CADPresenterSettings SettingsStore;
		protected bool FastDrawEnabled;
		internal bool SkipRedraw;
		protected bool IsDirty;
		protected CADImage CurrentImage;
		internal CADIterate Iterator;
		internal Pen DrawPen;
		internal Color DrawColor;
		internal float DrawWidth;
		protected double RotationAngle;
		internal DRect ExtentBox;
		internal CADCollection<EventHandler> HandlerList;
		abstract protected DPoint DirectionalAxis
		{
			get;
		}

		public CADImage Image 
		{
			get
			{
				return CurrentImage;
			}
			set
			{
				CurrentImage = value;
			}
		}

		/// <summary>
		/// Reads and writes go through the iterator's matrix. The setter only replaces a matrix
		/// that already exists, so an assignment made while the iterator or its matrix is null is
		/// silently dropped.
		/// </summary>
		public virtual CADMatrix DrawMatrix 
		{
			get
			{
				if ((Iterator != null) && (Iterator.matrix != null))
				{
					return Iterator.matrix;
				}
				
				return null;
			}
			set
			{
				if ((Iterator != null) && (Iterator.matrix != null))
				{
					Iterator.matrix = value;
				}
			}
		}

		/// <summary>
		/// Here the getter returns null and the setter discards the value, so the push/pop target
		/// stack only has an effect in subclasses that override this property.
		/// </summary>
		public virtual Graphics DrawTarget 
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		readonly List<Graphics> FDrawTargets = new List<Graphics>();
		/// <summary>
		/// Restores the most recently pushed target and removes it from the stack. Popping an empty
		/// stack sets the target to null instead of throwing, so unbalanced pops quietly lose the
		/// target.
		/// </summary>
		protected void PopDrawTarget()
		{
			if (FDrawTargets.Count > 0)
			{
				int index = FDrawTargets.Count - 1;
				DrawTarget = FDrawTargets[index];
				FDrawTargets.RemoveAt(index);
			}
			else
			{
				DrawTarget = null;
			}
		}

		/// <summary>
		/// Pushes the current target, which may be null; each push should be matched by one
		/// PopDrawTarget in reverse order.
		/// </summary>
		protected void PushDrawTarget() 
		{
			FDrawTargets.Add(DrawTarget);
		}

		internal List<CADXRef> XRefList = new List<CADXRef>();

		internal bool FastDrawPoint 
		{
			get { return FastDrawEnabled; }
			set { FastDrawEnabled = value; }
		}

		protected RenderMode CurrentRenderMode = RenderMode.Solid;
		public RenderMode RenderMode
		{
			get
			{
				return CurrentRenderMode;
			}
			set
			{
				SetRenderMode(value);
			}
		}

		/// <summary>
		/// The getter lazily creates black default settings, so it never returns null. The setter
		/// ignores null. If a store exists, it is updated through Assign, so references held
		/// elsewhere keep seeing the same object; otherwise a new settings object is built from the
		/// value.
		/// </summary>
		public CADPresenterSettings Settings
		{
			get
			{
				if (SettingsStore == null)
				{
					SettingsStore = new CADPresenterSettings(CADConst.clBlack);
				}
				return SettingsStore;
			}
			internal set
			{
				if (value != null)
				{
					if (SettingsStore != null)
					{
						SettingsStore.Assign(value);
					}
					else
					{
						SettingsStore = new CADPresenterSettings(value);
					}
				}
			}
		}

		/// <summary>
		/// The pen is touched only when the stored color differs from the requested one. For clNone
		/// or the Black draw mode, the painter's default color replaces the request. CurrentImage
		/// must therefore be set whenever clNone is assigned, and DrawPen must be non-null for any
		/// change.
		/// </summary>
		internal virtual Color CurrentDrawingColor
		{
			get
			{
				return DrawColor;
			}
			set
			{
				if (DrawColor != value)
				{
					DrawColor = value;
					if ((value == CADConst.clNone) || ((CurrentImage != null) && (CurrentImage.DrawMode == CADDrawMode.Black)))
					{
						DrawColor = Color.FromArgb(CurrentImage.Painter.Settings.DefaultColor);
					}
					DrawPen.Color = DrawColor;
				}
			}
		}

		/// <summary>
		/// The pen width is updated only on change, so repeated assignments of the same width cost
		/// nothing; DrawPen must be non-null.
		/// </summary>
		internal virtual float CurrentDrawingWidth
		{
			get
			{
				return DrawWidth;
			}
			set
			{
				if (DrawWidth != value)
				{
					DrawWidth = value;
					DrawPen.Width = DrawWidth;
				}
			}
		}

		public virtual DRect VisibleBox
		{
			get
			{
				return default(DRect);
			}
		}

		internal CADPresenter()
			: base()
		{
			FastDrawEnabled = true;
		}

		/// <summary>
		/// Recomputes extents through the converter, then selects the paper-space layout if one
		/// exists. Otherwise it falls back to the converter's first layout, which must then exist.
		/// </summary>
		public void GetExtents()
		{
			if (CurrentImage != null)
			{
				CurrentImage.Converter.DoExtents();
				if (CurrentImage.PaperSpaceLayout == null)
				{
					CurrentImage.CurrentLayout = CurrentImage.Converter.Layouts[0];
				}
				else
				{
					CurrentImage.CurrentLayout = CurrentImage.PaperSpaceLayout;
				}
			}
		}

		/// <summary>
		/// Treats the point as a row vector times a 4x4 matrix, with data[12] and data[13] as the
		/// translation. Example: identity plus a translation of (10, 20) maps (1.6, 2, 0) to x =
		/// (int)11.6 = 11 and y = 22. The cast truncates toward zero rather than rounding.
		/// </summary>
		internal Point ToScreenPoint(DPoint p)
		{
			int x = 0;
			int y = 0;

			x = (int)(p.X * Iterator.matrix.data[0] + p.Y * Iterator.matrix.data[4] + p.Z * Iterator.matrix.data[8] + Iterator.matrix.data[12]);
			y = (int)(p.X * Iterator.matrix.data[1] + p.Y * Iterator.matrix.data[5] + p.Z * Iterator.matrix.data[9] + Iterator.matrix.data[13]);

			return new Point(x, y);
		}

		/// <summary>
		/// Starts from the entity's own visibility flag and a valid bounding box, then narrows the
		/// result by layer visibility, plotting state, freezing and point display mode.
		/// </summary>
		internal bool IsEntityVisible(CADEntity AEntity, CADInsert ownerEntity, bool acheckLayer)
		{
			bool result = AEntity.Visibility && !DRect.IsBadRect(AEntity.Box);
			if (result)
			{
				CADLayer layer = CADConst.EntLayer(AEntity, ownerEntity);
				result &= (layer == null) || layer.Visible;

				if (!acheckLayer)
				{
					// With layer checking off, an insert stays visible even on a hidden layer; the
					// plotting, frozen and point checks below can still clear it.
					result |= AEntity.IsInsert;
				}
				// && binds tighter than ||. When not plotting, this passes; when plotting, the
				// entity needs no layer or a layer marked for plotting.
				result &= (CurrentImage != null) && (!CurrentImage.IsPlotting) || CurrentImage.IsPlotting && (layer == null || (layer != null && layer.IsPlotting));
				if (layer != null)
				{
					// Frozen layers, whether frozen directly or by the viewport, always hide the
					// entity, whatever was decided above.
					if (layer.Frozen || layer.IsFrozenByViewPort)
					{
						result = false;
					}
				}
				
				if (AEntity.EntType == EntityType.Point)
				{
					// Points are hidden when the converter's PointDisplayMode equals 1.
					result &= CurrentImage.Converter.Config.PointDisplayMode != 1;
					if ((Iterator.insert != null) && (Iterator.insert.EntType == EntityType.Dimension))
					{
						// For a point drawn inside a dimension, the owning insert must itself be
						// visible; this is checked recursively with layer checks turned on.
						result &= IsEntityVisible(ownerEntity, ownerEntity.Owner, true);
					}
				}
			}
			return result;
		}

		internal virtual void DrawPointWithSize(DPoint point, float size) { }
		internal virtual void DrawSegment(PointF point1, PointF point2) { }

		public virtual void Draw(Graphics e, RectangleF Rect, Region visibleRegion) { }
		/// <summary>
		/// Forwards to the three-argument overload with no visible region.
		/// </summary>
		public virtual void Draw(Graphics e, RectangleF Rect)
		{
			Draw(e, Rect, null);
		}

		internal virtual void DrawBoundsRect(DRect FExtents, RectangleF r) { }

		/// <summary>
		/// Passes the insert to the selector only when the iterator is at top level, that is when
		/// it has no current insert. During nested drawing, null is passed instead.
		/// </summary>
		internal void SetSelectedObject(object insert)
		{
			if (Iterator.insert == null)
			{
				CurrentImage.Selector.mouse.SetSelectedInsert(insert);
			}
			else
			{
				CurrentImage.Selector.mouse.SetSelectedInsert(null);
			}
		}

		protected virtual void DrawOrbitCircle(double xC, double yC, double zC, float radius, Color color, object graphics) {}
		/// <summary>
		/// Draws one circle of radius size at the center, then four circles of radius size2 at the
		/// two end points of each diameter. Both arrays need at least two entries.
		/// </summary>
		internal void DrawOrbitCircles(DPoint center, DPoint[] diameterPoints0, DPoint[] diameterPoints1, float size, float size2, Color color, object graphics)
		{
			DrawOrbitCircle(center.X, center.Y, center.Z, size, color, graphics);
			DrawOrbitCircle(diameterPoints0[0].X, diameterPoints0[0].Y, diameterPoints0[0].Z, size2, color, graphics);
			DrawOrbitCircle(diameterPoints0[1].X, diameterPoints0[1].Y, diameterPoints0[1].Z, size2, color, graphics);
			DrawOrbitCircle(diameterPoints1[0].X, diameterPoints1[0].Y, diameterPoints1[0].Z, size2, color, graphics);
			DrawOrbitCircle(diameterPoints1[1].X, diameterPoints1[1].Y, diameterPoints1[1].Z, size2, color, graphics);
		}

		public virtual void ClearBuffer() { }
		/// <summary>
		/// Does nothing when CADImage.IPrintMessage() returns true; otherwise it has the current
		/// image's selector destroy all its markers.
		/// </summary>
		public void ClearMarkers()
		{
			if (CADImage.IPrintMessage())
			{
				return;
			}
			if (CurrentImage != null)
			{
				CurrentImage.Selector.marker.DestroyAllMarkers();
			}
		}

		/// <summary>
		/// Disposes the iterator, empties the handler list and resets the pen fields. After this,
		/// setting the drawing color or width would dereference a null pen.
		/// </summary>
		public virtual void Dispose()
		{
			CADConst.DisposeObject(Iterator);
			Iterator = null;
			if (HandlerList != null)
			{
				HandlerList.Clear();
			}
			HandlerList = null;
			DrawPen = null;
			DrawColor = CADConst.clNone;
			DrawWidth = 0;
		}

		protected virtual void SetRenderMode(RenderMode rMode) { }

		internal virtual bool IsDrawOnBitMap
		{
			get { return false; }
		}

		public virtual bool UseDoubleBuffering
		{
			get
			{
				return false;
			}
			set { }
		}

		/// <summary>
		/// Writes cos and sin into the 2x2 block at rows and columns axisNum1/axisNum2 of an
		/// identity matrix, then post-multiplies the layout matrix by it. Example: 90 degrees about
		/// X (1, 2) gives Mat[1,1] and Mat[2,2] of about 0, Mat[1,2] = 1 and Mat[2,1] = -1. For Y,
		/// the sine is negated.
		/// </summary>
		protected void RotateInPlane(int axisNum1, int axisNum2, FaceModule.Axes axis, float angle)
		{
			CADMatrix Mat = new CADMatrix();
			Mat.IdentityMat();

			double sin = Math.Sin(CADMath.Radian(angle));
			double cos = Math.Cos(CADMath.Radian(angle));

			if (axis == FaceModule.Axes.Y)
			{
				sin = -sin;
			}
			Mat[axisNum1, axisNum1] = cos;
			Mat[axisNum2, axisNum2] = cos;
			Mat[axisNum1, axisNum2] = sin;
			Mat[axisNum2, axisNum1] = -sin;

			CurrentImage.CurrentLayout.SetMatrix(CADMatrix.MatXMat(CurrentImage.CurrentLayout.Matrix, Mat));
		}

		/// <summary>
		/// Rotates the model relative to the one of the coordinate planes. Axis - axis of rotation, and Angle - angle, in degree
		/// </summary>
		public virtual void Rotate(FaceModule.Axes Axis, float Angle)
		{
			// Angles beyond the int range are ignored entirely.
			if (Math.Abs(Angle) > 2147483647)
			{
				return;
			}

			// The angle is negated when a converter exists without a crossover matrix, for any
			// axis other than the enum's default value.
			if (CurrentImage.FConverter != null && !CurrentImage.FConverter.IsCrossoverMatrix && (Axis != default(FaceModule.Axes)))
				Angle = -Angle;

			// X and Y rotations are skipped only for an exactly zero angle. For Z, the division is
			// floating point, so only angles whose rounded magnitude is 0 are skipped: 0.4 is
			// skipped, while 45 gives 0.5 and proceeds.
			if (((Axis != FaceModule.Axes.Z) && (Angle != 0)) || ((Axis == FaceModule.Axes.Z) && (Math.Round(Math.Abs(Angle)) / 90 != 0)))
			{
				switch (Axis)
				{
					case FaceModule.Axes.X:
						{
							RotateInPlane(1, 2, Axis, Angle);
							break;
						}
					case FaceModule.Axes.Y:
						{
							RotateInPlane(0, 2, Axis, Angle);
							break;
						}
					case FaceModule.Axes.Z:
						{
							// Only Z rotations are accumulated into RotationAngle.
							RotationAngle += Angle;
							RotateInPlane(0, 1, Axis, Angle);
							break;
						}
				}
			}
		}

		public virtual void RotToView(CADViewDirection A3DView)
		{
			// The default view restores the reader's viewport direction and angle, with a zero
			// direction replaced by +Z (which mutates ReaderVPort). Every other view looks along
			// +Z with no angle.
			if (A3DView == CADViewDirection.Default)
			{
				if ((CurrentImage.ReaderVPort.X == 0) && (CurrentImage.ReaderVPort.Y == 0) && (CurrentImage.ReaderVPort.Z == 0))
				{
					CurrentImage.ReaderVPort.Z = 1;
				}
				CurrentImage.Converter.VPort = CurrentImage.ReaderVPort;
				CurrentImage.Converter.Angle = CurrentImage.ReaderAngle;
			}
			else
			{
				CurrentImage.Converter.VPort = new DPoint(0, 0, 1);
				CurrentImage.Converter.Angle = 0;
			}

			CurrentImage.Converter.DoExtents();

			CADMatrix matrix = new CADMatrix();
			matrix.IdentityMat();

			// Resetting to identity makes the rotations below absolute rather than added to the
			// previous view.
			CurrentImage.CurrentLayout.SetMatrix(matrix);

			if (A3DView == CADViewDirection.Front)
			{
				Rotate(FaceModule.Axes.X, -90);
			}
			else if (A3DView == CADViewDirection.Top || A3DView == CADViewDirection.Default)
			{
				// Top and Default apply no matrix rotation; they only record the negated layout Z
				// angle.
				RotationAngle = -CurrentImage.CurrentLayout.RotZAngle;
			}
			else if (A3DView == CADViewDirection.Bottom)
			{
				Rotate(FaceModule.Axes.Y, 180);
			}
			else if (A3DView == CADViewDirection.Left)
			{
				Rotate(FaceModule.Axes.Y, 90);
				Rotate(FaceModule.Axes.Z, 90);
			}
			else if (A3DView == CADViewDirection.Right)
			{
				Rotate(FaceModule.Axes.Y, -90);
				Rotate(FaceModule.Axes.Z, -90);
			}
			else if (A3DView == CADViewDirection.Back)
			{
				Rotate(FaceModule.Axes.X, 90);
				Rotate(FaceModule.Axes.Z, 180);
			}
			else if (A3DView == CADViewDirection.SWIsometric)
			{
				Rotate(FaceModule.Axes.Z, 45);
				// 54.73561 degrees is arccos(1/sqrt(3)), the angle between a cube diagonal and an
				// axis. After a 45-degree-family turn about Z, this tilt looks along a cube
				// diagonal, giving the isometric view. Rotate may still negate it as described
				// there.
				Rotate(FaceModule.Axes.X, -54.73561f);
			}
			else if (A3DView == CADViewDirection.SEIsometric)
			{
				Rotate(FaceModule.Axes.Z, -45);
				Rotate(FaceModule.Axes.X, -54.73561f);
			}
			else if (A3DView == CADViewDirection.NWIsometric)
			{
				Rotate(FaceModule.Axes.Z, 135);
				Rotate(FaceModule.Axes.X, -54.73561f);
			}
			else if (A3DView == CADViewDirection.NEIsometric)
			{
				Rotate(FaceModule.Axes.Z, -135);
				Rotate(FaceModule.Axes.X, -54.73561f);
			}

			// Refreshes the image border from the rotated layout's box; the flag is true when the
			// layout has a defined space.
			CurrentImage.SetExtBorder(CurrentImage.CurrentLayout.Box, (CurrentImage.CurrentLayout.Space != CADSpace.Undefined));

			ClearBuffer();
		}

		/// <summary>
		/// Resets the paper-space layout rather than the current layout, so PaperSpaceLayout must
		/// be non-null. It then restores the reader's viewport direction and angle and recomputes
		/// extents, but does not update the border.
		/// </summary>
		public virtual void RotDefault()
		{
			CADMatrix matrix = new CADMatrix();
			matrix.IdentityMat();

			CurrentImage.PaperSpaceLayout.SetMatrix(matrix);
			if ((CurrentImage.ReaderVPort.X == 0) &&
				 (CurrentImage.ReaderVPort.Y == 0) &&
				 (CurrentImage.ReaderVPort.Z == 0))
			{
				CurrentImage.ReaderVPort.Z = 1;
			}
			CurrentImage.FConverter.VPort = CurrentImage.ReaderVPort;
			CurrentImage.FConverter.Angle = CurrentImage.ReaderAngle;
			CurrentImage.FConverter.DoExtents();
			ClearBuffer();
		}

		public virtual void SaveImageToClipboard(DRect curRect)
		{
		}
		public virtual void SaveImageToClipboard(DRect curRect, PixelFormat pixelFormat)
		{
		}
		public virtual void SaveImageToClipboard(DRect curRect, Rectangle clipRect)
		{
		}

		public virtual void SaveToFile(
			string FileName,
			ImageFormat ImgFormat,
			DRect curRect,
			RectangleF rect,
			Graphics e)
		{
		}
		public virtual void SaveToFile(
			string FileName,
			ImageFormat ImgFormat,
			DRect curRect,
			PixelFormat pixelFormat,
			RectangleF rect,
			Graphics e)
		{
		}
		public void SaveToFile(
			string FileName,
			ImageFormat ImgFormat,
			DRect aCurRect,
			Rectangle clipRect)
		{
			// Create truncates an existing file, so no old trailing bytes remain after a shorter
			// image is written.
			Stream str = File.Open(FileName, FileMode.Create);
			// The stream is closed even if SaveToStream throws. Because the base SaveToStream is
			// empty, the file stays zero-length unless a subclass overrides that method.
			try
			{
				SaveToStream(str, ImgFormat, aCurRect, clipRect);
			}
			finally
			{
				str.Close();
			}
		}
		public void SaveToFile(
			string FileName,
			ImageFormat ImgFormat,
			DRect aCurRect,
			Rectangle clipRect,
			PixelFormat pixelFormat)
		{
			Stream str = File.Open(FileName, FileMode.Create);
			try
			{
				SaveToStream(str, ImgFormat, aCurRect, clipRect, pixelFormat);
			}
			finally
			{
				str.Close();
			}
		}
		public virtual void SaveToStream(Stream aSt, ImageFormat ImgFormat, DRect curRect)
		{
		}
		public virtual void SaveToStream(Stream aSt, ImageFormat ImgFormat, DRect curRect, PixelFormat pixelFormat)
		{
		}

		public virtual void SaveImageToClipboard(DRect curRect, Rectangle clipRect, PixelFormat pixelFormat)
		{
		}
		public virtual void SaveToStream(Stream str, ImageFormat ImgFormat, DRect aCurRect, Rectangle clipRect, PixelFormat format)
		{
		}
		public virtual void SaveToStream(Stream str, ImageFormat ImgFormat, DRect aCurRect, Rectangle clipRect)
		{
		}

		public virtual void DrawImage(Image image, DPoint[] points, bool transparent, Color transparentColor)
		{
		}
		public virtual void DrawPolyPolyLine(DPoint[] intPoints, int[] counts, bool allClosed)
		{
		}
		public virtual void DrawLine(DPoint p1, DPoint p2)
		{
			DrawPolyline(new DPoint[] { p1, p2 }, false);
		}
		/// <summary>
		/// Draws a line from p to GetAdditionalPoint(p). The base returns p itself, so this becomes
		/// a zero-length polyline unless a subclass supplies an offset point.
		/// </summary>
		public virtual void DrawPixel(DPoint p)
		{
			DrawLine(p, GetAdditionalPoint(p));
		}
		protected virtual DPoint GetAdditionalPoint(DPoint p)
		{
			return p;
		}
		public virtual void DrawPolyline(DPoint[] points, bool closed)
		{ }
		public virtual void FillPolyline(DPoint[] points)
		{
		}
		public virtual void FillPolyPolyLine(DPoint[] intPoints, int[] counts)
		{
		}
		public virtual void DrawString(string text, Font font, int color, DPoint point, CADTextHorizontalAlign align)
		{
		}
		#region Point operations

		/// <summary>
		/// These point operations throw in the base; only ConvertTo_T works here, returning a new
		/// DPoint built from p.
		/// </summary>
		public virtual DPoint Add_T(DPoint p1, DPoint p2)
		{
			throw new System.Exception("The method or operation is not implemented.");
		}

		public virtual DPoint Sub_T(DPoint p1, DPoint p2)
		{
			throw new System.Exception("The method or operation is not implemented.");
		}

		public virtual bool IsEqual_T(DPoint p1, DPoint p2)
		{
			throw new System.Exception("The method or operation is not implemented.");
		}

		public virtual DPoint ConvertTo_T(DPoint p)
		{
			return new DPoint(p);
		}

		#endregion
				
		#region Nested type: CADViewMode

		public enum CADViewMode
		{
			Draw,
			DrawAsPoint,
			Invisible,
		}

		#endregion
	}
}
