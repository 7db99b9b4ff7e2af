using System;

namespace CADImport
{
    /// <summary>
    /// Representation of the layer in the application.
    /// </summary>
    public class ObjLayer : ObjEntity
    {
        /// <summary>
        /// A layer has no position, so the bounds below always read 0 and ignore writes.
        /// </summary>
        internal ObjLayer(CADLayer entitie)
        {
            cadEntity = entitie;
        }
        /// <summary>
        /// Absent.
        /// </summary>
        /// <value>0</value>
        [System.ComponentModel.Browsable(false)]
        public override double Left
        {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// Absent.
        /// </summary>
        /// <value>0</value>
        [System.ComponentModel.Browsable(false)]
        public override double Right
        {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// Absent.
        /// </summary>
        /// <value>0</value>
        [System.ComponentModel.Browsable(false)]
        public override double Top
        {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// Absent.
        /// </summary>
        /// <value>0</value>
        [System.ComponentModel.Browsable(false)]
        public override double Bottom
        {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// Absent.
        /// </summary>
        /// <value>Empty</value>
        [System.ComponentModel.Browsable(false)]
        public override String Layer
        {
            // A layer does not belong to a layer, so this reads empty and ignores writes.
            get { return String.Empty; }
            set { }
        }
    }
}
