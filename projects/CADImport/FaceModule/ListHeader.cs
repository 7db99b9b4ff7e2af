namespace CADImport.FaceModule
{
    /// <summary>
    /// A column of the list control: the caption shown in the header row, a key naming the
    /// column and its width in pixels (0 until the list sizes its columns with SetAutoSize).
    /// </summary>
    public class ListHeader
    {
        private string caption;
        private string key;
        private int width;

        public ListHeader(string caption, string key, int width)
        {
            this.Caption = caption;
            this.Key = key;
            this.Width = width;
        }

        public string Caption
        {
            get { return caption; }
            set { caption = (value == null) ? string.Empty : value; }
        }

        public string Key
        {
            get { return key; }
            set { key = (value == null) ? string.Empty : value; }
        }

        public int Width
        {
            get { return width; }
            set { width = (value < 0) ? 0 : value; }
        }
    }
}
