using System;

using CADImport;

namespace CADImport.DwgInternal
{
	/// <summary>
	/// базовый объект dwg
	/// </summary>
	[Serializable()]
	internal partial class DwgObject
	{
		/// <summary>
		/// ссылка на соответствующий cadimport объект
		/// </summary>
		private CADEntity ent;

		/// <summary>
		/// The cadimport object this dwg object is read into.
		/// </summary>
		internal CADEntity Entity
		{
			get { return ent; }
			set { ent = value; }
		}

		/// <summary>
		/// Handle and position data for one object read from the drawing file.
		/// </summary>
		internal ulong Handle;
		private int sizeInBits;
		private ulong handleOwnerBlock;
		private ulong handleBlockTable;
		public CADCollection<ulong> Handles;
		protected int flags;
		private DWGVersion version;
		private long r_start;
		private long r_end;
		internal long StartPosition;
		internal long SizeInBits;
		internal long HandlePosition;
		internal long ExtendedDataPosition;

	}
}
