using System;

namespace BSplines
{
    /// <summary>
    /// The properties over the fields of EntityProperties (see EntityProperties.cs), which Clone
    /// copies.
    /// </summary>
    internal partial class EntityProperties
    {
        /// <summary>
        /// Colour index of the entity; -1 when no colour is set.
        /// </summary>
        public int ColorID
        {
            get { return colorId; }
            set { colorId = value; }
        }

        /// <summary>
        /// Index of the entity's layer in the layer table; -1 when no layer is set.
        /// </summary>
        public int LayerIndex
        {
            get { return layerIndex; }
            set { layerIndex = value; }
        }

        /// <summary>
        /// Index of the entity's line type in the line type table; -1 when none is set.
        /// </summary>
        public int LTypeIndex
        {
            get { return lineTypeIndex; }
            set { lineTypeIndex = value; }
        }

        /// <summary>
        /// Scale of the line type pattern for this entity.
        /// </summary>
        public double LtScale
        {
            get { return lineTypeScale; }
            set { lineTypeScale = value; }
        }

        /// <summary>
        /// Line weight of the entity.
        /// </summary>
        public int LWeight
        {
            get { return lineWeight; }
            set { lineWeight = value; }
        }

        public int Marker
        {
            get { return marker; }
            set { marker = value; }
        }

        /// <summary>
        /// Index of the entity's plot style.
        /// </summary>
        public int PlotStyleIndex
        {
            get { return plotStyleIndex; }
            set { plotStyleIndex = value; }
        }

        /// <summary>
        /// Proxy type of the entity.
        /// </summary>
        public int ProxyType
        {
            get { return proxyType; }
            set { proxyType = value; }
        }
    }
}
