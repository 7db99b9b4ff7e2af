/*
 * Exposes a line entity for a property grid: its start and end points, pattern elements, thickness
 * and line type name. Each end is mirrored in a Point3D whose ChangeValue event is wired in the
 * constructor. Its handler writes a new DPoint into the CADLine held in dev and reloads it through
 * cadImage.Converter.Loads. Left, Top and Z1 map to the start point and Right, Bottom and Z2 to
 * the end point. These setters update both the entity and the matching mirror, so the two stay in
 * step.
 */
using CADImport.FaceModule;
using CADImport.VariousFunction;
using CADImport;
using System.ComponentModel;

namespace CADImport
{
    /// <summary>
    /// Contains parameters of a line, such as: the start and end points, line color, line and Z coordinate of the line thickness.
    /// </summary>
    public class ObjLine : ObjEntity
    {
        /// <summary>
        /// Mirrors of Point and Point1. The class only copies values into them, so the
        /// constructor's subscriptions last as long as the wrapper.
        /// </summary>
        internal Point3D BeginPointValue, EndPointValue;
        internal ObjLine(CADLine line)
        {
            dev = line;
            BeginPointValue = new Point3D(((CADLine)dev).Point);
            BeginPointValue.ChangeValue += new PointValueChange(OnBeginPointPoopertyValueChange);
            EndPointValue = new Point3D(((CADLine)dev).Point1);
            EndPointValue.ChangeValue += new PointValueChange(OnEndPointPoopertyValueChange);
        }
        /// <summary>
        /// Each handler rebuilds one end as a new DPoint and reloads the line; the other end is
        /// untouched.
        /// </summary>
        private void OnBeginPointPoopertyValueChange(Point3D p)
        {
            ((CADLine)dev).Point = new DPoint(p.X, p.Y, p.Z);
            ObjEntity.cadImage.Converter.Loads(dev);
        }
        private void OnEndPointPoopertyValueChange(Point3D p)
        {
            ((CADLine)dev).Point1 = new DPoint(p.X, p.Y, p.Z);
            ObjEntity.cadImage.Converter.Loads(dev);
        }
        /// <summary>
        /// Gets a value indicating whether the line is solid.
        /// </summary>
        [DescriptionAttribute("Gets a value indicating whether the line is solid.")]
        [CategoryAttribute("ReadOnly property")]
        public bool IsSolidLine
        {
            // Asks the line's pattern whether it is solid; the empty setter keeps the property
            // read-only in the grid.
            get { return ((CADLine)dev).Lines.IsSolid(); }
            set { }
        }
        [DescriptionAttribute("Gets or sets the start point of the line.")]
        [CategoryAttribute("Property")]
        public Point3D BeginPoint
        {
            get { return BeginPointValue; }
            // Copies the components into the existing mirror so its subscription stays attached,
            // then writes value into the line through the handler.
            set
            {
                BeginPointValue.X = value.X;
                BeginPointValue.Y = value.Y;
                BeginPointValue.Z = value.Z;
                OnBeginPointPoopertyValueChange(value);
            }
        }
        [DescriptionAttribute("Gets or sets the end point of the line.")]
        [CategoryAttribute("Property")]
        public Point3D EndPoint
        {
            get { return EndPointValue; }
            // Same pattern as BeginPoint, applied to the end point.
            set
            {
                EndPointValue.X = value.X;
                EndPointValue.Y = value.Y;
                EndPointValue.Z = value.Z;
                OnEndPointPoopertyValueChange(value);
            }
        }
        /// <summary>
        /// Gets a quantity of ticks on the length of a line pattern.
        /// </summary>
        [DescriptionAttribute("Gets a quantity of ticks on the length of a line pattern.")]
        [BrowsableAttribute(false)]
        public CADCollection<LTypeElementStruct> Ticks
        {
            // Returns the pattern elements only for a patterned line and null for a solid one, so
            // callers must check for null before iterating.
            get
            {
                if (!((CADLine)dev).Lines.IsSolid())
                    return ((CADLine)dev).Lines.Elements;
                return null;
            }
        }
        /// <summary>
        /// Gets a line thickness measured along the axis Z for this entity.
        /// </summary>
        [CategoryAttribute("ReadOnly property")]
        [DescriptionAttribute("Gets a line thickness measured along the axis Z for this entity.")]
        public float ZThick
        {
            // Passes through the line's Z thickness; assignments from the grid are ignored.
            get { return ((CADLine)dev).ZThick; }
            set { }
        }
        [DescriptionAttribute("Gets or sets the X coordinate of the entity's left-most point.")]
        [BrowsableAttribute(false)]
        [CategoryAttribute("Property")]
        public override double Left
        {
            get
            {
                return ((CADLine)dev).Point.X;
            }
            // Writes the entity first and then the mirror's X, so BeginPoint reports the same
            // start point as the line. The reload comes last.
            set
            {
                DPoint p = ((CADLine)dev).Point;
                ((CADLine)dev).Point = new DPoint(value, p.Y, p.Z);
                BeginPointValue.X = value;
                cadImage.Converter.Loads(dev);
            }
        }
        [DescriptionAttribute("Gets or sets the Y coordinate of the entity's highest point.")]
        [BrowsableAttribute(false)]
        [CategoryAttribute("Property")]
        public override double Top
        {
            get
            {
                return ((CADLine)dev).Point.Y;
            }
            set
            {
                DPoint p = ((CADLine)dev).Point;
                ((CADLine)dev).Point = new DPoint(p.X, value, p.Z);
                BeginPointValue.Y = value;
                cadImage.Converter.Loads(dev);
            }
        }
        [DescriptionAttribute("Gets or sets the Z coordinate of the entity's start point.")]
        [BrowsableAttribute(false)]
        [CategoryAttribute("Property")]
        public override double Z1
        {
            get
            {
                return ((CADLine)dev).Point.Z;
            }
            set
            {
                DPoint p = ((CADLine)dev).Point;
                ((CADLine)dev).Point = new DPoint(p.X, p.Y, value);
                BeginPointValue.Z = value;
                cadImage.Converter.Loads(dev);
            }
        }
        [DescriptionAttribute("Gets or sets the X coordinate of the entity's right-most point.")]
        [BrowsableAttribute(false)]
        [CategoryAttribute("Property")]
        public override double Right
        {
            get
            {
                return ((CADLine)dev).Point1.X;
            }
            // Same pattern as Left, applied to Point1 and EndPointValue, so EndPoint stays in step
            // with the line's end.
            set
            {
                DPoint p = ((CADLine)dev).Point1;
                ((CADLine)dev).Point1 = new DPoint(value, p.Y, p.Z);
                EndPointValue.X = value;
                cadImage.Converter.Loads(dev);
            }
        }
        [DescriptionAttribute("Gets or sets the Y coordinate of the entity's lowest point.")]
        [BrowsableAttribute(false)]
        [CategoryAttribute("Property")]
        public override double Bottom
        {
            get
            {
                return ((CADLine)dev).Point1.Y;
            }
            set
            {
                DPoint p = ((CADLine)dev).Point1;
                ((CADLine)dev).Point1 = new DPoint(p.X, value, p.Z);
                EndPointValue.Y = value;
                cadImage.Converter.Loads(dev);
            }
        }
        [DescriptionAttribute("Gets or sets the Z coordinate of the entity's end point.")]
        [BrowsableAttribute(false)]
        [CategoryAttribute("Property")]
        public override double Z2
        {
            get
            {
                return ((CADLine)dev).Point1.Z;
            }
            set
            {
                DPoint p = ((CADLine)dev).Point1;
                ((CADLine)dev).Point1 = new DPoint(p.X, p.Y, value);
                EndPointValue.Z = value;
                cadImage.Converter.Loads(dev);
            }
        }
        [DescriptionAttribute("Gets a name of the linetype containing this entity.")]
        [CategoryAttribute("ReadOnly property")]
        public virtual string LineType
        {
            // Passes through the line type name; the empty setter keeps it read-only.
            get
            {
                return ((CADLine)dev).LineTypeName;
            }
            set { }
        }
    }
}
