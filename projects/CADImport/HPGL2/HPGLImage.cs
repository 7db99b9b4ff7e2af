/*
 * Loads an HPGL plot into a CAD image and sizes its page. Each load builds an HpglReader on the
 * image's converter, reads the file or stream, gets the extents, then derives the page width and
 * height in hundredths of a millimetre in AutoSetPageSize. The finally block disposes the reader
 * and calls Initialize whether or not reading succeeded. Changing UsePSInstr reruns the page
 * sizing.
 */
using System;
using System.Drawing;
using CADImport.HPGL2.Textes;
using HpglInternal;

namespace CADImport.HPGL2
{
    /// <summary>
    /// Provides support for CAD-images of the form *.hpgl
    /// </summary>
    public class HPGLImage : CADImage
    {
        #region Members
        private System.Drawing.Pen mPen;
        private DPoint DefaultPageSize;
        private int mAbsWidth;
        /// <summary>
        /// Page size in hundredths of a millimetre; the starting 21000 by 29200 is replaced
        /// whenever AutoSetPageSize runs.
        /// </summary>
        private int mAbsHeight;
        /// <summary>
        /// Does HPGLImage use PS instructions IN? and IP?
        /// </summary>
        private bool mUsePSInstr = false;
        internal bool UsePSInstr
        {
            get
            {
                return this.mUsePSInstr;
            }		 
            set
            { 
                // Page sizing runs only when the value actually changes, so setting the same value
                // again does no work.
                if(value!=this.mUsePSInstr)
                {
                    this.mUsePSInstr=value;
                    AutoSetPageSize();
                }
            }
        }
        #endregion

        #region .ctor,.dtor
        public HPGLImage() : base()
        {
            this.mPen = new System.Drawing.Pen(CADConst.clNone);
            // AutoSetPageSize treats these two values, like zero, as unset and then falls back to
            // the drawing's own size.
            this.DefaultPageSize = new DPoint(8128,10160,0);
            this.DefaultDpi = HpglReader.DefaultDpi;
            this.mAbsWidth  = 21000;
            this.mAbsHeight = 29200;				// Druckfhigker Bereich DIN A4 in 1/100 mm

            this.Converter.SHXSettings.UseSHXFonts=false;
        }
        public override void Dispose()
        {
            this.mPen = null;
            base.Dispose();
        }
        #endregion
				
        #region Public methods
        /// <summary>
        /// Loads HPGL-image from file
        /// </summary>
        /// <param name="path">Path to file</param>
        public override void LoadFromFile(string path)
        {
            HpglReader reader = null;

            try
            {
                reader = new HpglReader( this.mConv);

                // With SaveGarbage the image is switched to the simple reader before anything is
                // read.
                if(CADImage.SaveGarbage())
                    this.IsForceSimpleReader = true;

                // A null path skips reading, but the extents and page size are still computed.
                if(path != null)
                    reader.LoadFromFile(path);
				
                this.GetExtents();
                this.AutoSetPageSize();
            }
            catch(Exception ){}
            finally
            {
                // Reached on success and failure alike: LoadFromFile drops any exception while
                // LoadFromStream rethrows it, and both still dispose the reader and run
                // Initialize.
                CADConst.DisposeObject(reader);
                reader = null;
                this.Initialize();
            }
        }
        /// <summary>
        /// Loads HPGL-image from stream
        /// </summary>
        /// <param name="str">Stream</param>
        public override void LoadFromStream(System.IO.Stream str)
        {
            HpglReader reader = null;
			
            try
            {
                reader = new HpglReader( this.mConv);
				
                if(CADImage.SaveGarbage())
                    this.IsForceSimpleReader = true;
				
                if(str != null)
                    reader.LoadFromStream(str);
				
                this.GetExtents();
                this.AutoSetPageSize();
            }
            catch(Exception ){ throw; }
            finally
            {
                CADConst.DisposeObject(reader);
                reader = null;
                this.Initialize();
            }
        }
        /// <summary>
        /// Sets default page size according to plotter units (if UsePSInstr==true)
        /// </summary>
        private void AutoSetPageSize()
        {
            if(this.mUsePSInstr)
            {
                if(this.DefaultPageSize.X!=0.0 && this.DefaultPageSize.X!=8128.0)
                {
                    // Multiplies by 2540 (25.4 times 100), the hundredths of a millimetre in an
                    // inch; Abs keeps a negative size positive.
                    mAbsWidth = (int) Math.Abs(Math.Round(this.DefaultPageSize.X*25.4*100));
                }		
                else
                {
                    // Graphic units times 100/40 give hundredths of a millimetre at 40 plotter
                    // units per millimetre; for example 8000 units give 20000.
                    mAbsWidth=(int) Math.Round(this.CalcWidthUnits()*100.0/40.0);
                }

                if(this.DefaultPageSize.Y!=0.0 && this.DefaultPageSize.Y!=10160.0)
                {
                    mAbsHeight=(int) Math.Abs(Math.Round(this.DefaultPageSize.Y*25.4*100));
                }
                else
                {
                    mAbsHeight=(int) Math.Round(this.CalcHeightUnits()*100.0/40.0);
                }
            }
            else
            {
                mAbsWidth=(int) Math.Round(this.CalcWidthUnits()*100.0/40.0);
                mAbsHeight=(int) Math.Round(this.CalcHeightUnits()*100.0/40.0);
            }

            // Unless margins are switched off, each side is cut to 80 percent; for example 21000
            // becomes 16800.
            if(!this.IsWithoutMargins)
            {
                mAbsWidth =(int) Math.Round(mAbsWidth*0.8);
                mAbsHeight=(int) Math.Round(mAbsHeight*0.8);
            }
        }
        #endregion

        #region Virtual methods
        override protected CADConverter CreateConverter()
        {
            // HpglReader casts the converter it is given to HpglConverter, so this image must keep
            // this converter type.
            HpglConverter conv = new HpglConverter();
            return conv;
        }
        #endregion

        #region Internal methods
        internal int CalcHeightUnits() 
        { //returns the height in graphic-units
            // Adding 0.5 before Math.Round turns 2.3 into 3; a result of exactly 0 is raised to 1.
            int height = (int) Math.Round(GetScale() * (AbsHeight) +0.5) ;
            if(height==0)
                height=1;
            return height;
        }
        internal int CalcWidthUnits() 
        { //returns the width in graphic-units
            int width  = (int) Math.Round(GetScale() * (AbsWidth) +0.5) ;
            if(width==0)
                width=1;
            
            return   width;  
        }
        internal override double GetDrawScale() 
        {  
            CADConst.DoScale2D(ref Painter.IterationStateRef);/*рассчитывает параметры масштабирования изображения в окне вывода*/
            // The draw scale is the vertical scale DoScale2D leaves in the painter state, times
            // m1_10mm_converter.
            return Painter.IterationStateRef.yScale * m1_10mm_converter;
        }
        #endregion
    }
}
