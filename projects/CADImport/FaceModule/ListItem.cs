namespace CADImport.FaceModule
{
    using System.Drawing;

    /// <summary>
    /// One cell of the list control: a text, an image from the list's image list, or a
    /// rectangle filled with BackColor. The layer lists fill each row with four cells (name,
    /// visible, freeze, colour).
    /// </summary>
    public class ListItem
    {
        private string text = string.Empty;
        private int imageIndex = -1;
        private bool drawColorRect;
        private Color backColor = Color.Empty;

        /// <summary>
        /// The text shown in the cell; empty when the cell shows an image or a colour.
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = (value == null) ? string.Empty : value; }
        }

        /// <summary>
        /// Index of the image shown in the cell; -1 shows none.
        /// </summary>
        public int ImageIndex
        {
            get { return imageIndex; }
            set { imageIndex = value; }
        }

        /// <summary>
        /// When set, the cell is drawn as a rectangle filled with BackColor.
        /// </summary>
        public bool DrawColorRect
        {
            get { return drawColorRect; }
            set { drawColorRect = value; }
        }

        /// <summary>
        /// The colour of the cell's rectangle; Color.Empty leaves the list's own background.
        /// </summary>
        public Color BackColor
        {
            get { return backColor; }
            set { backColor = value; }
        }
    }
}
