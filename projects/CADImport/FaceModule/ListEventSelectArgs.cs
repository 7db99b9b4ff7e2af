namespace CADImport.FaceModule
{
    using System;

    /// <summary>
    /// Tells the handlers of a list selection which cell was picked: ItemIndex counts the cells
    /// row by row, so with 4 columns cell 9 is row 2, column 1.
    /// </summary>
    public class ListEventSelectArgs : EventArgs
    {
        private readonly int itemIndex;

        public ListEventSelectArgs(int itemIndex)
        {
            this.itemIndex = itemIndex;
        }

        /// <summary>
        /// Index of the picked cell in the list's items.
        /// </summary>
        public int ItemIndex
        {
            get { return itemIndex; }
        }
    }
}
