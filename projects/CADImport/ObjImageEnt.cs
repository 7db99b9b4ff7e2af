using System;

namespace CADImport
{
    /// <summary>
    /// Representation of the image Entity in the application.
    /// </summary>
    public class ObjImageEnt : ObjEntity
    {
        /// <summary>
        /// Gets a width of the CADImageEnt.
        /// </summary>
        [System.ComponentModel.Description("Gets a width of the CADImageEnt.")]
        public double Width
        {
            // Reads 0 when the wrapped object is not a CADImageEnt.
            get { if (this.cadEntity is CADImageEnt) return (this.cadEntity as CADImageEnt).Width; return 0; }
            set
            {
                // Only positive widths are applied; zero or negative values are dropped.
                if (this.cadEntity is CADImageEnt && value > 0)
                    (this.cadEntity as CADImageEnt).Width = value;
            }
        }

        /// <summary>
        /// Gets a height of the CADImageEnt.
        /// </summary>
        [System.ComponentModel.Description("Gets a height of the CADImageEnt.")]
        public double Height
        {
            get { if (this.cadEntity is CADImageEnt) return (this.cadEntity as CADImageEnt).Height; return 0; }
            set
            {
                // Only positive heights are applied; zero or negative values are dropped.
                if (this.cadEntity is CADImageEnt && value > 0)
                    (this.cadEntity as CADImageEnt).Height = value;
            }
        }

        internal ObjImageEnt(CADImageEnt entitie)
        {
            cadEntity = entitie;
        }
    }
}
