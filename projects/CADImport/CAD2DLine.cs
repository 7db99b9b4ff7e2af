/*
 * A straight edge held as its two end points, returned directly, so it needs no tessellation.
 * Count is 2, and GetPoint maps index 0 to the start and any other index to the end. Clone builds
 * a new line and copies both points through CopyFrom.
 */
using System;

namespace CADImport
{
    [Serializable]
    public class CAD2DLine : CAD2DCurve
    {
        private CAD2DPoint endPoint;
        private CAD2DPoint startPoint;
        internal override int Count
        {
            get
            {
                return 2;
            }
        }

        internal override byte EdgeType
        {
            get
            {
                return 1;
            }
        }

        public override CAD2DPoint EndPoint
        {
            get
            {
                return endPoint;
            }
            set
            {
                endPoint = value;
            }
        }

        public override CAD2DPoint StartPoint
        {
            get
            {
                return startPoint;
            }
            set
            {
                startPoint = value;
            }
        }

        internal override CAD2DPoint GetPoint(int index)
        {
            if (index == 0)
            {
                return startPoint;
            }
            return endPoint;
        }

        /// <summary>
        /// Casts without a check, so the source must be a CAD2DLine.
        /// </summary>
        internal override void CopyFrom(CAD2DCurve source)
        {
            CAD2DLine line = (CAD2DLine)source;
            this.endPoint = line.endPoint;
            this.startPoint = line.startPoint;
        }

        public override object Clone()
        {
            CAD2DLine line = new CAD2DLine();
            line.CopyFrom(this);
            return line;
        }
    }
}
