using System;

namespace CADImport
{
    /// <summary>
    /// Provides internal usage structure.
    /// </summary>
    [Serializable]
    struct ParagraphParams : IDisposable
    {
        /// <summary>
        /// Internal usage field.
        /// </summary>
        public Boolean isFirstLine;
        /// <summary>
        /// Internal usage field.
        /// </summary>
        public Boolean isFirstText;
        /// <summary>
        /// Internal usage field.
        /// </summary>
        public double LeftMargin;
        /// <summary>
        /// Internal usage field.
        /// </summary>
        public double RightMargin;
        /// <summary>
        /// Internal usage field.
        /// </summary>
        public Int32 Alignment;
        /// <summary>
        /// Internal usage field.
        /// </summary>
        public float[] tabs;
        /// <summary>
        /// Internal usage field.
        /// </summary>
        public int tabsCount;
        /// <summary>
        /// Method to init the inner fields of the structure.
        /// </summary>
        public void InitializeTabs()
        {
            // Allocates 16 tab stops; tabsCount tracks how many of them are in use.
            tabs = new float[16];
        }

        #region IDisposable Members
        /// <summary>
        /// Finilize method for the structure.
        /// </summary>
        public void Dispose()
        {
            // Because this is a struct, Dispose clears only the copy it is called on.
            tabs = null;
        }
        #endregion
    }
}
