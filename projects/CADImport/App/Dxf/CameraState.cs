using CADImport;



namespace App.Dxf
{
    internal class CameraState : EntityState
    {
        /// <summary>
        /// Adds nothing of its own and keeps every EntityState default.
        /// </summary>
        public CameraState()
        {
        }

        internal override bool IsTableRecord
        {
            get { return true; }
        }

        /// <summary>
        /// A VPORT record: name 2, view centre 12, view direction 16, target 17, view height 40,
        /// aspect ratio 41, twist 51, circle zoom 72, UCS origin and axes 110 to 112.
        /// </summary>
        internal override CADEntity CreateEntity()
        {
            return new CADVPort();
        }

        internal override void Apply(DxfReader r)
        {
            CADVPort vp = Entity as CADVPort;
            if (vp == null)
                return;
            vp.Name = Str(2);
            vp.ViewCenterPoint = Points[2];
            vp.ViewDirection = (Points[6].X == 0 && Points[6].Y == 0 && Points[6].Z == 0) ? new DPoint(0, 0, 1) : Points[6];
            vp.ViewTarget = Points[7];
            vp.ViewHeight = Doubles[0];
            vp.ViewAspectRatio = Doubles[1];
            vp.ViewTwistAngle = (float)Doubles[11];
            vp.CircleZoomPercent = Ints[12];
            vp.UCSOrigin = new DPoint(ExtraDouble(110, 0), ExtraDouble(120, 0), ExtraDouble(130, 0));
            vp.UCSXDir = new DPoint(ExtraDouble(111, 1), ExtraDouble(121, 0), ExtraDouble(131, 0));
            vp.UCSYDir = new DPoint(ExtraDouble(112, 0), ExtraDouble(122, 1), ExtraDouble(132, 0));
        }
    }
}
