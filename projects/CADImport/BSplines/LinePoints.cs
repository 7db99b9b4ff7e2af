/*
 * Holds the two end points of a line segment as public fields.
 */
using System;
using CADImport;

namespace BSplines
{
    [Serializable]
    class LinePoints
    {
        #region ATTRIBUTE
        public DPoint StartPoint;
        public DPoint EndPoint;
        #endregion
        #region CONSTRUCTORS & ETC
        public LinePoints(DPoint pt1, DPoint pt2)
        {
            StartPoint = pt1;
            EndPoint = pt2;
        }

        /// <summary>
        /// Without arguments, both ends start as DPoint.Empty.
        /// </summary>
        public LinePoints()
        {
            StartPoint = DPoint.Empty;
            EndPoint = DPoint.Empty;
        }
        #endregion
    }
}
