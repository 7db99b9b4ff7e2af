using System;

namespace CADImport
{
    /// <summary>
    /// Representation of the solid entity in the application.
    /// </summary>
    public class ObjSolid : ObjEntity
    {
        internal ObjSolid(CADSolid entitie)
        {
            cadEntity = entitie;
        }

        /// <summary>
        /// Gets or sets the X coordinate of the entity's position.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or sets the X coordinate of the entity's position.")]
        public override double Left
        {
            get { return ((CADSolid)(this.cadEntity)).Point.X; }
            set
            {
                // Only X of the solid's point is replaced; Y and Z are kept.
                DPoint tmpPoint = ((CADSolid)(this.cadEntity)).Point;
                ((CADSolid)(this.cadEntity)).Point = new DPoint(value, tmpPoint.Y, tmpPoint.Z);
                cadImage.DsgraphBuilder.Loads(cadEntity);
            }
        }

        /// <summary>
        /// Gets or sets the Y coordinate of the entity's position.
        /// </summary>
        [System.ComponentModel.Category("Property")]
        [System.ComponentModel.Description("Gets or sets the Y coordinate of the entity's position.")]
        public override double Top
        {
            get { return ((CADSolid)(this.cadEntity)).Point.Y; }
            set
            {
                // Only Y of the solid's point is replaced; X and Z are kept.
                DPoint tmpPoint = ((CADSolid)(this.cadEntity)).Point;
                ((CADSolid)(this.cadEntity)).Point = new DPoint(tmpPoint.X, value, tmpPoint.Z);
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
    }
}
