namespace CADImport.Professional
{
    using CADImport.FaceModule;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Editing of the selected entities of a CADImage (CADSelector.Editor): moving entities and
    /// vertex markers, removing entities, and undo/redo of these changes.
    /// Each undo record is a RedoClass: Create and Delete keep the entities themselves, Change
    /// also keeps copies of the entities as they were before the change.
    /// </summary>
    internal class EntityEditor
    {
        private readonly CADImage image;
        private readonly CADSelector selector;
        private readonly List<RedoClass> undoCollection = new List<RedoClass>();
        private readonly List<RedoClass> redoCollection = new List<RedoClass>();
        /// <summary>
        /// Copies of the entities as they were before each Change record, keyed by that record. An
        /// entry is dropped when its record is undone or redone, or when the redo list is cleared.
        /// </summary>
        private readonly Dictionary<RedoClass, CADEntityCollection> states = new Dictionary<RedoClass, CADEntityCollection>();
        /// <summary>
        /// The containers each detached entity was taken out of, so that Attach puts it back into
        /// the same ones and not just the first.
        /// </summary>
        private readonly Dictionary<CADEntity, List<CADEntityCollection>> removedFrom = new Dictionary<CADEntity, List<CADEntityCollection>>();
        private Marker marker;
        /// <summary>
        /// Recording for undo is on from the start.
        /// </summary>
        private bool undoMode = true;

        /// <summary>
        /// True while moves keep to one axis (the ortho mode of the picture box).
        /// </summary>
        internal bool drawOrtho;

        internal EntityEditor(CADImage image, CADSelector selector)
        {
            this.image = image;
            this.selector = selector;
        }

        /// <summary>
        /// The marker being edited; selecting one unselects the previous one.
        /// </summary>
        internal Marker Marker
        {
            get { return marker; }
            set
            {
                if (marker != null)
                    marker.IsSelected = false;
                marker = value;
                if (marker != null)
                    marker.IsSelected = true;
            }
        }

        /// <summary>
        /// When false, changes are not recorded for undo.
        /// </summary>
        internal bool UndoMode
        {
            get { return undoMode; }
            set { undoMode = value; }
        }

        internal List<RedoClass> UndoCollection
        {
            get { return undoCollection; }
        }

        internal List<RedoClass> RedoCollection
        {
            get { return redoCollection; }
        }

        private CADConverter Converter
        {
            get { return image != null ? image.Converter : null; }
        }

        #region Markers
        internal void NewMarker(CADEntity ent)
        {
            selector.markers.AddEntity(ent);
        }

        /// <summary>
        /// Removes every marker, leaving the undo and redo lists as they are.
        /// </summary>
        internal void RemoveAll()
        {
            Marker = null;
            selector.markers.Clear();
        }

        internal bool ChooseDrawOrtho(Control control)
        {
            CADPictureBox box = control as CADPictureBox;
            return box != null && box.Ortho;
        }

        /// <summary>
        /// Draws (XOR) the trace of the edited marker moved by (dx, dy) pixels: lines from the
        /// neighbouring markers of the same entity, or a small square when it has none.
        /// </summary>
        internal void ChangeDraw(int dx, int dy, Control control)
        {
            if (marker == null || image == null)
                return;
            if (drawOrtho)
            {
                // Ortho keeps only the larger of the two offsets, so (5, -3) becomes (5, 0) and
                // (2, -7) becomes (0, -7). When both are the same size, dx is kept.
                if (Math.Abs(dx) >= Math.Abs(dy))
                    dy = 0;
                else
                    dx = 0;
            }
            Point p = image.GetPoint(marker.PointValue);
            p.Offset(dx, dy);
            bool drawn = false;
            foreach (Marker m in selector.markers.markerList)
            {
                // Lines are drawn only to the markers of the same entity whose index differs by
                // exactly one, the neighbouring points of the edited one.
                if (m == marker || m.SourceEntity != marker.SourceEntity || Math.Abs(m.IndexNumber - marker.IndexNumber) != 1)
                    continue;
                Point q = image.GetPoint(m.PointValue);
                PenXorDrawing.DrawXORLine(q.X, q.Y, p.X, p.Y, control, true);
                drawn = true;
            }
            // With no neighbouring marker, a square reaching PickSize pixels each way from the
            // moved point is drawn instead.
            if (!drawn)
                PenXorDrawing.DrawXORRectangle(p.X - CADSelector.PickSize, p.Y - CADSelector.PickSize,
                    p.X + CADSelector.PickSize, p.Y + CADSelector.PickSize, false, true, control, false);
        }
        #endregion

        #region Moving
        /// <summary>
        /// Moves one entity, recorded for undo.
        /// </summary>
        internal void SetNewPos(double dx, double dy, double dz, CADEntity ent)
        {
            if (ent == null)
                return;
            // The record is made before the move, so its copies hold the old state.
            AddToUndoList(ent, Operation.Change);
            Move(ent, dx, dy, dz);
        }

        internal void SetNewPos(double dx, double dy, double dz, Graphics graph, CADEntityCollection lst)
        {
            SetNewPos(dx, dy, dz, graph, true, lst);
        }

        /// <summary>
        /// Moves the entities; with det the move is recorded for undo (one record for all).
        /// </summary>
        internal void SetNewPos(double dx, double dy, double dz, Graphics graph, bool det, CADEntityCollection lst)
        {
            if (lst == null || lst.Count == 0)
                return;
            if (det)
                AddToUndoList(lst, Operation.Change);
            // The loop runs over an array taken before any move.
            foreach (CADEntity ent in lst.ToArray())
                Move(ent, dx, dy, dz);
            SetNewPos(graph, lst);
        }

        internal void SetNewPos(double dx, double dy, double dz, Graphics graph, bool det, CADEntity sel)
        {
            if (sel == null)
                return;
            if (det)
                AddToUndoList(sel, Operation.Change);
            Move(sel, dx, dy, dz);
            selector.markers.AddEntity(sel);
        }

        /// <summary>
        /// Brings the markers of the entities up to date after a change.
        /// </summary>
        internal void SetNewPos(Graphics graph, CADEntityCollection lst)
        {
            if (lst == null)
                return;
            foreach (CADEntity ent in lst.ToArray())
                selector.markers.AddEntity(ent);
        }

        /// <summary>
        /// Draws (XOR) the trace of the entities moved by (dx, dy) pixels.
        /// </summary>
        internal void SetNewPos(int dx, int dy, CADEntityCollection lst, Control control)
        {
            if (lst == null || control == null)
                return;
            foreach (CADEntity ent in lst)
            {
                if (ent != null)
                    ent.DrawEntityTrace(dx, dy, image, control);
            }
        }

        /// <summary>
        /// Moves the edited marker, that is the entity point under it, recorded for undo.
        /// </summary>
        internal void SetNewPos(double dx, double dy, double dz)
        {
            if (marker == null || marker.SourceEntity == null)
                return;
            CADEntity ent = marker.SourceEntity;
            int index = marker.IndexNumber;
            // The record is made before the point changes, so undo restores the whole entity as it
            // was.
            AddToUndoList(ent, Operation.Change);
            // The new place of the point is the marker's point plus the offset, for example (10,
            // 5, 0) moved by (2, -1, 0) gives (12, 4, 0).
            DPoint pt = new DPoint(marker.PointValue.X + dx, marker.PointValue.Y + dy, marker.PointValue.Z + dz);
            // When the point cannot be set by its index, the whole entity is moved by the same
            // offset instead.
            if (!MovePoint(ent, index, pt))
                Move(ent, dx, dy, dz);
            // The markers of the entity are built again, so the edited one is looked up again by
            // entity and index.
            selector.markers.AddEntity(ent);
            Marker found = null;
            foreach (Marker m in selector.markers.markerList)
            {
                if (m.SourceEntity == ent && m.IndexNumber == index)
                {
                    found = m;
                    break;
                }
            }
            // The field is cleared first, so the setter does not touch the old marker object. When
            // no match is found, no marker is left being edited.
            marker = null;
            Marker = found;
        }

        private void Move(CADEntity ent, double dx, double dy, double dz)
        {
            if (ent == null)
                return;
            // When the entity does not move itself, a vertex has its point shifted directly and
            // any other entity has its children moved one by one.
            if (!ent.ChangeEntity(dx, dy, dz, Converter))
            {
                CADCustomVertex v = ent as CADCustomVertex;
                if (v != null)
                    v.Point = new DPoint(v.Point.X + dx, v.Point.Y + dy, v.Point.Z + dz);
                else if (ent.Entities != null)
                {
                    foreach (CADEntity child in ent.Entities)
                        Move(child, dx, dy, dz);
                }
            }
            // Every moved entity is loaded again by the converter, including each child reached by
            // the recursion.
            if (Converter != null)
                Converter.Loads(ent);
        }

        /// <summary>
        /// Sets point number index of the entity (the numbering of its markers).
        /// </summary>
        private bool MovePoint(CADEntity ent, int index, DPoint pt)
        {
            // A line takes index 0 and 1 for its two ends, and a lone vertex only index 0. For
            // other entities the index picks a child vertex. An index out of range or of another
            // kind changes nothing and returns false.
            bool done = false;
            CADLine line = ent as CADLine;
            if (line != null)
            {
                if (index == 0)
                {
                    line.Point = pt;
                    done = true;
                }
                else if (index == 1)
                {
                    line.Point1 = pt;
                    done = true;
                }
            }
            else if (ent is CADCustomVertex && index == 0)
            {
                ((CADCustomVertex)ent).Point = pt;
                done = true;
            }
            else if (ent.Entities != null && index >= 0 && index < ent.Entities.Count && ent.Entities[index] is CADCustomVertex)
            {
                ((CADCustomVertex)ent.Entities[index]).Point = pt;
                done = true;
            }
            else if (ent.Entities != null && index >= 0 && index < ent.Entities.Count && ent.Entities[index] is CADVertex)
            {
                ((CADVertex)ent.Entities[index]).Point = pt;
                done = true;
            }
            // The converter reloads the entity only when a point was set.
            if (done && Converter != null)
                Converter.Loads(ent);
            return done;
        }
        #endregion

        #region Removing
        internal bool RemoveObject(CADEntity ent, bool addToUndo)
        {
            if (ent == null)
                return false;
            CADEntityCollection lst = new CADEntityCollection();
            lst.Add(ent);
            return RemoveObjects(lst, addToUndo);
        }

        /// <summary>
        /// Removes the entities from the drawing (the layout and the converter lists), their
        /// markers and selection. Returns true when any was removed.
        /// </summary>
        internal bool RemoveObjects(CADEntityCollection lst, bool addToUndo)
        {
            if (lst == null || lst.Count == 0)
                return false;
            // The entities are copied out first, because lst may be the very list they are removed
            // from.
            CADEntity[] items = lst.ToArray();
            CADEntityCollection removed = new CADEntityCollection();
            foreach (CADEntity ent in items)
            {
                // Detach clears markers and selection even for an entity found in no container.
                // Only entities actually taken out are counted and recorded.
                if (ent != null && Detach(ent))
                    removed.Add(ent);
            }
            if (removed.Count == 0)
                return false;
            // All removed entities go into one Delete record, so one undo puts them all back.
            if (addToUndo)
                AddToUndoList(removed, Operation.Delete);
            return true;
        }

        private IEnumerable<CADEntityCollection> Containers()
        {
            if (image == null)
                yield break;
            if (image.CurrentLayout != null && image.CurrentLayout.Entities != null)
                yield return image.CurrentLayout.Entities;
            // The converter list is yielded only when it is not the same list object as the
            // layout's. Otherwise an entity would be removed from, or added to, one list twice.
            if (Converter != null && Converter.Entities != null
                && (image.CurrentLayout == null || Converter.Entities != image.CurrentLayout.Entities))
                yield return Converter.Entities;
        }

        private bool Detach(CADEntity ent)
        {
            List<CADEntityCollection> from = new List<CADEntityCollection>();
            foreach (CADEntityCollection c in Containers())
            {
                // Entities are matched by reference, so only this object is removed, and only its
                // first occurrence in each container.
                int i = c.FindIndex(delegate (CADEntity e) { return ReferenceEquals(e, ent); });
                if (i >= 0)
                {
                    c.RemoveAt(i);
                    from.Add(c);
                }
            }
            selector.markers.RemoveEntity(ent);
            if (marker != null && marker.SourceEntity == ent)
                Marker = null;
            ent.Selected = false;
            selector.selectedEntities.Remove(ent);
            // An entity found in no container is not recorded in removedFrom, and the call returns
            // false.
            if (from.Count == 0)
                return false;
            removedFrom[ent] = from;
            return true;
        }

        private void Attach(CADEntity ent)
        {
            List<CADEntityCollection> to;
            // When there is no record of where the entity was, it goes into the first container
            // only: the layout when there is one, else the converter list.
            if (!removedFrom.TryGetValue(ent, out to))
            {
                to = new List<CADEntityCollection>();
                foreach (CADEntityCollection c in Containers())
                {
                    to.Add(c);
                    break;
                }
            }
            foreach (CADEntityCollection c in to)
            {
                // The Contains check keeps an entity from being added to a container twice.
                if (!c.Contains(ent))
                    c.Add(ent);
            }
            removedFrom.Remove(ent);
            if (Converter != null)
                Converter.Loads(ent);
        }
        #endregion

        #region Undo and redo
        internal void AddToUndoList(CADEntity ent, Operation operation)
        {
            if (ent == null)
                return;
            CADEntityCollection lst = new CADEntityCollection();
            lst.Add(ent);
            AddToUndoList(lst, operation);
        }

        internal void AddToUndoList(CADEntityCollection lst, Operation operation)
        {
            // With undoMode off nothing is recorded, and the redo list is kept as it is.
            if (!undoMode || lst == null || lst.Count == 0)
                return;
            RedoClass record = new RedoClass();
            record.operation = operation;
            // The record keeps its own collection, so later changes to lst do not alter it.
            record.EntityCollection = new CADEntityCollection(lst);
            if (operation == Operation.Change)
                states[record] = Snapshot(lst);
            undoCollection.Add(record);
            // A new record makes the redo list useless; the snapshots of those records are dropped
            // with it.
            foreach (RedoClass r in redoCollection)
                states.Remove(r);
            redoCollection.Clear();
        }

        internal void Undo()
        {
            Step(undoCollection, redoCollection);
        }

        internal void Redo()
        {
            Step(redoCollection, undoCollection);
        }

        /// <summary>
        /// Reverses the last record of from and moves it to to: a creation is removed, a deletion
        /// put back, a change swapped with the copies kept before it.
        /// </summary>
        private void Step(List<RedoClass> from, List<RedoClass> to)
        {
            if (from.Count == 0)
                return;
            // The last record in the list is always the most recent one.
            RedoClass record = from[from.Count - 1];
            from.RemoveAt(from.Count - 1);
            RedoClass back = new RedoClass();
            // The reverse record shares the entity collection and takes the opposite operation, so
            // undo and redo can alternate without limit.
            back.EntityCollection = record.EntityCollection;
            CADEntity[] items = record.EntityCollection.ToArray();
            switch (record.operation)
            {
                case Operation.Create:
                    foreach (CADEntity ent in items)
                        Detach(ent);
                    back.operation = Operation.Delete;
                    break;
                case Operation.Delete:
                    foreach (CADEntity ent in items)
                        Attach(ent);
                    back.operation = Operation.Create;
                    break;
                default:
                    CADEntityCollection saved;
                    // When the record has no snapshot, the loop below does nothing, but a reverse
                    // record is still added.
                    states.TryGetValue(record, out saved);
                    states.Remove(record);
                    back.operation = Operation.Change;
                    // The current state is copied before the old one is restored, so the reverse
                    // step can bring it back.
                    states[back] = Snapshot(record.EntityCollection);
                    for (int i = 0; saved != null && i < items.Length && i < saved.Count; i++)
                    {
                        // An entity whose copy could not be made stays as it is.
                        if (saved[i] == null)
                            continue;
                        items[i].AssignEntity(saved[i]);
                        if (Converter != null)
                            Converter.Loads(items[i]);
                        // Only entities still selected get their markers rebuilt.
                        if (selector.selectedEntities.Contains(items[i]))
                            selector.markers.AddEntity(items[i]);
                    }
                    break;
            }
            // After every undo or redo no marker is being edited.
            Marker = null;
            to.Add(back);
        }

        private static CADEntityCollection Snapshot(CADEntityCollection lst)
        {
            CADEntityCollection copy = new CADEntityCollection();
            foreach (CADEntity ent in lst)
            {
                CADEntity c = null;
                try
                {
                    // The copy is made through the parameterless constructor of the entity's own
                    // type and then filled by AssignEntity.
                    c = Activator.CreateInstance(ent.GetType()) as CADEntity;
                    if (c != null)
                        c.AssignEntity(ent);
                }
                catch (Exception)
                {
                    c = null;
                }
                // A failed copy still takes a slot, as null, so the copies stay at the same index
                // as their entities.
                copy.Add(c);
            }
            return copy;
        }
        #endregion
    }
}
