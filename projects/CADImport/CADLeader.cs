/*
 * Draws a leader as a spline path with an arrowhead block inserted at its first point. Loaded
 * records the start point and derives the arrow angle from the first control point that differs
 * from it. It optionally builds a knot vector for a spline path, lets the spline code build the
 * polyline, then places the arrow insert through AddInsert. AddInsert finds or creates the arrow
 * block, scales it by arrow size times scale, and hides it when the first leg is too short.
 * Traverse walks the arrow insert after the leader, and changes to color, visibility and ArrowType
 * are passed into, or reset, that shared insert.
 */
#region Using directives

using CADImport.Professional;
using System;
using System.Drawing;

#endregion

namespace CADImport
{
    [Serializable]
    public class CADLeader : CADSpline
    {
        private bool FArrowhead;
        private DPoint FBegin;
        private float FArrowScale;
        private float FArrowSize;
        private float FAngle;
        /// <summary>
        /// Upper-cased before it is compared with each block's lookupName in GetBlock.
        /// </summary>
        internal string arrowBlockName;
        /// <summary>
        /// Created once per leader and reused; AddInsert loads it, and Traverse visits it only
        /// while it is visible.
        /// </summary>
        private CADInsert FInsert;
        private bool FIsSpline;
        private DPoint FFakeEnd;
        private byte FArrowType;

        /// <summary>
        /// in Autodesk Autocad "leader"
        /// </summary>
        public CADLeader()
            : base()
        {
            FArrowhead = true;
            FIsSpline = false;
            arrowBlockName = "#";
            FInsert = new CADInsert();
            FArrowSize = 0;
            FArrowScale = 0;
            FBegin = new DPoint(0, 0, 0);
            FFakeEnd = new DPoint(0, 0, 0);
        }

        #region Overrides

        public override void Dispose()
        {
            FInsert = null;
            base.Dispose();
        }

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            if (source is CADLeader)
            {
                CADLeader CADLeader = source as CADLeader;
                FArrowhead = CADLeader.FArrowhead;
                FBegin = CADLeader.FBegin;
                FArrowScale = CADLeader.FArrowScale;
                FArrowSize = CADLeader.FArrowSize;
                // Set through the property, which also clears the insert's block so the block is
                // looked up again.
                ArrowType = CADLeader.ArrowType;
                FAngle = CADLeader.FAngle;
                arrowBlockName = CADLeader.arrowBlockName;
                // The source insert is copied into a fresh CADInsert; if the source has none, this
                // leader keeps its own.
                if (CADLeader.FInsert != null)
                {
                    FInsert = new CADInsert();
                    FInsert.AssignEntity(CADLeader.FInsert);
                }
                FIsSpline = CADLeader.FIsSpline;
                FFakeEnd = CADLeader.FFakeEnd;
            }
        }

        internal override void AddMarkers(CADCollection<Marker> collectMarker)
        {
            if (CADImage.fsp())
                return;

            // For extruded leaders, each marker sits at a defining point after DoExtrusion with
            // the leader's extrusion: fit points when the curve is fit-driven, controls otherwise.
            // Unextruded leaders use the spline's markers.
            if (DPoint.Extruded(Extrusion))
            {
                DPoint TmpP;
                int NumberOfPoint;
                DPoint Ex = Extrusion;
                if (IsByAngles)
                {
                    NumberOfPoint = FitCount;
                    for (int i = 0; i < NumberOfPoint; i++)
                    {
                        TmpP = ((DPoint)(Fit[i]));
                        CADExtrusion.DoExtrusion(ref TmpP, Ex);
                        collectMarker.Add(new Marker(this, 10, i, TmpP));
                    }
                }
                else
                {
                    NumberOfPoint = ControlCount;
                    for (int i = 0; i < NumberOfPoint; i++)
                    {
                        TmpP = ((DPoint)(Controls[i]));
                        CADExtrusion.DoExtrusion(ref TmpP, Ex);
                        collectMarker.Add(new Marker(this, 10, i, TmpP));
                    }
                }
            }
            else
            {
                base.AddMarkers(collectMarker);
            }
        }

        public override EntityType EntType
        {
            get { return EntityType.Leader; }
        }

        #endregion
        #region CADLeader method

        /// <summary>
        /// Return CADInsert
        /// </summary>
        public CADInsert Insert
        {
            get
            {
                return FInsert;
            }
        }

        /// <summary> Return is Spline </summary>
        public bool IsSpline
        {
            get { return FIsSpline; }
            set { FIsSpline = value; }
        }

        /// <summary> Visibility </summary>
        public override bool Visibility
        {
            get
            {
                return visibility;
            }
            set
            {
                visibility = value;
                if (FInsert != null)
                {
                    FInsert.Visibility = (value);
                }
            }
        }

        /// <summary> Arrowhead? </summary>
        public bool Arrowhead
        {
            get { return FArrowhead; }
            set { FArrowhead = value; }
        }

        /// <summary> Return ArrowType </summary>
        public byte ArrowType
        {
            get
            {
                return FArrowType;
            }
            set
            {
                FArrowType = value;
                // Dropping the block makes the next AddInsert look the arrow block up again;
                // values above ArrowTypes.Length fall back to 0.
                FInsert.blockRef = null;
                if (FArrowType > CADConst.ArrowTypes.Length)
                {
                    FArrowType = 0;
                }
            }
        }

        /// <summary> Return ArrowSize </summary>
        public float ArrowSize
        {
            get { return FArrowSize; }
            set { FArrowSize = value; }
        }

        /// <summary> Return ArrowScale </summary>
        public float ArrowScale
        {
            get { return FArrowScale; }
            set { FArrowScale = value; }
        }

        public override Color Color
        {
            get
            {
                return base.Color;
            }
            set
            {
                // Writes the field directly and copies the color to the arrow insert, whose block
                // entities are set to clByBlock when AddInsert builds them.
                color = value;
                FInsert.Color = value;
            }
        }

        #endregion

        #region CADLeader method

        private void AddInsert(CADConverter aCADConverter, int MiddleData)
        {
            FInsert.Layer = Layer;

            // Layer is copied before this test, so the insert keeps the leader's layer even when
            // there is no arrowhead.
            if (!FArrowhead) return;

            // Zero means unset: size and scale then fall back to the header's dimension style
            // values.
            if (FArrowSize == 0)
            {
                FArrowSize = (float)aCADConverter.headVars.dimStyle.Asz;
            }

            if (FArrowScale == 0)
            {
                FArrowScale = (float)aCADConverter.headVars.dimStyle.Scale;
            }

            // The arrow shows only when half the first leg reaches the arrow's drawn size. E.g. a
            // leg of 4 with scale 1 and size 2.5 gives 2 < 2.5, so the arrow is hidden and nothing
            // else is set up.
            FInsert.Visibility = Convert.ToBoolean((0.5 * DPoint.Distance(Controls[0], Controls[MiddleData]) >= FArrowScale * FArrowSize));
            if (!FInsert.Visibility) return;
            if (FInsert.blockRef == null)
            {
                // Lookup order: the named arrow block, then the closed filled arrow block, then a
                // new block built here.
                if (ArrowType < CADConst.ArrowTypes.Length)
                {
                    FInsert.blockRef = GetBlock(aCADConverter, arrowBlockName.ToUpper());
                    if (FInsert.blockRef == null)
                    {
                        FInsert.blockRef = GetBlock(aCADConverter,
                                                CADConst.sClosedFilledArrowBAK.ToUpper());
                        if (FInsert.blockRef == null)
                        {
                            // Fallback arrow: one solid with corners at x = -1, y = ±1/6 in block
                            // units, later scaled by ArrowScale * ArrowSize, and colored ByBlock
                            // so the insert's color applies.
                            CADSolid SolidTmp = new CADSolid();
                            aCADConverter.OnCreate(SolidTmp);
                            SolidTmp.Point1 = new DPoint(-1, +1.0 / 6, 0.0);
                            // Unextruded: (0,0,1) is the normal Loaded leaves alone; a zero vector would be
                            // unitized to NaN.
                            SolidTmp.Extrusion = new DPoint(0, 0, 1);
                            SolidTmp.Point2 = SolidTmp.Point1;
                            SolidTmp.Point3 = new DPoint(-1, -1.0 / 6, 0);
                            SolidTmp.Color = CADConst.clByBlock;
                            SolidTmp.LineWeight = -2;
                            SolidTmp.Layer = Layer;

                            FInsert.blockRef = new CADBlock();
                            FInsert.blockRef.Layer = Layer;
                            FInsert.blockRef.Name = CADConst.asArrow;
                            // lookupName is set so GetBlock can match this block by the fallback
                            // name on later calls.
                            FInsert.blockRef.lookupName = CADConst.sClosedFilledArrowBAK.ToUpper();
                            FInsert.blockRef.AddEntity(SolidTmp);
                            aCADConverter.Loads(FInsert.blockRef);

                            int NumberOfEntitys = FInsert.blockRef.Count;
                            for (int i = 0; i < NumberOfEntitys; i++)
                            {
                                FInsert.Block.FEntityCollection[i].Color = CADConst.clByBlock;
                            }

                            aCADConverter.blocksSection.AddEntity(FInsert.blockRef);
                        }
                    }
                }
            }

            // Rotation FAngle, a uniform scale of ArrowScale * ArrowSize and an origin at the
            // first control point place the arrow at the leader's start; the loaded insert's
            // bounds then widen pointsBox.
            FInsert.rotationAngle = FAngle;
            FInsert.scaleFactor.X = FArrowScale * FArrowSize;
            FInsert.scaleFactor.Y = FInsert.scaleFactor.X;
            FInsert.scaleFactor.Z = FInsert.scaleFactor.X;
            FInsert.Color = Color;
            FInsert.Point = FBegin;
            aCADConverter.Loads(FInsert);
            pointsBox.Union(FInsert.bounds);
        }

        internal override void Traverse(CADConverter acConverter, CADEntityProc str, CADEntityProc end)
        {
            base.Traverse(acConverter, str, end);
            if (Visibility && FInsert.Visibility)
            {
                // AutoInsert is forced on only while the arrow insert is processed, and restored
                // afterwards.
                Boolean _AutoInsert = acConverter.AutoInsert;
                acConverter.AutoInsert = true;
                FInsert.ProcessEntity2(acConverter, str, end);
                acConverter.AutoInsert = _AutoInsert;
            }
        }

        /// <summary>
        /// Load
        /// </summary>
        /// <param name="AConverter"></param>
        public override void Loaded(CADConverter AConverter)
        {
            int u;
            float j;
            double R;
            DPoint Lp = new DPoint(0, 0, 0);
            DPoint Ep = new DPoint(0, 0, 0);

            // With fewer than two controls there is no leg to aim an arrow along, so only the
            // spline load runs.
            if (Controls.Count < 2)
            {
                base.Loaded(AConverter);
                return;
            }
            Lp = Controls[0];
            Ep = Controls[Controls.Last];
            FBegin = Lp;
            FFakeEnd = Ep;
            int MiddleData = 1;
            // Finds the first control at least 1e-6 from the start. Its direction sets the arrow
            // angle, and its index marks the leg used in the visibility test. If no such control
            // exists, MiddleData stays 1 and FAngle keeps its old value.
            for (int i = 1; i < Controls.Count; i++)
            {
                Ep = Controls[i];
                R = Math.Sqrt((FBegin.X - Ep.X) * (FBegin.X - Ep.X) +
                            (FBegin.Y - Ep.Y) * (FBegin.Y - Ep.Y) +
                            (FBegin.Z - Ep.Z) * (FBegin.Z - Ep.Z));
                if (!(R < 0.000001))
                {
                    // acos gives 0 to 180 degrees for the vector from that control back to the
                    // start, and the sign of its Y difference picks the half-plane, with zero
                    // counted as positive. E.g. start (0,0) and control (10,0) give acos(-10/10) =
                    // 180 degrees.
                    int z = Math.Sign(FBegin.Y - Ep.Y);
                    if (z == 0)
                    {
                        z = 1;
                    }
                    FAngle = (float)(z * CADConst.RadToDeg(Math.Acos((FBegin.X - Ep.X) / R)));
                    MiddleData = i;
                    break;
                }
            }

            if (FIsSpline)
            {

                // Clamped knot vector from cumulative chord lengths: two zeros, one knot per
                // point after the first, then three repeats of the total (controls + 4 knots, as
                // BuildControlCurve expects for degree 3); e.g. controls (0,0),(3,4) give 0,0,5,5,5,5.
                j = 0;
                Knots.Add(j);
                Knots.Add(j);
                int i = Controls.Count - 1;
                for (u = 1; u <= i; u++)
                {
                    j = j + (float)Math.Sqrt((Math.Pow((Controls[u].X - Controls[u - 1].X), 2) + Math.Pow((Controls[u].Y - Controls[u - 1].Y), 2) + Math.Pow((Controls[u].Z - Controls[u - 1].Z), 2)));
                    Knots.Add((float)j);
                }
                Knots.Add((float)j);
                Knots.Add((float)j);
                Knots.Add((float)j);
            }

            // AddInsert runs after the spline load and unions the arrow's bounds into pointsBox.
            base.Loaded(AConverter);
            AddInsert(AConverter, MiddleData);
        }

        /// <summary>
        /// Linear search of the converter's Blocks for the first entry whose lookupName equals name
        /// under string CompareTo; returns null when none match. Each entry is cast to CADBlock.
        /// </summary>
        private CADBlock GetBlock(CADConverter acConverter, String name)
        {
            int i;
            CADBlock block;
            int Numofint = acConverter.Blocks.Count;
            for (i = 0; i < Numofint; i++)
            {
                block = ((CADBlock)(acConverter.Blocks[i]));
                if (block.lookupName.CompareTo(name) == 0)
                {
                    return block;
                }
            }
            block = null;
            return block;
        }
        #endregion
    }
}
