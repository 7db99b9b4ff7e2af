/*
 * Extends the arc tessellation to an ellipse by overriding its two hooks. GetTransform takes the
 * major radius and the rotation from majorPoint, treated as a vector, and the minor radius as that
 * length times the inherited radius field. NormalizeParam can turn each end angle into the ellipse
 * parameter before Tessellate spaces the points. Bit 1 of the shared flags byte switches that
 * conversion on, and the constructor sets it.
 */
using System;

namespace CADImport
{
    [Serializable]
    public class CAD2DEllipse : CAD2DArc
    {
        internal CAD2DPoint majorPoint;
        public CAD2DPoint MajorPoint
        {
            get
            {
                return this.majorPoint;
            }
            set
            {
                this.majorPoint = value;
            }
        }

        public CAD2DEllipse()
            : base()
        {
            this.IsAngleInParam = true;
        }

        internal override byte EdgeType
        {
            get
            {
                return 3;
            }
        }

        public bool IsAngleInParam
        {
            get
            {
                return ((this.flags & 2) != 0);
            }
            set
            {
                // Mask 253 clears bit 1 only, so CounterClockWise in bit 0 survives.
                this.flags = (byte)((this.flags & 253) | (Convert.ToByte(value) << 1));
            }
        }

        /// <summary>
        /// Builds the copy through CopyFrom; tessellated points are not cloned here, so call
        /// Tessellate on the copy before reading points.
        /// </summary>
        public override object Clone()
        {
            CAD2DEllipse ellipse = new CAD2DEllipse();
            ellipse.CopyFrom(this);
            ellipse.majorPoint = this.majorPoint;
            return ellipse;
        }

        /// <summary>
        /// With the flag set, solves tan t = tan(angle) / ratio for the parameter t, so the point
        /// at t lies on the ray at the given angle. Atan only returns angles between -90 and 90
        /// degrees, so quadrant codes 1 and 3 (cos &lt; 0) get 180 added, and the result is wrapped
        /// into 0 to 360.
        /// </summary>
        internal override double NormalizeParam(double angle)
        {
            double sin;
            double cos;
            double radians;
            double result;
            if (!this.IsAngleInParam)
            {
                return angle;
            }
            radians = CADMath.Radian(angle);
            sin = Math.Sin(radians);
            cos = Math.Cos(radians);
            // Near 90 or 270 the tangent has no bound; those angles map to themselves anyway, so
            // they pass through unchanged.
            if (Math.Abs(cos) <= 1E-06)
            {
                return angle;
            }
            double tan = sin / cos;
            result = CADConst.ccv(Math.Atan(tan / this.radius));
            // Bit 1 is sin < 0 and bit 0 is cos < 0: 0 is the first quadrant, 1 the second, 3 the
            // third and 2 the fourth.
            int quadrant = ((Convert.ToInt32(sin < 0.0)) << 1) + Convert.ToInt32(cos < 0.0);
            if ((quadrant != 3) && (quadrant != 1))
            {
                return result;
            }
            result += 180.0;
            return (result - (360.0 * Math.Floor(result / 360.0)));
        }

        internal override void CopyFrom(CAD2DCurve source)
        {
            base.CopyFrom(source);
            this.majorPoint = ((CAD2DEllipse)source).majorPoint;
        }

        internal override void GetTransform(out double radiusX, out double radiusY, out double sinRotation, out double cosRotation)
        {
            // The major radius is the length of majorPoint: (3,4) gives 5, and with radius 0.5 the
            // minor radius is 2.5; the rotation is the vector's angle, atan2(4,3).
            radiusX = Math.Sqrt(CADMath.Sqr(this.majorPoint.X) + CADMath.Sqr(this.majorPoint.Y));
            radiusY = radiusX * this.radius;
            double rotation = Math.Atan2(this.majorPoint.Y, this.majorPoint.X);
            sinRotation = Math.Sin(rotation);
            cosRotation = Math.Cos(rotation);
        }
    }
}
