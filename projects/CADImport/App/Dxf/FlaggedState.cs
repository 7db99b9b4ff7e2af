using CADImport;



namespace App.Dxf
{
    internal class FlaggedState : BoundedState
    {

        /// <summary>
        /// Inherits BoundedState; flag starts as false.
        /// </summary>
        private bool flag;

        // Constructors
        public FlaggedState()
        {
        }

        internal override bool IsTableRecord
        {
            get { return true; }
        }

        /// <summary>
        /// A LAYER record: name 2, flags 70 (1 frozen, 4 locked), colour 62 (negative when the
        /// layer is off) or 420, line type 6, line weight 370, plotting 290.
        /// </summary>
        internal override CADEntity CreateEntity()
        {
            return new CADLayer();
        }

        internal override void Apply(DxfReader r)
        {
            CADLayer layer = Entity as CADLayer;
            if (layer == null)
                return;
            layer.Name = Str(2);
            layer.Flags = (byte)(Ints[10] & 0xFF);
            flag = (Ints[10] & 1) != 0;
            IsHidden = Ints[2] < 0;
            IsLocked = (Ints[10] & 4) != 0;
            layer.Frozen = flag;
            layer.Visible = !IsHidden;
            layer.Color = EntityColor.IsEmpty ? CADConst.IntToArgb(System.Math.Abs(Ints[2] == 256 ? 7 : Ints[2])) : EntityColor;
            layer.IsPlotting = ExtraInt(290, 1) != 0;
            layer.LineWeight = DxfReader.ToLineWeight(LineWeight);
            string lt = Str(6);
            if (lt != string.Empty)
            {
                CADLineType ltype = r.Converter.LTypeByName(lt);
                if (ltype != null)
                    layer.LineType = ltype;
            }
        }
    }
}
