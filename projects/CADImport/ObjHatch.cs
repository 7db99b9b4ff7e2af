using System;

namespace CADImport
{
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
            cadEntity = entitie;
        }
    }
}
