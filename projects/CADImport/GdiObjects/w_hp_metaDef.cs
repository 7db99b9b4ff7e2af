using System;
using System.Drawing;
using System.Resources;
using CADImport.HPGL2;
namespace GdiObjects
	{
	/// <summary>
	/// Summary description for at_et_fontDef.
	/// </summary>
	internal class GdiObject
	{
		private	long loref;
		/// <summary>
		/// The handle the metafile created the object under; objects are looked up by it.
		/// </summary>
		public long Id
		{
			get{return loref;}
			set{loref=value;}
		}
		/// <summary>
		/// Each subclass overrides this so callers can tell the record kind without type tests.
		/// </summary>
		public virtual CADImport.Export.MetaExport.GDITypeObject Type
		{
			get{return CADImport.Export.MetaExport.GDITypeObject.Object;}
		}
		public GdiObject()
		{
		}

	}
	/// <summary>
	/// ETF_LogRec - ETF logic record
	/// </summary>
	internal class GdiFont : GdiObject
	{
		public override CADImport.Export.MetaExport.GDITypeObject Type
		{
			get{return CADImport.Export.MetaExport.GDITypeObject.Font;}
		}
		public	string FontName;
		public	float	FontSize;
		public int	FontStyle;
		public	int	Rotation;
		public	bool	Underline;
		public  bool	Strikeout;
		public bool	Italic;
		public	int Weight;
		public GdiFont(string name, float size, int style)
		{
			FontName = name;
			FontSize = size;
			FontStyle = style;
		}

		public  GdiFont()
		{
			// 0x190 is 400, the normal font weight in GDI.
			Weight		= 0x190;
			FontName	= "Txt.shx";
		}
	}

	/// <summary>
	/// Summary description for at_et_meta.
	/// </summary>
	internal class GdiBrush : GdiObject
	{
		public override CADImport.Export.MetaExport.GDITypeObject Type
		{
			get{return CADImport.Export.MetaExport.GDITypeObject.Brush;}
		}
		internal int ColorIndex;
		internal int PatternStyle;
		internal int HatchIndex;
		public GdiBrush()
		{
		}
	}
	internal class GdiPen : GdiObject
	{
		public override CADImport.Export.MetaExport.GDITypeObject Type
		{
			get{return CADImport.Export.MetaExport.GDITypeObject.Pen;}
		}
		internal int	PenColorIndex;
		internal int	LineStyle;
		public GdiPen()
		{
		}

		/// <summary>
		/// Pens are one unit wide unless set otherwise.
		/// </summary>
		internal float	PenWidth=1;
	}
	/// <summary>
	/// Summary description for objfunc.
	/// </summary>
	internal class GdiRegion : GdiObject
	{
		public override CADImport.Export.MetaExport.GDITypeObject Type
		{
			get{return CADImport.Export.MetaExport.GDITypeObject.Region;}
		}
		public GdiRegion()
		{
		}
	}

}
