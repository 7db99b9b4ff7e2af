using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Provides a static <see cref="IDataSource">data source</see> based on a file name.
	/// </summary>
	public class StaticDiskDataSource : IStaticDataSource
	{
		#region Constructors

		/// <summary>
		/// Initialise a new instance of <see cref="StaticDiskDataSource"/>.
		/// </summary>
		/// <param name="fileName">The name of the file to obtain data from.</param>
		public StaticDiskDataSource(string fileName)
		{
			fileName_ = fileName;
		}
		#endregion

		/// <summary>
		/// Get a <see cref="Stream"/> providing data.
		/// </summary>
		/// <returns>Returns a <see cref="Stream"/> provising data.</returns>
		public Stream GetSource()
		{
			// Each call opens a new read-only stream that the caller must close. FileShare.Read
			// lets other readers open the same file while it is open.
			return File.Open(fileName_, FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		#region Instance Fields
		string fileName_;
		#endregion
	}
}
