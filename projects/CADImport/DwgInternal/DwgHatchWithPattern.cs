using System;
using CADImport;
using CadImport.Core;
using CADImport.Sorting;

namespace CADImport.DwgInternal
{
	/// <summary>
	/// Класс графического объекта Штриховка
	/// </summary>
	[Serializable()]
	internal class DwgHatchWithPattern : DwgEntity
	{
		/// <summary>
		/// Hatch fields: fill and associativity flags, loop count, pattern data and outer boundary.
		/// </summary>
		private long height;
		private long locganchor;
		/// <summary>
		/// Solid fill flag
		/// </summary>
		private int solid_flag;
		/// <summary>
		/// Associativity flag
		/// </summary>
		private int asoc_flag;
		/// <summary>
		/// количество определений контуров
		/// </summary>
		private int num_loups;
		private int hatchstyle_index;
		/// <summary>
		/// Штриховка.
		/// </summary>
		private CADHatch hatch;
		/// <summary>
		/// Кривая полигона внешнего контура.
		/// </summary>
		private CADCurvePolygon extBoundPolygon;
		private HatchPatternData hatchPatternData;
		/// <summary>
		/// Признак связности.
		/// </summary>
		private bool flAssociativity;
		/// <summary>
		/// Gradient fill flag, alongside the associativity flag.
		/// </summary>
		private bool flGradation;
		private DwgReader dwgFile;
	}
}
