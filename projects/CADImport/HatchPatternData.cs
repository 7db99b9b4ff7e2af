/*
 * Holds one hatch pattern line's angle, base point, offset and a list of doubles, and can clone
 * and release them.
 */
using System;

namespace CADImport
{
    [Serializable]
    public class HatchPatternData : ICloneable, IDisposable
    {
        public float lineAngle;
        public DPoint baseP;
        public DPoint offset;
        public int dashNum;
        public CADCollection<double> lines;
        public bool isDash;
        #region Contructors & etc
        public HatchPatternData()
        {
            lineAngle = 0;
            dashNum = 0;
            lines = null;
            isDash = false;
        }
        #endregion Contructors & etc
        #region ICloneable Members
        /// <summary>
        /// Value fields are assigned across. The lines collection is replaced by the result of its
        /// own Clone, so the copy does not hold the same collection. It stays null when the source
        /// has none.
        /// </summary>
        public object Clone()
        {
            HatchPatternData hpd = new HatchPatternData();
            hpd.baseP = baseP;
            hpd.dashNum = dashNum;
            hpd.isDash = isDash;
            hpd.lineAngle = lineAngle;
            if (lines != null)
            {
                hpd.lines = (CADCollection<double>)lines.Clone();
            }
            hpd.offset = offset;
            return hpd;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// The lines field is set to null after release, so a second Dispose passes null to
        /// CADConst.DisposeObject.
        /// </summary>
        public void Dispose()
        {
            CADConst.DisposeObject(lines);
            lines = null;
        }

        #endregion
    }
}
