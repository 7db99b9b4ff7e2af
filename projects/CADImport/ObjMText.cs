using System;

namespace CADImport
{
    /// <summary>
    /// Representation of the multiline text in the application.
    /// </summary>
    public class ObjMText : ObjEntity
    {
        internal ObjMText(CADMText entitie)
        {
            cadEntity = entitie;
        }

        /// <summary>
        /// Gets or sets a color of the specified entity.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or sets a color of the specified entity.")]
        public override System.Drawing.Color Color
        {
            get
            {
                // The stored color may be a placeholder, so it is resolved to the color actually
                // drawn.
                System.Drawing.Color color = this.cadEntity.Color;

                // The checks run in this order and each tests the result of the one before, so a
                // layer color of by-block is resolved further by the next check.
                if (color == CADConst.clByLayer) color = this.cadEntity.Layer.Color;
                // By-block resolves to the color of the text's own block collection.
                if (color == CADConst.clByBlock) color = ((CADMText)(this.cadEntity)).Block.Color;
                // With no color at all, the painter's default color is shown.
                if (color == CADConst.clNone) color = System.Drawing.Color.FromArgb(cadImage.Painter.Settings.DefaultColor);

                return color;
            }
            set
            {
                base.Color = value;
            }
        }


        /// <summary>
        /// Gets text contents for this object.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets text contents for this object.")]
        public System.Collections.ArrayList Texts
        {
            get
            {
                CADMText mtext = (CADMText)(this.cadEntity);
                // A new list is built on every read, so changing it does not change the text.
                System.Collections.ArrayList res = new System.Collections.ArrayList();
                for (int i = 0; i < mtext.Block.Entities.Count; i++)
                    res.Add(((CADText)(mtext.Block.Entities[i])).Text);
                return res;
            }
            // Setting is ignored; the lines can only be read here.
            set
            {

            }
        }

        /// <summary>
        /// Gets or sets the X coordinate of the left-most point of the multiline text.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or sets the X coordinate of the left-most point of the multiline text.")]
        public override double Left
        {
            get { return ((CADMText)(this.cadEntity)).Point.X; }
            set
            {
                // Only X of the insertion point is replaced; Y and Z are kept.
                DPoint tmpPoint = ((CADMText)(this.cadEntity)).Point;
                ((CADMText)(this.cadEntity)).Point = new DPoint(value, tmpPoint.Y, tmpPoint.Z);
                cadImage.DsgraphBuilder.Loads(cadEntity);
            }
        }

        /// <summary>
        /// Gets or sets the Y coordinate of the highest point of the multiline text.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or sets the Y coordinate of the highest point of the multiline text.")]
        public override double Top
        {
            get { return ((CADMText)(this.cadEntity)).Point.Y; }
            set
            {
                // Only Y of the insertion point is replaced; X and Z are kept.
                DPoint tmpPoint = ((CADMText)(this.cadEntity)).Point;
                ((CADMText)(this.cadEntity)).Point = new DPoint(tmpPoint.X, value, tmpPoint.Z);
                cadImage.DsgraphBuilder.Loads(cadEntity);
            }
        }
        /// <summary>
        /// Gets or sets the Y coordinate of the entity's position.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override double Bottom
        {
            get
            {
                return base.Bottom;
            }
            set
            {
                base.Bottom = value;
            }
        }

        /// <summary>
        /// Gets or sets the X coordinate of the entity's position.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override double Right
        {
            get
            {
                return base.Right;
            }
            set
            {
                base.Right = value;
            }
        }


        /// <summary>
        /// Gets or sets a rotation angle of the multiline text.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or sets a rotation angle of the multiline text.")]
        public Single Rotation
        {
            get { return ((CADMText)(this.cadEntity)).Angle; }
            set
            {
                ((CADMText)(this.cadEntity)).Angle = value;
                cadImage.DsgraphBuilder.Loads(cadEntity);
            }
        }

        /// <summary>
        /// Gets or sets the current alignment of the multiline text.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or sets the current alignment of the multiline text.")]
        [System.ComponentModel.TypeConverter(typeof(CADImport.AlignConverter))]
        public String Align
        {
            get
            {
                // The stored byte runs from 1 to 9 for the nine positions, and 0 means none.
                Byte al = ((CADMText)(this.cadEntity)).Align;
                // 0 maps to the tenth entry, "None".
                if (al == 0) return (String)AlignConverter.AlignsConst[9];
                // Byte 1 maps to index 0 ("Top left") and 9 to index 8 ("Bottom right").
                return (String)AlignConverter.AlignsConst[al - 1];
            }
            set
            {
                // The list index plus one is stored: "Middle center" at index 4 becomes 5. A
                // string not in the list gives IndexOf -1 and so stores 0, which reads back as
                // "None"; "None" itself stores 10.
                Byte al = (Byte)(AlignConverter.AlignsConst.IndexOf(value) + 1);
                ((CADMText)(this.cadEntity)).Align = al;
                cadImage.DsgraphBuilder.Loads(cadEntity);
            }
        }
    }
}
