/*
 * Exposes a block insert for a property grid: its attribute texts, insertion point, scale,
 * rotation and block name. Insertion point and scale are mirrored in Point3D fields whose
 * ChangeValue events are wired in the constructor, so component edits and whole-point assignments
 * reach the same handlers. Moving or rotating the insert also moves each attribute in it.Attribs,
 * by the same offset or by the same rotation about the insertion point. Each changed attribute and
 * the insert are then reloaded through cadImage.Converter.Loads.
 */
using System;
using CADImport.VariousFunction;
using CADImport;
using System.ComponentModel;

namespace CADImport
{
    /// <summary>
    /// Allows you to control the parameters of the insert, which is similar to the work with an external structure, called a block, but are usually located in another drawing. Then they are combined with the current picture. Inserts with blocks are actively used in mechanical engineering, plotting, electrical engineering, mechanical computer aided design, etc. The most important thing to remember is that it is a method to depict frequently repeated elements, whether symbols, tool or equipment parts.
    /// </summary>
    public class ObjInsert : ObjEntity
    {
        /// <summary>
        /// Mirrors of the insertion point and the scale factor. This class only copies values into
        /// them, so the constructor's subscriptions stay attached.
        /// </summary>
        internal Point3D InsertPointValue;
        internal Point3D ScalePointValue;
        /// <summary>
        /// Gets or sets attribs for the insert.
        /// </summary>
        [CategoryAttribute("Property")]
        [DescriptionAttribute("Gets or sets attribs for the insert.")]
        public virtual string[] Attribs
        {
            // Returns null when dev is not a CADInsert or has no attribute list. Otherwise it
            // returns a new array with each attribute's text in list order, so editing that array
            // does not change the insert.
            get
            {
                CADInsert it = dev as CADInsert;
                if (it == null)
                    return null;
                if (it.Attribs == null)
                    return null;
                int i = it.Attribs.Count;
                string[] s = new string[i];
                for (int n = 0; n < i; n++)
                    s[n] = (it.Attribs[n] as CADAttrib).Text;
                return s;
            }
            // Ignored when dev is not a CADInsert or has no attribute list, so no attribute list
            // is ever created here.
            set
            {
                CADInsert it = dev as CADInsert;
                if (it == null)
                    return;
                if (it.Attribs == null)
                    return;

                CADAttrib att;
                // Existing attributes are overwritten by index, and values beyond the current
                // count are appended as new visible attributes, each loaded before being added.
                // For example, with three attributes a four-element value overwrites three and
                // appends one.
                for (int i = 0; i < value.Length; i++)
                {
                    if (i < it.Attribs.Count)
                    {
                        att = it.Attribs[i] as CADAttrib;
                        att.Text = value[i];
                        cadImage.Converter.Loads(att);
                    }
                    else
                    {
                        att = new CADAttrib();
                        att.Visible = true;
                        att.Text = value[i];
                        cadImage.Converter.Loads(att);
                        it.Attribs.Add(att);
                    }
                }
                // The Attribs getter rebuilds its array from it.Attribs on every check, so each
                // removal shortens the next comparison until the list length equals value.Length.
                // For example, three attributes and a two-element value remove one trailing entry.
                while (value.Length < (Attribs.Length))
                    it.Attribs.RemoveAt(it.Attribs.Count - 1);
                // The insert itself is reloaded after its attributes, and then cadImage.GetExtents
                // is called.
                cadImage.Converter.Loads(dev);
                cadImage.GetExtents();
            }
        }
        /// <summary>
        /// Both mirrors copy the insert's values before their handlers are subscribed, so
        /// construction writes nothing back into the entity.
        /// </summary>
        internal ObjInsert(CADInsert insert)
        {
            dev = insert;
            InsertPointValue = new Point3D(insert.InsertPoint);
            InsertPointValue.ChangeValue += new PointValueChange(OnInsertPointPoopertyValueChange);
            ScalePointValue = new Point3D(insert.scaleFactor);
            ScalePointValue.ChangeValue += new PointValueChange(OnScalePointPoopertyValueChange);
        }
        /// <summary>
        /// Shifts every attribute by the same offset as the insertion point, so attributes keep
        /// their place relative to the insert. dx, dy and dz are old minus new, so subtracting them
        /// adds the move: going from (10,0,0) to (12,3,0) gives dx=-2 and dy=-3, and an attribute
        /// at (11,1,0) lands at (13,4,0). The offset must be taken before InsertPoint is
        /// overwritten, and both Point and Point1 of each attribute are moved.
        /// </summary>
        private void OnInsertPointPoopertyValueChange(Point3D p)
        {

            CADInsert it = dev as CADInsert;
            double dx = it.InsertPoint.X - p.X;
            double dy = it.InsertPoint.Y - p.Y;
            double dz = it.InsertPoint.Z - p.Z;
            it.InsertPoint = new DPoint(p.X, p.Y, p.Z);
            CADAttrib att;
            for (int i = 0; i < it.Attribs.Count; i++)
            {
                att = it.Attribs[i] as CADAttrib;
                att.Point = new DPoint(att.Point.X - dx, att.Point.Y - dy, att.Point.Z - dz);
                att.Point1 = new DPoint(att.Point1.X - dx, att.Point1.Y - dy, att.Point1.Z - dz);
                cadImage.Converter.Loads(att);
            }
            cadImage.Converter.Loads(it);
        }
        /// <summary>
        /// Writes the new scale factor and reloads the insert; attributes are not repositioned
        /// here.
        /// </summary>
        private void OnScalePointPoopertyValueChange(Point3D p)
        {
            CADInsert it = dev as CADInsert;
            it.scaleFactor = new DPoint(p.X, p.Y, p.Z);
            cadImage.Converter.Loads(it);
        }
        [CategoryAttribute("Property")]
        [DescriptionAttribute("Gets or sets the start point of the insert.")]
        public Point3D Point
        {
            get { return InsertPointValue; }
            // Copies the components into the existing mirror so its subscription survives, then
            // applies value through the handler so the attributes follow.
            set
            {
                InsertPointValue.X = value.X;
                InsertPointValue.Y = value.Y;
                InsertPointValue.Z = value.Z;
                OnInsertPointPoopertyValueChange(value);
            }
        }
        [CategoryAttribute("Property")]
        [DescriptionAttribute("Gets or sets the scale point of the insert.")]
        public Point3D Scale
        {
            get { return ScalePointValue; }
            set
            {
                ScalePointValue.X = value.X;
                ScalePointValue.Y = value.Y;
                ScalePointValue.Z = value.Z;
                OnScalePointPoopertyValueChange(value);
            }
        }
        [CategoryAttribute("Property")]
        [DescriptionAttribute("Gets or sets an angle of the insert.")]
        public virtual float Angle
        {
            get
            {
                CADInsert it = dev as CADInsert;
                return it.rotationAngle;
            }
            // Rotates attributes by the difference between the new angle and the current one, so
            // attributes already turned with the insert turn only by the extra amount. Going from
            // 30 to 75, each attribute's RotationAngle grows by 45. The difference is read before
            // it.SetAngle is called, and the insert is reloaded before the attribute loop.
            set
            {
                CADInsert it = dev as CADInsert;
                CADAttrib attrib;
                float angle = value - it.rotationAngle;
                it.SetAngle(value);
                cadImage.Converter.Loads(it);
                for (int i = 0; i < it.Attribs.Count; i++)
                {
                    attrib = it.Attribs[i] as CADAttrib;
                    attrib.RotationAngle += angle;
                    // Rotation about the insertion point: translate so the insertion point sits at
                    // the origin, rotate, then translate back. FirstPoint gets the same treatment
                    // only when HasSecond is set.
                    attrib.Point = RotationPoint(attrib.Point, it.InsertPoint, false);
                    attrib.Point = RotationPoint(attrib.Point, angle);
                    attrib.Point = RotationPoint(attrib.Point, it.InsertPoint, true);
                    if (attrib.HasSecond)
                    {
                        attrib.FirstPoint = RotationPoint(attrib.FirstPoint, it.InsertPoint, false);
                        attrib.FirstPoint = RotationPoint(attrib.FirstPoint, angle);
                        attrib.FirstPoint = RotationPoint(attrib.FirstPoint, it.InsertPoint, true);
                    }
                    cadImage.Converter.Loads(attrib);
                }
            }
        }
        /// <summary>
        /// Translates p by p1, adding when isAdd is true and subtracting otherwise. It moves a
        /// point to the rotation origin and back.
        /// </summary>
        private DPoint RotationPoint(DPoint p, DPoint p1, bool isAdd)
        {
            if (isAdd)
                return new DPoint(p.X + p1.X, p.Y + p1.Y, p.Z + p1.Z);
            return new DPoint(p.X - p1.X, p.Y - p1.Y, p.Z - p1.Z);
        }
        /// <summary>
        /// Rotates p about the origin in the XY plane, after passing angle through CADMath.Radian
        /// for Math.Sin and Math.Cos. Z is kept. With a sine of 1 and a cosine of 0, (1,0,z) goes
        /// to (0,1,z).
        /// </summary>
        private DPoint RotationPoint(DPoint p, double angle)
        {
            angle = CADMath.Radian(angle);
            double s = Math.Sin(angle);
            double c = Math.Cos(angle);
            DPoint pt = new DPoint(0, 0, 0);
            pt.X = c * p.X - s * p.Y;
            pt.Y = s * p.X + c * p.Y;
            pt.Z = p.Z;
            return pt;
        }
        /// <summary>
        /// Gets a block name of the insert.
        /// </summary>
        [DescriptionAttribute("Gets a block name of the insert.")]
        [CategoryAttribute("ReadOnly property")]
        public string BlockName
        {
            // Returns an empty string when the insert has no block reference; the setter ignores
            // assignments.
            get
            {
                CADInsert it = dev as CADInsert;
                if (it.blockRef != null)
                    return it.blockRef.Name;
                return String.Empty;
            }
            set { }
        }
        [DescriptionAttribute("Gets the X coordinate of the entity's left-most point.")]
        [BrowsableAttribute(false)]
        [CategoryAttribute("Property")]
        public override double Left
        {
            // Left, Top and Z1 read the insertion point and set it through Point, which moves the
            // attributes with it; the other bounds are the base ones.
            get
            {
                return ((CADInsert)dev).InsertPoint.X;
            }
            set
            {
                DPoint p = ((CADInsert)dev).InsertPoint;
                Point = new Point3D(value, p.Y, p.Z);
            }
        }
        [DescriptionAttribute("Gets the Y coordinate of the entity's highest point.")]
        [BrowsableAttribute(false)]
        [CategoryAttribute("Property")]
        public override double Top
        {
            get
            {
                return ((CADInsert)dev).InsertPoint.Y;
            }
            set
            {
                DPoint p = ((CADInsert)dev).InsertPoint;
                Point = new Point3D(p.X, value, p.Z);
            }
        }
        [DescriptionAttribute("Gets or sets the Z coordinate of the entity's start point.")]
        [BrowsableAttribute(false)]
        [CategoryAttribute("Property")]
        public override double Z1
        {
            get
            {
                return ((CADInsert)dev).InsertPoint.Z;
            }
            set
            {
                DPoint p = ((CADInsert)dev).InsertPoint;
                Point = new Point3D(p.X, p.Y, value);
            }
        }
        [DescriptionAttribute("Gets or sets the X coordinate of the entity's right-most point.")]
        [BrowsableAttribute(false)]
        [CategoryAttribute("Property")]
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
        [DescriptionAttribute("Gets the Y coordinate of the entity's lowest point.")]
        [BrowsableAttribute(false)]
        [CategoryAttribute("Property")]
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
        [DescriptionAttribute("Gets or sets the Z coordinate of the entity's end point.")]
        [BrowsableAttribute(false)]
        [CategoryAttribute("Property")]
        public override double Z2
        {
            get
            {
                return base.Z2;
            }
            set
            {
                base.Z2 = value;
            }
        }
    }
}
