/*
 * A generic 2D painter over a point type T that turns CAD entities into calls on CADPainter's
 * drawing primitives: polylines, segment sets, pixels, images and fills. Entity points pass
 * through GetPoint into VertexArray. DrawPolyData, DrawPolyPolyData, DrawPolyPolyDataExt and
 * DrawFillPolyData then flush that array; for DrawPolyPolyLine a count array says how many
 * consecutive points form each run. GetVisibleBox measures an entity's screen bounds by growing
 * visibleRect with matrix-transformed box points, widened by half the line weight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Drawing;
using CADImport;
using CADImport.FaceModule;

namespace CADImport
{
	public abstract class CADGraphics2D<T>:CADPainter<T> where T:new()
	{
		/// <summary>
		/// Result of GetBoxPoints in the last GetVisibleBox call; false for attribute definitions.
		/// </summary>
		protected bool boxValid;
		protected bool useWinEllipse = false;
		protected bool drawTextWithGdiPlus = false;
		/// <summary>
		/// Reset to DRect.BadRect at each GetVisibleBox, then grown point by point through
		/// ExpandVisibleRect.
		/// </summary>
		protected DRect visibleRect;

		/// <summary>
		/// Прямое направление координатных осей
		/// Переопределяет базовый класс
		/// </summary>
		protected override DPoint DirectionalAxis
		{
			get
			{
				// Y is scaled by -1 because screen Y grows downward.
				return new DPoint(1,-1, 1);
			}
		}

		/// <summary>
		/// Расширяет видимый габарит точкой, преобразованной текущей матрицей
		/// </summary>
		protected void ExpandVisibleRect(DPoint p)
		{
			// Callback given to Ent.GetBoxPoints; the current iteration matrix puts each point in
			// screen units.
			visibleRect.Expand(iterationState.matrix.PtXMat( p));
		}

		/// <summary>
		/// Определяет видимый габарит примитива
		/// </summary>
		/// <param name="Ent">Примитив</param>
		/// <returns>RectangleF видимый габарит примитива</returns>
		protected override RectangleF GetVisibleBox(CADEntity Ent)
		{
			// For a CADAttdef, boxValid stays false and visibleRect is not recomputed.
			boxValid = false;
			if (!(Ent is CADAttdef))
			{
				visibleRect=DRect.BadRect;
				DRect box = Ent.Box;
				boxValid = Ent.GetBoxPoints(ExpandVisibleRect, (iterationState.additional != 0));
				// Grows right and bottom by one so the last pixel row and column are included.
				visibleRect.right++;
				visibleRect.bottom++;
				int Wpix = 1;
				if (currentImage.MMToPixelX > 0)
				{
					// Half the line weight divided by MMToPixelX, rounded up; e.g. weight 0.5 and
					// MMToPixelX 0.1 give ceil(0.25 / 0.1) = 3 pixels per side. A non-positive
					// MMToPixelX keeps 1 pixel.
					Wpix = (int)Math.Ceiling((CADConst.EntLineWeight(Ent, iterationState.insert) * 0.5) / currentImage.MMToPixelX);
				}
				visibleRect.Inflate(Wpix, Wpix);
			}
			// The box is in screen units, where its larger Y (DRect's top) is the lower edge.
			return new RectangleF((float)visibleRect.left, (float)Math.Min(visibleRect.top, visibleRect.bottom),
				(float)visibleRect.Width, (float)visibleRect.Height);
		}
		protected override CADPresenter.CADViewMode IsInViewVolume(CADEntity Ent)
		{
			// No entity is culled at this level.
			return CADPresenter.CADViewMode.Draw;
		}

		protected override void SetSelectedStyle(object sender)
		{
			Color color = CADConst.EntColor(sender as CADEntity, iterationState.insert);

			// Entities without a color, and the black draw mode, fall back to the painter's
			// default color.
			if (color == CADConst.clNone || currentImage.DrawMode == CADDrawMode.Black)
			{
				CurrentDrawingColor = System.Drawing.Color.FromArgb(currentImage.Painter.Settings.DefaultColor);
			}
			else
			{
				CurrentDrawingColor = color;
			}
			return;
		}

		protected override void DrawImage(object sender)
		{
			CADImageEnt imgCADImgEntity = sender as CADImageEnt;
			if (imgCADImgEntity != null)
			{
				if (imgCADImgEntity.Picture == null) return;
				double Rotate = imgCADImgEntity.Rotate;
				if (IsDrawOnBitMap)
				{
					SetCursorTarget(sender);
				}
				T[] points1 = new T[3];
				points1[0] = GetPoint(imgCADImgEntity.Point2);
				points1[1] = GetPoint(imgCADImgEntity.Point1);
				points1[2] = GetPoint(imgCADImgEntity.Point);
				//Посчитать четвертую точку по 3-м имеющимся
				points1[1] = Add_T(points1[1], Sub_T(points1[0], points1[2]));
				// With screen points Point2=(0,10), Point1=(20,0) and Point=(0,0), the middle
				// point becomes (20,0)+((0,10)-(0,0)) = (20,10) before the image is drawn.
				DrawImage(imgCADImgEntity.Picture, points1, imgCADImgEntity.Transparency, imgCADImgEntity.TransparentColor);
			}
		}

        /// <summary>
        /// Draws an M by N mesh stored as M rows of N points. Rows are copied first, each closed
        /// with its first point when N-closed and the line type is solid. In the grid case, column
        /// runs are then appended, and counts give M rows of N+IsN points followed by N columns of
        /// M+IsM points. For example, M=2 and N=3, both closed, give 8 row points plus 3 columns of
        /// 3, 17 in all.
        /// </summary>
        protected override void DrawPolygonMesh(int M, int N, object sender)
        {
            ClearVertexArray();

            int i, j;
            IList<DPoint> vectors = PointBuffer;
            CADPolylineBase ent = sender as CADPolylineBase;
            bool closed = ent.IsMeshNClosed && ent.Lines.IsSolid();

            for (i = 0; i < vectors.Count; i++)
            {
                VertexArray.Add(GetPoint(vectors[i]));
                if (closed && (i + 1) % N == 0)
                    VertexArray.Add(VertexArray[VertexArray.Length - N]);
            }

            int[] lineteilArray;
            // Solid lines or a plain polygon mesh draw as row and column polylines; anything else
            // draws as two-point segments.
            if (ent.Lines.IsSolid() || (ent.IsPolygonMesh && !ent.IsPolyZThickness))
            {
                int Vert = VertexArray.Length;
                Byte IsN = Convert.ToByte(closed);
                Byte IsM = Convert.ToByte(ent.IsMeshMClosed);
                for (i = 0; i < N; i++)
                {
                    j = i;
                    while (j < Vert)
                    {
                        VertexArray.Add(VertexArray[j]);
                        j = j + N + IsN;
                    }
                    if (IsM == 1)
                    {
                        j = i;
                        VertexArray.Add(VertexArray[j]);
                    }
                }
                Vert = M + N;
                lineteilArray = new int[Vert];
                for (i = 0; i < M; i++)
                {
                    lineteilArray[i] = N + IsN;
                }
                for (; i < Vert; i++)
                {
                    lineteilArray[i] = M + IsM;
                }
            }
            else
            {
                if (ent.IsMeshNClosed ||ent.IsPolyZThickness)
                {
                    // Row length in points, e.g. 12 points and M=3 give 4. The division is done in
                    // integers before the cast.
                    int skip = (int)Math.Round((float)(vectors.Count / M));
                    for (j = 1; j < M; j++)
                    {
                        for (i = 0; i < skip; i++)
                        {
                            // Pairs each point of row j with the same point of row j-1, linking
                            // neighbouring rows.
                            int ind = skip * j + i;
                            VertexArray.Add(GetPoint(vectors[ind]));
                            ind = ind - skip;
                            VertexArray.Add(GetPoint(vectors[ind]));
                        }
                    }
                }
                // The whole VertexArray, including the row points added first, is split into
                // two-point segments.
                int Vert = VertexArray.Length / 2;
                lineteilArray = new int[Vert];
                for (i = 0; i < Vert; i++)
                {
                    lineteilArray[i] = 2;
                }
            }

            DrawPolyPolyLine(VertexArray.GetBuffer(), lineteilArray, false);
        }

        /// <summary>
        /// Polyface indexes come in groups of 4 per face, and their edges are collected and drawn
        /// as segments. Any exception ends the loop and skips the final draw.
        /// </summary>
        protected override void DrawPolyFaceMesh(object sender)
        {
            CADPolyLine ent = sender as CADPolyLine;
            try
            {
                for (int I = 0; I < ent.PolyFaceVertexIndexes.Count; I += 4)
                {
                    AddPolyFaceEdges(I, ent, ent);
                }
                DrawPolyPolyData();
            }
            catch{}
        }

        protected override void AddEdge(int first, int last, int maxIndex, object indexList)
        {
            CADPolyLine ent = indexList as CADPolyLine;
            // Indexes are 1-based. The sign of last is dropped, first must be positive, and both
            // must be at most maxIndex; e.g. first=2, last=-5 join PolyPoints[1] and
            // PolyPoints[4].
            if ((ent != null) && (first > 0) && (last != 0)
                && (first <= maxIndex) && (Math.Abs(last) <= maxIndex))
            {
                AddEdgePoints(ent.PolyPoints[first - 1], ent.PolyPoints[Math.Abs(last) - 1]);
            }
        }

        protected override void Edge(DPoint F1, DPoint F2)
        {
            DrawLine(GetPoint(F1), GetPoint(F2));
        }

		protected virtual float GetDPI()
		{
			// The base painter reports 1; derived painters can return a real value.
			return 1;
		}

        protected override void DrawPolyData(bool closed)
        {
            // A single vertex draws as a pixel, or as a short line to GetAdditionalPoint when
            // FastDrawPoint is set.
            if (VertexArray.Length == 1)
            {
                if (FastDrawPoint)
                {
                    DrawLine(VertexArray[0], GetAdditionalPoint(VertexArray[0]));
                }
                else
                {
                    DrawPixel(VertexArray[0]);
                }
                return;
            }
            // Closing repeats the first vertex at the end.
            if (closed) VertexArray.Add(VertexArray[0]);
            DrawPolyline(VertexArray.GetBuffer(), closed);
        }
		protected void DrawPixelBuffer()
		{
			// Each point in SkippedPoints is drawn as a single pixel.
			for (int i = 0; i < SkippedPoints.Length; i++)
			{
				DrawPixel(SkippedPoints[i]);
			}
		}
		/// <summary>
		/// Рисует накопленные точки как набор отрезков (по две точки на отрезок)
		/// </summary>
		protected override void DrawPolyPolyData()
		{
            if (VertexArray.Length == 0) return;

            // Pairs of points form segments; with an odd count the last point is left out, e.g. 7
            // points give 3 segments.
            int[] lineteilArray = new int[VertexArray.Length >> 1];
            for (int i = 0; i < lineteilArray.Length; i++)
            {
                lineteilArray[i] = 2;
            }

            DrawPolyPolyLine(VertexArray.GetBuffer(), lineteilArray, false);
		}

		/// <summary>
		/// Draws runs given by start index and count; runs of one point draw as a pixel. Their
		/// count is set to 0 in the caller's array, so counts still add up to the points copied
		/// into pointsBuffer. For example, begins [0,3,4] and counts [3,1,2] give 5 points and
		/// counts [3,0,2].
		/// </summary>
		protected override void DrawPolyPolyDataExt(int[] beginIndexes, int[] counts)
		{
            if (VertexArray.Length == 0) return;
            T[] allpoints = VertexArray.GetBuffer();
            T[] points = null;

            DynamicArray<T> pointsBuffer = new DynamicArray<T>(VertexArray.Length);
			for (int i = 0; i < beginIndexes.Length; i++)
			{
				points = new T[counts[i]];
                Array.Copy(allpoints, beginIndexes[i], points, 0, points.Length);
                if (points.Length > 1)
                {
                    pointsBuffer.AddRange(points);
                }
                else
                {
                    if(points.Length > 0) DrawPixel(points[0]);
                    counts[i] = 0;
                }
			}

            DrawPolyPolyLine(pointsBuffer.GetBuffer(), counts, false);
		}

		protected override void DrawFillPolyData()
		{
            T[] allpoints = VertexArray.GetBuffer();
            // Fill first, then the closed outline over it.
            FillPolyline(allpoints);
            DrawPolyline(allpoints, true);
            allpoints = null;
		}

		#region _Properties
		public bool DrawTextMeansGDIPlusMethods
		{
			get { return drawTextWithGdiPlus; }
			set { drawTextWithGdiPlus = value; }
		}

		public bool UseWinEllipse
		{
			get { return useWinEllipse; }
			set
			{
				useWinEllipse = value;
				// The buffer is cleared whenever the ellipse mode changes.
				ClearBuffer();
			}
		}
		#endregion

		public CADGraphics2D()
		{
			this.useWinEllipse =false;
			this.drawTextWithGdiPlus = false;
            // The text renderer is bound to this painter, so text is drawn through its primitives.
            TextRenderer = new global::TextRendering.TextRenderer<global::TextRendering.GlyphBase, T>(this);
		}
	}
}
