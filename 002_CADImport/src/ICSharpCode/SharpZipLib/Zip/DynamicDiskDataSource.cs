using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// A data source that sources data from the file system.
	/// </summary>
	public class DynamicDiskDataSource : IDynamicDataSource
	{
		/// <summary>
		/// Get a source stream for a <see cref="ZipEntry"/>.
		/// </summary>
		/// <param name="entry">The <see cref="ZipEntry"/> to get a source for.</param>
		/// <param name="name">The name to use for the source.</param>
		/// <returns>Returns a usable <see cref="Stream"/> or null if no source is available for the entry.</returns>
		public Stream GetSource(ZipEntry entry, string name)
		{
			Stream result = null;
			// A null name gives a null stream rather than an exception. The entry argument is
			// never used here.
			if ( name != null ) {
				result = File.Open(name, FileMode.Open, FileAccess.Read, FileShare.Read);
			}

			return result;
		}
	}
}
