/*
 * Reads an OLE2FRAME. The embedded OLE data comes from the hex chunks of group 310, while other
 * pairs go to the EntityState slots. Apply then moves the two corners, the format version and the
 * data into a CADOLE2Frame.
 */
using CADImport;
using System;



namespace App.Dxf
{
    internal class FrameState : EntityState
    {

        internal DPoint Center;
        internal DPoint Normal;
        internal DPoint Direction;
        internal int Version;

        public FrameState()
        {
            // Points[6] starts as (0, 0, 1), but Normal starts as the zero vector.
            Points[6] = new DPoint(0, 0, 1);
            this.Center = new DPoint(0, 0, 0);
            this.Normal = new DPoint(0, 0, 0);
            this.Direction = new DPoint(0, 0, 0);
        }

        private System.Collections.Generic.List<byte> data = new System.Collections.Generic.List<byte>();

        /// <summary>
        /// An OLE2FRAME: version 70, upper left corner 10, lower right corner 11, data length 90,
        /// the OLE data in the hexadecimal chunks of group 310.
        /// </summary>
        internal override void ReadCode(DxfReader r)
        {
            if (r.Code == 310)
            {
                string hex = r.StrValue.Trim();
                // Each pair of hex digits is one byte, so a chunk "4AFF" adds 0x4A and 0xFF. An
                // odd last digit and any pair that is not hex are skipped.
                for (int i = 0; i + 1 < hex.Length; i += 2)
                {
                    byte b;
                    if (byte.TryParse(hex.Substring(i, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out b))
                        data.Add(b);
                }
                return;
            }
            base.ReadCode(r);
        }

        internal override CADEntity CreateEntity()
        {
            return new CADOLE2Frame();
        }

        internal override void Apply(DxfReader r)
        {
            CADOLE2Frame frame = Entity as CADOLE2Frame;
            if (frame == null)
                return;
            Version = Ints[10];
            // Center is the midpoint of the two corners: for example (0, 0, 0) and (4, 2, 0) give
            // (2, 1, 0).
            Center = new DPoint((Points[0].X + Points[1].X) / 2, (Points[0].Y + Points[1].Y) / 2, (Points[0].Z + Points[1].Z) / 2);
            frame.Point = Points[0];
            frame.Point1 = Points[1];
            // Group 70 is cast to a byte, keeping only its low 8 bits.
            frame.FormatVersion = (byte)Version;
            frame.OleData = data;
        }
    }
}
