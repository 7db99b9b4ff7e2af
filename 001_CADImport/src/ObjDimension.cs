/*
 * Exposes a dimension entity held in dev to a property grid: its text, its color and its control
 * point. Each edit is written into the dimension or into the entities of its block and passed to
 * cadImage.Converter.Loads. The control point is mirrored in a Point3D whose ChangeValue event is
 * wired in the constructor, so edits to the returned point's components and assignments through
 * ControlPoint end in the same handler. Text and color work on the entities listed in the
 * dimension's blockRef and stop early when that reference is null.
 */
using System;
using CADImport;
using CADImport.VariousFunction;
using CADImport.FaceModule;
using System.ComponentModel;
using System.Drawing;

namespace CADImport
{
    /// <summary>
    /// Allows you to control all the parameters of changing the dimensioning that are available in the standard interface.
    /// </summary>
    public class ObjDimension : ObjEntity 
    {
        /// <summary>
        /// Grid-facing copy of the dimension's insert point. This class never replaces it, only
        /// copies values into it, so the subscription made in the constructor stays attached for
        /// the wrapper's lifetime.
        /// </summary>
        private Point3D pt;
        [DescriptionAttribute("Gets or sets a text of a dimension.")]
        [CategoryAttribute("Property")]
        public virtual string Text
        {
            // Scans blockRef in order and returns the text of the first CADMText found. A
            // dimension with no block, or with no multiline text in its block, yields an empty
            // string.
            get 
            {
                CADDimension dim = dev as CADDimension;
                if (dim.blockRef == null)
                    return String.Empty;
                CADEntity entity;
                for (int i = 0; i < dim.blockRef.Count; i++) 
                {
                    entity = dim.blockRef[i];
                    if (entity is CADMText)
                        return (entity as CADMText).Text;
                }
                return String.Empty;
            }
            // Only the first CADMText of the block is changed, which is the same one the getter
            // reads. After Loads reprocesses that text, cadImage.GetExtents runs before returning.
            // Without a block, or without any CADMText in it, the value is dropped silently.
            set 
            {
                CADDimension dim = dev as CADDimension;
                if (dim.blockRef == null)
                    return;
                CADEntity entity;
                CADMText mText;
                for (int i = 0; i < dim.blockRef.Count; i++)
                {
                    entity = dim.blockRef[i];
                    if (entity is CADMText)
                    {
                        mText = entity as CADMText;
                        mText.Text = value;
                        cadImage.Converter.Loads(mText);
                        cadImage.GetExtents();
                        return;
                    }
                }
            }
        }
        [CategoryAttribute("Property")]
        [DescriptionAttribute("Gets or sets a color of an entity.")]
        public override Color Color
        {
            get { return base.Color; }
            // Reading uses the base resolution of ByLayer and unset colors. Writing stores the
            // value on the dimension and on every entity of its block, passing each block entity
            // to Loads one at a time.
            set
            {
                CADDimension dim = dev as CADDimension;
                dim.Color = value;
                if (dim.blockRef == null)
                    return;
                CADEntity entity;
                for (int i = 0; i < dim.blockRef.Count; i++)
                {
                    entity = dim.blockRef[i];
                    entity.Color = value;
                    cadImage.Converter.Loads(entity);
                }
            }
        }
        /// <summary>
        /// The insert point is copied into pt before the handler is subscribed, so this initial
        /// copy writes nothing back into the dimension.
        /// </summary>
        internal ObjDimension(CADDimension dimension)
        {
            dev = dimension;
            pt = new Point3D(dimension.InsertPoint);
            pt.ChangeValue += new PointValueChange(OnInsertPointPoopertyValueChange);
        }
        /// <summary>
        /// Rebuilds the dimension's insert point as a fresh DPoint from the three coordinates and
        /// reloads the dimension. It serves both the pt event and the ControlPoint setter.
        /// </summary>
        private void OnInsertPointPoopertyValueChange(Point3D p)
        {
            CADDimension it = dev as CADDimension;
            it.InsertPoint = new DPoint(p.X, p.Y, p.Z);
            cadImage.Converter.Loads(it);
        }
        [CategoryAttribute("Property")]
        [DescriptionAttribute("Gets or sets a control point of the dimension.")]
        public Point3D ControlPoint
        {
            get { return pt; }
            // Copies the components into the existing pt instead of replacing it, which keeps the
            // event subscription. It then calls the handler directly to write value into the
            // dimension.
            set
            {
                pt.X = value.X;
                pt.Y = value.Y;
                pt.Z = value.Z;
                OnInsertPointPoopertyValueChange(value);
            }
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
            set
            {
                DPoint p = ((CADLine)dev).Point;
                ((CADLine)dev).Point = new DPoint(value, p.Y, p.Z);
                cadImage.Converter.Loads(dev);
            }
        }
        [DescriptionAttribute("Gets the Y coordinate of the entity's highest point.")]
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
                cadImage.Converter.Loads(dev);
            }
        }
        [DescriptionAttribute("Gets the Z coordinate of the entity's start point.")]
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
            set
            {
                DPoint p = ((CADLine)dev).Point1;
                ((CADLine)dev).Point1 = new DPoint(value, p.Y, p.Z);
                cadImage.Converter.Loads(dev);
            }
        }
        [DescriptionAttribute("Gets the Y coordinate of the entity's lowest point.")]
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
                cadImage.Converter.Loads(dev);
            }
        }
        [DescriptionAttribute("Gets the Z coordinate of the entity's end point.")]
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
                cadImage.Converter.Loads(dev);
            }
        }
    }
}
