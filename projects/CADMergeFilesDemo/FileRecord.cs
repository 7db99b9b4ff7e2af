using CADImport;

namespace CADImportNetDemos.CADMergeFilesDemo
{
	/// <summary>
	/// Summary description for FileRecord.
	/// </summary>
	public class FileRecord
	{
		/// <summary>
		/// A plain holder for the settings captured when the file was added. Values are stored as
		/// given, with no checks.
		/// </summary>
		private string naziv;
		private DPoint pos;
		/// <summary>
		/// The scale is a factor, where 1.0 means 100%.
		/// </summary>
		private DPoint sc;
		private float rot;
		public string FileName
		{
			get
			{
				return naziv;
			}
			set
			{
				naziv = value;
			}
		}
		public DPoint Position
		{
			get
			{
				return pos;
			}
			set
			{
				pos = value;
			}
		}
		public DPoint Scale
		{
			get
			{
				return sc;
			}
			set
			{
				sc = value;
			}
		}
		public float Rotation
		{
			get
			{
				return rot;
			}
			set
			{
				rot = value;
			}
		}

		public FileRecord( string fileName, 
			DPoint position,
			DPoint scale,
			float rotation  )
		{
			FileName = fileName;
			Position = position;
			Scale = scale;
			Rotation = rotation;
		}
	}
}
