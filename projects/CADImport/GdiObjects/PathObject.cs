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
		/// <summary>
		/// Kind of the subpath: line, Bezier or their closed forms.
		/// </summary>
		public ObjTypeRecord Kind;
		/// <summary>
		/// The points (PointF).
		/// </summary>
		public ArrayList Points = new System.Collections.ArrayList();
		/// <summary>
		/// Index of the subpath a closing segment returns to; starts at -1 until one is assigned.
		/// </summary>
		public int CloseToIndex = -1;
		/// <summary>
		/// One point type byte per point.
		/// </summary>
		public byte[] PointTypes;
	}
}
