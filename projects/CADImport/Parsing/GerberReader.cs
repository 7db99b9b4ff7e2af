using System;
using System.IO;
using CADImport;
using CADImport.GBR;

namespace Parsing
{
    /// <summary>
    /// contains members for Gerber loading 
    /// </summary>
    internal partial class GbrParser
    {

        #region Constructor

        /// <summary>
        /// The reader takes ownership of the stream; any earlier stream held is closed first and
        /// close errors are ignored.
        /// </summary>
        public GbrParser(StreamReader reader, GBRImage imgGBR)
        {
            //clearing an existing reader
            if (CurentReader != null)
                try
                {
                    CurentReader.Close();
                }
                catch (Exception)
                {
                }
                finally
                {
                    CurentReader = null;
                }

            //assign value
            CurentReader = reader;
            imgGerber = imgGBR;
        }
        #endregion
        private StreamReader CurentReader;
        private GBRImage imgGerber;
        /// <summary>
        /// The fields below hold the parse state of the current command and the coordinate format.
        /// </summary>
        private int eofSymbol;
        private byte penPos;
        private byte penVec;
        private byte opCode;
        private byte convOpCode;
        private byte convN;
        private byte decimals;
        private byte exponent;
        private byte mantissa;
        private int opCodeAsInt;
        //if we have pos or dash
        private bool flagPos;
        //adjust the status for dash
        private bool flagDash;
        //polygon list - regions
        private CAD2DBoundaryList ContCollect; 
        private bool boolCont;
        /// <summary>
        /// Current and previous pen positions in file units; OffsetI and OffsetJ hold arc center
        /// offsets.
        /// </summary>
        internal double CurrentX;
        internal double CurrentY;
        internal double LastX;
        internal double LastY;
        internal double OffsetI;
        internal double OffsetJ;
        internal DCommand CurrentDCode;
        internal Aperture CurrentAperture;
        internal GCommand CurrentGCode;
        internal bool IsLinearMode;
        internal bool IsMultiQuadrant;
        /// <summary>
        /// Per-axis scale taken from the file header; the mirroring and negative flags change how
        /// the image is built.
        /// </summary>
        internal float ScaleX;
        internal float ScaleY;
        internal bool IsMirrored;
        internal bool IsNegative;
        /// <summary>
        /// Layer points to the current layer
        /// </summary>
        internal CADLayer CurrentLayer;
        internal bool IsPolarityDark;
        internal int blockCount;
        /// <summary>
        /// will hold the current line number for error reporting
        /// </summary>
        internal int LineNumber;
        internal int ClearCount;
        internal int RegionCount;
        internal int FlashCount;
    }
}
