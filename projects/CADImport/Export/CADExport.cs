using System;
using System.IO;

namespace CADImport.Export
{
	/// <summary>
	/// Base of the exporters that write a whole CADImage to another format (CADtoDXF,
	/// ExportSimple&lt;U&gt; and its subclasses). A subclass writes the file in SaveToStream;
	/// SaveToFile only opens the file around that call.
	/// </summary>
	public abstract class CADExport : IDisposable
	{
		/// <summary>
		/// The image being exported. The export only reads it and does not own it, so Dispose
		/// drops the reference without disposing the image.
		/// </summary>
		protected internal CADImage cadImage;

		/// <summary>
		/// Creates an exporter for the given image; the image may be null.
		/// </summary>
		/// <param name="img">An instance of the CADImage class to be exported</param>
		public CADExport(CADImage img)
		{
			cadImage = img;
		}

		// The name the DirectCADtoDXF writer uses for the image above.
		internal CADImage agz
		{
			get { return cadImage; }
		}

		/// <summary>
		/// Writes the exported image to the stream.
		/// </summary>
		/// <param name="stream">A stream where the exported file is written</param>
		public abstract void SaveToStream(Stream stream);

		/// <summary>
		/// Creates (or overwrites) the file and writes the exported image to it.
		/// </summary>
		/// <param name="fileName">Name of the file to be created</param>
		public virtual void SaveToFile(string fileName)
		{
			FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write);
			try
			{
				SaveToStream(stream);
				// The presenters of ExportSimple close the stream when the export ends.
				if (stream.CanWrite)
				{
					stream.Flush();
				}
			}
			finally
			{
				stream.Close();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool dispose)
		{
			cadImage = null;
		}
	}
}
