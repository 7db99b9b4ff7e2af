using System;
using CADImport;
using CadImport.Core;
using CADImport.Sorting;

namespace CADImport.DwgInternal
{
	/// <summary>
	/// Hatch entity with its hatch, its outer boundary polygon and the reader used.
	/// </summary>
	[Serializable()]
	internal class DwgHatchObject : DwgEntity
	{
		/// <summary>
		///  Объект штриховки.
		/// </summary>
		private CADHatch hatch;
		/// <summary>
		/// полигон внешнего контура
		/// </summary>
		private CADCurvePolygon extBoundPolygon;
		private DwgReader dwgFile;
		private int chunkSizeInBits;
	}
}
