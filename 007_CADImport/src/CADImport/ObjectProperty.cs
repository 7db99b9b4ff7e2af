using System;

namespace CADImport
{
    /// <summary>
    /// Representation ofthe Ellipse in the application.
    /// </summary>
    public class ObjEllipse : ObjEntity
    {
        /// <summary>
        /// Editable wrapper around the ellipse centre; edits in the property grid come back through
        /// ChangeCentralPoint.
        /// </summary>
        private Point3D PointMyTypeEllipse;
        /// <summary>
        /// The Point3D is built from the entity's current Point, so the grid shows the centre as it
        /// was when this wrapper was created.
        /// </summary>
        internal ObjEllipse(CADEllipse entitie)
        {
            _AbsObject = entitie;
            PointMyTypeEllipse = new Point3D(((CADEllipse)(this._AbsObject)).Point);
            // now the Point property is controlled by this class
            PointMyTypeEllipse.ChangeValue += new PointValueChange(ChangeCentralPoint);
        }

        /// <summary>
        /// Writes the edited coordinates back as a new DPoint, then reloads the entity so the
        /// drawing shows the new centre.
        /// </summary>
        private void ChangeCentralPoint(Point3D Pt)
        {
            ((CADEllipse)(this._AbsObject)).Point = new DPoint(Pt.X, Pt.Y, Pt.Z);
            // Loads is what redraws the entity; without it the model changes but the picture stays
            // stale.
            cadImage.DsgraphBuilder.Loads(_AbsObject);
        }

        /// <summary>
        /// Gets / sets the central point of the ellipse.
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the central point of the ellipse.")]
        [System.ComponentModel.Category("Property")]
        public Point3D CenterPoint
        {
            get { return PointMyTypeEllipse; }
            set
            {
                // The wrapper is synced first so the grid value matches the entity that
                // ChangeCentralPoint writes from the same coordinates.
                PointMyTypeEllipse.X = value.X;
                PointMyTypeEllipse.Y = value.Y;
                PointMyTypeEllipse.Z = value.Z;
                // The entity is written from value, not from the wrapper, so both end up with the
                // same X, Y and Z.
                ChangeCentralPoint(value);
            }
        }

        /// <summary>
        /// Gets an angle between axis X and the line connecting the centralpoint and the start point of the ellipse.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or sets an angle between axis X and the line connecting the central point and the start point of the ellipse.")]
        public double StartAngle
        {
            get { return ((CADEllipse)(this._AbsObject)).StartAngle; }
            set
            {
                ((CADEllipse)(this._AbsObject)).StartAngle = value;
                // Every setter below ends with Loads so each grid edit is redrawn at once.
                cadImage.DsgraphBuilder.Loads(_AbsObject);
            }
        }

        /// <summary>
        /// Gets an angle between axis X and the line connecting the centralpoint and the end point of the ellipse.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or sets an angle between axis X and the line connecting the central point and the end point of the ellipse.")]
        public double EndAngle
        {
            get { return ((CADEllipse)(this._AbsObject)).EndAngle; }
            set
            {
                ((CADEllipse)(this._AbsObject)).EndAngle = value;
                cadImage.DsgraphBuilder.Loads(_AbsObject);
            }
        }

        /// <summary>
        /// Gets a ratio between the minor axix and the major axis of the ellipse.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or sets a ratio between the minor axis and the major axis of the ellipse.")]
        public double Ratio
        {
            get { return ((CADEllipse)(this._AbsObject)).Ratio; }
            set
            {
                ((CADEllipse)(this._AbsObject)).Ratio = value;
                cadImage.DsgraphBuilder.Loads(_AbsObject);
            }
        }

        /// <summary>
        /// Gets a Radius of the ellipse.
        /// </summary>
        [System.ComponentModel.Category("ReadOnly property")]
        [System.ComponentModel.Description("Gets a radius of the ellipse.")]
        public double Radius
        {
            get { return ((CADEllipse)(this._AbsObject)).Radius; }
            // Setting is ignored, so the grid can list Radius but changes to it are dropped.
            set { }
        }


        /// <summary>
        /// Gets or sets the X coordinate of the entity's position.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Category("Property")]
        public override double Left
        {
            get { return ((CADEllipse)(this._AbsObject)).Point.X; }
            set
            {
                // DPoint is rebuilt with the other two coordinates kept, so only X moves.
                DPoint tmpPoint = ((CADEllipse)(this._AbsObject)).Point;
                ((CADEllipse)(this._AbsObject)).Point = new DPoint(value, tmpPoint.Y, tmpPoint.Z);
                cadImage.DsgraphBuilder.Loads(_AbsObject);
            }
        }

        /// <summary>
        /// Gets or sets the Y coordinate of the entity's position.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Browsable(false)]
        public override double Top
        {
            get { return ((CADEllipse)(this._AbsObject)).Point.Y; }
            set
            {
                // Only Y is replaced; X and Z come from the current point.
                DPoint tmpPoint = ((CADEllipse)(this._AbsObject)).Point;
                ((CADEllipse)(this._AbsObject)).Point = new DPoint(tmpPoint.X, value, tmpPoint.Z);
                cadImage.DsgraphBuilder.Loads(_AbsObject);
            }
        }

        /// <summary>
        /// Gets or sets the Z coordinate of the entity's position.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Category("Property")]
        public override double Z1
        {
            get { return ((CADEllipse)(this._AbsObject)).Point.Z; }
            set
            {
                // Only Z is replaced; X and Y come from the current point.
                DPoint tmpPoint = ((CADEllipse)(this._AbsObject)).Point;
                ((CADEllipse)(this._AbsObject)).Point = new DPoint(tmpPoint.X, tmpPoint.Y, value);
                cadImage.DsgraphBuilder.Loads(_AbsObject);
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
                // Passed through unchanged and hidden from the grid, which only shows the
                // centre-based coordinates.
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
    }

    /// <summary>
    /// Representation of the circle in the application.
    /// </summary>
    public class ObjCircle : ObjEntity
    {
        /// <summary>
        /// Editable wrapper around the circle centre; edits come back through ChangeCentralPoint.
        /// </summary>
        private Point3D PointMyTypeCircle;
        internal ObjCircle(CADCircle entitie)
        {
            _AbsObject = entitie;
            PointMyTypeCircle = new Point3D(((CADCircle)(this._AbsObject)).Point);
            // now the Point property is controlled by this class
            PointMyTypeCircle.ChangeValue += new PointValueChange(ChangeCentralPoint);
        }
        /// <summary>
        /// Writes the edited centre back to the circle and reloads it for redrawing.
        /// </summary>
        private void ChangeCentralPoint(Point3D Pt)
        {
            ((CADCircle)(this._AbsObject)).Point = new DPoint(Pt.X, Pt.Y, Pt.Z);
            cadImage.DsgraphBuilder.Loads(_AbsObject);
        }

        /// <summary>
        /// Gets / sets a central point of the circle.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or sets a central point of the circle.")]
        public Point3D CenterPoint
        {
            get { return PointMyTypeCircle; }
            set
            {
                // The wrapper is synced first so the grid and the entity hold the same centre.
                PointMyTypeCircle.X = value.X;
                PointMyTypeCircle.Y = value.Y;
                PointMyTypeCircle.Z = value.Z;
                ChangeCentralPoint(value);
            }
        }

        /// <summary>
        /// Gets or sets a radius of the Circle.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or sets a radius of the Circle.")]
        public double Radius
        {
            get { return ((CADCircle)(this._AbsObject)).Radius; }
            set
            {
                ((CADCircle)(this._AbsObject)).Radius = value;
                cadImage.DsgraphBuilder.Loads(_AbsObject);
            }
        }


        /// <summary>
        /// Gets or set a square of the Circle.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or set a square of the Circle.")]
        public double Area
        {
            get
            {
                CADCircle obj = (CADCircle)(this._AbsObject);
                // Area is derived from the radius, e.g. radius 10 gives about 314.16.
                return Math.PI * obj.Radius * obj.Radius; ;
            }
            set
            {
                CADCircle obj = (CADCircle)(this._AbsObject);
                // Negative areas are ignored and nothing is redrawn; zero gives radius 0.
                if (value >= 0)
                {
                    // Inverse of the getter: area 314.16 gives radius sqrt(314.16 / pi), about 10.
                    obj.Radius = Math.Sqrt(value / Math.PI);
                    cadImage.DsgraphBuilder.Loads(_AbsObject);
                }
            }
        }

        /// <summary>
        /// Gets or set a circumference of the Circle.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or set a circumference of the Circle.")]
        public double Circumference
        {
            get
            {
                CADCircle obj = (CADCircle)(this._AbsObject);
                // Circumference is derived from the radius, e.g. radius 10 gives about 62.83.
                return 2 * Math.PI * obj.Radius;
            }
            set
            {
                CADCircle obj = (CADCircle)(this._AbsObject);
                // Negative lengths are ignored and nothing is redrawn; zero gives radius 0.
                if (value >= 0)
                {
                    // Inverse of the getter: circumference 62.83 gives radius 62.83 / (2 * pi),
                    // about 10.
                    obj.Radius = value / (2 * Math.PI);
                    cadImage.DsgraphBuilder.Loads(_AbsObject);
                }
            }
        }


        /// <summary>
        /// Gets or sets the X coordinate of the entity's position.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Browsable(false)]
        public override double Left
        {
            get { return ((CADCircle)(this._AbsObject)).Point.X; }
            set
            {
                // Only X is replaced; Y and Z come from the current centre.
                DPoint tmpPoint = ((CADCircle)(this._AbsObject)).Point;
                ((CADCircle)(this._AbsObject)).Point = new DPoint(value, tmpPoint.Y, tmpPoint.Z);
                cadImage.DsgraphBuilder.Loads(_AbsObject);
            }
        }

        /// <summary>
        /// Gets or sets the Y coordinate of the entity's position.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Category("Property")]
        public override double Top
        {
            get { return ((CADCircle)(this._AbsObject)).Point.Y; }
            set
            {
                // Only Y is replaced; X and Z come from the current centre.
                DPoint tmpPoint = ((CADCircle)(this._AbsObject)).Point;
                ((CADCircle)(this._AbsObject)).Point = new DPoint(tmpPoint.X, value, tmpPoint.Z);
                cadImage.DsgraphBuilder.Loads(_AbsObject);
            }
        }

        /// <summary>
        /// Gets or sets the Z coordinate of the entity's position.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Category("Property")]
        public override double Z1
        {
            get { return ((CADCircle)(this._AbsObject)).Point.Z; }
            set
            {
                // Only Z is replaced; X and Y come from the current centre.
                DPoint tmpPoint = ((CADCircle)(this._AbsObject)).Point;
                ((CADCircle)(this._AbsObject)).Point = new DPoint(tmpPoint.X, tmpPoint.Y, value);
                cadImage.DsgraphBuilder.Loads(_AbsObject);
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

    }

    /// <summary>
    /// Representation of the text in the application.
    /// </summary>
    public class ObjText : ObjEntity
    {

        internal ObjText(CADText entitie)
        {
            _AbsObject = entitie;
        }
        /// <summary>
        /// Gets or sets text contents for this object.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or sets text contents for this object.")]
        public String Text
        {
            get { return ((CADText)(this._AbsObject)).Text; }
            set
            {
                ((CADText)(this._AbsObject)).Text = value;
                cadImage.DsgraphBuilder.Loads(_AbsObject);
            }
        }

        /// <summary>
        /// Gets or sets the X coordinate of the left-most point of a text.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or sets the X coordinate of the left-most point of a text.")]
        public override double Left
        {
            get { return ((CADText)(this._AbsObject)).Point.X; }
            set
            {
                // Only X of the insertion point is replaced; Y and Z are kept.
                DPoint tmpPoint = ((CADText)(this._AbsObject)).Point;
                ((CADText)(this._AbsObject)).Point = new DPoint(value, tmpPoint.Y, tmpPoint.Z);
                cadImage.DsgraphBuilder.Loads(_AbsObject);
            }
        }

        /// <summary>
        /// Gets or sets the Y coordinate of the highest point of a text.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or sets the Y coordinate of the highest point of a text.")]
        public override double Top
        {
            get { return ((CADText)(this._AbsObject)).Point.Y; }
            set
            {
                // Only Y of the insertion point is replaced; X and Z are kept.
                DPoint tmpPoint = ((CADText)(this._AbsObject)).Point;
                ((CADText)(this._AbsObject)).Point = new DPoint(tmpPoint.X, value, tmpPoint.Z);
                cadImage.DsgraphBuilder.Loads(_AbsObject);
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
        /// Gets or sets a rotation angle of a text.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or sets a rotation angle of a text.")]
        public Single Rotation
        {
            get { return ((CADText)(this._AbsObject)).Rotation; }
            set
            {
                ((CADText)(this._AbsObject)).Rotation = value;
                cadImage.DsgraphBuilder.Loads(_AbsObject);
            }
        }

        /// <summary>
        /// Gets or sets a font name for this text.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or sets a font name for this text.")]
        public String FontName
        {
            get { return ((CADText)(this._AbsObject)).FontName; }
            set
            {
                ((CADText)(this._AbsObject)).FontName = value;
                cadImage.DsgraphBuilder.Loads(_AbsObject);
            }
        }

    }

    /// <summary>
    /// Representation of the multiline text in the application.
    /// </summary>
    public class ObjMText : ObjEntity
    {
        internal ObjMText(CADMText entitie)
        {
            _AbsObject = entitie;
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
                System.Drawing.Color color = this._AbsObject.Color;

                // The checks run in this order and each tests the result of the one before, so a
                // layer color of by-block is resolved further by the next check.
                if (color == CADConst.clByLayer) color = this._AbsObject.Layer.Color;
                // By-block resolves to the color of the text's own block collection.
                if (color == CADConst.clByBlock) color = ((CADMText)(this._AbsObject)).cadBlocks.Color;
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
                CADMText mtext = (CADMText)(this._AbsObject);
                // A new list is built on every read, so changing it does not change the text.
                System.Collections.ArrayList res = new System.Collections.ArrayList();
                for (int i = 0; i < mtext.cadBlocks.Entities.Count; i++)
                    res.Add(((CADText)(mtext.cadBlocks.Entities[i])).Text);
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
            get { return ((CADMText)(this._AbsObject)).Point.X; }
            set
            {
                // Only X of the insertion point is replaced; Y and Z are kept.
                DPoint tmpPoint = ((CADMText)(this._AbsObject)).Point;
                ((CADMText)(this._AbsObject)).Point = new DPoint(value, tmpPoint.Y, tmpPoint.Z);
                cadImage.DsgraphBuilder.Loads(_AbsObject);
            }
        }

        /// <summary>
        /// Gets or sets the Y coordinate of the highest point of the multiline text.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or sets the Y coordinate of the highest point of the multiline text.")]
        public override double Top
        {
            get { return ((CADMText)(this._AbsObject)).Point.Y; }
            set
            {
                // Only Y of the insertion point is replaced; X and Z are kept.
                DPoint tmpPoint = ((CADMText)(this._AbsObject)).Point;
                ((CADMText)(this._AbsObject)).Point = new DPoint(tmpPoint.X, value, tmpPoint.Z);
                cadImage.DsgraphBuilder.Loads(_AbsObject);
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
            get { return ((CADMText)(this._AbsObject)).Rotation; }
            set
            {
                ((CADMText)(this._AbsObject)).Rotation = value;
                cadImage.DsgraphBuilder.Loads(_AbsObject);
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
                Byte al = ((CADMText)(this._AbsObject)).Align;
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
                ((CADMText)(this._AbsObject)).Align = al;
                cadImage.DsgraphBuilder.Loads(_AbsObject);
            }
        }
    }

    /// <summary>
    /// Part of the property grid for Multeline text entity.
    /// </summary>
    public class AlignConverter : System.ComponentModel.StringConverter
    {
        /// <summary>
        /// The order is the mapping to the stored alignment byte (index + 1), so entries must not
        /// be reordered.
        /// </summary>
        public static readonly System.Collections.ArrayList AlignsConst = new System.Collections.ArrayList(new String[] { "Top left", "Top center", "Top right", "Middle left", "Middle center", "Middle right", "Bottom left", "Bottom center", "Bottom right", "None" });
        public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext context)
        {
            // Turns on the drop-down list in the property grid.
            return true;
        }
        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(System.ComponentModel.ITypeDescriptorContext context)
        {
            return new System.ComponentModel.TypeConverter.StandardValuesCollection(AlignsConst);
        }
        public override bool GetStandardValuesExclusive(System.ComponentModel.ITypeDescriptorContext context)
        {
            // Not exclusive, so the user may also type a value that is not in the list.
            return false;
        }
    }



    /// <summary>
    /// Representation of the solid entity in the application.
    /// </summary>
    public class ObjSolid : ObjEntity
    {
        internal ObjSolid(CADSolid entitie)
        {
            _AbsObject = entitie;
        }

        /// <summary>
        /// Gets or sets the X coordinate of the entity's position.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or sets the X coordinate of the entity's position.")]
        public override double Left
        {
            get { return ((CADSolid)(this._AbsObject)).Point.X; }
            set
            {
                // Only X of the solid's point is replaced; Y and Z are kept.
                DPoint tmpPoint = ((CADSolid)(this._AbsObject)).Point;
                ((CADSolid)(this._AbsObject)).Point = new DPoint(value, tmpPoint.Y, tmpPoint.Z);
                cadImage.DsgraphBuilder.Loads(_AbsObject);
            }
        }

        /// <summary>
        /// Gets or sets the Y coordinate of the entity's position.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or sets the Y coordinate of the entity's position.")]
        public override double Top
        {
            get { return ((CADSolid)(this._AbsObject)).Point.Y; }
            set
            {
                // Only Y of the solid's point is replaced; X and Z are kept.
                DPoint tmpPoint = ((CADSolid)(this._AbsObject)).Point;
                ((CADSolid)(this._AbsObject)).Point = new DPoint(tmpPoint.X, value, tmpPoint.Z);
                cadImage.DsgraphBuilder.Loads(_AbsObject);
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
    }

    /// <summary>
    /// Representation of the layer in the application.
    /// </summary>
    public class ObjLayer : ObjEntity
    {
        /// <summary>
        /// A layer has no position, so the bounds below always read 0 and ignore writes.
        /// </summary>
        internal ObjLayer(CADLayer entitie)
        {
            _AbsObject = entitie;
        }
        /// <summary>
        /// Absent.
        /// </summary>
        /// <value>0</value>
        [System.ComponentModel.Browsable(false)]
        public override double Left
        {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// Absent.
        /// </summary>
        /// <value>0</value>
        [System.ComponentModel.Browsable(false)]
        public override double Right
        {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// Absent.
        /// </summary>
        /// <value>0</value>
        [System.ComponentModel.Browsable(false)]
        public override double Top
        {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// Absent.
        /// </summary>
        /// <value>0</value>
        [System.ComponentModel.Browsable(false)]
        public override double Bottom
        {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// Absent.
        /// </summary>
        /// <value>Empty</value>
        [System.ComponentModel.Browsable(false)]
        public override String Layer
        {
            // A layer does not belong to a layer, so this reads empty and ignores writes.
            get { return String.Empty; }
            set { }
        }
    }

    /// <summary>
    /// Representation of the image Entity in the application.
    /// </summary>
    public class ObjImageEnt : ObjEntity
    {
        /// <summary>
        /// Gets a width of the CADImageEnt.
        /// </summary>
        [System.ComponentModel.Description("Gets a width of the CADImageEnt.")]
        public double Width
        {
            // Reads 0 when the wrapped object is not a CADImageEnt.
            get { if (this._AbsObject is CADImageEnt) return (this._AbsObject as CADImageEnt).Width; return 0; }
            set
            {
                // Only positive widths are applied; zero or negative values are dropped.
                if (this._AbsObject is CADImageEnt && value > 0)
                    (this._AbsObject as CADImageEnt).Width = value;
            }
        }

        /// <summary>
        /// Gets a height of the CADImageEnt.
        /// </summary>
        [System.ComponentModel.Description("Gets a height of the CADImageEnt.")]
        public double Height
        {
            get { if (this._AbsObject is CADImageEnt) return (this._AbsObject as CADImageEnt).Height; return 0; }
            set
            {
                // Only positive heights are applied; zero or negative values are dropped.
                if (this._AbsObject is CADImageEnt && value > 0)
                    (this._AbsObject as CADImageEnt).Height = value;
            }
        }

        internal ObjImageEnt(CADImageEnt entitie)
        {
            _AbsObject = entitie;
        }
    }


    /// <summary>
    /// Representation of the Polyline in the application.
    /// </summary>
    public class ObjPolyline : ObjEntity
    {
        /// <summary>
        /// A list of vertexes.
        /// </summary>
        private Vertex3D[] vertexes;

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
        /// Gets or sets the X coordinate of the entity's position.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override double Left
        {
            get
            {
                return base.Left;
            }
            set
            {
                base.Left = value;
            }
        }

        /// <summary>
        /// Gets or sets the Y coordinate of the entity's position.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override double Top
        {
            get
            {
                return base.Top;
            }
            set
            {
                base.Top = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if a polyline is closed
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or sets a value indicating if a polyline is closed")]
        public Boolean Closed
        {
            get { return ((CADPolyLine)(this._AbsObject)).Closed; }
            set
            {
                ((CADPolyLine)(this._AbsObject)).Closed = value;
                cadImage.DsgraphBuilder.Loads(_AbsObject);
            }
        }

        /// <summary>
        /// Builds one editable Vertex3D per CAD vertex, in the same order, so index i in both lists
        /// is the same vertex.
        /// </summary>
        internal ObjPolyline(CADPolyLine entitie)
        {
            _AbsObject = entitie;
            CADPolyLine tmp = this._AbsObject as CADPolyLine;
            // Without a polyline the vertex array stays null.
            if (tmp == null) return;

            this.vertexes = new Vertex3D[tmp.Vertexes.Count];
            for (int i = 0; i < this.vertexes.Length; i++)
            {
                this.vertexes[i] = new Vertex3D((CADVertex)tmp.Vertexes[i]);
                // Each point and each vertex keeps its index so the change handlers can find the
                // matching CAD vertex.
                this.vertexes[i].Point.IndexInCADObject = i;
                // Point edits and whole-vertex edits are handled separately, by ChangePoint and
                // Change.
                this.vertexes[i].Point.ChangeValue += new PointValueChange(ChangePoint);
                this.vertexes[i].IndexInCADObject = i;
                this.vertexes[i].ChangeValue += new VertexValueChange(Change);
            }
        }

        /// <summary>
        ///  occurs when a vertex point was changed by user.
        /// </summary>
        /// <param name="Pt"></param>
        private void ChangePoint(Point3D Pt)
        {
            CADPolyLine tmp = this._AbsObject as CADPolyLine;
            // The index set in the constructor selects the CAD vertex; the vertex list must not
            // change order or shrink after construction.
            CADVertex vertex = (CADVertex)tmp.Vertexes[Pt.IndexInCADObject];
            vertex.Point = new DPoint(Pt.X, Pt.Y, Pt.Z);
            // The point passed in must be a Point3DExt, or this cast throws.
            this.vertexes[Pt.IndexInCADObject].Point = (Point3DExt)Pt;
            cadImage.DsgraphBuilder.Loads(_AbsObject);
        }

        /// <summary>
        /// occurs when a vertex was changed by user
        /// </summary>
        /// <param name="Vtx"></param>
        private void Change(Vertex3D Vtx)
        {
            CADPolyLine tmp = this._AbsObject as CADPolyLine;
            CADVertex vertex = (CADVertex)tmp.Vertexes[Vtx.IndexInCADObject];
            // Point, bulge and both widths are all copied, so a vertex edit replaces every
            // editable field at once.
            vertex.point = new DPoint(Vtx.Point.X, Vtx.Point.Y, Vtx.Point.Z);
            vertex.bulge = Vtx.Bulge;
            vertex.startWidth = Vtx.StartWidth;
            vertex.endWidth = Vtx.EndWidth;
            cadImage.DsgraphBuilder.Loads(_AbsObject);
        }

        /// <summary>
        /// Gets a list of vertexes
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets a list of vertexes")]
        public Vertex3D[] Vertexes
        {
            // The array itself is returned, so callers see and edit the same Vertex3D objects that
            // push changes back.
            get { return this.vertexes; }
        }

        /// <summary>
        /// Gets or sets a name of the linetype containing this entity. 
        /// </summary>
        [System.ComponentModel.Category("ReadOnly property")]
        [System.ComponentModel.Description("Gets or sets a name of the linetype containing this entity.")]
        public virtual String LineType
        {
            get { return ((CADPolyLine)(this._AbsObject)).LineTypeName; }
            // Setting is ignored; the line type can only be read here.
            set { }
        }
    }

    /// <summary>
    /// Representation of a hatch; it shows no position in the grid and has no editable properties
    /// of its own here.
    /// </summary>
    public class ObjHatch : ObjEntity
    {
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
        /// Gets or sets the X coordinate of the entity's position.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override double Left
        {
            get
            {
                return base.Left;
            }
            set
            {
                base.Left = value;
            }
        }

        /// <summary>
        /// Gets or sets the Y coordinate of the entity's position.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override double Top
        {
            get
            {
                return base.Top;
            }
            set
            {
                base.Top = value;
            }
        }

        internal ObjHatch(CADCurvePolygon entitie)
        {
            _AbsObject = entitie;
        }
    }
}
