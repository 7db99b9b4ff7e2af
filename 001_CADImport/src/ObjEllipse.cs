/*
 * Exposes an ellipse entity for a property grid: center point, start and end angles and axis ratio
 * are editable, and the radius is shown read-only. Every setter writes into the CADEllipse held in
 * dev and then passes it to cadImage.Converter.Loads. The center is mirrored in a Point3D
 * subscribed in the constructor, so component edits and assignments through CenterPoint reach the
 * same handler. Left, Top and Z1 read and write the center's coordinates, while Right and Bottom
 * keep the base behaviour and are hidden from the grid.
 */
using CADImport;
using CADImport.VariousFunction;
using System.ComponentModel;
using System.Drawing.Design;

namespace CADImport
{
    /// <summary>
    /// Allows you to set the radius of the arc, cut arc start and end points.
    /// </summary>
    public class ObjEllipse : ObjEntity
    {
        /// <summary>
        /// Point3D mirror of the ellipse center. The constructor subscribes to its ChangeValue
        /// event after copying the center, so construction writes nothing back.
        /// </summary>
        private Point3D pt;
        internal ObjEllipse(CADEllipse ellipse)
        {
            dev = ellipse;
            pt = new Point3D(((CADEllipse)dev).Point);
            pt.ChangeValue += new PointValueChange(OnPointPoopertyValueChange);
        }
        /// <summary>
        /// Replaces the ellipse center with a new DPoint built from the three coordinates, then
        /// reloads the entity.
        /// </summary>
        private void OnPointPoopertyValueChange(Point3D p)
        {
            ((CADEllipse)dev).Point = new DPoint(p.X, p.Y, p.Z);
            cadImage.Converter.Loads(dev);
        }
        [CategoryAttribute("Property")]
        [DescriptionAttribute("Gets or sets the central point of the ellipse.")]
        public Point3D CenterPoint
        {
            get { return pt; }
            // Copies the components into the existing pt so its subscription survives, then
            // applies value to the entity through the handler.
            set
            {
                pt.X = value.X;
                pt.Y = value.Y;
                pt.Z = value.Z;
                OnPointPoopertyValueChange(value);
            }
        }
        [CategoryAttribute("Property")]
        [DescriptionAttribute("Gets or sets an angle between axis X and the line connecting the central point and the start point of the ellipse.")]
        public double StartAngle
        {
            get
            {
                return ((CADEllipse)dev).StartAngle;
            }
            // The angle is stored as given, with no normalisation or range check, before the
            // entity is reloaded; EndAngle and Ratio follow the same pattern.
            set
            {
                ((CADEllipse)dev).StartAngle = value;
                cadImage.Converter.Loads(dev);
            }
        }
        [CategoryAttribute("Property")]
        [DescriptionAttribute("Gets or sets an angle between axis X and the line connecting the central point and the end point of the ellipse.")]

        public double EndAngle
        {
            get
            {
                return ((CADEllipse)dev).EndAngle;
            }
            set
            {
                ((CADEllipse)dev).EndAngle = value;
                cadImage.Converter.Loads(dev);
            }
        }
        [CategoryAttribute("Property")]
        [DescriptionAttribute("Gets or sets a ratio between the minor axis and the major axis of the ellipse.")]
        public double Ratio
        {
            get
            {
                return ((CADEllipse)dev).Ratio;
            }
            set
            {
                ((CADEllipse)dev).Ratio = value;
                cadImage.Converter.Loads(dev);
            }
        }
        [CategoryAttribute("ReadOnly property")]
        [DescriptionAttribute("Gets a radius of the ellipse.")]
        public double Radius
        {
            // Listed under the read-only category: the getter passes through the ellipse's Radius,
            // and the empty setter ignores any value the grid sends.
            get
            {
                return ((CADEllipse)dev).Radius;
            }
            set { }
        }
        [BrowsableAttribute(false)]
        [CategoryAttribute("Property")]
        public override double Left
        {
            get
            {
                return ((CADEllipse)dev).Point.X;
            }
            // Moves only the center's X, keeping Y and Z. For an ellipse, Left therefore means the
            // center coordinate rather than a bounding-box edge; Top and Z1 do the same for Y and
            // Z.
            set
            {
                DPoint p = ((CADEllipse)dev).Point;
                ((CADEllipse)dev).Point = new DPoint(value, p.Y, p.Z);
                cadImage.Converter.Loads(dev);
            }
        }
        [BrowsableAttribute(false)]
        [CategoryAttribute("Property")]
        public override double Top
        {
            get
            {
                return ((CADEllipse)dev).Point.Y;
            }
            set
            {
                DPoint p = ((CADEllipse)dev).Point;
                ((CADEllipse)dev).Point = new DPoint(p.X, value, p.Z);
                cadImage.Converter.Loads(dev);
            }
        }
        [BrowsableAttribute(false)]
        [CategoryAttribute("Property")]
        public override double Z1
        {
            get
            {
                return ((CADEllipse)dev).Point.Z;
            }
            set
            {
                DPoint p = ((CADEllipse)dev).Point;
                ((CADEllipse)dev).Point = new DPoint(p.X, p.Y, value);
                cadImage.Converter.Loads(dev);
            }
        }
        /// <summary>
        /// Right and Bottom keep the base bounding-box values and are only hidden from the grid.
        /// </summary>
        [BrowsableAttribute(false)]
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

        [BrowsableAttribute(false)]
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
    }
}
