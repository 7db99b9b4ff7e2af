/*
 * Reorders a drawing's entities by a sort table of paired handles: entry k of handlesOld names an
 * entity, and entry k of handlesNew the handle it should sort under. Loaded registers the table
 * with the converter and keeps that converter. ApplyNewHandles then has ReplaceHandles put each
 * listed entity's sort handle in place, sorts the collection by handle, and writes the recorded
 * handles back. ReplaceHandles also gets fresh handles, through the converter, for entities whose
 * handles collide; on failure it shows a message box and returns false.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CADImport
{
    [Serializable]
    public class CADSortEntsTable : CADEntity
    {
        /// <summary>
        /// Set by Loaded; ReplaceHandles needs it to get replacement handles for duplicates.
        /// </summary>
        private CADConverter converter;
        internal ulong handleSeed;
        internal CADCollection<ulong> handlesNew;
        internal CADCollection<ulong> handlesOld;
        public override void Dispose()
        {
            CADConst.DisposeObject(handlesNew);
            CADConst.DisposeObject(handlesOld);
            this.handlesNew = null;
            this.handlesOld = null;
            this.converter = null;
            base.Dispose();
        }

        public CADCollection<ulong> HandlesNew
        {
            get
            {
                return this.handlesNew;
            }
        }

        public CADCollection<ulong> HandlesOld
        {
            get
            {
                return this.handlesOld;
            }
        }

        public CADSortEntsTable()
            : base()
        {
            this.handlesOld = new CADCollection<ulong>();
            this.handlesNew = new CADCollection<ulong>();
        }

        internal bool ReplaceHandles(CADEntityCollection entities, List<CADEntity> changedEntities, List<ulong> previousHandles)
        {
            ulong oldHandle;
            ulong newHandle;
            // An empty table changes nothing, and the false result makes ApplyNewHandles skip the
            // sort.
            if (this.handlesOld.Count == 0 || this.handlesNew.Count == 0)
            {
                return false;
            }
            newHandle = 0UL;
            oldHandle = 0UL;
            if (entities.Count > 0)
            {
                // Maps each handle to its entity's index, so each table entry is found with one
                // lookup.
                Dictionary<ulong, int> indices = new Dictionary<ulong, int>(entities.Count);
                try
                {
                    bool reassign;
                    reassign = false;
                    for (int index = 0; index < entities.Count; index++)
                    {
                        CADEntity entity;
                        entity = entities[index];
                        try
                        {
                            // Dictionary.Add throws on the first duplicate handle. After that,
                            // reassign is set, and later duplicates get new handles before Add
                            // instead of going through the exception.
                            if (reassign && indices.ContainsKey(entity.Handle))
                            {
                                entity.Handle = 0UL;
                                this.converter.SetHandle(entity);
                            }
                            indices.Add(entity.Handle, index);
                        }
                        catch (Exception ex)
                        {
                            // Without a converter a duplicate can't get a new handle, so the
                            // method stops with false.
                            if (this.converter != null)
                            {
                                reassign = true;
                                try
                                {
                                    // The handle is zeroed before SetHandle. Handles given out
                                    // here are not recorded in changedEntities, so they remain
                                    // after ApplyNewHandles restores the swapped ones.
                                    entity.Handle = 0UL;
                                    this.converter.SetHandle(entity);
                                    indices.Add(entity.Handle, index);
                                    continue;
                                }
                                catch
                                {
                                    MessageBox.Show("Message [" + ex.Message + "]" + '\r' + ex.StackTrace, "ReplaceHandles: add in dictionary", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return false;
                                }
                            }
                            MessageBox.Show("Message [" + ex.Message + "]" + '\r' + ex.StackTrace, "ReplaceHandles: add in dictionary", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }
                    }
                    int found;
                    found = -1;
                    for (int k = 0; k < this.handlesOld.Count; k++)
                    {
                        try
                        {
                            newHandle = this.handlesNew[k];
                            oldHandle = this.handlesOld[k];
                            // Example: pairs (0x10 to 0x30) and (0x20 to 0x05) give those entities
                            // HandleValue 0x30 and 0x05, so a sort by handle puts the second
                            // first; pairs with equal handles are skipped.
                            if (oldHandle != newHandle)
                            {
                                if (indices.TryGetValue(oldHandle, out found) && found > -1)
                                {
                                    CADEntity target;
                                    target = entities[found];
                                    changedEntities.Add(target);
                                    // Records the entity and its current value before the change,
                                    // so ApplyNewHandles can put it back even after a later
                                    // failure.
                                    previousHandles.Add(target.HandleValue);
                                    target.HandleValue = newHandle;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Message [" + ex.Message + "]" + '\r' + ex.StackTrace, "ReplaceHandles: change handles", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Message [" + ex.Message + "]" + '\r' + ex.StackTrace, "ReplaceHandles", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                finally
                {
                    indices = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Creates the converter's table list on first use and appends this table.
        /// </summary>
        public override void Loaded(CADConverter aConverter)
        {
            if (aConverter.sortEntsTables == null)
            {
                aConverter.sortEntsTables = new CADCollection<CADSortEntsTable>();
            }
            aConverter.sortEntsTables.Add(this);
            this.converter = aConverter;
            base.Loaded(aConverter);
        }

        /// <summary>
        /// Reorders entities into sort-table order: swap in the sort handles, sort by handle, then
        /// restore the real handles so only the order changes. If ReplaceHandles fails nothing is
        /// sorted, and any handles already swapped are restored.
        /// </summary>
        internal void ApplyNewHandles(CADEntityCollection entities)
        {
            List<CADEntity> changedEntities;
            List<ulong> previousHandles;
            // Sized by the table length, the most entities that can change.
            changedEntities = new List<CADEntity>(this.HandlesOld.Count);
            previousHandles = new List<ulong>(changedEntities.Capacity);
            try
            {
                if (this.ReplaceHandles(entities, changedEntities, previousHandles))
                {
                    entities.SortByHandle();
                }
                // Runs whether or not the sort happened, undoing every recorded swap.
                for (int i = 0; i < changedEntities.Count; i++)
                {
                    changedEntities[i].HandleValue = previousHandles[i];
                }
            }
            finally
            {
                changedEntities = null;
                previousHandles = null;
            }
        }
    }
}
