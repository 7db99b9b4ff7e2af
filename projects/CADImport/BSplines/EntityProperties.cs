/*
 * Keeps one entity's drawing settings, such as its layer, line type and color indices, and copies
 * them onto a new instance through Clone.
 */
using System;
using CADImport;

namespace BSplines
{
    [Serializable]
    internal partial class EntityProperties : ICloneable
    {
        #region ATTRIBUTE
        /// <summary>
        /// These three indices start at -1, while the remaining fields start at zero.
        /// </summary>
        int layerIndex = -1;
        int lineTypeIndex = -1;
        int colorId = -1;
		private int lineWeight;
		private int marker;
		private double lineTypeScale;
		private int plotStyleIndex;
		private int proxyType;

        #endregion
        #region ICloneable Members

        /// <summary>
        /// Builds a fresh instance and assigns eight values through its setters. ColorID is read
        /// from the field directly and the rest from the properties.
        /// </summary>
        public object Clone()
		{
            EntityProperties fe = new EntityProperties();
            fe.ColorID = this.colorId;
            fe.LayerIndex = this.LayerIndex;
            fe.LtScale = this.LtScale;
            fe.LTypeIndex = this.LTypeIndex;
            fe.LWeight = this.LWeight;
            fe.Marker = this.Marker;
            fe.PlotStyleIndex = this.PlotStyleIndex;
            fe.ProxyType = this.ProxyType;
			return fe;
        }
        #endregion
    }
}
