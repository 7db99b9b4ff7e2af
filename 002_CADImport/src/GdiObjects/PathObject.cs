using GdiObjects;
using System.Collections;
using CADImport.Export.MetaExport;

namespace GdiObjects
{
	/// <summary>
	/// Holds one recorded drawing object together with its attributes and raw bytes.
	/// </summary>
	internal class PathObject
	{
		public ObjTypeRecord TypeRecord;
		public ArrayList Attribs = new System.Collections.ArrayList();
		/// <summary>
		/// Starts at -1 until a name handle is assigned.
		/// </summary>
		public int NameHandle = -1;
		public byte[] Data;
	}
}
