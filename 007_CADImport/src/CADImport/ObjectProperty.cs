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



}
