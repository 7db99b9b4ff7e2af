using System;
using System.Collections.Generic;
using System.IO;
using CADImport;
using System.Windows.Forms;

namespace App.Dxf
{
    internal partial class DxfReader : IDisposable
    {
        /// <summary>
        /// Nothing in this file sets this flag; it stays false unless other code sets it.
        /// </summary>
        internal bool HasHeader = false;

        internal bool IsBinary = false;

        // Fields
        internal CADConverter Converter;
        internal CADDXFReferenceCollection ReferenceCollection;
        private EntityState mainState;

        /// <summary>
        /// Counts lines consumed by Next(). Zero means no pair has been read yet, and that is what
        /// triggers the first-line checks.
        /// </summary>
        private int lineNumber;
        private int groupCode;
        protected string currentValue;
        internal System.IO.StreamReader reader;
        internal CADEntityCollection Entities;
        internal bool IsReading;
        internal bool IsEndOfFile;

        /// <summary>
        /// Every part of the pattern is optional, so it matches at the start of any string,
        /// possibly with zero length.
        /// </summary>
        private System.Text.RegularExpressions.Regex numberRegex = new System.Text.RegularExpressions.Regex(@"^[\+\-]?[\d\s]*\.?([\d\s]+|[\d\s]*)?[Ee]?[\+\-]?([\d\s]+|[\d\s]*)", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);

        System.Text.RegularExpressions.Match numberMatch = null;

        // Properties
        public virtual int IntValue
        {
            get
            {
                // The cast drops any fractional part instead of rounding, so 2.7 gives 2.
                return (int)ParseNumber(currentValue);
            }
        }

        public virtual float FloatValue
        {
            get
            {
                return (float)ParseNumber(currentValue);
            }
        }

        public virtual double DoubleValue
        {
            get
            {
                return ParseNumber(currentValue);
            }
        }

        /// <summary>
        /// Names keep their leading $ sign.
        /// </summary>
        internal List<string> HeaderVariables;

        // Constructors
        public DxfReader(CADConverter aConv, System.IO.StreamReader aStream)
        {
            // aConv must not be null, because its Main entity becomes the root entity of
            // mainState.
            Converter = aConv;
            mainState = new EntityState();
            mainState.Entity = Converter.Main;

            string[] tmpArray = new string[]{"$HANDSEED" ,
                "$DIMALT" ,
                "$DIMALTF"  ,
                "$DIMAPOST" ,
                "$DIMCLRD"  ,
                "$DIMCLRE"  ,
                "$DIMCLRT"  ,
                "$DIMEXE"   ,
                "$DIMEXO"   ,
                "$DIMGAP"   ,
                "$DIMLFAC"  ,
                "$DIMPOST"  ,
                "$MEASUREMENT"  ,
                "$UCSORG"   ,
                "$UCSXDIR"  ,
                "$UCSYDIR"  ,
                "$DWGCODEPAGE"  ,
                "$PDMODE"   ,
                "$TILEMODE"   ,
                "$LTSCALE"  ,
                "$DIMASZ"   ,
                "$DIMSCALE"   ,
                "$DIMSTYLE" ,
                "$PDSIZE"  ,
                "$ACADVER"  ,
                "$CECOLOR"  ,
                "$CLAYER"  ,
                "$CELTYPE"  ,
                "$CELTSCALE"  ,
                "$CELWEIGHT"  ,
                "$DIMDEC"  ,
                "$DIMTAD"  ,
                "$DIMTIH"  ,
                "$DIMTIX"  ,
                "$DIMTOH"  ,
                "$DIMBLK"  ,
                "$DIMBLK1"  ,
                "$DIMBLK2"  ,
                "$DIMLDRBLK"  ,
                "$DIMTXT"  ,
                "$TEXTSIZE"  ,
                "$FILLETRAD"  ,
                "$INSUNITS" ,
                "$DIMTXSTY"  ,
                "$TEXTSTYLE" ,
                "$ATTMODE"  ,
                "$PSLTSCALE"  ,
                "$TITLE"  ,
                "$SUBJECT"  ,
                "$AUTHOR"  ,
                "$KEYWORDS"  ,
                "$COMMENTS"  ,
                "$HYPERLINKBASE"  ,
                "$LASTSAVEDBY"  ,
                "$CUSTOMPROPERTYTAG"  ,
                "$CUSTOMPROPERTY"};
            // The names are copied into a List so the set can grow after construction.
            HeaderVariables = new List<string>(tmpArray);
            tmpArray = null;


            this.reader = aStream;
            this.Entities = new CADEntityCollection();
            IsReading = true;
            this.ReferenceCollection = new CADDXFReferenceCollection();
        }

        // Methods
        public virtual sbyte Next()
        {
            // Reads one group code and value pair. Returns 1 on success, 0 for an empty code line,
            // -1 at end of stream, -2 for a binary marker and -3 when the first code is not an
            // integer.
            string line;

            line = this.reader.ReadLine();
            // An empty line is consumed without advancing lineNumber, so after a blank first line
            // the first-line checks still run on the next call.
            if (line == "")
            {
                return 0;
            }
            if (line == null)
            {
                return -1;
            }
            // Only the first line is checked for the binary marker. ToUpper makes the match ignore
            // case.
            if ((this.lineNumber == 0) && (line.ToUpper().IndexOf("3 BINARY DXF") != -1))
            {
                return -2;
            }

            if (this.lineNumber == 0)
            {
                try
                {
                    // This only validates the line. The parsed number is discarded, and groupCode
                    // is set below.
                    System.Convert.ToInt32(line.Trim());
                }
                catch
                {
                    return -3;
                }
            }


            this.groupCode = CADConst.ccv(line.Trim(), 0);
            this.lineNumber++;
            // If the value line is missing, it becomes EOF, and the check below turns that into a
            // closing pair.
            this.currentValue = this.reader.ReadLine();
            if (this.currentValue == null)
            {
                this.currentValue = "EOF";
            }
            // End of stream and a literal EOF value both come out as group 0 with value SEQEND, so
            // callers get a terminator instead of null.
            if (this.currentValue == "EOF")
            {
                this.groupCode = 0;
                this.currentValue = "SEQEND";
            }
            // Each successful call advances lineNumber by two, one for the code line and one for
            // the value line.
            this.lineNumber++;
            return 1;
        }

        public virtual void Dispose()
        {
            ReleaseReadState();
        }
    }


}
