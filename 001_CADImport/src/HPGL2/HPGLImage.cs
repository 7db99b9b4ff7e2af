/*
 * Loads HPGL data into a CAD image and works out a paper size for it. Both load methods build an
 * HpglReader on the converter that CreateConverter supplies and hand it the path or stream. They
 * then compute extents and call UpdatePaperSize, which needs those extents; the reader is disposed
 * and aex runs in every case. File loading discards any exception, while stream loading rethrows
 * it after the same cleanup. UsePSInstr and IsWithoutMargins decide how the paper width and height
 * are derived.
 */
using System;
using System.IO;
using System.Drawing;
using CADImport;

namespace CADImport.HPGL2
{
	public class HPGLImage : CADImage
	{
		private Pen pen;
		private DPoint paperSize;
		private int paperWidth, paperHeight;
		private bool usePSInstr = false;
		internal bool UsePSInstr
		{
			get {return this.usePSInstr;}
			set
			{
				// Paper size is recomputed only when the flag actually changes value.
				if ( value != this.usePSInstr )
				{
					this.usePSInstr = value;
					UpdatePaperSize();
				}
			}
		}

		public HPGLImage()
		{
			this.pen = new System.Drawing.Pen(CADConst.clNone);
			this.paperSize = new DPoint(Internal.Hpgl.ImportTables.DefaultWidth, Internal.Hpgl.ImportTables.DefaultHeight, 0);
			this.aes = Internal.Hpgl.HpglReader.DefaultLayerIndex;
			this.paperWidth = 21000;
			this.paperHeight = 29200;
			Converter.SHXSettings.UseSHXFonts = false;
		}

		public override void Dispose()
		{
			this.pen = null;
			base.Dispose();
		}

		public override void LoadFromFile(string path)
		{
			Internal.Hpgl.HpglReader aClass = null;
			try
			{
				aClass = new Internal.Hpgl.HpglReader(this.Converter);
				if ( path != null )
					aClass.cmv(path);
				// Extents must come first, because UpdatePaperSize reads pixel sizes built from
				// AbsWidth and AbsHeight.
				this.GetExtents();
				UpdatePaperSize();
			}
			catch (System.Exception)
			{
			}
			finally
			{
				CADConst.DisposeObject(aClass);
				aClass = null;
				aex();
			}
		}

    public override void LoadFromStream(System.IO.Stream str)
		{
			Internal.Hpgl.HpglReader aClass = null;
			try
			{
				aClass = new Internal.Hpgl.HpglReader(this.Converter);
				if ( str != null )
					aClass.cmt(str);
				this.GetExtents();
				UpdatePaperSize();
			}
			catch (System.Exception)
			{
				throw;
			}
			finally
			{
				CADConst.DisposeObject(aClass);
				aClass = null;
				aex();
			}
		}

		/// <summary>
		/// A paperSize side is used only when it is nonzero and differs from the ImportTables
		/// default; 8.5 then gives 21590. Otherwise the side is pixels * 100 / 40, so 400 pixels
		/// give 1000. Unless IsWithoutMargins, each side is then scaled by 0.8, so 1000 becomes
		/// 800.
		/// </summary>
		private void UpdatePaperSize()
		{
			if ( this.usePSInstr )
			{
				if ( this.paperSize.X != 0 && this.paperSize.X != Internal.Hpgl.ImportTables.DefaultWidth )
					this.paperWidth = (int)System.Math.Abs(System.Math.Round(this.paperSize.X * 25.4 * 100));
				else
					this.paperWidth = (int)(System.Math.Round(this.ComputeWidthPixels() * 100 / 40.0));
				if ( this.paperSize.Y != 0 && this.paperSize.Y != Internal.Hpgl.ImportTables.DefaultHeight )
					this.paperHeight = (int)System.Math.Abs(System.Math.Round(this.paperSize.Y * 25.4 * 100));
				else
					this.paperHeight = (int)(System.Math.Round(this.ComputeHeightPixels() * 100 / 40.0));
			}
			else
			{
				this.paperWidth = (int)(System.Math.Round(this.ComputeWidthPixels() * 100 / 40.0));
				this.paperHeight = (int)(System.Math.Round(this.ComputeHeightPixels() * 100 / 40.0));
			}
			if ( !this.IsWithoutMargins )
			{
				this.paperWidth = (int)(System.Math.Round(this.paperWidth * 0.8));
				this.paperHeight = (int)(System.Math.Round(this.paperHeight * 0.8));
			}
		}

		protected override CADConverter CreateConverter()
		{
			Internal.Hpgl.HpglConverter aw = new Internal.Hpgl.HpglConverter();
			return aw;
		}

		internal int ComputeHeightPixels()
		{
			// Math.Round rounds halves to even, so with the added 0.5 a product of 2.3 gives 3 but
			// 2.0 gives 2.5 and then 2. A zero result is raised to 1.
			int result = (int) (System.Math.Round((double)this.aef * (double)this.AbsHeight + 0.5));
			if ( result == 0 )
				result = 1;
			return result;
		}

		internal int ComputeWidthPixels()
		{
			int result = (int) (System.Math.Round((double)this.aef * (double)this.AbsWidth + 0.5));
			if ( result == 0 )
				result = 1;
			return result;
		}

		internal override double GetScaleFactor()
		{
			CADConst.DoScale2D(ref Painter.afu);
			return Painter.afu.yScale * this.MmToPixelRatio;
		}

	}
}
