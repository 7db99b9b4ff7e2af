using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Base archive storage class.
	/// </summary>
	public abstract class BaseArchiveStorage : IArchiveStorage
	{
	    #region Constructors
		/// <summary>
		/// Initialise a new instance of <see cref="BaseArchiveStorage"/>
		/// </summary>
        /// <param name="updateMode">The <see cref="FileUpdateMode">update mode</see> to use.</param>
		protected BaseArchiveStorage(FileUpdateMode updateMode)
		{
            // The mode is fixed when the object is built. UpdateMode has no setter, so derived
            // classes cannot change it afterwards.
            updateMode_ = updateMode;
		}
		#endregion

        #region Properties
        /// <summary>
        /// Get the <see cref="FileUpdateMode">update mode</see> applicable.
        /// </summary>
        public FileUpdateMode UpdateMode
        {
            get { return updateMode_; }
        }
		#endregion

        #region IArchiveStorage Members

        /// <summary>
        /// When implemented in a derived class gets or creates a temporary <see cref="Stream"/>
        /// to be used for creating a new zip file.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// This stream is always released/closed.
        /// This is required to prevent file sharing issues when using a file archive.
        /// </remarks>
        public abstract Stream GetTemporaryOutput();

        /// <summary>
        /// When implemented in a derived class this is called to convert a temporary
        /// <see cref="Stream"/> to the final stream required for output.
        /// </summary>
        /// <returns></returns>
        public abstract Stream ConvertTemporaryToFinal();

        /// <summary>
        /// When implemented in a derived class gets a temporary <see cref="Stream"/> that is
        /// a copy of the given one.
        /// </summary>
        /// <param name="stream">The <see cref="Stream"/> to copy.</param>
        /// <returns></returns>
        public abstract Stream MakeTemporaryCopy(Stream stream);

        /// <summary>
        /// When implemented in a derived class opens a temporary <see cref="Stream"/>
        /// that is the same as the one passed if possible.
        /// </summary>
        /// <param name="stream">The <see cref="Stream"/> to open as a base for this <see cref="IArchiveStorage"/>.</param>
        /// <returns>Returns an open <see cref="Stream"/>.</returns>
        /// <remarks>If the stream passed can't be written to a temporary output is provided instead.</remarks>
        public abstract Stream OpenForDirectUpdate(Stream stream);

        /// <summary>
        /// When implemented in a derived class disposes of this object.
        /// </summary>
        public abstract void Dispose();

        #endregion

        #region Instance Fields
        /// <summary>
        /// Set only by the constructor and only read through UpdateMode.
        /// </summary>
        FileUpdateMode updateMode_;
		#endregion
	}
}
