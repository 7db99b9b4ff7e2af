/*
 * Holds a named block definition: a group of entities with flags, a base offset and an optional
 * external-reference image. Entities arrive through AddEntity, which keeps viewport order numbers
 * tied to handles and widens the bounds while the block counts as loaded. Loaded optionally
 * attaches the external reference, runs the group load, and then marks the block loaded only if
 * firstUnloadedIndex is still -1. UpdateBounds sets firstUnloadedIndex to the first insert still
 * waiting on a converter. firstUnloadedIndex and isLoaded are the state these steps share, and
 * AddEntity clears isLoaded when it receives an entity without a valid box.
 */
#region Using directives

using System;

#endregion

namespace CADImport
{
    [Serializable]
    public class CADBlock : CADGroup
    {
        private byte FFlags;
        /// <summary>
        /// -1 when no pending insert was found; otherwise the index of the first CADInsert that
        /// UpdateBounds found still holding a PendingConverter.
        /// </summary>
        internal Int32 firstUnloadedIndex;
        private Int32 FNewEnt;
        /// <summary>
        /// Set by Loaded and cleared by AddEntity when an entity without a usable box arrives;
        /// while it is true, AddEntity unions each new box straight into FDataBound.
        /// </summary>
        internal bool isLoaded;
        private String FName;
        internal DPoint offset;
        /// <summary>
        /// Key that CADLeader.GetBlock compares against an upper-cased name; it is kept apart from
        /// Name.
        /// </summary>
        internal String lookupName;
        private bool FSpecPaperSpace;
        internal CADXRef xRef;
        // Names the 002 callers (CADInsert, CADConverter, CADMText) and the 001 painter use.
        internal CADXRef xref { get { return xRef; } set { xRef = value; } }
        internal CADXRef LinkedXRef { get { return xRef; } }
        internal Int32 blockInsertIndex { get { return firstUnloadedIndex; } set { firstUnloadedIndex = value; } }
        private String FXrefPath;

        public CADBlock()
            : base()
        {
            FName = string.Empty;
            FEntityCollection = new CADEntityCollection();
            Complex = true;
            firstUnloadedIndex = -1;
            FSpecPaperSpace = false;
            xRef = null;
            FXrefPath = string.Empty;
            lookupName = string.Empty;
        }

        internal void LoadSelf(CADConverter AConverter)
        {
            AConverter.Loads(this);
        }

        internal override void UpdateBounds()
        {
            // Starts from BadRect so the first Union defines the bounds; invisible entities are
            // skipped.
            FDataBound = DRect.BadRect;
            firstUnloadedIndex = -1;
            for (int i = 0; i < Count; i++)
            {
                if (FEntityCollection[i].Visibility)
                {
                    if (FEntityCollection[i] is CADAttdef)
                    {
                        CADAttdef Att = (CADAttdef)FEntityCollection[i];
                        // Attribute definitions with zero flags, an empty value or NotApepear set
                        // add nothing to the bounds.
                        if (Att.Flags == 0 || Att.Value == string.Empty || Att.NotApepear) continue;
                    }
                    FDataBound.Union(FEntityCollection[i].Box);
                    if (FEntityCollection[i] is CADInsert)
                    {
                        // An insert whose block still waits on its converter leaves the block's
                        // size unknown. The bounds are thrown away, including boxes already
                        // unioned, and the scan stops at that index.
                        if (((CADInsert)FEntityCollection[i]).PendingConverter != null)
                        {
                            FDataBound = DRect.BadRect;
                            firstUnloadedIndex = i;
                            return;
                        }
                    }
                }
            }
        }

        private void LoadXRef(CADConverter AConverter)
        {
            xRef = new CADXRef();
            xRef.Layer = Layer;
            // AddCADImage receives the stored path; only on success is the image loaded and kept
            // as a child entity, otherwise xRef goes back to null.
            if (xRef.AddCADImage(FXrefPath))
            {
                AConverter.Loads(xRef);
                AddEntity(xRef);
            }
            else
            {
                xRef = null;
            }
        }

        public override void Loaded(CADConverter AConverter)
        {

            // Once a load has completed, later calls do nothing.
            if (isLoaded) return;
            if (AConverter.IsLoadXrefs)
            {
                // && binds before ||, so the path check belongs only to the second clause.
                if ((FFlags & 36) > 0 || (FFlags & 4) > 0 && FXrefPath != string.Empty)
                {
                    LoadXRef(AConverter);
                }
            }

            base.Loaded(AConverter);
            // The load counts as complete only when no pending insert was recorded.
            isLoaded = firstUnloadedIndex == -1;
        }

        #region Overrides

        public override bool AddEntity(CADEntity E)
        {
            // Counts every call, including SEQEND markers, which are not stored.
            FNewEnt++;
            bool Added = (!(E is CADSeqend));
            if (E is CADViewPort)
            {
                // Each viewport gets the next order number. FVPMaxPort holds the lowest handle
                // seen so far, and a newcomer with a smaller handle swaps order numbers with it.
                // E.g. if handle 10 got 0 and handle 5 then gets 1, after the swap handle 5 holds
                // 0.
                FVPMax++;
                ((CADViewPort)E).orderIndex = FVPMax;
                ((CADViewPort)E).blockRef = this;
                if (FVPMax == 0)
                {
                    FVPMaxPort = (CADViewPort)E;
                }
                if (E.Handle < FVPMaxPort.Handle)
                {
                    CADConst.SwapInteger(ref FVPMaxPort.orderIndex, ref ((CADViewPort)E).orderIndex);
                    FVPMaxPort = (CADViewPort)E;
                }
            }
            if (Added)
            {
                FEntityCollection.Add(E);
                if (isLoaded)
                {
                    // A bad box means the new entity is not ready, so the block drops back to
                    // unloaded instead of widening its bounds.
                    if (!DRect.IsBadRect(E.Box))
                    {
                        FDataBound.Union(E.Box);
                    }
                    else
                    {
                        isLoaded = false;
                    }
                }
            }
            return Added;
        }



        public override void Dispose()
        {
            FName = null;
            lookupName = null;
            FXrefPath = null;
            CADConst.DisposeObject(xRef);
            xRef = null;
            base.Dispose();
        }
        #endregion
        #region CADBlock method

        /// <summary>
        ///  Return Flags
        /// </summary>
        public byte Flags
        {
            get { return FFlags; }
            set { FFlags = value; }
        }
        /// <summary>
        /// Return Name
        /// </summary>
        public String Name
        {
            get { return FName; }
            set { FName = value; }
        }
        /// <summary>
        /// Return Position (PointBase)
        /// </summary>
        public DPoint Offset
        {
            get { return offset; }
            set { offset = value; }
        }
        /// <summary>
        /// Return SpecPaperSpace
        /// </summary>
        public Boolean SpecPaperSpace
        {
            get { return FSpecPaperSpace; }
            set { FSpecPaperSpace = value; }
        }

        /// <summary>
        /// Return the XrefPath using in a CADInsert with Block set nil
        /// </summary>
        public String XrefPath
        {
            get { return FXrefPath; }
            set { FXrefPath = value; }
        }

        /// <summary>
        /// Return EntName
        /// </summary>
        override public String EntName
        {
            get
            {
                string Result = FName;
                // After Dispose, FName is null, so this test fails and null is returned.
                if (Result == string.Empty)
                {
                    Result = base.EntName;
                }
                return Result;
            }
        }
        #endregion
    }
}
