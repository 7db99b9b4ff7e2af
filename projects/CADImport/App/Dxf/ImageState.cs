/*
 * Reads an IMAGE or WIPEOUT. Clip boundary vertices come from groups 14 and 24, while other pairs
 * fill the EntityState slots. Apply copies the placement vectors, size, clip settings and vertices
 * into the entity. For an image it also sets the flags and the image definition named by group
 * 340, which Resolve looks up again once the whole file is read.
 */
using CADImport;



namespace App.Dxf
{
    /// <summary>
    /// Adds nothing of its own and keeps every EntityState default.
    /// </summary>
    internal class ImageState : EntityState
    {
        public ImageState()
        {
        }

        private CADImport.CADCollection<DPoint> clip = new CADImport.CADCollection<DPoint>();

        /// <summary>
        /// An IMAGE: insertion point 10, U and V vectors of a pixel 11 and 12, size in pixels 13,
        /// definition handle 340, flags 70, clipping state 280, clip boundary type 71 and its
        /// vertices 14/24.
        /// </summary>
        internal override void ReadCode(DxfReader r)
        {
            if (r.Code == 14)
            {
                // Each 14 opens a clip vertex with Y and Z at 0, and the next 24 fills its Y, so
                // 14 never reaches Points[4].
                clip.Add(new DPoint(r.DoubleValue, 0, 0));
                return;
            }
            // A 24 before any 14 falls through to base and sets Points[4].Y.
            if (r.Code == 24 && clip.Count > 0)
            {
                DPoint p = clip[clip.Count - 1];
                p.Y = r.DoubleValue;
                clip[clip.Count - 1] = p;
                return;
            }
            base.ReadCode(r);
        }

        internal override CADEntity CreateEntity()
        {
            if (TypeName == "WIPEOUT")
                return new CADWipeout();
            return new CADImageEnt();
        }

        internal override void Apply(DxfReader r)
        {
            CADWipeout w = Entity as CADWipeout;
            if (w == null)
                return;
            w.Point = Points[0];
            w.UVector = Points[1];
            w.VVector = Points[2];
            w.Size = Points[3];
            w.ClippingBoundaryType = (byte)Ints[11];
            w.IsUseClipping = ExtraInt(280, 0) != 0;
            for (int i = 0; i < clip.Count; i++)
                w.ClipPoints.Add(clip[i]);
            // The flags and definition are set only when the entity is also a CADImageEnt.
            CADImageEnt img = w as CADImageEnt;
            if (img != null)
            {
                img.FlagsEx = (byte)(Ints[10] & 0xFF);
                img.ImageDef = r.FindImageDef(DxfReader.ToHandle(ExtraString(340, string.Empty)));
            }
        }

        internal override void Resolve(DxfReader r)
        {
            CADImageEnt img = Entity as CADImageEnt;
            // Retried once the whole file is read, for a definition that came after the image.
            if (img != null && img.ImageDef == null)
                img.ImageDef = r.FindImageDef(DxfReader.ToHandle(ExtraString(340, string.Empty)));
        }
    }
}
