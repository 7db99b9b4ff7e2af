using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;

using TextRendering;

using CADImport.Sorting;

namespace CADImport
{
	/// <summary>
	/// Class to be used as base class derivered from <see cref="CADPresenter"/> to draw 
	/// entity's data in different controls.
	/// </summary>
	/// <remarks>It supplies basic engine functionalities to make the drawing 
	/// routine as fast and so optimize as possible.</remarks>
    public abstract class CADPainter<T> : CADPresenter, IPainter<T>, IDrawSurface<T> where T: new()
	{
		/// <summary>
		/// Buffer for 2d points to provide better speed on creating polylines.
		/// </summary>

		protected CADCollection<DPoint> PointBuffer;
		/// <summary>
		/// Buffer for 2d points to provide better speed on creating polylines.
		/// </summary>

		protected DynamicArray<T> VertexArray;

		/// <summary>
		/// It use for saving points coordinate for primitive drawing
		/// </summary>

		protected DynamicArray<T> SkippedPoints;

		/// <summary>
		/// Storage for <see cref="CADClip"/> object which presents a track of clippings data that are
		/// applied to entities.
		/// </summary>

		protected Stack<Object> DisposableStack;

		/// <summary>
		/// Storage for points for polygonal cliping which are applied to entities.
		/// </summary>

		protected Stack<Object> ClipStack;

		/// <summary>
		/// <see cref="System.Windows.Forms.Control"/> for drawing.
		/// </summary>

		protected System.Windows.Forms.Control RenderControl;

		/// <summary>
		/// True, if the trial overlay is not drawn after drawing.
		/// </summary>

		internal bool SuppressOverlay = false;

		/// <summary>
		/// Text renderer using for drawing
		/// </summary>

		internal TextRendererBase TextRenderer = null;

		/// <summary>
		/// True, if the trial overlay uses the saved view bounds.
		/// </summary>

		protected bool UseSavedRect;

		/// <summary>
		/// True, if incoming points must be filtered  to exclude points too close to each other.
		/// </summary>

		protected bool MergeDuplicates = true;

		/// <summary>
		/// <strong>Abstract method.</strong>
		/// <para></para>
		/// Returns converted data's point, according to <paramref name="matrix"/> and <paramref name="point"/>.
		/// <para></para>
		/// The method is redefined in each concrete class.
		/// </summary>
		/// <param name="point"><see cref="DPoint"/> to be converted.</param>
		/// <param name="matrix"><see cref="CADMatrix"/> that is used  for conversion.</param>
		/// <returns>Converted point as data - type <typeparamref name="T"/>.</returns>


		protected abstract T CalcPoint(DPoint point, CADMatrix matrix);

		/// <summary>
		/// <strong>Abstract method.</strong>
		/// <para></para>
		/// Draws several polylines from the converted vertices.
		/// <para></para>
		/// The method is redefined in each concrete class.
		/// </summary>
		/// <param name="beginIndexes">Start indexes of the polylines in the vertex array.</param>
		/// <param name="counts">Counters of vertices and operations for drawing.</param>

		protected abstract void DrawPolyPolyDataExt(int[] beginIndexes, int[] counts);

		/// <summary>
		/// <strong>Abstract method.</strong>
		/// <para></para>
		/// Returns visible area of <see cref="CADEntity"/> 
		/// </summary>
		/// <param name="Ent"><see cref="CADEntity"/>  for process.</param>
		/// <returns>Area of visible part of entity.</returns>

		protected abstract RectangleF GetVisibleBox(CADEntity Ent);

		/// <summary>
		/// <strong>Abstract method.</strong>
		/// <para></para>
		/// Returns mode (kind and sort) of visibility of <see cref="CADEntity"/>.
		/// </summary>
		/// <param name="Ent"><see cref="CADEntity"/>  for process.</param>
		/// <returns>Mode of visibility.</returns>




		protected abstract CADViewMode IsInViewVolume(CADEntity Ent);

		/// <summary>
		/// <strong>Abstract method.</strong>
		/// <para></para>
		/// Fills a polygon from converted coordinates.
		/// <para></para>
		/// The method is redefined in each concrete class.
		/// </summary>

		protected abstract void DrawFillPolyData();

		/// <summary>
		/// <strong>Abstract method.</strong>
		/// <para></para>
		/// Draws <see cref="CADPolyline"/> from converted coordinates.
		/// <para></para>
		/// The method is redefined in each concrete class.
		/// </summary>

		protected abstract void DrawPolyPolyData();

		/// <summary>
		/// <strong>Abstract method.</strong>
		/// <para></para>
		/// Draws <see cref="CADPolyline"/> from converted coordinates.
		/// <para></para>
		/// The method is redefined in each concrete class.
		/// </summary>

		protected abstract void DrawPolyData(bool closed);

		/// <summary>
		/// <strong>Abstract method.</strong>
		/// <para></para>
		/// Adds <see cref="CADPolyLine"/> (edge) to convert coordinates.
		/// <para></para>
		/// The method is redefined in each concrete class.
		/// </summary>

		protected abstract void AddEdge(int old_index, int p, int maxIndex, Object indexList);

		/// <summary>
		/// <strong>Abstract method.</strong>
		/// <para></para>
		/// Draws <see cref="CADPolyline"/>.
		/// <para></para>
		/// The method is redefined in each concrete class.
		/// </summary>

		protected abstract void DrawPolygonMesh(int M, int N, Object sender);

		/// <summary>
		/// <strong>Abstract method.</strong>
		/// <para></para>
		/// Draws an image entity.
		/// <para></para>
		/// The method is redefined in each concrete class.
		/// </summary>

		protected abstract void DrawImage(Object sender);

		/// <summary>
		/// <strong>Abstract method.</strong>
		/// <para></para>
		/// Draws an edge between two points.
		/// <para></para>
		/// The method is redefined in each concrete class.
		/// </summary>

		protected abstract void Edge(DPoint F1, DPoint F2);

		/// <summary>
		/// <strong>Abstract method.</strong>
		/// <para></para>
		/// Applys <see cref="CADPen"/> to drawing.
		/// <para></para>
		/// The method is redefined in each concrete class.
		/// </summary>

		protected abstract void SetSelectedStyle(Object sender);

		/// <summary>
		/// <strong>Abstract method.</strong>
		/// <para></para>
		/// Draws <see cref="CADPolyline"/>.
		/// <para></para>
		/// The method is redefined in each concrete class.
		/// </summary>

		protected abstract void DrawPolyFaceMesh(Object sender);




		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the <see cref="CADPainter{T}"/> 
		/// is reclaimed by garbage collection.
		/// </summary>

		/// <remarks>This method overrides <see cref="CADImport.CADPresenter.Dispose"/>,  and executes  when there is no longer 
		/// any reference to the <see cref="CADPainter{T}"/>.
		/// </remarks>

		public override void Dispose()
		{
			RenderControl = null;
			CADConst.DisposeObject(TextRenderer);
			TextRenderer = null;

			while (DisposableStack.Count>0)
				CADConst.DisposeObject(DisposableStack.Pop() as IDisposable);

			while (ClipStack.Count>0)
				CADConst.DisposeObject(ClipStack.Pop() as IDisposable);

			base.Dispose();
		}



		/// <summary>
		/// Calls virtual method for getting converted point.
		/// </summary>

		protected T ConvertPoint(DPoint a)
		{
			return this.ConvertTo_T(a);
		}


		/// <summary>
		/// Overloads <see cref="AddTransformedPoint(DynamicArray&lt;T&gt;, CADMatrix, DPoint, bool)">AddTransformedPoint</see> method and calls it for processing.
		/// </summary>

		protected bool AddPointAt(double a, double e, CADMatrix i, bool j)
		{
			// Merging applies only when both MergeDuplicates and j are set.
			return this.AddTransformedPoint(this.VertexArray, i, new DPoint(a, e, 0), MergeDuplicates ? j : false);
		}





		/// <summary>
		/// Adds converted point to data.
		/// If flag is <b>true</b>  adds to data from first point without exceding correction.
		/// </summary>

		internal bool AddTransformedPoint(DynamicArray<T> a, CADMatrix e, DPoint i, bool j)
		{
			T l;
			if (j)
			{
				l = this.CalcPoint(i, e);

				// With merging on, a point equal to the last stored point is dropped and the
				// method returns false. Callers count only the true results.
				if (a.Length == 0 || !this.IsEqual_T(a.Last, l))
				{
					a.Add(l);
					return true;
				}
				return false;
			}
			else
			{
				a.Add(this.CalcPoint(i, e));
				return true;
			}
		}


		/// <summary>
		/// Overload of <see cref="AddTransformedPoint(DynamicArray&lt;T&gt;, CADMatrix, DPoint, bool)">AddTransformedPoint</see> method.
		/// </summary>

		internal bool AddPointXY(DynamicArray<T> a, CADMatrix e, double i, double j, bool l)
		{
			return AddTransformedPoint(a, e, new DPoint(i, j, 0), l);
		}

		/// <summary>
		/// Returns converted point.
		/// </summary>

		public T GetPoint(DPoint P)
		{
			return this.CalcPoint(P, iterationState.matrix);
		}

		/// <summary>
		///  Draws the canvas background by filling the supplied bounding rectangle.
		/// </summary>

		/// <param name="backColor">Color of background.</param>
		/// <param name="rect">Rectangle coordinates.</param>

		protected virtual void DrawBackground(Int32 backColor, DRect rect)
		{
			// The background is not drawn while isPainting is set. The rect is filled as four
			// corners in identity space.
			if (!isPainting)
			{
				T[] pts = new T[4];
				pts[0] = this.CalcPoint(rect.TopLeft, CADMatrix.Identity);
				pts[1] = this.CalcPoint(new DPoint(rect.right, rect.top, 0), CADMatrix.Identity);
				pts[2] = this.CalcPoint(rect.BottomRight, CADMatrix.Identity);
				pts[3] = this.CalcPoint(new DPoint(rect.left, rect.bottom, 0), CADMatrix.Identity);
				CurrentDrawingColor = Color.FromArgb(backColor);
				FillPolyline(pts);
				pts = null;
			}
		}


		/// <summary>
		/// Contains <see cref="CADImport.CADPresenter.Draw(Graphics, RectangleF)"/> functionality before drawing.
		/// </summary>

		protected virtual void BeforeDraw(DRect rect)
		{
			if ((Settings != null) && (Settings.IsShowBackground))
				DrawBackground(Settings.BackgroundColor, rect);
		}

		/// <summary>
		/// Contains <see cref="CADImport.CADPresenter.Draw(Graphics, RectangleF)"/> functionality after drawing.
		/// </summary>

		protected virtual void AfterDraw(DRect rect)
		{
			if (!SuppressOverlay)
				DrawTrialOverlay(rect);
		}


		/// <summary>
		/// Checks conditions when double buffering is ready.
		/// </summary>
		/// <returns>True, if double buffering is ready.</returns>

		protected virtual bool IsReadyDraw()
		{
			return !UseDoubleBuffering || IsReadyMetafile() || (!UseDoubleBuffering || (currentImage is CADImport.RasterImage.CADRasterImage));
		}

		/// <summary>
		/// Checks conditions when metafile is ready.
		/// </summary>
		/// <returns>True, if metafile is ready.</returns>

		protected virtual bool IsReadyMetafile()
		{
			return false;
		}

		/// <summary>
		/// Draws from metafile created in double buffering.
		/// </summary>
		/// <param name="Rect">Drawing rectangle.</param>

		protected virtual bool DrawBufMetafile(RectangleF Rect)
		{
			return false;
		}

		/// <summary>
		/// Supplies drawing with special settings before draeing is started.
		/// </summary>

		protected virtual bool SetSpecialparameters()
		{
			return true;
		}


		/// <summary>
		/// Overload <see cref="Draw(Graphics,RectangleF,Region)">Draw</see> method.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="Rect"></param>

		public override void Draw(Graphics e, RectangleF Rect)
		{
			Draw(e, Rect, null);
		}

		/// <summary>
		/// Overload <see cref="Draw(Graphics,RectangleF)">Draw</see> method.
		/// </summary>

		/// <param name="e">Drawing surface.</param>
		/// <param name="Rect">Draw rectangle.</param>
		/// <param name="visibleRegion">Visible region.</param>

		/// <remarks>Main function of all <see cref="CADPainter{T}"/> objects.</remarks>

		public override void Draw(Graphics e, RectangleF Rect, Region visibleRegion)
		{
			this.DrawTarget = e;

			DrawImageFrame(this.currentImage, (DRect)Rect);
		}


		/// <summary>
		/// Holds the painter lock for the whole frame. Returns early when the image flags ado.
		/// </summary>
		protected void DrawImageFrame(CADImage a, DRect e)
		{
			viewBounds = e;

			lock (this)
			{
				try
				{
					if (currentImage.ado) return;

					// Changed settings invalidate the buffered output before this frame is drawn.
					if (presenterSettings != null && presenterSettings.SettingsModifided)
					{
						presenterSettings.SettingsModifided = false;
						ClearBuffer();
					}

					if (a.Selector.MarkerSurface != null) 
						a.Selector.MarkerSurface.ClearSurface();

					if (!SetSpecialparameters()) return;



					// The scale must be set before the background and entities, because both
					// convert points through iterationState.matrix.
					ApplyScale(GetDrawingRect((RectangleF)e));

					BeforeDraw(e);

					if (IsReadyDraw())
						DrawEnt("CAD Import .NET - evaluation only");
					if (Settings.IsDraw3DAxes)
						DrawAxes(a.AbsWidth, a.AbsHeight);

					// =============================
					// Draw Selections...

					Dictionary<ulong, CADCollection<Professional.Marker>>.Enumerator aiter = currentImage.Selector.MarkerStore.euu.GetEnumerator();
					int i;
					while (aiter.MoveNext())
					{
						for (i = 0; i <= aiter.Current.Value.Count - 1; i++)
							aiter.Current.Value[i].Paint(DrawTarget, currentImage);
					}
					// =============================

					if (UseDoubleBuffering && !IsReadyMetafile() && !(a is CADImport.RasterImage.CADRasterImage))
					{
						this.FlushBuffer();

						if (IsReadyMetafile() && DrawBufMetafile((RectangleF)e)) DrawTrialOverlay(e);
					}

					AfterDraw(e);
				}
				catch (Exception ex)
				{
					// Any failure in the frame is reported in a message box and is not rethrown.
					MessageBox.Show(ex.StackTrace, "Error in Draw method", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				}
				finally
				{
					// The xref stack is cleared on every exit, so an interrupted frame does not
					// carry xrefs into the next one.
					xrefs.Clear();
				}
			}
		}



		/// <summary>
		/// Allows for corrections and prepares for draeing.
		/// </summary>

		protected virtual RectangleF GetDrawingRect(RectangleF Rect)
		{
			return Rect;
		}






		/// <summary>
		/// Method for createing text.
		/// </summary>
		/// <param name="aCADText"><see cref="CADText"/> for process.</param>
		/// <param name="ACADVertex">Incoming vertices</param>
		/// <param name="FontInf"><see cref="FontParams"/>class which is the container for text`s parameters </param>
		/// <param name="DrawOnBitMap">Flag of necessity of text`s drawing.</param>

		internal void DrawShxText(CADText aCADText, CADCollection<SHXVertex> ACADVertex,
			FontParams FontInf, bool DrawOnBitMap)
		{
			// Strokes are collected into one vertex array. beginIndexes and counts record where
			// each pen-down run starts and how long it is, so all runs are drawn in one
			// DrawPolyPolyDataExt call.
			ClearVertexArray();
			SHXVertex LastVertex = new SHXVertex();
			SHXVertex ACADPoint, altPoint;
			double coefH;

			// Scales glyph units to the text height, for example height 2.5 over ascent 10 gives
			// 0.25. A zero ascent falls back to 1 to avoid dividing by zero.
			if (FontInf.above != 0)
				coefH = aCADText.Height / FontInf.above;
			else
				coefH = 1;
			CADMatrix M = CADMatrix.MatXMat(aCADText.SHXMatrix, this.iterationState.matrix);
			// Vertex 0 only seeds the pen position, and the loop starts at 1. The collection must
			// not be empty; DrawText only calls this when cl.Count > 0.
			altPoint = ACADVertex[0];

			DynamicArray<int> beginIndexes = new DynamicArray<int>(ACADVertex.Count);
			DynamicArray<int> counts = new DynamicArray<int>(ACADVertex.Count);

			int pointsInArray = 0;
			int beginIndex = 0;
			for (int i = 1; i < ACADVertex.Count; i++)
			{
				ACADPoint = ACADVertex[i];

				// Pen-up closes the current run, if it has points, and moves the start position
				// without drawing.
				if (!(ACADPoint.penDown))
				{
					altPoint = ACADPoint;

					if (pointsInArray > 0)
					{
						counts.Add(pointsInArray);
						beginIndexes.Add(beginIndex);

						beginIndex += pointsInArray;
						pointsInArray = 0;
					}

				}
				else if (ACADPoint.bulge == 0)
				{
					// The first point of a run is added without merging, so every run starts with
					// its own start point even if it matches the previous run's end.
					if (pointsInArray == 0)
						if (AddPointAt(altPoint.X * coefH, altPoint.Y * coefH, M, false))
							pointsInArray++;
					if (AddPointAt(ACADPoint.X * coefH, ACADPoint.Y * coefH, M, true))
						pointsInArray++;
					altPoint = ACADPoint;
				}
				else
					pointsInArray += AddArcVertices(ACADPoint, LastVertex, ref altPoint, coefH, M, (pointsInArray > 0));

				LastVertex = ACADPoint;
			}

			// Flushes the last run, which no pen-up closed.
			if (pointsInArray > 0)
			{
				beginIndexes.Add(beginIndex);
				counts.Add(pointsInArray);
			}

			this.DrawPolyPolyDataExt(beginIndexes.GetBuffer(), counts.GetBuffer());

			beginIndexes = null;
			counts = null;
		}



		/// <summary>
		/// Method for drawing tets .
		/// </summary>
		/// <param name="aCADText"><see cref="CADText"/> for process.</param>
		/// <param name="DrawOnBitMap">Flag of necessity of text`s drawing.</param>

		protected void DrawTextEntity(CADText aCADText, bool DrawOnBitMap)
		{
			string fontName = aCADText.BaseFontName;
			FontStyle txtStyle = aCADText.TextStyle;
			CADMatrix matrix = CADMatrix.MatXMat(aCADText.Transform, this.iterationState.matrix);
			this.SetSelectedStyle(aCADText);
			CADConst.DoScale2D(ref this.iterationState);
			if (aCADText.WidthScale == 0 || aCADText.Text.Trim() == String.Empty)
				return;
			FontHandle fontStorage = FontCache.Shared[fontName, txtStyle];
			fontStorage.dku(aCADText.UnicodeText);

			if (TextRenderer != null)
				TextRenderer.Draw(aCADText.UnicodeText, fontStorage, txtStyle, matrix);
		}

		protected int AddArcVertices(SHXVertex a, SHXVertex e, ref SHXVertex i, double j, CADMatrix l, bool m)
		{
			double n, p, r, t;
			double x = 0, y = 0;
			double z, @as, bt, by, cb;
			int @do;
			int dt = 0;

			// Bulge arc. z is half the included angle, so @as = 2z/47 is one of 47 equal steps
			// over the whole arc. For bulge 1 (a semicircle) z = pi/2 and @as = pi/47, so 47 steps
			// turn through pi.
			z = Math.Atan(a.bulge) * 2;
			@as = (z / 47) * 2;
			by = Math.Sin(@as);
			cb = Math.Cos(@as);
			// bt is the distance from the chord midpoint to the centre, in half-chord units. (n,
			// p) is that centre, offset perpendicular to the chord. For bulge 1, bt = 0 and the
			// centre is the midpoint. The caller only gets here when bulge is not 0, so 1 / bulge
			// does not divide by zero.
			bt = (1 / a.bulge - a.bulge) / 2;
			n = (a.X + e.X - bt * (a.Y - e.Y)) / 2;
			p = (a.Y + e.Y + bt * (a.X - e.X)) / 2;
			r = e.X;
			t = e.Y;

			// Each step rotates the previous point (r, t) about the centre, starting from the last
			// vertex e. After 47 steps x and y lie on the arc end.
			for (@do = 0; @do < 47; ++@do)
			{
				x = n + (r - n) * cb - (t - p) * by;
				y = p + (r - n) * by + (t - p) * cb;
				// The first point may be added without merging (m false). Once one point has been
				// added, later points merge with their neighbour, so near-identical arc samples
				// collapse.
				if (AddPointAt(x * j, y * j, l, m))
				{
					dt++;
					m = true;
				}
				r = x;
				t = y;
			}
			// The end of the arc becomes the start of the next stroke segment.
			i.X = x;
			i.Y = y;

			return dt;
		}

		/// <summary>
		/// Clears arrays for primitive drawing.
		/// </summary>

		protected virtual void ClearVertexArray()
		{
			VertexArray.Clear();
			SkippedPoints.Clear();
		}


		/// <summary>
		/// Scaling delinator.
		/// </summary>

		internal Single HCoef
		{
			get
			{
				return iterationState.yScale;
			}
			set
			{
				iterationState.yScale = value;
			}
		}

		#region Constructor
		/// <summary>
		/// Creates a new instance of the <see cref="CADPainter{T}"/>class.
		/// </summary>

		public CADPainter()
		{
			PointBuffer = new CADCollection<DPoint>();
			VertexArray = new DynamicArray<T>();
			SkippedPoints = new DynamicArray<T>();
			DisposableStack = new Stack<Object>();
			ClipStack = new Stack<Object>();
			iterationState = new CADIterate();
			presenterSettings = new CADPresenterSettings();
			presenterSettings.Parent = CADConst.DefaultPresenterSettings;
			this.drawColor = Color.FromArgb(presenterSettings.DefaultColor);
			this.drawPen = new Pen(drawColor);
			drawWidth = drawPen.Width;
			drawColor = drawPen.Color;
		}

		/// <summary>
		/// Overload <see cref="CADPainter{T}"/> constructor.
		/// </summary>

		public CADPainter(System.Windows.Forms.Control render)
		{
			PointBuffer = new CADCollection<DPoint>();
			VertexArray = new DynamicArray<T>();
			SkippedPoints = new DynamicArray<T>();
			DisposableStack = new Stack<Object>();
			ClipStack = new Stack<Object>();
			iterationState = new CADIterate();
			presenterSettings = new CADPresenterSettings();
			presenterSettings.Parent = CADConst.DefaultPresenterSettings;
			this.drawColor = Color.FromArgb(presenterSettings.DefaultColor);
			this.drawPen = new Pen(drawColor);
			drawWidth = drawPen.Width;
			drawColor = drawPen.Color;
		}
		#endregion
		#region Draw all file

		/// <summary>
		/// Draws all entities of the drawing.
		/// </summary>

		protected virtual void DrawEnt(string aVal)
		{
			// Handlers are attached for this iteration only and detached in finally, so repeated
			// frames do not stack duplicate subscriptions.
			this.currentImage.Converter.AutoInsert = false;
			EventHandler insertEvHandler = new EventHandler(this.EnterInsert);
			EventHandler viewportEvHandler = new EventHandler(this.EndViewPortClip);
			EventHandler xrefEvHandler = new EventHandler(this.EndXRefClip);


			this.currentImage.Converter.OnInsertEvent += insertEvHandler;
			this.currentImage.Converter.OnViewPortEvent += viewportEvHandler;
			this.currentImage.Converter.OnXRefEvent += xrefEvHandler;

			this.currentImage.Converter.Params = this.iterationState;

			try
			{ this.currentImage.CurrentLayout.Iterate(this.currentImage.Converter, DrawEntity, this.DoFinish); }
			finally
			{
				this.currentImage.Converter.OnInsertEvent -= insertEvHandler;
				this.currentImage.Converter.OnViewPortEvent -= viewportEvHandler;
				this.currentImage.Converter.OnXRefEvent -= xrefEvHandler;
			}
		}


		/// <summary>
		/// Draws entities when it not None.
		/// </summary>
		/// <param name="entities">Collection of entities to be drawn.</param>

		public void DrawEntities(SortedList entities)
		{
			int count = entities.Count;
			for (int i = 0; i < count; i++)
			{
				DrawEntity((CADEntity)entities.GetByIndex(i));
			}
		}

		/// <summary>
		/// Handles insert event.
		/// </summary>

		protected virtual void EnterInsert(object Sender)
		{
			// Runs when an insert is entered and again when it is finished. A clipped insert pops
			// the clip it pushed in DrawInsertOrDimension.
			if (((CADInsert)Sender).Enters)
			{
				iterationState.additional = Convert.ToByte(CADConst.abk(iterationState.matrix));

				if (Sender is ClippedInsert && ClipStack.Count > 0)
				{
					DisableClip(ClipStack.Pop());
				}
			}
		}

		protected void EndXRefClip(object a)
		{
			// Only pops when a is the top xref, so ends that arrive out of order leave the stack
			// unchanged.
			if (xrefs.Count > 0 && (object)xrefs[xrefs.Count - 1] == a)
				xrefs.RemoveAt(xrefs.Count - 1);
		}

		/// <summary>
		/// Draws watermark.
		/// </summary>

		protected void DrawTrialOverlay(DRect a)
		{
			// Licensed runs draw no overlay. Rects whose width plus height is under 60 are
			// skipped.
			if (Protection.RegistrationState > 0) return;
			if ((a.Width) + (a.Height) < 60) return;

			RectangleF regFillRect = (RectangleF)a;
			if (UseSavedRect)
				regFillRect = (RectangleF)viewBounds;
			Single EMW = 1;
			if (currentImage.MMToPixelX != 0)
			{
				// 0.25 mm in device units. A zero, infinite or NaN ratio keeps 1.
				EMW = (Single)(0.250 / currentImage.MMToPixelX);
				if (float.IsInfinity(EMW) || float.IsNaN(EMW)) EMW = 1;
			}
			DrawTrialText(regFillRect, EMW);
		}

		protected void DrawTrialText(RectangleF a, Single e)
		{
			if (Protection.RegistrationState > 0) return;

			double EMW = 100;
			double EMF = a.Width;
			double EMH = a.Height;
			Int32 EMC = Color.DarkSlateGray.ToArgb();
			if (currentImage.Painter.Settings.BackgroundColor == Color.White.ToArgb())
				EMC = Color.Black.ToArgb();
			Font drawFont = null;
			CADDrawMode EMD = currentImage.DrawMode;
			try
			{
				string sWTR = "Trial version";

				FontFamily fontFamily = currentImage.Converter.SHXSettings.DefaultSHXTTFFont;
				// Font size is the width over 100, scaled by e. Text is tiled in a grid of about 5
				// columns by 8 rows across the rect.
				drawFont = new Font(fontFamily, (float)System.Math.Abs(EMF / EMW / e), FontStyle.Regular);

				DPoint pt = DPoint.Empty;

				double shiftX = EMF / 5;
				double shiftY = EMH / 8;

				// Forces Normal draw mode for the watermark. The saved mode is restored in finally
				// even if drawing throws.
				if (EMD != CADDrawMode.Normal)
					currentImage.DrawMode = CADDrawMode.Normal;
				for (double j = 0; j < EMF; j += shiftX)
				{
					for (double i = 0; i < EMH; i += shiftY)
					{
						pt.X = j + a.Left;
						pt.Y = i + a.Top;
						this.DrawString(sWTR, drawFont, EMC, this.ConvertPoint(pt), CADTextHorizontalAlign.Left);
					}
				}
			}
			catch (Exception)
			{ ; }
			finally
			{
				if (EMD != currentImage.DrawMode)
					currentImage.DrawMode = EMD;
				if (drawFont != null)
					drawFont.Dispose();
			}
		}

		/// <summary>
		/// Sets color of point.
		/// </summary>

		protected virtual void DoDrawAsPoint(CADEntity Ent)
		{
			this.CurrentDrawingColor = CADConst.EntColor(Ent, iterationState.insert);
		}

		/// <summary>
		/// Viewports are always passed on, even when not visible, so their clip is pushed and later
		/// popped by EndViewPortClip. VisibleBoundary only controls whether the frame is drawn.
		/// </summary>
		public bool DrawEntity(CADEntity Ent)
		{
			bool result = false;

			switch (this.IsInViewVolume(Ent))
			{
				case CADViewMode.DrawAsPoint: this.DoDrawAsPoint(Ent); break;
				case CADViewMode.Invisible: break;
				default:
					{
						bool visible = this.IsEntityVisible(Ent, iterationState.insert, false);

						if (Ent is CADViewPort)
						{
							((CADViewPort)Ent).VisibleBoundary = visible;
							result = this.DrawEntityByType(Ent);
							return result;
						}
						else
						{
							if (!visible) return result;
							this.CurrentDrawingColor = CADConst.EntColor(Ent, iterationState.insert);
							result = this.DrawEntityByType(Ent);
						}
						break;
					}
			}
			return result;
		}

		/// <summary>
		/// Returns whether the block exists, which tells the iterator whether to enter it.
		/// Dimensions are entered only while dimensions are visible.
		/// </summary>
		protected bool DrawInsertOrDimension(Object a)
		{
			bool hasBlock = ((CADInsert)a).Block != null;

			if (a is CADInsert)
			{
				if (hasBlock && ((CADInsert)a).Block.LinkedXRef != null && ((CADInsert)a).Block.LinkedXRef.CADImage != null)
				{
					((CADInsert)a).Block.LinkedXRef.CADImage.MMToPixelX = currentImage.MMToPixelX;
					((CADInsert)a).Block.LinkedXRef.CADImage.Painter.Settings.DefaultColor = currentImage.Painter.Settings.DefaultColor;
				}
			}
			SetSelectedStyle(a);
			if (IsDrawOnBitMap)
				SetCursorTarget(a);

			if (a is CADDimension)
			{
				if (currentImage.DimensionsVisible)
					((CADInsert)a).Enters = hasBlock;
				else
					((CADInsert)a).Enters = false;
			}
			else
			{
				((CADInsert)a).Enters = hasBlock;

				// The clip box is closed as a 5-point ring with point 4 equal to point 0. The
				// pushed clip is popped in EnterInsert, which runs only for an insert that is
				// entered, so the clip is pushed only when the block exists.
				if (a is ClippedInsert && hasBlock)
				{
					DynamicArray<T> points = new DynamicArray<T>(5);
					DRect d = ((ClippedInsert)a).ClipBox;

					points.Length = 5;
					points[0] = GetRgnPoint(d.TopLeft, new DPoint(-1, 1, 0));
					points[1] = GetRgnPoint(new DPoint(d.right, d.top, d.z1), new DPoint(1, 1, 0));
					points[2] = GetRgnPoint(d.BottomRight, new DPoint(1, -1, 0));
					points[3] = GetRgnPoint(new DPoint(d.left, d.bottom, d.z2), new DPoint(-1, -1, 0));
					points[4] = points[0];

					ClipStack.Push(BeginClip(points));
				}
			}

			return hasBlock;
		}

		protected virtual T GetRgnPoint(DPoint P, DPoint ADD)
		{
			return this.GetPoint(P);
		}

		protected bool DrawDimensionEntity(Object a)
		{
			if (!currentImage.DimensionsVisible)
				return false;
			bool hasBlock = ((CADDimension)a).Block != null;

			if (hasBlock && currentImage != null)
			{
				if (currentImage.Selector != null)
					SetCursorTarget(a);
			}
			return hasBlock;
		}

		protected bool DrawEntityByType(CADEntity a)
		{
			bool result = false;
			switch (a.EntType)
			{
				case EntityType.Line: this.DrawLineEntity(a); break;
				case EntityType.Point: this.DrawPointEntity(a); break;
				case EntityType.Solid:
				case EntityType.Trace: this.DrawSolidEntity(a); break;
				case EntityType.Circle: this.DrawCircle(a); break;
				case EntityType.Arc:
				case EntityType.Ellipse: this.DrawArcEntity(a); break;
				case EntityType.Polyline:
				case EntityType.LWPolyline:
				case EntityType.DWGPolyline: this.DrawPolyLine(a); break;
				case EntityType.Spline:
				case EntityType.Helix: this.DrawSplineEntity(a); break;
				case EntityType.Leader: this.DrawLeader(a); break;
				case EntityType.Dimension: result = this.DrawDimensionEntity(a); break;
				case EntityType.Insert:
				case EntityType.MText:
				case EntityType.Gradient:
				case EntityType.Tolerance:
				case EntityType.MLine: result = this.DrawInsertOrDimension(a); break;
				case EntityType.Text:
				case EntityType.Attdef:
				case EntityType.Attrib: this.DrawText(a); break;
				case EntityType.Shape: this.DrawShape(a); break;
				case EntityType._3DFace: this.Draw3dFace(a); break;
				case EntityType.Hatch:
				case EntityType.PolyPolygon:
				case EntityType.CurvePolygon:
				case EntityType.GradientPolygon: this.DrawHatch(a); break;
				case EntityType.ImageEnt: this.DrawImageEntity(a); break;
				case EntityType.Viewport: this.DrawViewPort(a); break;
				case EntityType.Region:
				case EntityType._3DSolid:
				case EntityType.Body: this.DrawSkippedEntity(a); break;
				case EntityType.Ole2Frame: this.DrawOle2Frame(a); break;
				case EntityType.FlatPoly: this.DrawFlatPolyEntity(a); break;
				case EntityType.FlatHatch: this.DrawFlatHatchEntity(a); break;
				case EntityType.XRef: this.RegisterXRef(a); break;
				case EntityType.Wipeout: this.DrawWipeout(a); break;
			}
			return result;
		}

		/// <summary>
		/// Draws a polyline with its line type.
		/// </summary>

		protected void DrawPointSet(CADCollection<DPoint> aPolyPoints, CADCollection<DPoint> dDottedSingPts,
			bool closed, SGLines fLines, double aLMul)
		{
			double minLen = 0;
			bool isSolid = fLines == null || fLines.IsSolid();

			// The length of one full dash pattern in drawing units, used to decide whether dashes
			// would be too small to see.
			if (!isSolid) minLen = fLines.MaxSize * fLines.Scale * aLMul * GetLineTypeScale();

			int type = AddCollectionSegments(aPolyPoints, dDottedSingPts, isSolid, minLen);

			// Only result 1 (one polyline) and 2 (many segments) draw. 0 and 3 draw nothing here.
			switch (type)
			{
				case 1: DrawPolyData(closed); break;
				case 2: DrawPolyPolyData(); break;
			}
		}

		protected void DrawSolidPoints(CADCollection<DPoint> a)
		{
			DrawPointList(a, CADTypePoints.Lines);
			DrawPolyPolyData();
		}

		private double GetLineTypeScale()
		{
			CADConverter Cv = Image.Converter;

			if (xrefs.Count > 0)
			{
				CADXRef xref = xrefs[xrefs.Count - 1];
				if (xref.xrefImage != null)
					Cv = xref.xrefImage.Converter;
			}
			return Cv.LScale;
		}

		internal void DrawSegment(double a, double e, double i, double j, CADMatrix l)
		{
			ClearVertexArray();
			AddPointAt(a, e, l, false);
			AddPointAt(i, j, l, true);
			this.DrawPolyData(false);
		}


		/// <summary>
		/// Dash pairs: a[l] to a[l+1]. A trailing odd point is dropped, for example 7 points give
		/// 6, that is 3 dashes. A dash whose end lies within tolerance of the previous kept end is
		/// skipped. Returns 2 for drawing as separate segments, or 0 when there is less than one
		/// pair.
		/// </summary>
		private int AddDottedSegments<P>(List<P> a, PointConverter<P> e, double i)
		{
			if (a.Count > 1)
			{
				DPoint v1 = DPoint.Empty;
				DPoint v2 = DPoint.Empty;
				DPoint prvPt = DPoint.Empty;
				int j = (a.Count >> 1) << 1;

				for (int l = 0; l < j; l += 2)
				{
					e(a[l + 1],ref v2);

					if (l == 0 || !MergeDuplicates || !IsWithinTolerance(prvPt, v2, i))
					{
						prvPt = v2;
						e(a[l],ref v1);
						AddEdgePoints(v1, v2);
					}

				}
				return 2;
			}
			else
				return 0;
		}

		/// <summary>
		/// Returns 1 (one polyline) or 0 when empty. Points within tolerance of the last kept point
		/// are skipped. dealyStart records that a run was skipped; when a far point arrives, the
		/// last skipped point is added first, so the shape keeps the end of the near-duplicate run.
		/// </summary>
		private int AddPolylinePoints<P>(List<P> a, PointConverter<P> e, double i)
		{
			if (a.Count > 0)
			{
				bool dealyStart = false;
				DPoint v1 = DPoint.Empty;
				DPoint prvPt = DPoint.Empty;

				for (int j = 0; j < a.Count; ++j)
				{
					e(a[j],ref v1);

					if (j == 0 || !MergeDuplicates)
					{
						prvPt = v1;
						AddPoint(prvPt);
					}
					else if (!IsWithinTolerance(prvPt, v1, i))
					{
						prvPt = v1;

						if (dealyStart && j > 0)
						{
							e(a[j - 1],ref v1);
							AddPointWithFlag(v1, true);
						}
						AddPoint(prvPt);
						dealyStart = false;
					}
					else
						dealyStart = true;
				}

				// A skipped run at the very end still contributes its final point, so an open
				// polyline keeps its true end.
				if (dealyStart)
				{
					e(a[a.Count - 1],ref v1);
					AddPointWithFlag(v1, true);
				}

				return 1;
			}
			else
				return 0;
		}

		/// <summary>
		/// Returns 3 for plain line pairs with no merging. A trailing odd point is dropped.
		/// </summary>
		private int AddLineSegments<P>(List<P> a, PointConverter<P> e, double i)
		{
			if (a.Count > 1)
			{
				DPoint P1 = DPoint.Empty;
				DPoint P2 = DPoint.Empty;
				int j = (a.Count >> 1) << 1;
				for (int l = 0; l < j; l += 2)
				{
					e(a[l],ref P1);
					e(a[l + 1],ref P2);
					AddEdgePoints(P1, P2);
				}
				return 3;
			}
			else
				return 0;
		}

		/// <summary>
		/// Chooses the source. When there is a separate dash list, the solid flag takes it, and a
		/// dash pattern shorter than 1.5 device units is drawn from the solid points. Otherwise,
		/// when points is null, the dashes are drawn as segments.
		/// </summary>
		private int AddLineTypePoints<P>(List<P> a, List<P> e, PointConverter<P> i, bool j, double l)
		{
			int type = 0;
			List<P> points = null;

			if (e != null && a != e)
			{
				if (j)
					points = e;
				else if (MergeDuplicates && l < GetScaleFactor(1.5))
					points = a;
			}
			else
				points = a;

			ClearVertexArray();
			if (points != null)
			{
				type = AddPolylinePoints<P>(points, i, GetScaleFactor(1));
			}
			else
			{
				type = AddDottedSegments<P>(e, i, GetScaleFactor(0.5));
			}


			return type;
		}

		/// <summary>
		/// Draws solid, dotted and polygon lines.
		/// </summary>

		private int AddPointsByType<P>(List<P> a, PointConverter<P> e, CADTypePoints i, bool j)
		{
			if (j)
				ClearVertexArray();
			switch (i)
			{
				case CADTypePoints.Dotted: return AddDottedSegments<P>(a, e, GetScaleFactor(0.5));
				case CADTypePoints.Lines: return AddLineSegments<P>(a, e, GetScaleFactor(1));
				default: return AddPolylinePoints<P>(a, e, GetScaleFactor(1));
			}
		}

		/// <summary>
		/// Converts a device-space length into drawing units. It maps (1,1,1) through the matrix,
		/// removes the translation and divides by the largest axis scale. For example, scale 4 with
		/// aVal 0.5 gives 0.125. A matrix with no scale gives max 0 and an infinite result.
		/// </summary>
		protected double GetScaleFactor(Double aVal)
		{
			DPoint ox = iterationState.matrix.PtXMat(DPoint.One);
			ox.X -= iterationState.matrix.data[12];
			ox.Y -= iterationState.matrix.data[13];
			ox.Z -= iterationState.matrix.data[14];
			double max = Math.Max(Math.Abs(ox.X), Math.Abs(ox.Y));
			max = Math.Max(max, Math.Abs(ox.Z));
			return aVal / max;
		}

		/// <summary>
		/// True when every axis differs by at most i. Any single axis beyond i makes the points
		/// distinct.
		/// </summary>
		protected bool IsWithinTolerance(DPoint a, DPoint e, double i)
		{
			bool result = (Math.Abs(e.X - a.X) > i || Math.Abs(e.Y - a.Y) > i
					|| Math.Abs(e.Z - a.Z) > i);
			return !result;
		}

		/// <summary>
		/// Overloaded method for operations optimization.
		/// </summary>

		protected int AddCollectionSegments(CADCollection<DPoint> a, CADCollection<DPoint> e, bool i, double j)
		{
			int Result = AddLineTypePoints<DPoint>(a, e, delegate(DPoint p,ref DPoint value) { value = p; }, i, j);
			return Result;
		}

		/// <summary>
		/// Overloaded method for operations optimization.
		/// </summary>

		internal void DrawPointList(List<DPoint> a, CADTypePoints e)
		{
			AddPointsByType<DPoint>(a, delegate(DPoint p,ref DPoint value) { value = p; }, e, true);
		}

		internal void DrawPointList(List<CAD2DPoint> a, CADTypePoints e)
		{
			AddPointsByType<CAD2DPoint>(a, delegate(CAD2DPoint p,ref DPoint value) { value.X = p.X; value.Y = p.Y; }, e, true);
		}

		/// <summary>
		/// Each boundary is added to a, and its surviving point count is appended to e. X is
		/// shifted by l.
		/// </summary>
		internal void AddHatchBoundaries(DynamicArray<T> a, DynamicArray<int> e, CADCollection<CADCollection<CAD2DPoint>> i, CADMatrix j, double l)
		{
			DPoint PP = DPoint.Empty;
			CAD2DPoint p = CAD2DPoint.Empty;

			for (int n = 0; n < i.Count; n++)
			{
				int points = 0;

				for (int m = 0; m < i[n].Count; m++)
				{
					p = i[n][m];
					PP.X = p.X + l;
					PP.Y = p.Y;

					if (AddTransformedPoint(a, j, PP, (MergeDuplicates ? points != 0 : false)))
						points++;
				}

				// A boundary that merges down to one point either gets an extra adjacent point so
				// it stays visible, or is recorded in SkippedPoints, depending on FastDrawPoint.
				if (MergeDuplicates && points == 1)
				{
					T lastPoint = a.Last;
					if (FastDrawPoint)
					{
						VertexArray.Add(GetAdditionalPoint(lastPoint));
						points++;
					}
					else
						SkippedPoints.Add(lastPoint);
				}

				e.Add(points);
			}
		}

		/// <summary>
		/// Applying settings of view matrix to coordinates.
		/// </summary>

		protected void AddPoint(DPoint a)
		{
			AddPointWithFlag(a, false);
		}

		/// <summary>
		/// Applying settings of view matrix to coordinates from expanded buffer.
		/// </summary>

		protected void AddPointWithFlag(DPoint a, bool e)
		{
			AddTransformedPoint(VertexArray, iterationState.matrix, a, e);
		}

		/// <summary>
		/// Applying settings of view matrix to coordinates.
		/// </summary>

		protected void AddEdgePoints(DPoint a, DPoint e)
		{
			// An edge whose ends land on the same device point is handled the same way: it is
			// widened by GetAdditionalPoint or recorded as skipped. Both ends are always added so
			// the vertex array stays paired.
			T v1 = GetPoint(a);
			T v2 = GetPoint(e);

			if (IsEqual_T(v1, v2))
			{
				if (FastDrawPoint)
				{
					v2 = this.GetAdditionalPoint(v2);
				}
				else
					SkippedPoints.Add(v1);
			}
			VertexArray.Add(v1);
			VertexArray.Add(v2);
		}

		/// <summary>
		/// Providing additional pixel to the point for correction.
		/// </summary>
		/// <param name="p">Point.</param>


		protected virtual T GetAdditionalPoint(T p)
		{
			return p;
		}

		public bool DoFinish(CADEntity ent)
		{
			switch (ent.EntType)
			{
				case EntityType.Insert:
				case EntityType.Dimension:
				case EntityType.MText:
				case EntityType.Tolerance: EnterInsert(ent); break;
				case EntityType.Viewport: this.EndViewPortClip(ent); break;
				case EntityType.XRef: this.EndXRefClip(ent); break;
				case EntityType.MLine: break;
			}
			return true;
		}

		/// <summary>
		/// Drawing regulars text.
		/// </summary>

		protected void DrawText(object a)
		{
			if (!currentImage.TextVisible)
				return;
			ClearVertexArray();
			Single llh;
			CADText ACADText = (CADText)a;
			Boolean DrawOnBitMap = IsDrawOnBitMap && !(ACADText is PatternText);

			if (DrawOnBitMap)
				SetCursorTarget(a);
			try
			{
				llh = ACADText.WidthScale;
				if (llh == 0 || ACADText.Text.Trim() == string.Empty && ACADText.UnicodeTextValue.Trim() == string.Empty)
					return;
				CADConst.abk(ref iterationState);

				if (iterationState.xScale == 0) return;

				GetDrawColor();
				ApplyPen(ACADText);

				if (currentImage.Converter.SHXSettings.UseSHXFonts && !ACADText.UsesWinFont &&
					ACADText.IsSHXFont && currentImage.Converter.SHXSettings.SHXFonts.SearchPath.Count != 0)
				{
					FontParams fp = new FontParams();
					CADCollection<SHXVertex> cl = new CADCollection<SHXVertex>();
					ACADText.CollectShxVertices(ACADText.ShxTextSource, ACADText.ShxFallbackText, cl, ref fp);
					if (cl.Count > 0)
					{
						DrawShxText(ACADText, cl, fp, DrawOnBitMap);
					}
					else
					{
						DrawTextEntity(ACADText, DrawOnBitMap);
					}
				}
				else
				{
					DrawTextEntity(ACADText, DrawOnBitMap);
				}
			}
			catch (Exception) { ; }
		}

		protected Color GetDrawColor()
		{
			switch (currentImage.DrawMode)
			{
				case CADDrawMode.Black: return Color.FromArgb(currentImage.Painter.Settings.DefaultColor);
				case CADDrawMode.Gray: return Color.Gray;

				default: return Color.FromArgb(currentImage.Painter.Settings.DefaultColor);
			}
		}

		/// <summary>
		/// Draws entity data that represents an OLE object. 
		/// </summary>

		protected virtual void DrawOle2Frame(object sender)
		{
		}

		/// <summary>
		/// Assigns methods of drawing to type of entity to be drawn.
		/// </summary>

		internal void RegisterEntityHandler(CADEntity a)
		{
			// Only type codes up to 41 have handlers. -1 means no type.
			int type = (int)a.EntType;
			if (type != -1 && type <= 41) a.DrawEvent += eventHandlers[type];
		}

		internal virtual void FlushBuffer()
		{
		}



		/// <summary>
		/// Face vertex indexes are read 4 per face. A 0 ends the face early.
		/// </summary>
		protected int GetPolyFaceVertex(int a, CADPolyLine e)
		{
			return e.PolyFaceVertexIndexes[a];
		}

		/// <summary>
		/// Links up to 4 vertices in order, then closes back to the first. A face whose first index
		/// is 0 adds nothing.
		/// </summary>
		protected void AddPolyFaceEdges(int a, Object e, CADPolyLine i)
		{
			int maximum = i.PolyPoints.Count;
			int prvIndex = GetPolyFaceVertex(a, i);
			if (prvIndex == 0) return;
			int p = 0;
			for (int j = 1; j < 4; ++j)
			{
				p = GetPolyFaceVertex(a + j, i);
				if (p == 0) break;
				AddEdge(prvIndex, p, maximum, e);
				prvIndex = p;
			}
			AddEdge(prvIndex, GetPolyFaceVertex(a, i), maximum, e);
		}

		protected virtual Object BeginClip(DynamicArray<T> points)
		{
			return null;
		}

		protected virtual void EndClip(Object sender) { }

		protected void DrawImageEntity(object a)
		{
			CADImageEnt curImage = a as CADImageEnt;
			if (curImage != null)
			{
				// An image with 1 or 2 clip points is drawn unclipped. Otherwise the clip is set
				// from its outline, the image is drawn, the clip is restored, and the outline is
				// drawn.
				if (curImage.ClipPoints != null && curImage.ClipPoints.Count < 3)
				{
					DrawImage(curImage);
					return;
				}
				this.DrawPointList(curImage.PolyPoints, CADTypePoints.Dotted);
				Object restore = BeginClip(this.VertexArray);
				DrawImage(curImage);
				EndClip(restore);

				DrawPolyLine(curImage);
			}
		}


		/// <summary>
		/// Fits the drawing extents into Arect. For example, a 800 wide rect over extents 200 wide
		/// gives xs = 4. Zero sizes are replaced so no division by zero occurs. Z takes the
		/// smaller-magnitude of the X and Y scales.
		/// </summary>
		public void ApplyScale(RectangleF Arect)
		{
			DPoint Scale = new DPoint(1, 1, 1);
			double xs, ys, w, h;


			double EMW = Arect.Right - Arect.Left;
			double EMH = Arect.Bottom - Arect.Top;


			xs = currentImage.ExtentsRect.left;
			w = currentImage.ExtentsRect.right;
			ys = currentImage.ExtentsRect.bottom;
			h = currentImage.ExtentsRect.top;

			w -= xs;
			h -= ys;
			if (EMW == 0) EMW = 1;
			if (EMH == 0) EMH = 1;
			if (w == 0) w = EMW;
			if (h == 0) h = EMH;

			xs = EMW / w;
			ys = EMH / h;

			Scale.X = xs;
			Scale.Y = ys;
			Scale.Z = xs;
			if (Math.Abs(xs) > Math.Abs(ys)) Scale.Z = ys;
			iterationState.matrix = currentImage.GetLayoutMatrix().Clone() as CADMatrix;

			DPoint tmpDP = new DPoint(DirectionalAxis.X * Scale.X, DirectionalAxis.Y * Scale.Y, DirectionalAxis.Z * Scale.Z);
			iterationState.matrix = CADMatrix.MatXMat(iterationState.matrix, CADMatrix.StdMat(tmpDP, DPoint.Empty));
			// Translates so the centre of the layout box lands on the centre of Arect. Z is moved
			// to 0 at the centre.
			DPoint Cntr = DPoint.Empty;
			Cntr.X = 0.5 * (currentImage.CurrentLayout.Box.right + currentImage.CurrentLayout.Box.left);
			Cntr.Y = 0.5 * (currentImage.CurrentLayout.Box.top + currentImage.CurrentLayout.Box.bottom);
			Cntr.Z = 0.5 * (currentImage.CurrentLayout.Box.z1 + currentImage.CurrentLayout.Box.z2);
			DPoint ox = iterationState.matrix.PtXMat(Cntr);
			iterationState.matrix[3, 0] = 0.5 * (Arect.Left + Arect.Right) - ox.X;
			iterationState.matrix[3, 1] = 0.5 * (Arect.Top + Arect.Bottom) - ox.Y;
			iterationState.matrix[3, 2] = -ox.Z;
			iterationState.additional = Convert.ToInt32(CADConst.abk(iterationState.matrix));
		}

		protected virtual void DrawShape(object sender)
		{
			CADShape shp = sender as CADShape;
			if (shp != null && shp.Box != DRect.BadRect)
				DrawText(sender);
		}



		protected virtual void DisableClip(Object restore)
		{
			EndClip(restore);
		}

		protected void EndViewPortClip(object a)
		{
			if (DisposableStack.Count > 0)
				DisableClip(DisposableStack.Pop());
		}

		protected void DrawThickSegment(DPoint a, DPoint e, double i)
		{
			DPoint dp = new DPoint(e.X, e.Y, e.Z + i);
			DPoint dd = new DPoint(a.X, a.Y, a.Z + i);
			ClearVertexArray();
			AddEdgePoints(a, e);
			AddEdgePoints(e, dp);
			AddEdgePoints(dp, dd);
			AddEdgePoints(dd, a);
			DrawPolyData(false);
		}

		/// <summary>
		/// Uses the viewport boundary when it has more than 2 points, and the rectangle otherwise.
		/// The vertex array left by DrawPointList becomes the clip, pushed onto DisposableStack and
		/// popped by EndViewPortClip.
		/// </summary>
		protected void DrawViewPort(object a)
		{
			CADViewPort vp = (CADViewPort)a;
			DRect Dr = vp.Rect;
			CADEntity Ent = vp.GetBoundary(currentImage.Converter);

			if (IsDrawOnBitMap) SetCursorTarget(a);
			if (!(Ent != null && Ent is CADPolylineBase && ((CADPolylineBase)Ent).PolyPoints.Count > 2))
			{
				List<DPoint> seq = new List<DPoint>(4);
				try
				{
					seq.Add(Dr.TopLeft);
					seq.Add(new DPoint(Dr.right, Dr.top, 0));
					seq.Add(Dr.BottomRight);
					seq.Add(new DPoint(Dr.left, Dr.bottom, 0));
					seq.Add(Dr.TopLeft);

					DrawPointList(seq, CADTypePoints.Solid);
				}
				finally
				{
					seq = null;
				}

				if (vp.VisibleBoundary)
				{
					this.CurrentDrawingColor = CADConst.EntColor(vp, null);
					if (this.CurrentDrawingColor == CADConst.clNone)
						this.CurrentDrawingColor = Color.FromArgb(currentImage.Painter.Settings.DefaultColor);
					this.SetSelectedStyle(a);
					DrawPolyData(true);
				}
			}
			else
			{
				DrawPointList(((CADPolylineBase)Ent).PolyPoints, CADTypePoints.Solid);
			}

			DisposableStack.Push(BeginClip(VertexArray));
		}

		protected void DrawCircle(object a)
		{
			DrawPolyLine(a);
		}

		protected virtual Object[] PrepareHatchData(CADCollection<CADCollection<CAD2DPoint>> vPolygonBoundaries)
		{
			Object[] Result = null;
			DynamicArray<T> totalPoints = null;
			int[] counts = null;

			try
			{
				totalPoints = new DynamicArray<T>();
				counts = new int[vPolygonBoundaries.Count];
				for (Int32 j = 0; j < vPolygonBoundaries.Count; ++j)
				{
					this.DrawPointList(vPolygonBoundaries[j], CADTypePoints.Solid);
					// A ring that merges to one point gets a second point so it still fills.
					if (this.VertexArray.Length == 1)
					{
						this.VertexArray.Add(GetAdditionalPoint(this.VertexArray.Last));
					}
					counts[j] = this.VertexArray.Length;
					totalPoints.AddRange(this.VertexArray.GetBuffer());
				}
			}
			catch (Exception)
			{ counts = null; }
			finally
			{
				if (totalPoints != null)
					Result = new Object[] { null, totalPoints.GetBuffer(), counts };
			}

			return Result;
		}

		protected virtual void DrawGradient(CADGradientPolygon cADGradientPolygon, Object[] objs)
		{
		}

		protected void DrawHatch(object a)
		{
			CADHatch ACADHatch = a as CADHatch;
			CADPolyPolygon ACADPolyPolygon = (CADPolyPolygon)a;

			Object[] Extract = null;
			try
			{
				ApplyPen(a);

				if (IsDrawOnBitMap)
					SetCursorTarget(a);

				// A solid hatch has no pattern lines: it is filled like a curve polygon.
				if (ACADHatch == null || ACADHatch.HatchStyle == CADHatchStyle.Solid)
				{
					Extract = PrepareHatchData(ACADPolyPolygon.Boundaries);

					if (ACADPolyPolygon is CADGradientPolygon &&
						((CADGradientPolygon)ACADPolyPolygon).GradientName != null &&
						((CADGradientPolygon)ACADPolyPolygon).GradientName != string.Empty)
					{

						DrawGradient((CADGradientPolygon)ACADPolyPolygon, Extract);
					}
					else
					{
						if (Extract != null && Extract.Length > 2)
						{
							this.FillPolyPolyLine(Extract[1] as T[], Extract[2] as int[]);
						}


						if ((ACADPolyPolygon as CADCurvePolygon).isClosed)
						{
							this.DrawPolyPolyLine(Extract[1] as T[], Extract[2] as int[], true);
						}
					}
				}
				else
				{
					this.DrawSolidPoints(ACADHatch.ParsedLines);

					if (ACADHatch.isClosed)
					{
						// The hatch branch has no prepared data yet, so the outline is built from the boundaries here.
						Extract = PrepareHatchData(ACADPolyPolygon.Boundaries);
						this.DrawPolyPolyLine(Extract[1] as T[], Extract[2] as int[], true);
					}
				}
			}
			catch (Exception) { ; }
			finally
			{
				if (Extract != null)
				{
					for (int i = 0; i < Extract.Length; i++)
					{
						if (Extract[i] is IDisposable)
							(Extract[i] as IDisposable).Dispose();
						Extract[i] = null;
					}
				}
				Extract = null;
			}
		}

		protected void DrawPolyLineEntity(object a)
		{
			DrawPolyLine(a);
		}

		protected virtual void DrawWipeout(object sender)
		{
			if (!(currentImage.Converter.IsHideWipeouts))
				DrawPolyLine(sender);
		}

		protected void RegisterXRef(object a)
		{
			xrefs.Add((CADXRef)a);
		}

		protected void DrawArcEntity(object a)
		{
			DrawPolyLine(a);
		}

		protected void DrawSkippedEntity(object a)
		{
			;
		}

		protected void DrawSolidEntity(object a)
		{
			ApplyPen(a);
			if (IsDrawOnBitMap)
				SetCursorTarget(a);
			CADSolid s = a as CADSolid;

			List<DPoint> seq = new List<DPoint>(4);
			try
			{
				seq.Add(s.Point);
				seq.Add(s.Point1);
				seq.Add(s.Point3);
				seq.Add(s.Point2);

				DrawPointList(seq, CADTypePoints.Solid);
			}
			finally
			{
				seq = null;
			}
			DrawFillPolyData();
		}

		protected void DrawPointEntity(Object a)
		{
			ApplyPen(a);
			ClearVertexArray();
			CADPoint ACADPoint = a as CADPoint;
			if (ACADPoint != null)
			{
				if (IsDrawOnBitMap)
					SetCursorTarget(a);
				if (ACADPoint.Points == null || ACADPoint.Points.Count == 0)
				{
					DPoint Pnt0 = ACADPoint.Point;
					if (Math.Abs(ACADPoint.ZThick) > 0.000001)
					{
						DPoint Pnt1 = new DPoint(0, 0, (double)ACADPoint.ZThick);
						if (DPoint.Extruded(ACADPoint.Extrusion))
						{
							CADExtrusion.DoExtrusion(ref Pnt1, ACADPoint.Extrusion);
						}
						Pnt1 += ACADPoint.Point;
						AddEdgePoints(Pnt0, Pnt1);
					}
					else
						AddPoint(Pnt0);

					DrawPolyData(false);
				}
				else
				{
					// Points holds groups from index 2: a count m followed by m points. A group of
					// one point repeats that point so it still draws.
					int i = 2;
					while (i < ACADPoint.Points.Count)
					{
						int m = (int)ACADPoint.Points[i++];
						int k = i;
						i += m;
						for (; k < i; k++)
							AddPoint((DPoint)ACADPoint.Points[k]);
						if (k - 1 == i - m)
							AddPoint((DPoint)ACADPoint.Points[k - 1]);
						DrawPolyData(false);

						ClearVertexArray();
					}
				}

				// The thick pass walks the first half of the groups and links each point to the
				// next one; a point without groups drew its thickness above.
				if (ACADPoint.Points != null && Math.Abs(ACADPoint.ZThick) > 0.000001)
				{
					ClearVertexArray();
					int n = (ACADPoint.Points.Count - 2) >> 1;
					int k = 2;
					int kn = k + n;
					while (k < kn)
					{
						int m = (int)ACADPoint.Points[k++];
						int i = k;
						k += m;
						for (; i < k; i++)
							AddEdgePoints((DPoint)ACADPoint.Points[i], (DPoint)ACADPoint.Points[i + 1]);
					}
					DrawPolyPolyData();
				}
			}
		}


		protected virtual void DrawPolyLine(object sender)
		{
			CADPolyLine poly = sender as CADPolyLine;
			CADPolylineBase polyBase = sender as CADPolylineBase;
			ClearVertexArray();
			PointBuffer = polyBase.DottedSingPoints;
			ApplyPen(polyBase);
			if (IsDrawOnBitMap)
				SetCursorTarget(sender);

			if (polyBase.IsPolygonMesh && poly != null)
			{
				DrawPolygonMesh(poly.MeshM, poly.MeshN, poly);
			}
			else
			if (polyBase.IsPolyZThickness)
				DrawPolygonMesh(2, polyBase.DottedSingPoints.Count >> 1, polyBase);
			else
				if (poly != null && poly.IsPolyFaceMesh)
				{
					DrawPolyFaceMesh(poly);
				}
				else
				{
					this.DrawPointSet(polyBase.PolyPoints, polyBase.DottedSingPoints,
						polyBase.Closed, polyBase.Lines, polyBase.LineTypeScale);


					if (poly != null && poly.Arrows != null)
						DrawArrows(poly.Arrows);
				}
		}

		protected void DrawArrows(CADCollection<DPoint> a)
		{
			// Arrows come in groups of 4 points. Groups with more than 2 surviving vertices are
			// filled, and smaller ones are drawn as closed outlines.
			for (int i = 0; i < a.Count; i += 4)
			{ // set = 4
				DrawPointList(a.GetRange(i, 4), CADTypePoints.Solid);
				if (VertexArray.Length > 2)
				{
					DrawFillPolyData();
				}
				else
					DrawPolyData(true);
			}
		}

		protected void DrawSplineEntity(object a)
		{
			CADSpline spl = (CADSpline)a;

			ApplyPen(spl);
			if (IsDrawOnBitMap)
				SetCursorTarget(a);

			// A spline with more fit points than control points is drawn through DrawPolyLine.
			if (spl.FitCount > spl.ControlCount)
			{
				DrawPolyLine(spl);
				return;
			}

			this.DrawPointSet(spl.PolyPoints, spl.DottedSingPoints, false, spl.Lines, spl.LineTypeScale);
		}

		protected virtual void DrawLeader(object sender)
		{
			if (!((CADLeader)sender).IsSpline)
				DrawPolyLine(sender);
			else
				DrawSplineEntity(sender);
		}

		protected virtual void Draw3dFace(object sender)
		{
			this.ApplyPen(sender);
			if (this.IsDrawOnBitMap)
				this.SetCursorTarget(sender);

			// Bits 1, 2, 4 and 8 hide edges 0-1, 1-2, 2-3 and 3-0.
			if ((((CAD3dFace)sender).Flags & 1) == 0)
				this.Edge(((CAD3dFace)sender).Point, ((CAD3dFace)sender).Point1);
			if ((((CAD3dFace)sender).Flags & 2) == 0)
				this.Edge(((CAD3dFace)sender).Point1, ((CAD3dFace)sender).Point2);
			if ((((CAD3dFace)sender).Flags & 4) == 0)
				this.Edge(((CAD3dFace)sender).Point2, ((CAD3dFace)sender).Point3);
			if ((((CAD3dFace)sender).Flags & 8) == 0)
				this.Edge(((CAD3dFace)sender).Point3, ((CAD3dFace)sender).Point);
		}

		protected virtual void DrawEntity(CADEntity Ent, Graphics graph)
		{
		}

		protected virtual void DrawAxis(String AName, DPoint AAxis, T PtCntr, Graphics graph, Pen aPen,
			Brush aBrush)
		{
		}

		/// <summary>
		/// The axis length is a quarter of a or e. A non-positive length falls back to 1.
		/// </summary>
		protected void DrawAxes(Double a, Double e)
		{
			T PtCntr;
			double ar = a;
			if (ar > currentImage.AbsHeight) ar = e;
			ar /= 4;
			if (ar <= 0) ar = 1;

			PtCntr = GetPoint(currentImage.DrawingCenter);

			this.CurrentDrawingWidth = 2;

			this.CurrentDrawingColor = Color.Red;
			this.DrawAxis("X", new DPoint(ar, 0d, 0d), PtCntr, this.DrawTarget, this.drawPen, Brushes.Red);
			this.CurrentDrawingColor = Color.Green;
			this.DrawAxis("Y", new DPoint(0d, ar, 0d), PtCntr, this.DrawTarget, this.drawPen, Brushes.Green);
			this.CurrentDrawingColor = Color.Blue;
			this.DrawAxis("Z", new DPoint(0d, 0d, ar), PtCntr, this.DrawTarget, this.drawPen, Brushes.Blue);
		}

		protected void DrawLineEntity(object a)
		{
			ApplyPen(a);
			CADLine l = (CADLine)a;

			if (IsDrawOnBitMap)
				SetCursorTarget(a);
			double zThick = l.ZThick;
			if (zThick == 0)
			{
				CADCollection<DPoint> seq = new CADCollection<DPoint>();
				try
				{
					seq.Add(l.Point);
					seq.Add(l.Point1);
					this.DrawPointSet(seq, l.DottedSingPts, false, l.Lines, l.LineTypeScale);
				}
				finally
				{
					CADConst.DisposeObject(seq);
					seq = null;
				}
			}
			else
			{
				if (l.Lines.IsSolid())
				{
					DrawThickSegment(l.Point, l.Point1, zThick);
					return;
				}
				// Thick dashed lines use DottedSingPts as pairs. An odd trailing point is dropped.
				int temp = ((l.DottedSingPts.Count >> 1) << 1) - 1;
				for (int k = 0; k < temp; k += 2)
				{
					DrawThickSegment(l.DottedSingPts[k], l.DottedSingPts[k + 1], zThick);
				}
			}
		}

		/// <summary>
		/// Each entry reads "color=weight". A matching color yields weight divided by MMToPixelX,
		/// times LineWeightScale. Later matches overwrite earlier ones. A parse failure returns the
		/// value so far.
		/// </summary>
		protected Single GetLineWeightByColor()
		{
			Color ACColor;
			int i, j;
			Single Result = 0f;
			if (currentImage.ColorToLineWeight != null && currentImage.ColorToLineWeight.Count > 0)
			{
				for (i = 0; i < currentImage.ColorToLineWeight.Count; i++)
				{
					j = ((String)currentImage.ColorToLineWeight[i]).IndexOf("=");
					if (j != -1)
					{
						ACColor = currentImage.ColorFromText(((String)currentImage.ColorToLineWeight[i]).Substring(0, j).Trim());
						try
						{
							if (this.CurrentDrawingColor == ACColor
								|| (this.CurrentDrawingColor == CADConst.clNone
									&& ACColor == Color.Black)
								|| (ACColor == CADConst.clNone
									&& this.CurrentDrawingColor == Color.FromArgb(currentImage.Painter.Settings.DefaultColor)))
							{
								Result = (Single)(Convert.ToSingle(((String)currentImage.ColorToLineWeight[i]).Substring(j + 1).Trim()) / currentImage.MMToPixelX);
								Result *= (Single)(currentImage.LineWeightScale);
							}
						}
						catch { return Result; }
					}
				}
			}
			return Result;
		}

		/// <summary>
		/// Creates <see cref="CADPen"/> for drawing process.
		/// </summary>
		/// <param name="sender">Entity to be drawn.</param>

		protected virtual void ApplyPen(object sender)
		{
			// Dashed pens and zero weight use NullWidth. Any color-to-weight table replaces the
			// computed width entirely, and hiding line weights resets the width last.
			Single EMW = 0;
			bool currentFlag = false;
			if (sender is CADPenLine)
				currentFlag = ((CADPenLine)sender).DashStyle != DashStyle.Solid;
			double lineWeight = CADConst.EntLineWeight((CADEntity)sender, iterationState.insert);
			if (currentFlag || lineWeight == 0 || !currentImage.IsShowLineWeight)
				EMW = 0;
			else
			{
				CADConst.abk(ref iterationState);
				EMW = (Single)Math.Ceiling((currentImage.DrawScale() * lineWeight / (currentImage.MmToPixelRatio != 0 ? currentImage.MmToPixelRatio : 1)));
			}

			if (EMW <= 0)
				EMW = currentImage.NullWidth;
			EMW *= (Single)currentImage.LineWeightScale;

			if (currentImage.ColorToLineWeight.Count != 0)
				EMW = GetLineWeightByColor();

			this.CurrentDrawingWidth = EMW;
			if (EMW > 0)
			{
				drawPen.SetLineCap(LineCap.Round, LineCap.Round, DashCap.Round);
				drawPen.LineJoin = LineJoin.Round;
			}


			if (!currentImage.IsShowLineWeight)
			{
				this.CurrentDrawingWidth = currentImage.NullWidth;
			}

			this.SetSelectedStyle(sender);

			// White on Black or Gray modes is remapped so it stays visible on a light output.
			if (this.CurrentDrawingColor == Color.White)
			{
				switch (currentImage.DrawMode)
				{
					case CADDrawMode.Black:
						this.CurrentDrawingColor = Color.FromArgb(currentImage.Painter.Settings.DefaultColor);
						break;
					case CADDrawMode.Gray:
						this.CurrentDrawingColor = Color.Gray;
						break;
				}
			}
		}

		/// <summary>
		/// Counts layout: pc rings, then pc point counts, then one further slot, which is skipped
		/// by k += pc + 1. A pc of 0 or less ends the list. Points are taken from the vertex array
		/// in order.
		/// </summary>
		protected void FillFlatHatch(FlatHatch a)
		{
			int offset = 0;
			T[] B = VertexArray.GetBuffer();
			int k = 0;

			while (k < a.Counts.Count)
			{
				int pc = a.Counts[k++];
				if (pc <= 0)
					break;
				int n = 0;
				int[] h = new int[pc];
				int i;
				for (i = 0; i < pc; i++)
					n += h[i] = a.Counts[k + i];

				k += pc + 1;

				T[] p = new T[n];
				System.Array.Copy(B, offset, p, 0, n);
				offset += n;
				FillPolyPolyLine(p, h);
			}
		}

		protected void AddFlatEntityPoints(FlatEntity a)
		{
			this.ClearVertexArray();
			int num = a.PCount();
			for (int i = 0; i < num; i++)
			{
				AddPoint(a.GetXY(i));
			}
		}

		protected void DrawFlatPolyEntity(Object a)
		{
			ApplyPen(a);
			if (IsDrawOnBitMap)
				SetCursorTarget(a);

			FlatPoly ffp = a as FlatPoly;

			Int32 j = ffp.Counts.Count;
			int k = 0;
			int m = 0;

			// Each run starts where the previous one ended. For example, counts 3 and 4 give
			// starts 0 and 3.
			DynamicArray<int> beginIndexes = new DynamicArray<int>(j);
			DynamicArray<int> counts = new DynamicArray<int>(j);

			for (int i = 0; i < j; i++)
			{
				m = ffp.Counts[i];
				counts.Add(m);
				beginIndexes.Add(k);
				k += m;
			}

			AddFlatEntityPoints(ffp);
			DrawPolyPolyDataExt(beginIndexes.GetBuffer(), counts.GetBuffer());
		}

		protected void DrawFlatHatchEntity(Object a)
		{
			FlatHatch ffh = a as FlatHatch;
			if (ffh == null) return;
			ApplyPen(a);
			if (IsDrawOnBitMap)
				SetCursorTarget(a);
			CurrentDrawingWidth = 0;

			// isBusy is raised while the hatch is filled and restored to its earlier value even on
			// failure.
			bool SavedflagPath = isBusy;
			try
			{
				isBusy = true;
				AddFlatEntityPoints(ffh);
				FillFlatHatch(ffh);
			}
			finally
			{
				isBusy = SavedflagPath;
			}
		}


		protected void DrawTextWithBackground(Object a)
		{
			if (!(a is PatternText))
				return;
			PatternText clk = a as PatternText;
			if (currentImage.Painter.Settings.BackgroundColor == Color.White.ToArgb())
				clk.Color = Color.LightGray;
			else
				clk.Color = Color.DarkSlateGray;

			DrawText(a);
		}

		/// <summary>
		/// Exports the metafile.
		/// </summary>
		/// <param name="aName">File`s name.</param>
		/// <param name="aCurRect">Rectangle coordinates.</param>

		public virtual void ExportToMetafile(string aName, DRect aCurRect)
		{
		}

		protected virtual void ExportToMetafile(System.IO.Stream stream, DRect aCurRect)
		{
		}


		public virtual void ExportToMetafile(string aName, DRect aCurRect, System.Drawing.Rectangle clipRect)
		{
		}


		public virtual void ExportToMetafile(string aName, DRect aCurRect, System.Drawing.Rectangle clipRect, bool callGetExtents)
		{
		}

		/// <summary>
		/// Virtual method for drawing image.
		/// </summary>

		public virtual void DrawImage(System.Drawing.Image image, T[] points, bool transparent, System.Drawing.Color transparentColor)
		{
		}

		/// <summary>
		/// width and height are offsets added to point, giving the top-left, top-right and
		/// bottom-left corners.
		/// </summary>
		public void DrawImage(System.Drawing.Image image, T point, T width, T height, bool transparent, System.Drawing.Color transparentColor)
		{
			T[] points = new T[3];
			points[0] = point;
			points[1] = Add_T(width, point);
			points[2] = Add_T(height, point);


			this.DrawImage(image, points, transparent, transparentColor);
		}
		/// <summary>
		/// Virtual method that overloads <see cref="DrawPolyline(T[],bool)"/>.
		/// </summary>

		public virtual void DrawPolyPolyLine(T[] intPoints, int[] counts, bool allClosed)
		{
		}

		public virtual void DrawLine(T p1, T p2)
		{
			this.DrawPolyline(new T[] { p1, p2 }, false);
		}

		public virtual void DrawPixel(T p)
		{
			this.DrawLine(p, GetAdditionalPoint(p));
		}


		/// <summary>
		/// Virtual method.
		/// </summary>

		public virtual void DrawPolyline(T[] points, bool closed)
		{
		}

		/// <summary>
		/// Virtual method.
		/// </summary>

		public virtual void FillPolyline(T[] points)
		{
		}

		/// <summary>
		/// Virtual method.
		/// </summary>

		public virtual void FillPolyPolyLine(T[] intPoints, int[] counts)
		{
		}

		public virtual void DrawString(string text, Font font, Int32 color, T point, CADTextHorizontalAlign align)
		{
		}

		public virtual void DrawEdgeAndFillPolyPolyLine(DynamicArray<T> bounds, DynamicArray<Int32> counts, DynamicArray<T> triangles)
		{
			T[] b = bounds.GetBuffer();
			int[] c = counts.GetBuffer();
			DrawPolyPolyLine(b, c, true);
			FillPolyPolyLine(b, c);
		}

		public virtual T Add_T(T p1, T p2)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual T Sub_T(T p1, T p2)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual Boolean IsEqual_T(T p1, T p2)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public virtual T ConvertTo_T(DPoint p)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		#endregion
	}
}
