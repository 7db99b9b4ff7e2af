using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using CADImport.Professional;

namespace CADImport
{
  /// <summary>
  /// Entity selection of a CADImage: picking by point (Select, SelectExt), by rectangle in drawing
  /// units (MultipleSelect), the selected collection, the vertex markers of the selected
  /// entities, and the Editor that moves, removes and undoes changes of them.
  /// Picking is geometric: the entity boxes and segments are projected to the screen with
  /// CADImage.GetPoint and tested against the mouse point with a tolerance of PickSize pixels.
  /// </summary>
  public class CADSelector
  {
    /// <summary>
    /// Half size in pixels of the pick aperture and of a marker square.
    /// </summary>
    internal const int PickSize = 4;

    private CADImage image;
    private SelectionEntityMode selectionMode;

    /// <summary>
    /// The selected entities.
    /// </summary>
    internal CADEntityCollection selectedEntities;

    /// <summary>
    /// The vertex markers of the selected entities.
    /// </summary>
    internal SelectionMarkers markers;

    /// <summary>
    /// Surface that markers are also painted on when the painter draws on a bitmap.
    /// </summary>
    internal SelectionSurface markerSurface;

    private CursorTargets selectionList;
    private CADEntityCollection candidates;
    private EntityEditor editor;

    public CADSelector(CADImage image)
    {
      this.image = image;
      this.selectionMode = SelectionEntityMode.Disabled;
      this.selectedEntities = new CADEntityCollection();
      this.markers = new SelectionMarkers(this);
      this.markerSurface = new SelectionSurface();
      this.candidates = new CADEntityCollection();
      this.selectionList = new CursorTargets(this.candidates);
      this.editor = new EntityEditor(image, this);
    }

    #region Names the other copies use for the same objects
    /// <summary>The marker store (as the 001 painter calls it).</summary>
    internal SelectionMarkers MarkerStore { get { return markers; } }
    /// <summary>The marker surface (as the 001 painter calls it).</summary>
    internal SelectionSurface MarkerSurface { get { return markerSurface; } }
    internal CADEntityCollection m_selectedEntity { get { return selectedEntities; } }
    internal CADEntityCollection SelectedCollection { get { return selectedEntities; } }
    internal SelectionMarkers Markers { get { return markers; } }
    #endregion

    public CADImage Image
    {
      get { return image; }
    }

    public SelectionEntityMode SelectionMode
    {
      get { return selectionMode; }
      set
      {
        selectionMode = value;
        if (value == SelectionEntityMode.Disabled)
          ClearSelection();
      }
    }

    public CADEntityCollection SelectedEntities
    {
      get { return selectedEntities; }
      set
      {
        ClearSelectCollection();
        if (value != null)
          DoSelectEntities(value);
      }
    }

    public int SelectEntitiesCount
    {
      get { return selectedEntities.Count; }
    }

    /// <summary>
    /// Entities the painter reported under the cursor during the last drawing.
    /// </summary>
    internal CADEntityCollection PreselectedCollection
    {
      get { return candidates; }
    }

    internal CADEntityCollection SelectionCandidateList
    {
      get { return candidates; }
    }

    internal CursorTargets SelectionList
    {
      get { return selectionList; }
    }

    internal EntityEditor Editor
    {
      get { return editor; }
    }

    /// <summary>
    /// Unselects the selected entities and empties the collection; markers stay.
    /// </summary>
    public void ClearSelectCollection()
    {
      for (int i = 0; i < selectedEntities.Count; i++)
      {
        if (selectedEntities[i] != null)
          selectedEntities[i].Selected = false;
      }
      selectedEntities.Clear();
    }

    /// <summary>
    /// Unselects everything and removes the markers.
    /// </summary>
    public void ClearSelection()
    {
      ClearSelectCollection();
      markers.Clear();
      candidates.Clear();
      editor.Marker = null;
    }

    /// <summary>
    /// Undoes the current selection (used before a new entity is selected by the creator).
    /// </summary>
    public void UndoSelect()
    {
      ClearSelection();
    }

    /// <summary>
    /// Adds the entity to the selected collection without markers.
    /// </summary>
    public void AddEntityToSelectCollection(CADEntity ent)
    {
      if (ent == null)
        return;
      ent.Selected = true;
      if (!selectedEntities.Contains(ent))
        selectedEntities.Add(ent);
    }

    public void DoSelectEntity(CADEntity ent)
    {
      if (ent == null)
        return;
      AddEntityToSelectCollection(ent);
      markers.AddEntity(ent);
    }

    public void DoSelectEntities(CADEntityCollection lst)
    {
      if (lst == null)
        return;
      // The list may be the selected collection itself.
      CADEntity[] items = lst.ToArray();
      markers.Clear();
      foreach (CADEntity ent in items)
        DoSelectEntity(ent);
    }

    public void DoSelectEntities(SortedList lst)
    {
      if (lst == null)
        return;
      foreach (object value in lst.Values)
        DoSelectEntity(value as CADEntity);
    }

    /// <summary>
    /// Selects the entity (or marker) at the client point (x, y); the previous selection is
    /// cleared. Returns true when something was hit.
    /// </summary>
    public bool Select(int x, int y)
    {
      if (selectionMode == SelectionEntityMode.Disabled || image == null)
        return false;
      Marker marker = markers.HitTest(x, y);
      if (marker != null)
      {
        editor.Marker = marker;
        return true;
      }
      CADEntity ent = HitTest(x, y);
      ClearSelection();
      if (ent == null)
        return false;
      DoSelectEntity(ent);
      return true;
    }

    /// <summary>
    /// Returns the entity at (x, y), or null. With visualSelect it is selected with markers,
    /// otherwise only added to the selected collection.
    /// </summary>
    public CADEntity SelectExt(int x, int y, bool clearPrevSelection, bool visualSelect)
    {
      if (selectionMode == SelectionEntityMode.Disabled || image == null)
        return null;
      CADEntity ent = HitTest(x, y);
      if (clearPrevSelection)
        ClearSelection();
      if (ent != null)
      {
        if (visualSelect)
          DoSelectEntity(ent);
        else
          AddEntityToSelectCollection(ent);
      }
      return ent;
    }

    /// <summary>
    /// Selects the entities lying wholly inside rect (drawing units).
    /// </summary>
    public void MultipleSelect(DRect rect, bool clearSelCollection, bool visualSelect)
    {
      if (selectionMode == SelectionEntityMode.Disabled || image == null)
        return;
      if (clearSelCollection)
        ClearSelection();
      double left = Math.Min(rect.left, rect.right), right = Math.Max(rect.left, rect.right);
      double bottom = Math.Min(rect.top, rect.bottom), top = Math.Max(rect.top, rect.bottom);
      foreach (CADEntity ent in VisibleEntities())
      {
        DRect b = ent.Box;
        if (DRect.IsBadRect(b))
          continue;
        if (Math.Min(b.left, b.right) >= left && Math.Max(b.left, b.right) <= right
          && Math.Min(b.top, b.bottom) >= bottom && Math.Max(b.top, b.bottom) <= top)
        {
          if (visualSelect)
            DoSelectEntity(ent);
          else
            AddEntityToSelectCollection(ent);
        }
      }
    }

    /// <summary>
    /// The region to repaint for the selection: rect plus the screen boxes of the selected
    /// entities (with room for their markers).
    /// </summary>
    public Region GetSelectEntityRegion(Rectangle rect)
    {
      Region region = new Region(rect);
      for (int i = 0; i < selectedEntities.Count; i++)
      {
        Rectangle r = ScreenBox(selectedEntities[i]);
        if (!r.IsEmpty)
          region.Union(r);
      }
      return region;
    }

    /// <summary>
    /// Repaints the selected entities and their markers on the control.
    /// </summary>
    public void InvalidateSelectEntity(Control cl1, float scale)
    {
      if (cl1 == null)
        return;
      using (Region region = GetSelectEntityRegion(Rectangle.Empty))
        cl1.Invalidate(region);
    }

    internal IEnumerable<CADEntity> VisibleEntities()
    {
      if (image == null || image.CurrentLayout == null)
        yield break;
      CADEntityCollection entities = image.CurrentLayout.Entities;
      if (entities == null)
        yield break;
      for (int i = 0; i < entities.Count; i++)
      {
        CADEntity ent = entities[i];
        if (ent != null && ent.Visibility)
          yield return ent;
      }
    }

    /// <summary>
    /// Screen box of the entity, grown by the marker size; Empty when the entity has no box.
    /// </summary>
    internal Rectangle ScreenBox(CADEntity ent)
    {
      if (ent == null || image == null)
        return Rectangle.Empty;
      DRect b = ent.Box;
      if (DRect.IsBadRect(b))
        return Rectangle.Empty;
      Point p1 = image.GetPoint(new DPoint(b.left, b.top, b.ZMin));
      Point p2 = image.GetPoint(new DPoint(b.right, b.bottom, b.ZMax));
      Point p3 = image.GetPoint(new DPoint(b.left, b.bottom, b.ZMin));
      Point p4 = image.GetPoint(new DPoint(b.right, b.top, b.ZMax));
      int l = Math.Min(Math.Min(p1.X, p2.X), Math.Min(p3.X, p4.X));
      int r = Math.Max(Math.Max(p1.X, p2.X), Math.Max(p3.X, p4.X));
      int t = Math.Min(Math.Min(p1.Y, p2.Y), Math.Min(p3.Y, p4.Y));
      int bt = Math.Max(Math.Max(p1.Y, p2.Y), Math.Max(p3.Y, p4.Y));
      return Rectangle.FromLTRB(l - PickSize - 1, t - PickSize - 1, r + PickSize + 2, bt + PickSize + 2);
    }

    /// <summary>
    /// The topmost (last drawn) visible entity at (x, y). Lines, polylines and vertex chains are
    /// hit near their segments, other entities anywhere inside their box.
    /// </summary>
    internal CADEntity HitTest(int x, int y)
    {
      CADEntity hit = null;
      double best = double.MaxValue;
      foreach (CADEntity ent in VisibleEntities())
      {
        Rectangle box = ScreenBox(ent);
        if (box.IsEmpty || !box.Contains(x, y))
          continue;
        double d = Distance(ent, x, y);
        if (d <= PickSize && d <= best)
        {
          best = d;
          hit = ent;
        }
      }
      return hit;
    }

    private double Distance(CADEntity ent, int x, int y)
    {
      CADLine line = ent as CADLine;
      if (line != null)
        return SegmentDistance(image.GetPoint(line.Point), image.GetPoint(line.Point1), x, y);
      // A polyline's vertices are CADVertex: it is measured along its points as drawn, arcs and
      // the closing side of a closed one too.
      CADPolyLine poly = ent as CADPolyLine;
      if (poly != null && poly.PolyPoints != null && poly.PolyPoints.Count > 1)
      {
        CADCollection<DPoint> pts = poly.PolyPoints;
        double near = double.MaxValue;
        for (int i = 1; i < pts.Count + (poly.Closed ? 1 : 0); i++)
          near = Math.Min(near, SegmentDistance(image.GetPoint(pts[i - 1]), image.GetPoint(pts[i % pts.Count]), x, y));
        return near;
      }
      CADEntityCollection children = (ent is CADInsert) ? null : ent.Entities;
      if (children != null && children.Count > 1)
      {
        double best = double.MaxValue;
        bool any = false;
        Point prev = Point.Empty;
        for (int i = 0; i < children.Count; i++)
        {
          CADCustomVertex v = children[i] as CADCustomVertex;
          if (v == null)
            continue;
          Point p = image.GetPoint(v.Point);
          if (any)
            best = Math.Min(best, SegmentDistance(prev, p, x, y));
          prev = p;
          any = true;
        }
        if (best < double.MaxValue)
          return best;
      }
      // Anything else counts as hit inside its box.
      return 0;
    }

    private static double SegmentDistance(Point a, Point b, int x, int y)
    {
      double dx = b.X - a.X, dy = b.Y - a.Y;
      double len2 = dx * dx + dy * dy;
      double t = (len2 == 0) ? 0 : ((x - a.X) * dx + (y - a.Y) * dy) / len2;
      t = Math.Max(0, Math.Min(1, t));
      double px = a.X + t * dx - x, py = a.Y + t * dy - y;
      return Math.Sqrt(px * px + py * py);
    }

    /// <summary>
    /// Vertex markers of the selected entities. markerList holds them all; euu groups them by entity handle.
    /// </summary>
    internal class SelectionMarkers
    {
      private readonly CADSelector owner;
      internal CADCollection<Marker> markerList = new CADCollection<Marker>();

      internal SelectionMarkers(CADSelector owner)
      {
        this.owner = owner;
      }

      internal Dictionary<ulong, CADCollection<Marker>> euu
      {
        get
        {
          Dictionary<ulong, CADCollection<Marker>> result = new Dictionary<ulong, CADCollection<Marker>>();
          foreach (Marker m in markerList)
          {
            ulong handle = (m.SourceEntity != null) ? m.SourceEntity.Handle : 0;
            CADCollection<Marker> list;
            if (!result.TryGetValue(handle, out list))
            {
              list = new CADCollection<Marker>();
              result[handle] = list;
            }
            list.Add(m);
          }
          return result;
        }
      }

      internal int Count
      {
        get { return markerList.Count; }
      }

      internal void Clear()
      {
        markerList.Clear();
      }

      /// <summary>
      /// Shows the markers of ent only.
      /// </summary>
      internal void ShowOnly(CADEntity ent)
      {
        Clear();
        AddEntity(ent);
      }

      /// <summary>
      /// Adds the markers of ent (once per entity).
      /// </summary>
      internal void AddEntity(CADEntity ent)
      {
        if (ent == null)
          return;
        RemoveEntity(ent);
        ent.AddMarkers(markerList);
      }

      internal void RemoveEntity(CADEntity ent)
      {
        markerList.RemoveAll(delegate (Marker m) { return m.SourceEntity == ent; });
      }

      /// <summary>
      /// The marker whose square contains the client point, or null.
      /// </summary>
      internal Marker HitTest(int x, int y)
      {
        if (owner.image == null)
          return null;
        for (int i = markerList.Count - 1; i >= 0; i--)
        {
          Point p = owner.image.GetPoint(markerList[i].PointValue);
          if (Math.Abs(p.X - x) <= PickSize && Math.Abs(p.Y - y) <= PickSize)
            return markerList[i];
        }
        return null;
      }
    }

    /// <summary>
    /// Bitmap surface that markers are painted on while the painter draws on a bitmap; ClearSurface makes
    /// it ready (empty) before each drawing.
    /// </summary>
    internal class SelectionSurface : IDisposable
    {
      private Bitmap bitmap;
      private Graphics graph;
      private Brush brush = new SolidBrush(Color.Black);

      internal Graphics Graph
      {
        get
        {
          if (graph == null)
            Create();
          return graph;
        }
      }

      internal Brush Brush
      {
        get { return brush; }
        set { brush = value; }
      }

      internal Bitmap Bitmap
      {
        get { return bitmap; }
      }

      /// <summary>
      /// Clears the surface for a new drawing.
      /// </summary>
      internal void ClearSurface()
      {
        if (graph != null)
          graph.Clear(Color.Transparent);
      }

      private void Create()
      {
        Size size = new Size(1024, 768);
        try
        {
          if (Screen.PrimaryScreen != null && Screen.PrimaryScreen.Bounds.Width > 0 && Screen.PrimaryScreen.Bounds.Height > 0)
            size = Screen.PrimaryScreen.Bounds.Size;
        }
        catch (Exception)
        {
          // No display: the default size is used.
        }
        bitmap = new Bitmap(size.Width, size.Height);
        graph = Graphics.FromImage(bitmap);
        graph.Clear(Color.Transparent);
      }

      public void Dispose()
      {
        if (graph != null)
          graph.Dispose();
        if (bitmap != null)
          bitmap.Dispose();
        graph = null;
        bitmap = null;
      }
    }

    /// <summary>
    /// The painter reports here which top-level entity it is drawing (null inside inserts);
    /// reported entities become the selection candidates.
    /// </summary>
    internal class CursorTargets
    {
      private readonly CADEntityCollection candidates;
      private object current;

      internal CursorTargets(CADEntityCollection candidates)
      {
        this.candidates = candidates;
      }

      internal object Current
      {
        get { return current; }
      }

      internal void PointExchanged(object target)
      {
        current = target;
        CADEntity ent = target as CADEntity;
        if (ent != null && !candidates.Contains(ent))
          candidates.Add(ent);
      }
    }
  }
}
