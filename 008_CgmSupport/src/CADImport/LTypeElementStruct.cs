/*
 * Holds one element of a complex linetype: dash length, style reference and handle, shape scale,
 * rotation, offsets and text. The constructor sets defaults, Clone builds a new instance field by
 * field, and Dispose drops the style reference.
 */
using System;

namespace CADImport
{
    // Complex linetype element type descriptor (LTYPE table)
    [Serializable]
    public class LTypeElementStruct : IDisposable, ICloneable
    {
        public CADStyle Style;
        public ulong StyleHandle;
        public byte ComplexType;
        public double Dash;
        public double Scale; // Scale for shape type geometry
        public double Rotation;
        public double XOffset;
        public double YOffset;
        public string Text;
        internal UInt16 Tag;


        public LTypeElementStruct(double scale)
        {
            ComplexType = 0;
            Dash = 0.0;
            Scale = 1.0;
            // Only a positive scale is taken; zero or negative input keeps the 1.0 default, so
            // passing -2 gives Scale 1.0.
            if (scale > 0.0)
                Scale = scale;
            Rotation = 0.0;
            XOffset = 0.0;
            YOffset = 0.0;
            Text = string.Empty;
            Tag = 0;
            Style = null;
        }

        public object Clone()
        {
            LTypeElementStruct ltype = new LTypeElementStruct(1.0);

            ltype.ComplexType = ComplexType;
            ltype.Dash = Dash;
            ltype.Scale = Scale;
            ltype.Rotation = Rotation;
            ltype.XOffset = XOffset;
            ltype.YOffset = YOffset;
            ltype.Text = Text;
            ltype.Tag = Tag;
            // The style is shared by reference, so the clone and the source point at the same
            // CADStyle object.
            ltype.Style = Style;
            return ltype;
        }

        public void Dispose()
        {
            // Only clears this element's reference; the style object itself is not disposed.
            Style = null;
        }
    }
}
