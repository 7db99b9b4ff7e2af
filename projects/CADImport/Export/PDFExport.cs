using System;
using System.Drawing;
using CADImport.Export;

namespace CADImport.Export 
{
	#region public struct PDFMargins declaration
	/// <summary>
	/// Summary description for PDFMargins.
	/// <H3>public struct PDFMargins </H3>
	/// <H5>
	/// double <a <A href="doc_1.htm#PDFMargins_left"><b>Left</A>;</b><br>
	/// double <a <A href="doc_1.htm#PDFMargins_top"><b>Top;</A></b> <br>
	/// double <a <A href="doc_1.htm#PDFMargins_right"><b>Right;</A></b><br>
	/// double <a <A href="doc_1.htm#PDFMargins_bottom"><b>Bottom;</A></b><br>
	/// bool <a <A href="doc_1.htm#PDFMargins_enabled"><b>Enabled;</A></b><br>
	/// double <a <A href="doc_1.htm#PDFMargins_Width"><b>Width</A><n></b> {get;}<br>
	/// double <a <A href="doc_1.htm#PDFMargins_height"><b>Height;</A></b> {get;}<br>
	/// <br>
	/// PDFMargins(double left,double top,double right,double bottom,bool enabled);<br>
	/// </H5>
	/// 
	/// <h5>%<B><a name="PDFMargins_left">Left</a></B> gets/sets left margin of the page. </h5>
	/// <h5>%<B><a name="PDFMargins_top">Top</a></B> gets/sets top margin of the page.</h5> 
	/// <h5>%<B><a name="PDFMargins_right">Right</a></B> gets/sets right margin of the page.</h5> 
	/// <h5>%<B><a name="PDFMargins_bottom">Bottom</a></B> gets/sets bottom margin of the page.</h5> 
	/// <h5>%<B><a name="PDFMargins_Width">Width</a></B> {get;} returns sum of left and right
	///  margins of the page.</h5>
	/// <h5>%<B><a name="PDFMargins_height">Height</a></B> {get;} returns sum of top and bottom
	///  margins of the page.</h5>
	/// <h5>%<B><a name="PDFMargins_enabled">Enabled</a></B> gets(sets) whether margins are 
	/// enabled when rendering.</h5>
	/// 
	/// <h6>%<B><a name="PDFMargins_PDFMargins">PDFMargins</a></B></h6>
	/// <H5>
	/// public PDFMargins(double left,double top,double right,<br>
	///		double bottom,bool enabled);
	/// </H5>
	/// <h5>
	/// Initialises structure instance by specifying margins of the document page.
	/// </h5>
	/// <h5>left</h5>
	/// <h6>
	/// sets left margin of the page.
	/// </h6>
	/// <h5>top</h5>
	/// <h6>
	/// sets top margin of the page. 
	/// </h6>
	/// <h5>right</h5>
	/// <h6>
	///  sets right margin of the page.
	/// </h6>
	/// <h5>bottom</h5>
	/// <h6>
	/// sets bottom margin of the page.
	/// </h6>
	/// <h5>enabled</h5>
	/// <h6>
	/// specifies if margins are enabled when rendering.
	/// </h6>
	/// </summary>
	public struct PDFMargins
	{
		public double Left;
		public double Top;
		public double Right;
		public double Bottom;
		public bool Enabled;

		public PDFMargins (double left,double top,double right,double bottom,bool enabled)
		{
			Left   = left  ;
			Top    = top   ;       
			Right  = right ;      
			Bottom = bottom;   
			
			Enabled= enabled;	
		}
		/// <summary>
		/// Sum of left and right margins, not a page width; subtract it from the page width to get
		/// the usable width.
		/// </summary>
		public double Width
		{
			get 
			{
				return Right+Left;
			}
		}
		public double Height
		{
			get 
			{
				return Bottom+Top;
			}
		}

	}
	#endregion
		/// <summary>
	/// Summary description for PDFExportSettings.
	/// </summary> 
	public class PDFExportSettings : ExportSettings 
	{
		public const double MMPerInch = 25.4;
		/// <summary>
		/// One PDF unit is 1/72 inch, so 25.4/72 mm.
		/// </summary>
		public const double MMPerPDFUnit = 0.35277777777777775;

		protected PDFPrecision precisionMode;
		
		/// <summary>
		/// A4 in millimetres.
		/// </summary>
		protected CAD2DPoint defaultPageSize = new CAD2DPoint(210,297);
		
		protected CAD2DPoint pageSize;
		protected double qualityFactor;
		protected PDFMargins marginSettings;
		protected DRect clipRect;
		protected System.Drawing.PointF shiftOffset;
		protected bool isCentered;
		private bool pdfClearIndependently;
		/// <summary>
		/// The scale of application of Shift and Centered properties.
		/// </summary>
		protected double pageScale;
		public double PageWidth
		{
			get
			{
				return pageSize.X;
			}
			set
			{
				// Negative sizes are stored as positive.
				pageSize.X = Math.Abs(value);
			}
		}
		public double PageHeight
		{
			get
			{
				return pageSize.Y;
			}
			set
			{
				pageSize.Y = Math.Abs(value);
			}
		}
		public PDFPrecision Precision
		{
			get
			{
				return precisionMode;
			}
			set
			{
				precisionMode = value;
			}
		}
		/// <summary>
		/// The smaller value - the better quality.
		/// </summary>
		public double Quality
		{
			get
			{
				return qualityFactor;
			}
			set
			{ 
				// Stored positive; zero would make MmToPdfUnits divide by zero.
				qualityFactor = Math.Abs(value);
			}
		}
		public PDFMargins Margins
		{
			get
			{
				return marginSettings;
			}
			set
			{
				marginSettings = value;
			}
		}
		public System.Drawing.PointF Shift
		{
			get
			{
				return shiftOffset;
			}
			set
			{
				shiftOffset = value;
			}
		}
		public bool Centered
		{
			get
			{
				return isCentered;
			}
			set
			{
				isCentered = value;
			}
		}

		public bool ClearStreamByDisposeOnly
		{
			get
			{
				return pdfClearIndependently;
			}
			set
			{
				pdfClearIndependently = value;
			}
		}
		public DRect ClipRectangle
		{
			get
			{
				return clipRect;
			}
			set
			{
				clipRect = value;
			}
		}
		#region Constructor
		public PDFExportSettings() : base() 
		{
			pageSize = defaultPageSize;
			marginSettings = new PDFMargins(5,5,5,5,true);	//millimeters
			precisionMode = PDFPrecision.Half;
			clipRect = new DRect();
			qualityFactor = 0.05;
			isCentered = true;
			pdfClearIndependently = false;
			XSize = 8192;
		}
		#endregion
		/// <summary>
		/// Converts millimeters to PDF units with the quality applied.
		/// </summary>
		/// <param name="val">Value in millimeters.</param>
		/// <returns>Value in PDF units.</returns>
		protected double MmToPdfUnits(double val)
		{
			// E.g. 10 mm with quality 0.05 gives 10/0.05/0.3528, about 567 units.
			return val / qualityFactor / MMPerPDFUnit;
		}
		protected double ScaleToPage(double val)
		{
			return val * pageScale;
		}
		/// <summary>
		/// Get GO scale to render in visual size = specified boundaries.
		/// </summary>
		/// <param name="xx">
		/// Size in PDFUnits
		/// </param>
		/// <param name="bnd">
		/// ClipRectangle.Height or Width
		/// </param>
		protected double ComputeScale(double xx, double bnd)
		{
			// Stores the rounded size in XSize as a side effect; a non-positive size falls back to
			// scale 1.
			this.XSize = (int)Math.Round(xx / Quality);
			if (XSize <= 0)
			{
				return 1.0;
			}
			return (double)this.XSize / bnd * XScale;
		}
		/// <summary>
		/// compiles common rectangle into PDF page.
		/// </summary>
		/// <param name="scale"></param>
		protected DRect BuildPageRect(double scale)
		{//we need only top-left point to specify page-margins
			return new DRect(0.0, 0.0, 0,ExtentsRect.Width * scale,ExtentsRect.Height * scale, 0.0);
		}
		/// <summary>
		/// Function for getting rectangle for PDF rectangle in system 
		/// of metafile in PDF units.
		/// </summary>
		/// <param name="rect">Boundaries metafile.</param>
		/// <returns>Size rect.</returns>
		public System.Drawing.RectangleF GetClipRect(DRect rect)
		{
			// Offsets the clip rectangle from the extents origin into page space; uses pageScale,
			// so GetExportRect must run first.
			return new RectangleF(
				(float) (rect.left + ScaleToPage(ClipRectangle.left - ExtentsRect.left)),
				(float) (rect.top + ScaleToPage(ClipRectangle.bottom - ExtentsRect.bottom)),	
				(float) (ScaleToPage(ClipRectangle.Width)),		
				(float) (ScaleToPage(ClipRectangle.Height)));
		}

		public System.Drawing.RectangleF GetMarginRect()
		{
			return new RectangleF(
				(float)MmToPdfUnits(Margins.Left),
				(float)MmToPdfUnits(Margins.Bottom),
				(float)MmToPdfUnits(PageWidth - Margins.Width),
				(float)MmToPdfUnits(PageHeight - Margins.Height));
		}

		public bool HasClipRect()
		{
			// Both the bad and the empty rectangle mean no clipping.
			return ClipRectangle != DRect.BadRect && ClipRectangle != DRect.Empty;
		}

		protected void CenterRectOnPage(DPoint origin, double scale,ref DRect metarect)
		{
			double w = metarect.right - metarect.left;
			double h = metarect.bottom - metarect.top;
			double l =MmToPdfUnits(PageWidth)/2;
			double t =MmToPdfUnits(PageHeight)/2;
			
			// Places the given origin at the page centre; width and height of the rectangle are
			// kept.
			metarect.left = l - origin.X * scale;
			metarect.top  = t- origin.Y * scale;
			metarect.right = metarect.left + w;
			metarect.bottom = metarect.top + h;
		}
		/// <summary>
		/// Returns the rectangle which encloses all of entities.
		/// </summary>
		public override DRect GetExportRect()
		{
		
			double shiftscale = XScale;
			// XScale is divided for the scale computation and restored afterwards; the original
			// value is kept for the comparisons below.
			XScale /= MMPerPDFUnit;
			double rr = 1.0;
			DRect clip = ExtentsRect;
			if (HasClipRect())
			{
				clip = clipRect;
			}
			// A zero-sized clip leaves the aspect ratio at 1.
			if(clip.Height!=0 && clip.Width!=0)
				rr = clip.Width / clip.Height;
			DRect metarect = DRect.BadRect;
			double mm_pageWidth=PageWidth;
			double mm_pageHeight=PageHeight;
			if (Margins.Enabled)
			{
				mm_pageWidth-=Margins.Width;
				mm_pageHeight-=Margins.Height;
			}
			// Fits by width when the scaled width leaves spare height, else fits by height; the
			// bound is never smaller than the page size, so small drawings are not enlarged past
			// it.
			if(mm_pageWidth / rr < mm_pageHeight) 
			{
				pageScale=ComputeScale(mm_pageWidth, mm_pageWidth>clip.Width*shiftscale ? mm_pageWidth : clip.Width*shiftscale);
			    metarect = BuildPageRect(pageScale);
			}
			else	// image has apaisal format
			{
				pageScale= ComputeScale(mm_pageHeight , mm_pageHeight>clip.Height*shiftscale ? mm_pageHeight:clip.Height*shiftscale);
			    metarect = BuildPageRect(pageScale);
			}
			XScale = shiftscale;
			
			double num7;
			double num8;
			if (Centered)
			{
				// Centring ignores Shift and margins.
				CenterRectOnPage(new DPoint(clip.Width / 2, clip.Height / 2, 0), pageScale, ref metarect);
			}
			else
			{
				num7 =MmToPdfUnits(Shift.X);
				num8 =MmToPdfUnits(Shift.Y);
				if (Margins.Enabled)
				{
					num7 +=MmToPdfUnits(Margins.Left);
					num8 +=MmToPdfUnits(Margins.Bottom);
				}
				metarect.Offset(num7, num8, 0);
			}
			if (HasClipRect())
			{
				// Moves the page so the clip's corner, not the extents' corner, lands at the
				// computed position.
				metarect.Offset(-ScaleToPage(ClipRectangle.left - ExtentsRect.left), -ScaleToPage(ClipRectangle.bottom - ExtentsRect.bottom), 0);
			}
			return metarect;
		}
		public override void Assign(CADPresenterSettings entity)
		{
			// Assumes the source is PDFExportSettings; any other type throws on the first field
			// read.
			base.Assign (entity);
			this.shiftOffset = (entity as PDFExportSettings).shiftOffset;
			this.marginSettings = (entity as PDFExportSettings).marginSettings;
			this.qualityFactor = (entity as PDFExportSettings).qualityFactor;
			this.isCentered = (entity as PDFExportSettings).isCentered;
			this.clipRect = (entity as PDFExportSettings).clipRect;
			this.pageSize = (entity as PDFExportSettings).pageSize;
			this.precisionMode = (entity as PDFExportSettings).precisionMode;
			this.pdfClearIndependently = (entity as PDFExportSettings).pdfClearIndependently;
		}
	}

}
