using System;

namespace CADImport
{
    /// <summary>
    /// Information about a single element for complex type of CAD-files.
    /// </summary>
    [System.Serializable]
    public class LTypeElementStruct : System.IDisposable, System.ICloneable
    {
        #region Fields
        /// <summary>
        /// Style of the element.
        /// </summary>
        public CADStyle Style;

        /// <summary>
        /// Style identifier.
        /// </summary>
        public ulong StyleHandle;

        /// <summary>
        /// Type of the element.
        /// </summary>
        /// <value>
        /// Bit flags:
        /// 0 - pure line
        /// 1 - fixed rotation
        /// 2 - text
        /// 4 - shape
        /// </value>
        public byte ComplexType;

        /// <summary>
        /// The length of segment/gap drawn with the compound line type element.
        /// </summary>
        public double Dash;

        /// <summary>
        /// Scale of the element of compound line type.
        /// </summary>
        public double Scale;

        /// <summary>
        /// Rotation of the element of compound line type.
        /// </summary>
        public double Rotation;

        /// <summary>
        /// Offset of element of compound line type along X-axis.
        /// </summary>
        public double XOffset;

        /// <summary>
        /// Offset of element of compound line type along Y-axis
        /// </summary>
        public double YOffset;

        /// <summary>
        /// The text of the complex line element.
        /// </summary>
        public string Text;

        /// <summary>
        /// Number of the element (if it represents a 'shape').
        /// </summary>
        internal ushort ShapeNumber;
        #endregion


        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="scale">Scale of the line.</param>
        public LTypeElementStruct(double scale)
        {
            ComplexType = 0;
            Dash = 0;
            // Non-positive scales fall back to 1.
            Scale = 1;
            if (scale > 0)
                Scale = scale;
            Rotation = 0;
            XOffset = 0;
            YOffset = 0;
            Text = string.Empty;
            ShapeNumber = 0;
            Style = null;
        }

        #region ICloneable Members

        /// <summary>
        /// Implements ICloneable interface.
        /// </summary>
        /// <returns>created clone</returns>
        public object Clone()
        {
            // The style reference is shared with the clone, not copied.
            LTypeElementStruct result = new LTypeElementStruct(1);
            result.ComplexType = this.ComplexType;
            result.Dash = this.Dash;
            result.Scale = this.Scale;
            result.Rotation = this.Rotation;
            result.XOffset = this.XOffset;
            result.YOffset = this.YOffset;
            result.Text = this.Text;
            result.ShapeNumber = this.ShapeNumber;
            result.Style = this.Style;
            return result;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases the reference to the style.
        /// </summary>
        public void Dispose()
        {
            Style = null;
        }

        #endregion

    }


}
