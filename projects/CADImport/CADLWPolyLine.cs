/*
 * Polyline whose only difference is reporting the lightweight-polyline entity type.
 */
using System;

namespace CADImport
{
    [Serializable]
    public class CADLWPolyLine : CADPolyLine
    {
        #region  Public Properties

        public override EntityType EntType
        {
            get
            {
                return EntityType.LWPolyline;
            }
        }

        #endregion
    }
}
