using System;
using System.Drawing;
using CADImport.FaceModule;
using CADImport.DWG;
namespace CADImport {
	[System.Serializable]
	public class CADSolid : CADLine {
		internal DPoint point2Data = new DPoint();
		internal DPoint point3Data = new DPoint();
		// Set once the corners are mapped from the extrusion frame, so a reload (after a move, a
		// copy or an edit) does not map them again.
		internal bool extrusionApplied;

		public override void AssignEntity(CADEntity source) {
			base.AssignEntity(source);
			if (source is CADSolid) {
				CADSolid ne = source as CADSolid;
				point2Data = ne.point2Data;
				point3Data = ne.point3Data;
				extrusionApplied = ne.extrusionApplied;
			}
		}

		/// <summary>
		/// Moves all four corners by the same offset, then reloads so the box and cached geometry
		/// follow.
		/// </summary>
		public override bool ChangeEntity(double dx, double dy, double dz, CADConverter conv) {
			Point = new DPoint(Point.X + dx, Point.Y + dy, Point.Z + dz);
			Point1 = new DPoint(Point1.X + dx, Point1.Y + dy, Point1.Z + dz);
			Point2 = new DPoint(Point2.X + dx, Point2.Y + dy, Point2.Z + dz);
			Point3 = new DPoint(Point3.X + dx, Point3.Y + dy, Point3.Z + dz);
			conv.Loads(this);
			return true;

		}

		public override EntityType EntType {
			get { return CADImport.EntityType.Solid; }
		}

		public DPoint Point2 {
			get { return point2Data; }
			set { point2Data = value; }
		}

		public DPoint Point3 {
			get { return point3Data; }
			set { point3Data = value; }
		}

		/// <summary>
		/// Adds the top face when there is a thickness, so the box covers the whole extruded prism.
		/// </summary>
		public override DRect Box {
			get {
				DRect rt = base.Box;
				rt.Expand(point2Data);
				rt.Expand(point3Data);
				if (Math.Abs(ZThick) > 0f) {
					rt.Expand(new DPoint(point2Data.X, point2Data.Y, point2Data.Z + ZThick));
					rt.Expand(new DPoint(point3Data.X, point3Data.Y, point3Data.Z + ZThick));
				}
				return rt;
			}
		}

		public override void Loaded(CADConverter AConverter) {
			// Corners are mapped from the extrusion frame only when the normal is not the default
			// and they are not mapped yet, before the base loads, so what it derives from them is in
			// world space.
			if (DPoint.Extruded(Extrusion) && !extrusionApplied) {
				extrusionApplied = true;
				CADConst.abk(ref atp, Extrusion);
				CADConst.abk(ref aui, Extrusion);
				CADConst.abk(ref point2Data, Extrusion);
				CADConst.abk(ref point3Data, Extrusion);
			}
			base.Loaded(AConverter);
		}
		
		/// <summary>
		/// Adds the two extra corners after the base line's points so hit tests see all four.
		/// </summary>
		public override bool GetBoxPoints(FPointProc Proc, bool Full) {
			bool res = base.GetBoxPoints(Proc, Full);
			Proc.Invoke(point2Data);
			Proc.Invoke(point3Data);
			return res;
		}
	}

	[System.Serializable]
	public class CADTrace : CADSolid {

		public override EntityType EntType {
			get { return CADImport.EntityType.Trace; }
		}
	}
}
