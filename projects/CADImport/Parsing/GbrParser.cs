using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Text;
using CADImport;
using CADImport.GBR;

namespace Parsing
{
    /// <summary>
    /// The parsing part of the Gerber (RS-274X) reader. The file is read character by character:
    /// a data block ends with '*'; extended commands (%FS, %MO, %AD, %AM, %LP, %LN, %SF, %MI,
    /// %IP, %OF) stand between '%' signs. Blanks and line ends are skipped (line ends are counted
    /// for the error messages). Coordinates stay in file units (inches or millimetres, as %MO or
    /// G70/G71 say), times the %SF scale, mirrored by %MI, moved by %OF.
    /// </summary>
    internal partial class GbrParser
    {
        //macro definitions of %AM: name (upper case) -> list of primitive blocks
        private Hashtable macros;
        //the trace (draws outside a region) still being collected, and its aperture
        private CADPolyLine trace;
        private Aperture traceAperture;
        //the contour of the region being collected
        private CAD2DPolyline contour;
        private bool mirrorA;
        private bool mirrorB;
        private double offsetA;
        private double offsetB;
        //first block of the current extended command, and whether it is a macro definition
        private bool firstExtendedBlock;
        private string macroName;
        //digits of the number being read
        private StringBuilder digits;

        /// <summary>
        /// Reads the whole file and makes the entities of the image. Stops at M02 or at the end of
        /// the file, and then raises the image's EndGBRProgram event with GBRDrawStatus.EndProgram.
        /// A D code that selects an aperture no %AD has defined ends the parsing with an
        /// ArgumentException naming the code and the line (LoadFromFile swallows it, as any
        /// failed load).
        /// </summary>
        internal void ParseCADData()
        {
            InitState();
            StringBuilder block = new StringBuilder();
            bool extended = false;
            while (imgGerber.programStatus != GBRDrawStatus.EndProgram)
            {
                eofSymbol = CurentReader.Read();
                if (eofSymbol == -1)
                    break;
                char c = (char)eofSymbol;
                if (c == '\n')
                {
                    LineNumber++;
                    continue;
                }
                if (c == '\r' || c == ' ' || c == '\t')
                    continue;
                if (c == '%')
                {
                    extended = !extended;
                    firstExtendedBlock = extended;
                    macroName = null;
                    block.Length = 0;
                    continue;
                }
                if (c == '*')
                {
                    blockCount++;
                    if (extended)
                        ParseExtendedBlock(block.ToString());
                    else
                        ParseDataBlock(block.ToString());
                    block.Length = 0;
                    continue;
                }
                block.Append(c);
            }
            FlushTrace();
            FlushContour();
            //the drawing's units are the file's (%MO, G70/G71)
            imgGerber.Millimetres = !imgGerber.inchesMode;
            imgGerber.programStatus = GBRDrawStatus.EndProgram;
            imgGerber.OnEndGBRProgram(imgGerber.programStatus);
        }

        private void InitState()
        {
            imgGerber.apertureList = new SortedList();
            imgGerber.programStatus = GBRDrawStatus.RunProgram;
            imgGerber.leadingZeroes = false;
            imgGerber.incrementalCoordinates = false;
            imgGerber.inchesMode = true;
            macros = new Hashtable();
            digits = new StringBuilder();
            mantissa = 2;
            decimals = 4;
            ScaleX = 1f;
            ScaleY = 1f;
            IsMirrored = false;
            IsNegative = false;
            IsPolarityDark = true;
            IsLinearMode = true;
            IsMultiQuadrant = false;
            CurrentGCode = GCommand.G01;
            CurrentDCode = DCommand.D02;
            CurrentAperture = null;
            boolCont = false;
            LineNumber = 1;
            SelectLayer("0");
        }

        #region Extended commands

        private void ParseExtendedBlock(string block)
        {
            bool first = firstExtendedBlock;
            firstExtendedBlock = false;
            if (!first && macroName != null)
            {
                //a primitive of the macro being defined
                ((ArrayList)macros[macroName]).Add(block);
                return;
            }
            if (block.Length < 2)
                return;
            string code = block.Substring(0, 2).ToUpperInvariant();
            string data = block.Substring(2);
            switch (code)
            {
                case "FS":
                    ParseFormat(data);
                    break;
                case "MO":
                    imgGerber.inchesMode = data.ToUpperInvariant().StartsWith("IN");
                    break;
                case "AD":
                    ParseApertureDefinition(data);
                    break;
                case "AM":
                    macroName = data.ToUpperInvariant();
                    macros[macroName] = new ArrayList();
                    break;
                case "LP":
                    FlushTrace();
                    FlushContour();
                    IsPolarityDark = !data.ToUpperInvariant().StartsWith("C");
                    if (!IsPolarityDark)
                        ClearCount++;
                    break;
                case "LN":
                    FlushTrace();
                    SelectLayer(data);
                    break;
                case "IP":
                    IsNegative = data.ToUpperInvariant().StartsWith("NEG");
                    break;
                case "SF":
                    ScaleX = (float)AxisValue(data, 'A', 1.0);
                    ScaleY = (float)AxisValue(data, 'B', 1.0);
                    break;
                case "MI":
                    mirrorA = AxisValue(data, 'A', 0.0) != 0;
                    mirrorB = AxisValue(data, 'B', 0.0) != 0;
                    IsMirrored = mirrorA || mirrorB;
                    break;
                case "OF":
                    offsetA = AxisValue(data, 'A', 0.0);
                    offsetB = AxisValue(data, 'B', 0.0);
                    break;
                default:
                    //IN, AS, IR, SR, TF, TA, TD, ...: nothing to draw
                    break;
            }
        }

        /// <summary>
        /// %FS[L|T|D][A|I][Nn][Gn]Xab Yab: L omits leading zeros, T trailing zeros; A absolute, I
        /// incremental; a integer and b decimal digits.
        /// </summary>
        private void ParseFormat(string data)
        {
            data = data.ToUpperInvariant();
            for (int i = 0; i < data.Length; i++)
            {
                switch (data[i])
                {
                    case 'L':
                        imgGerber.leadingZeroes = false;
                        break;
                    case 'T':
                        imgGerber.leadingZeroes = true;
                        break;
                    case 'D':
                        //no zeros omitted: every number has all digits, read as with L
                        imgGerber.leadingZeroes = false;
                        break;
                    case 'A':
                        imgGerber.incrementalCoordinates = false;
                        break;
                    case 'I':
                        imgGerber.incrementalCoordinates = true;
                        break;
                    case 'X':
                        if (i + 2 < data.Length && char.IsDigit(data[i + 1]) && char.IsDigit(data[i + 2]))
                        {
                            mantissa = (byte)(data[i + 1] - '0');
                            decimals = (byte)(data[i + 2] - '0');
                            i += 2;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// %ADDnn{C|R|O|P|macro name}[,modifier{X modifier}]
        /// </summary>
        private void ParseApertureDefinition(string data)
        {
            if (data.Length < 2 || char.ToUpperInvariant(data[0]) != 'D')
                return;
            int pos = 1;
            while (pos < data.Length && char.IsDigit(data[pos]))
                pos++;
            int number;
            if (!int.TryParse(data.Substring(1, pos - 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return;
            int comma = data.IndexOf(',', pos);
            string template = (comma < 0) ? data.Substring(pos) : data.Substring(pos, comma - pos);
            string[] modifiers = (comma < 0) ? new string[0] : data.Substring(comma + 1).Split(new char[] { 'X', 'x' }, StringSplitOptions.RemoveEmptyEntries);
            Aperture aperture;
            switch (template.ToUpperInvariant())
            {
                case "C":
                    aperture = new Aperture(ApertureType.Circle);
                    break;
                case "R":
                    aperture = new Aperture(ApertureType.Rectangle);
                    break;
                case "O":
                    aperture = new Aperture(ApertureType.Obround);
                    break;
                case "P":
                    aperture = new Aperture(ApertureType.RegularPolygon);
                    break;
                default:
                    //made from a macro of the file (%AM): the macro name, then its parameters
                    aperture = new Aperture(ApertureType.FromFile);
                    aperture.values.Add(template.ToUpperInvariant());
                    break;
            }
            foreach (string modifier in modifiers)
                aperture.values.Add(ParseDouble(modifier));
            if (aperture.type == ApertureType.Rectangle || aperture.type == ApertureType.Obround)
            {
                //a missing Y size is the X size
                if (aperture.values.Count == 1)
                    aperture.values.Add(aperture.values[0]);
            }
            if (aperture.type != ApertureType.FromFile && aperture.values.Count == 0)
                aperture.values.Add(0.0);
            imgGerber.apertureList[number] = aperture;
        }

        #endregion

        #region Data blocks

        private void ParseDataBlock(string block)
        {
            penPos = 0;
            penVec = 0;
            OffsetI = 0;
            OffsetJ = 0;
            LastX = CurrentX;
            LastY = CurrentY;
            bool operation = false;
            int pos = 0;
            while (pos < block.Length)
            {
                opCode = (byte)char.ToUpperInvariant(block[pos]);
                pos++;
                switch ((char)opCode)
                {
                    case 'G':
                        opCodeAsInt = ReadInt(block, ref pos);
                        //G04: a comment up to the end of the block
                        if (opCodeAsInt == 4)
                            return;
                        DoGCode();
                        break;
                    case 'D':
                        opCodeAsInt = ReadInt(block, ref pos);
                        if (opCodeAsInt >= 1 && opCodeAsInt <= 3)
                        {
                            convOpCode = (byte)(opCodeAsInt - 1);
                            CurrentDCode = (DCommand)convOpCode;
                            operation = true;
                            DoOperation();
                        }
                        else if (opCodeAsInt >= 10)
                        {
                            convOpCode = (byte)DCommand.SelectByAd;
                            SelectAperture(opCodeAsInt);
                        }
                        break;
                    case 'M':
                        opCodeAsInt = ReadInt(block, ref pos);
                        DoMCode();
                        break;
                    case 'X':
                        CurrentX = ReadCoordinate(block, ref pos, imgGerber.incrementalCoordinates ? CurrentX : 0.0);
                        penPos |= 1;
                        break;
                    case 'Y':
                        CurrentY = ReadCoordinate(block, ref pos, imgGerber.incrementalCoordinates ? CurrentY : 0.0);
                        penPos |= 2;
                        break;
                    case 'I':
                        OffsetI = ReadCoordinate(block, ref pos, 0.0);
                        penVec |= 1;
                        break;
                    case 'J':
                        OffsetJ = ReadCoordinate(block, ref pos, 0.0);
                        penVec |= 2;
                        break;
                    case 'N':
                        //sequence number
                        ReadInt(block, ref pos);
                        break;
                }
            }
            //coordinates without a D code: the last D01/D02/D03 again (deprecated modal use)
            if (!operation && (penPos != 0 || penVec != 0))
                DoOperation();
        }

        private void DoGCode()
        {
            switch (opCodeAsInt)
            {
                case 0:
                    SetGCode(GCommand.G00);
                    IsLinearMode = true;
                    break;
                case 1:
                    SetGCode(GCommand.G01);
                    IsLinearMode = true;
                    break;
                case 10:
                    SetGCode(GCommand.G10);
                    IsLinearMode = true;
                    break;
                case 11:
                    SetGCode(GCommand.G11);
                    IsLinearMode = true;
                    break;
                case 12:
                    SetGCode(GCommand.G12);
                    IsLinearMode = true;
                    break;
                case 2:
                    SetGCode(GCommand.G02);
                    IsLinearMode = false;
                    break;
                case 3:
                    SetGCode(GCommand.G03);
                    IsLinearMode = false;
                    break;
                case 74:
                    convOpCode = (byte)GCommand.G74;
                    IsMultiQuadrant = false;
                    break;
                case 75:
                    convOpCode = (byte)GCommand.G75;
                    IsMultiQuadrant = true;
                    break;
                case 54:
                    //select aperture: the D code that follows does it
                    convOpCode = (byte)GCommand.G54;
                    break;
                case 36:
                    convOpCode = (byte)GCommand.G36;
                    FlushTrace();
                    boolCont = true;
                    RegionCount++;
                    contour = null;
                    break;
                case 37:
                    convOpCode = (byte)GCommand.G37;
                    FlushContour();
                    boolCont = false;
                    break;
                case 70:
                    imgGerber.inchesMode = true;
                    break;
                case 71:
                    imgGerber.inchesMode = false;
                    break;
                case 90:
                    imgGerber.incrementalCoordinates = false;
                    break;
                case 91:
                    imgGerber.incrementalCoordinates = true;
                    break;
            }
        }

        private void SetGCode(GCommand code)
        {
            convOpCode = (byte)code;
            CurrentGCode = code;
        }

        private void DoMCode()
        {
            switch (opCodeAsInt)
            {
                case 0:
                    imgGerber.programStatus = GBRDrawStatus.ProgramStop;
                    imgGerber.OnEndGBRProgram(imgGerber.programStatus);
                    imgGerber.programStatus = GBRDrawStatus.RunProgram;
                    break;
                case 1:
                    imgGerber.programStatus = GBRDrawStatus.OptionalStop;
                    imgGerber.OnEndGBRProgram(imgGerber.programStatus);
                    imgGerber.programStatus = GBRDrawStatus.RunProgram;
                    break;
                case 2:
                    //ParseCADData stops reading and raises the event
                    FlushTrace();
                    FlushContour();
                    imgGerber.programStatus = GBRDrawStatus.EndProgram;
                    break;
            }
        }

        private void SelectAperture(int number)
        {
            Aperture aperture = imgGerber.apertureList[number] as Aperture;
            //the trace so far is put down first, so it stays when the selection fails
            if (aperture != CurrentAperture)
                FlushTrace();
            if (aperture == null)
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                    "Gerber: aperture D{0} is not defined (line {1}).", number, LineNumber));
            CurrentAperture = aperture;
        }

        #endregion

        #region Operations

        private void DoOperation()
        {
            switch (CurrentDCode)
            {
                case DCommand.D01:
                    Draw();
                    break;
                case DCommand.D02:
                    if (boolCont)
                        FlushContour();
                    else
                        FlushTrace();
                    break;
                case DCommand.D03:
                    Flash();
                    break;
            }
        }

        private void Flash()
        {
            FlushTrace();
            if (boolCont)
                return;
            if (CurrentAperture == null)
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                    "Gerber: flash without a selected aperture (line {0}).", LineNumber));
            FlashCount++;
            if (imgGerber.aperturesDrawingMode)
            {
                using (SolidBrush brush = new SolidBrush(PolarityColor))
                    imgGerber.DrawAperture(CurrentAperture, ToDrawing(CurrentX, CurrentY), brush);
            }
        }

        /// <summary>
        /// D01: a straight or circular segment from the last pen position to the current one, added
        /// to the region contour (inside G36/G37) or to the trace of the current aperture.
        /// </summary>
        private void Draw()
        {
            double sweep = 0.0;
            bool isArc = !IsLinearMode && ArcSweep(out sweep);
            DPoint start = ToDrawing(LastX, LastY);
            DPoint end = ToDrawing(CurrentX, CurrentY);
            //a mirror on one axis turns the direction of the arcs
            if (mirrorA != mirrorB)
                sweep = -sweep;
            //a full circle is put down as two halves; a bulge can't hold 360 degrees
            bool full = isArc && Math.Abs(sweep) > 2 * Math.PI - 1e-9;
            DPoint middle = DPoint.Empty;
            if (full)
            {
                double cx = LastX + CenterOffsetX;
                double cy = LastY + CenterOffsetY;
                middle = ToDrawing(2 * cx - LastX, 2 * cy - LastY);
            }
            double bulge = full ? Math.Sign(sweep) : (isArc ? Math.Tan(sweep / 4.0) : 0.0);
            if (boolCont)
            {
                if (contour == null)
                {
                    contour = new CAD2DPolyline();
                    contour.AddVertex(new CAD2DPoint(start.X, start.Y));
                }
                if (bulge != 0.0)
                    contour.AddBulge((float)bulge);
                if (full)
                {
                    contour.AddVertex(new CAD2DPoint(middle.X, middle.Y));
                    contour.AddBulge((float)bulge);
                }
                contour.AddVertex(new CAD2DPoint(end.X, end.Y));
                return;
            }
            if (CurrentAperture == null)
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                    "Gerber: draw without a selected aperture (line {0}).", LineNumber));
            if (trace != null && traceAperture != CurrentAperture)
                FlushTrace();
            if (trace == null)
            {
                trace = new CADPolyLine();
                trace.GlobalWidth = (float)ApertureWidth(CurrentAperture);
                traceAperture = CurrentAperture;
                AddVertex(start, 0.0);
            }
            ((CADVertex)trace.Vertexes[trace.Vertexes.Count - 1]).Bulge = bulge;
            if (full)
                AddVertex(middle, bulge);
            AddVertex(end, 0.0);
        }

        private void AddVertex(DPoint point, double bulge)
        {
            CADVertex vertex = new CADVertex();
            vertex.Point = point;
            vertex.Bulge = bulge;
            trace.AddEntity(vertex);
        }

        /// <summary>
        /// The width a trace of the aperture has: the diameter, or the X size.
        /// </summary>
        private static double ApertureWidth(Aperture aperture)
        {
            if (aperture.type == ApertureType.FromFile || aperture.values.Count == 0)
                return 0.0;
            return Convert.ToDouble(aperture.values[0]);
        }

        //center of the current arc, relative to its start (set by ArcSweep)
        private double CenterOffsetX;
        private double CenterOffsetY;

        /// <summary>
        /// The sweep in radians (counterclockwise positive) of the arc from the last to the current
        /// position. G75: the center is start + (I, J); equal ends make a full circle. G74: I and J
        /// are unsigned, and the center is the one of the four candidates whose arc (in the given
        /// direction) is at most 90 degrees and whose radii at both ends agree best. False when
        /// there is no arc (no radius or no candidate).
        /// </summary>
        private bool ArcSweep(out double sweep)
        {
            sweep = 0.0;
            bool clockwise = CurrentGCode == GCommand.G02;
            double sx = LastX, sy = LastY, ex = CurrentX, ey = CurrentY;
            if (IsMultiQuadrant)
            {
                CenterOffsetX = OffsetI;
                CenterOffsetY = OffsetJ;
                if (OffsetI == 0.0 && OffsetJ == 0.0)
                    return false;
                bool same = Math.Abs(ex - sx) < 1e-12 && Math.Abs(ey - sy) < 1e-12;
                sweep = same ? 2 * Math.PI : DirectedSweep(sx + OffsetI, sy + OffsetJ, clockwise);
                if (clockwise)
                    sweep = -sweep;
                return true;
            }
            double best = double.MaxValue;
            bool found = false;
            for (int k = 0; k < 4; k++)
            {
                double ox = ((k & 1) == 0) ? Math.Abs(OffsetI) : -Math.Abs(OffsetI);
                double oy = ((k & 2) == 0) ? Math.Abs(OffsetJ) : -Math.Abs(OffsetJ);
                double cx = sx + ox, cy = sy + oy;
                double rs = Math.Sqrt(ox * ox + oy * oy);
                if (rs == 0.0)
                    continue;
                double re = Math.Sqrt((ex - cx) * (ex - cx) + (ey - cy) * (ey - cy));
                double s = DirectedSweep(cx, cy, clockwise);
                if (s > Math.PI / 2 + 1e-6)
                    continue;
                if (Math.Abs(rs - re) < best)
                {
                    best = Math.Abs(rs - re);
                    sweep = clockwise ? -s : s;
                    CenterOffsetX = ox;
                    CenterOffsetY = oy;
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// The angle from the last to the current position around (cx, cy), walked in the given
        /// direction, in [0, 2pi).
        /// </summary>
        private double DirectedSweep(double cx, double cy, bool clockwise)
        {
            double a1 = Math.Atan2(LastY - cy, LastX - cx);
            double a2 = Math.Atan2(CurrentY - cy, CurrentX - cx);
            double d = clockwise ? a1 - a2 : a2 - a1;
            while (d < 0)
                d += 2 * Math.PI;
            while (d >= 2 * Math.PI)
                d -= 2 * Math.PI;
            return d;
        }

        /// <summary>
        /// Puts the trace being collected into the drawing: a polyline as wide as its aperture.
        /// </summary>
        private void FlushTrace()
        {
            if (trace == null)
                return;
            CADPolyLine done = trace;
            trace = null;
            traceAperture = null;
            if (done.Vertexes.Count > 1)
                imgGerber.AddGerberEntity(done, PolarityColor);
        }

        /// <summary>
        /// Puts the region contour being collected into the drawing as a filled polygon.
        /// </summary>
        private void FlushContour()
        {
            if (contour == null)
                return;
            CAD2DPolyline done = contour;
            contour = null;
            if (done.Vertexes.Count < 3 && done.Bulges == null)
                return;
            done.Closed = true;
            ContCollect = new CAD2DBoundaryList();
            ContCollect.boundaryFlags = 7;
            ContCollect.Add(done);
            CADCurvePolygon polygon = new CADCurvePolygon();
            polygon.BoundaryData.Add(ContCollect);
            imgGerber.AddGerberEntity(polygon, PolarityColor);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Dark polarity draws in the dark color, clear polarity in the clear color; a negative
        /// image (%IPNEG) swaps them.
        /// </summary>
        private Color PolarityColor
        {
            get
            {
                return (IsPolarityDark != IsNegative) ? imgGerber.darkPolarityColor : imgGerber.clearPolarityColor;
            }
        }

        private DPoint ToDrawing(double x, double y)
        {
            x = x * ScaleX + offsetA;
            y = y * ScaleY + offsetB;
            return new DPoint(mirrorA ? -x : x, mirrorB ? -y : y, 0.0);
        }

        private void SelectLayer(string name)
        {
            if (name == null || name.Length == 0)
                name = "0";
            CADConverter conv = imgGerber.Converter;
            CurrentLayer = conv.LayerByName(name);
            conv.Loads(CurrentLayer);
            conv.headerVars.layer = CurrentLayer.Name;
        }

        private static int ReadInt(string block, ref int pos)
        {
            int value = 0;
            while (pos < block.Length && char.IsDigit(block[pos]))
            {
                value = value * 10 + (block[pos] - '0');
                pos++;
            }
            return value;
        }

        /// <summary>
        /// Reads a coordinate number in the %FS format and returns it in file units, added to
        /// origin (the current position for incremental coordinates). With leading zeros omitted
        /// the last 'decimals' digits are the fraction; with trailing zeros omitted the digits fill
        /// the format from the left (mantissa + decimals digits). A number with a decimal point is
        /// read as it stands.
        /// </summary>
        private double ReadCoordinate(string block, ref int pos, double origin)
        {
            flagPos = false;
            flagDash = false;
            if (pos < block.Length && block[pos] == '+')
            {
                flagPos = true;
                pos++;
            }
            else if (pos < block.Length && block[pos] == '-')
            {
                flagDash = true;
                pos++;
            }
            digits.Length = 0;
            bool point = false;
            while (pos < block.Length && (char.IsDigit(block[pos]) || block[pos] == '.'))
            {
                point |= block[pos] == '.';
                digits.Append(block[pos]);
                pos++;
            }
            convN = (byte)Math.Min(digits.Length, 255);
            double value;
            if (point)
                value = ParseDouble(digits.ToString());
            else
            {
                long number = 0;
                for (int i = 0; i < digits.Length; i++)
                    number = number * 10 + (digits[i] - '0');
                exponent = decimals;
                value = number;
                if (imgGerber.leadingZeroes && convN < mantissa + decimals)
                    value *= Math.Pow(10, mantissa + decimals - convN);
                value /= Math.Pow(10, exponent);
            }
            if (flagDash)
                value = -value;
            return origin + value;
        }

        /// <summary>
        /// The value of an axis letter in an extended command such as %SFA1.5B2.0 or %MIA1B0.
        /// </summary>
        private static double AxisValue(string data, char axis, double absent)
        {
            int i = data.ToUpperInvariant().IndexOf(axis);
            if (i < 0)
                return absent;
            int end = i + 1;
            while (end < data.Length && (char.IsDigit(data[end]) || data[end] == '.' || data[end] == '-' || data[end] == '+'))
                end++;
            return ParseDouble(data.Substring(i + 1, end - i - 1));
        }

        private static double ParseDouble(string text)
        {
            double value;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return value;
            return 0.0;
        }

        #endregion
    }
}
