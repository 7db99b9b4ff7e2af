using System;
using System.Windows.Forms;

namespace CADImport.CADImportForms {
    /// <summary>
    /// Pattern in editor
    /// </summary>
    public class Pattern : Label {
        /// <summary>
        /// Fixed at construction; Index has no setter, so a tile keeps the same number for its
        /// lifetime.
        /// </summary>
        private int index;
        /// <summary>
        /// Constructor
        /// </summary>
        public Pattern(int ind) {
            index = ind;
        }
        /// <summary>
        /// Index of pattern
        /// </summary>
        public int Index {
            get { return index; }
        }
    }
}
