using System;
using System.Drawing;

namespace CADImport.Export
{
	/// <summary>
	/// Каждый CADImport экспорт обьект имеет ExportSettings этот класс
	/// содержит основные свойства экспорта 
	/// </summary>
	public class ExportSettings : CADPresenterSettings, IAssign<ExportSettings>
	{
		/// <summary>
		/// множитель к размерам изображения в диапазоне от 0 до 1.   
		/// </summary> 
		protected double xScaleFactor;
		/// <summary>
		/// Высота изображения в пикселах
		/// </summary>
		protected int   xSizeValue; 
		/// <summary>
		///  Прямоугольник чертежа,
		///  первоначальная рамка рисунка
		/// </summary>
		protected DRect extentsRect = DRect.BadRect;
 
		/// <summary>
		/// Прямоугольник в который помещается изображение
		/// фактический размер рисунка
		/// </summary>
		protected DRect imageRect = DRect.BadRect;

		/// <summary>
		/// Параметра отвечающий насколько будет экспортировано:
		/// 
		/// LayoutsExportOption.All - все
		/// CADImport.Export.LayoutsExportOption.ModelSpace - только ModelSpace
		/// CADImport.Export.LayoutsExportOption.IncludePaperSpaces - ModelSpace и PaperSpaces
		/// CADImport.Export.LayoutsExportOption.ActiveLayoutOnly - Только активный Layout
		/// </summary>
		protected LayoutsExportOption exportLayouts=LayoutsExportOption.All;

		/// <summary>
		/// Конструктор устанавливает стандартные значения полей
		/// </summary>
		public ExportSettings()
		{
			// базовые константы экспорта
			xScaleFactor = 1; xSizeValue = 0; // аспект и високта	изображения ( если высота  xSizeValue =0 используется только XScale)
		}


		/// <summary>
		/// первоначальная рамка рисунка
		/// </summary>
		internal DRect Extents
		{
			get  { return extentsRect;}
			set  { extentsRect=value; }
		}

		/// <summary>
		/// Определяет сколько будет экспортировано 
		/// LayoutsExportOption.All - все
		/// CADImport.Export.LayoutsExportOption.ModelSpace - только ModelSpace
		/// CADImport.Export.LayoutsExportOption.IncludePaperSpaces - ModelSpace и PaperSpaces
		/// CADImport.Export.LayoutsExportOption.ActiveLayoutOnly - Только активный Layout
		/// </summary>                                              
		public LayoutsExportOption LayoutsExportMode
		{
			get{return exportLayouts;} set{exportLayouts=value;}
		}

		/// <summary>
		/// Возвращает прямоугольник экспорта, вычисленный по первоначальной
		/// рамке рисунка с учетом XSize и XScale.
		/// </summary>
		/// <returns>Результат</returns>
		public virtual DRect GetExportRect()
		{
			// промежуточные
			DRect rt = extentsRect; 
			// The longer side of the extents is scaled to XSize, or the scale stays 1 when XSize
			// is 0, then it is multiplied by XScale; the result starts at the origin. Extents of
			// 200 × 100 with XSize 800 and XScale 0.5 give s = 4 × 0.5 = 2 and a 400 × 200
			// rectangle.
			double lx; 
			double ly;


			DRect exp=default(DRect);
			exp.TopLeft = DPoint.Empty;

			// размеры прямоугольника модели
			lx = rt.right - rt.left;       
			// Height is taken as an absolute value because top and bottom may be in either order;
			// width is not.
			ly = Math.Abs(rt.top - rt.bottom);

			// максимальный по размерам
			double max;
			if (lx<ly) max=ly; else max=lx;			
			// Zero-size extents with XSize above 0 make s infinite, and both sides become NaN,
			// since 0 × infinity is NaN.
			double s;
			// Масштабный коэффициент
			if (xSizeValue > 0 ) s = (double)xSizeValue/max; else s=1;

			// учитывает множитель xScaleFactor
			s *=xScaleFactor;

			// корректировка координат экспорта c  учетом масштаба xScaleFactor.
			exp.right = s * lx; 
			exp.bottom = s * ly;

			return exp;
		}

		/// <summary>
		/// Получить фактический размер  рамки рисунка
		/// </summary>
		public virtual DRect ImageRectangle
		{ 
			// While imageRect is BadRect, the rectangle is recomputed from the current settings on
			// every read, so set XSize and XScale first.
			get {if (imageRect==DRect.BadRect) return this.GetExportRect();else return imageRect;} 
			set {}
		}

		/// <summary>
		/// множитель к размерам изображения в диапазоне от 0 до 1.
		/// 
		/// всегда вызываем перед Image Rectangle 
		/// </summary>
		public double XScale
		{
			get{return xScaleFactor;} set{xScaleFactor=value;}
		}
		/// <summary>
		/// Высота изображения в пикселах
		/// 
		/// всегда вызываем перед Image Rectangle 
		/// </summary>	
		public int XSize
		{
			// XSize is the target length of the longer side, in the same units as the export
			// rectangle.
			get{return xSizeValue;} set{xSizeValue=value;}
		}

		public void Assign(ExportSettings  entity)
		{
			base.Assign(entity);
			this.xSizeValue = entity.XSize;
			this.xScaleFactor = entity.XScale;
			this.exportLayouts = entity.LayoutsExportMode;
			this.extentsRect = entity.Extents;
		}
	}
}
