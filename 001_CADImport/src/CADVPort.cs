/*
 * Holds viewport view settings as internal fields behind public properties: target, centre,
 * direction, height, aspect, twist, circle zoom and UCS axes. Only the view direction gets a
 * default, pointing along +Z. Loading an instance marks its converter as having an active
 * viewport.
 */
namespace CADImport {

	[System.Serializable]
	public class CADVPort : CADEntity {

		public override void Dispose() {
			// Only the name is released here before the base Dispose runs.
			viewName = null;
			base.Dispose();
		}
		public DPoint ViewTarget {
			get { return targetPoint; }
			set { targetPoint = value; }
		}

		public bool UCSVP {
			get { return ucsVpFlag; }
			set { ucsVpFlag = value; }
		}

		public DPoint UCSXDir {
			get { return ucsXDirPoint; }
			set { ucsXDirPoint = value; }
		}

		public DPoint UCSYDir {
			get { return ucsYDirPoint; }
			set { ucsYDirPoint = value; }
		}

		public DPoint UCSOrigin {
			get { return ucsOriginPoint; }
			set { ucsOriginPoint = value; }

		}

		public DPoint ViewCenterPoint {
			get { return viewCenter; }
			set { viewCenter = value; }
		}

		public double ViewAspectRatio {
			get { return viewAspect; }
			set { viewAspect = value; }
		}

		public int CircleZoomPercent {
			get { return circleZoom; }
			set { circleZoom = value; }
		}

		public string Name {
			get { return viewName; }
			set { viewName = value; }
		}

		public DPoint ViewDirection {
			get { return viewDirection; }
			set { viewDirection = value; }
		}

		public double ViewHeight {
			get { return viewHeight; }
			set { viewHeight = value; }
		}

		public float ViewTwistAngle {
			get { return viewTwist; }
			set { viewTwist = value; }
		}
		internal int circleZoom;
		internal string viewName;
		internal double viewAspect;
		internal DPoint viewCenter;
		internal DPoint viewDirection;
		internal double viewHeight;
		internal DPoint targetPoint;
		internal float viewTwist;
		internal DPoint ucsOriginPoint;
		internal DPoint ucsYDirPoint;
		internal DPoint ucsXDirPoint;
		internal bool ucsVpFlag;
		public CADVPort():base() {
			// The view direction (0,0,1) is the only field given a value in the constructor.
			viewDirection = new DPoint(0,0,1);
		}

		public override void Loaded(CADConverter AConverter) {
			base.Loaded(AConverter);
			// Any loaded instance sets this converter flag; nothing here clears it.
			AConverter.HasActiveVPort = true;
		}
	}
}
