using CADImport;



namespace App.Dxf
{
    internal class GridState : EntityState
    {

        private int columns;
        private int rows;

        public GridState()
        {
            // Both start at 1 instead of 0. Points[6] keeps X and Y at 0.
            Ints[8] = 1;
            Ints[9] = 1;
            Points[6].Z = 1;
        }

        /// <summary>
        /// A VIEWPORT: centre in paper space 10, width 40 and height 41, view centre 12, view
        /// direction 16, target 17, view height 45, twist 51, status 68 and id 69, flags 90.
        /// </summary>
        internal override CADEntity CreateEntity()
        {
            return new CADViewPort();
        }

        internal override void Apply(DxfReader r)
        {
            CADViewPort vp = Entity as CADViewPort;
            if (vp == null)
                return;
            vp.PSpaceCenter = Points[0];
            vp.PSpaceWidth = Doubles[0];
            vp.PSpaceHeight = Doubles[1];
            vp.MSpaceCenter = Points[2];
            vp.ViewDirection = Points[6];
            vp.ViewTarget = Points[7];
            vp.MSpaceHeight = Doubles[5] == 0 ? Doubles[1] : Doubles[5];
            vp.ViewTwistAngle = (float)Doubles[11];
            vp.statusValue = Ints[8];
            vp.idValue = Ints[9];
            vp.Flags = ExtraInt(90, 0);
        }
    }
}
