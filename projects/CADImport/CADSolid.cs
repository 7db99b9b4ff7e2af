namespace CADImport
{
	using System;
	using CADImport.FaceModule;
	/// <summary>
	/// Class to represent dxf-solid
	/// </summary>
    [System.Serializable]
	public class CADSolid : CADLine
	{
		internal DPoint  point2Value = new DPoint();
		internal DPoint  point3Value = new DPoint();
		// Set once the corners are mapped from the extrusion frame, so a reload (after a move, a
		// copy or an edit) does not map them again.
		internal bool extrusionApplied;

        /// <summary>
        /// Assign entity from source
        /// </summary>
        /// <param name="source">source</param>
        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            if (source is CADSolid)
            {
                CADSolid solid = source as CADSolid;
                point2Value = solid.point2Value;
                point3Value = solid.point3Value;
                extrusionApplied = solid.extrusionApplied;
            }
        }

        /// <summary>
        /// Move solid within DXF 
        /// <para>dx, dy, dz - offset of entity</para>
        /// </summary>
        /// <param name="dx">offset by axis x</param>
        /// <param name="dy">offset by axis y</param>
        /// <param name="dz">offset by axis z</param>
        /// <param name="conv">converter</param>
        public override bool ChangeEntity(double dx, double dy, double dz, CADConverter conv)
        {
            // All four corners get the same offset, and the entity is then reloaded so that data
            // derived from the points is rebuilt.
            this.Point = new DPoint(this.Point.X + dx, this.Point.Y + dy, this.Point.Z + dz);
            this.Point1 = new DPoint(this.Point1.X + dx, this.Point1.Y + dy, this.Point1.Z + dz);
            this.Point2 = new DPoint(this.Point2.X + dx, this.Point2.Y + dy, this.Point2.Z + dz);
            this.Point3 = new DPoint(this.Point3.X + dx, this.Point3.Y + dy, this.Point3.Z + dz);
            conv.Loads(this);
            return true;
        }

        /// <summary>
		/// EntType
		/// </summary>
		public override EntityType EntType
		{
			get{return EntityType.Solid;}
		}
		/// <summary>
		/// Get or set Point2 value
		/// </summary>
		public DPoint Point2
		{
			get{return  point2Value;}
			set{point2Value=value;}
		}
		/// <summary>
		/// Get or set Point3 value
		/// </summary>
		public DPoint Point3
		{
			get{return  point3Value;}
			set{point3Value=value;}
		}
		/// <summary>
		/// Get drawing rectangle
		/// </summary>
		public override DRect Box
		{
			get
			{
				DRect bRect = base.Box;
				bRect.Expand(point2Value);
				bRect.Expand(point3Value);
				// With a thickness, the top face is added as well. Example: ZThick 2 and point2 Z
				// 1 also add Z 3.
				if (Math.Abs(ZThick) > 0)
				{
					bRect.Expand(new DPoint(point2Value.X, point2Value.Y, point2Value.Z + ZThick));
					bRect.Expand(new DPoint(point3Value.X, point3Value.Y, point3Value.Z + ZThick));
				}
				return bRect;
			}
		}
		public override void Loaded(CADConverter AConverter)
		{
            // The corners are converted only when the extrusion is not the default one and they are
            // not converted yet, and before base.Loaded so that the data it derives from the points
            // is in world space.
            if (DPoint.Extruded(this.Extrusion) && !extrusionApplied)
			{
                extrusionApplied = true;
                CADConst.ccv(ref this.StartPoint, Extrusion);
                CADConst.ccv(ref this.EndPoint, Extrusion);
                CADConst.ccv(ref this.point2Value, Extrusion);
                CADConst.ccv(ref this.point3Value, Extrusion);
            }
			base.Loaded(AConverter);
        }

        /// <summary>
        /// Call apply to every entity's point
        /// </summary>
        /// <param name="Proc">for apply</param>
        /// <param name="Full">Full process of points</param>
        /// <returns>true - if any entity exsist</returns>
        public override bool GetBoxPoints(FPointProc Proc, bool Full)
        {
            bool Result = base.GetBoxPoints(Proc, Full);
            // The third and fourth corners are always passed, whatever Full is, and they do not
            // change the base result.
            Proc(this.point2Value);
            Proc(this.point3Value);
            return Result;
        }
    }

	/// <summary>
	/// Class to represent dxf-trace
	/// </summary>
    [System.Serializable]
	public class CADTrace : CADSolid
	{
		/// <summary>
		/// Create class
		/// </summary>
		public CADTrace():base()
		{
		}

		/// <summary>
		/// EntType
		/// </summary>
		public override EntityType EntType
		{
			get{return EntityType.Trace;}
		}
	}

	/// <summary>
	/// Class to represent dxf-3dface
	/// </summary>
    [System.Serializable]
	public class CAD3dFace : CADSolid
	{
		private int FFlags;

        /// <summary>
        /// Assign entity from source
        /// </summary>
        /// <param name="source">source</param>
        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            if (source is CAD3dFace)
            {
                CAD3dFace face = source as CAD3dFace;
                FFlags = face.FFlags;
            }
        }

        /// <summary>
		/// EntType
		/// </summary>
		public override EntityType EntType
		{
			get{return EntityType._3DFace;}
		}
		/// <summary>
		/// Get or set Flags value
		/// </summary>
		public int Flags
		{
			get{return FFlags;}
			set{FFlags=value;}
		}
	}
}
