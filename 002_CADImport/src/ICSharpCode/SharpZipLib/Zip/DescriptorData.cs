namespace ICSharpCode.SharpZipLib.Zip
{
    /// <summary>
    /// Holds the sizes and the Crc of a block of data.
    /// </summary>
    public class DescriptorData
    {
        /// <summary>
        /// Get /set the size of data in bytes.
        /// </summary>
        public long Size
        {
            get { return size; }
            set { size = value; }
        }

        /// <summary>
        /// Get /set the compressed size of data.
        /// </summary>
        public long CompressedSize
        {
            get { return compressedSize; }
            set { compressedSize = value; }
        }

        /// <summary>
        /// Get / set the Crc of data.
        /// </summary>
        public long Crc
        {
            get { return crc ; }
            // The CRC is kept to its low 32 bits, so a negative int widened to long becomes its
            // unsigned value.
            set { crc = (value & 0xffffffffL); }
        }

        #region Instance Fields
        private long size;
        private long compressedSize;
        private long crc;
        #endregion
    }
}
