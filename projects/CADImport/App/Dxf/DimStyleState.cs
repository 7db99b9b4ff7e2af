using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// A DIMSTYLE record: name 2, flags 70, and the DIMxxx variables by their group codes. Group
    /// 5 is DIMBLK's name here (R12), the handle is 105.
    /// </summary>
    internal class DimStyleState : EntityState
    {
        public DimStyleState()
        {
        }

        internal override bool IsTableRecord
        {
            get { return true; }
        }

        /// <summary>
        /// Group 5 stays a string here, read by Str(5) in Apply as the R12 arrow block name, and
        /// does not become the record's handle.
        /// </summary>
        internal override bool FiveIsHandle
        {
            get { return false; }
        }

        internal override CADEntity CreateEntity()
        {
            return new CADDimensionStyle();
        }

        internal override void Apply(DxfReader r)
        {
            CADDimensionStyle style = Entity as CADDimensionStyle;
            if (style == null)
                return;
            HeadVarStruct head = r.Converter.HeadStruct;
            style.Name = Str(2);
            // Only the low byte of the flags is kept; higher bits are dropped.
            style.Flags = (byte)(Ints[10] & 0xFF);
            // A zero or missing arrow size takes $DIMASZ from the header, so a record cannot keep
            // an explicit 0.
            style.ArrowSize = Doubles[1] != 0 ? Doubles[1] : head.dimStyle.Asz;
            style.ExtLineOffset = Doubles[2];
            style.ExtLineExt = Doubles[4];
            // The Extra values fall back to the given default when the record lacks the group:
            // here the header's DIMxxx values, so a style without them follows the drawing's
            // settings.
            style.SizeCenterMark = ExtraDouble(141, head.dimStyle.Cen);
            style.TextHeight = ExtraDouble(140, head.dimStyle.Txt);
            style.TextOffset = ExtraDouble(147, head.dimStyle.Gap);
            // DIMLFAC falls back to 1, not to the header's $DIMLFAC.
            style.DIMLFAC = ExtraDouble(144, 1);
            style.DIMCLRD = CADConst.IntToArgb(ExtraInt(176, 0));
            style.DIMCLRE = CADConst.IntToArgb(ExtraInt(177, 0));
            style.DIMCLRT = CADConst.IntToArgb(ExtraInt(178, 0));
            style.DIMDEC = ExtraInt(271, head.dimStyle.Dec);
            style.DIMSD1 = ExtraInt(281, 0) != 0;
            style.DIMSD2 = ExtraInt(282, 0) != 0;
            style.DIMSE1 = Ints[15] != 0;
            style.DIMSE2 = Ints[16] != 0;
            style.TextPosVert = (DimTextPosVert)Ints[17];
            style.DIMTIH = Ints[13] != 0;
            style.DIMTOH = Ints[14] != 0;
            style.DIMTIX = ExtraInt(174, 0);
            // The -2 default is negative, so ToLineWeight passes it through unchanged.
            style.DIMLWD = DxfReader.ToLineWeight(ExtraInt(371, -2));
            style.DIMLWE = DxfReader.ToLineWeight(ExtraInt(372, -2));
            // Group 6 or 7 names one side's arrow; when it is empty, the side takes the group 5
            // block. Resolve may replace both with the R2000 handles.
            string blk = Str(5).Trim();
            style.ArrowType1 = r.Converter.GetArrowTypeByName(Str(6).Trim() != string.Empty ? Str(6).Trim() : blk, 0);
            style.ArrowType2 = r.Converter.GetArrowTypeByName(Str(7).Trim() != string.Empty ? Str(7).Trim() : blk, 0);
            // The text style comes from handle 340 if it names a STYLE record; otherwise it comes
            // from $DIMTXSTY, where a missing header name is looked up as an empty string.
            CADStyle textStyle = r.FindStyle(DxfReader.ToHandle(ExtraString(340, string.Empty)));
            if (textStyle == null)
                textStyle = r.Converter.StyleByName(head.DimTextStyle == null ? string.Empty : head.DimTextStyle);
            style.TextStyle = textStyle;
        }

        /// <summary>
        /// The arrow blocks of R2000 and later (DIMBLK 342, DIMBLK1 343, DIMBLK2 344) are block
        /// record handles; the BLOCK_RECORD table comes after DIMSTYLE, so they are named here.
        /// </summary>
        internal override void Resolve(DxfReader r)
        {
            CADDimensionStyle style = Entity as CADDimensionStyle;
            if (style == null)
                return;
            string blk = r.GetBlockRecordName(DxfReader.ToHandle(ExtraString(342, string.Empty)));
            string blk1 = r.GetBlockRecordName(DxfReader.ToHandle(ExtraString(343, string.Empty)));
            string blk2 = r.GetBlockRecordName(DxfReader.ToHandle(ExtraString(344, string.Empty)));
            // A side without its own handle takes the DIMBLK block, as group 5 does in Apply.
            if (blk1 == string.Empty)
                blk1 = blk;
            if (blk2 == string.Empty)
                blk2 = blk;
            // A type is set only when a handle resolved to a name. The current type is passed as
            // the default, so the R12 names from Apply survive when the lookup fails.
            if (blk1 != string.Empty)
                style.ArrowType1 = r.Converter.GetArrowTypeByName(blk1, style.ArrowType1);
            if (blk2 != string.Empty)
                style.ArrowType2 = r.Converter.GetArrowTypeByName(blk2, style.ArrowType2);
        }
    }
}
