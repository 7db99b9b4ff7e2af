using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using CADImport;
using CADImport.FaceModule;
using CADImport.KernelObject;
using CADImport.HPGL2.Textes;

namespace HpglInternal
{
	/// <summary>
	/// The HP-GL / HP-GL/2 interpreter of the reader: it walks the file, runs the instructions
	/// and turns what the pens draw into entities on one layer for each pen. Coordinates of the
	/// drawing are plotter units (1/40 mm). PCL escape sequences around the HP-GL/2 part are
	/// followed as far as they switch the language and carry raster pictures (see HpglPalette).
	/// </summary>
	internal partial class HpglReader
	{
		#region Constants
		private const byte ESC = 0x1B;
		/// <summary>Plotter units in one millimetre.</summary>
		private const double PlotterUnitsPerMm = 40.0;
		/// <summary>Plotter units in one inch.</summary>
		private const double PlotterUnitsPerInch = 1016.0;
		/// <summary>Angle between two points of an arc made into a polygon, in degrees.</summary>
		private const double DefaultChordAngle = 5.0;
		/// <summary>Largest number of lines a line fill (FT 3, 4) draws across a shape.</summary>
		private const double MaxHatchLines = 5000;
		/// <summary>No line type saved for LT99 to restore.</summary>
		private const int NoLineType = int.MinValue;
		#endregion

		#region Interpreter state
		// Pen
		private DPoint penPos;
		private bool penIsDown;
		private bool relativeMode;
		private int currentPen;
		private bool widthRelative;
		// Scaling (SC / IP): a user point u goes to SC + u * SP in plotter units (SC and SP are
		// the reader's fields).
		private bool scaling;
		private int scaleType;
		private double[] scaleParams;
		private DPoint P1;
		private DPoint P2;
		private int rotation;
		// Line types
		private int lineType;
		private bool solidLine;
		private double lineTypeLength;
		private int lineTypeMode;
		private int savedLineType;
		private double savedLineTypeLength;
		private int savedLineTypeMode;
		private Dictionary<string, CADLineType> lineTypes;
		// Fill
		private int fillType;
		private double fillSpacing;
		private double fillAngle;
		// Colour range (CR)
		private double[] colorRange;
		// Polygon mode: pObjs is the subpolygon being recorded, Scopus the closed ones.
		private bool polygonMode;
		// Labels
		private double charWidth;
		private double charHeight;
		private double dirRun;
		private double dirRise;
		private double slantTan;
		private int labelOrigin;
		private byte labelTerminator;
		private bool terminatorPrinted;
		private double extraSpace;
		private double extraLine;
		private int standardSet;
		private int alternateSet;
		private bool alternateSelected;
		private bool labelContinues;
		private CADStyle textStyle;
		// Vectors drawn with the pen down since the last pen-up, drawn as one polyline.
		private List<DPoint> stroke;
		// PCL
		private DPoint pclCursor;
		private double pclUnitsPerInch;
		/// <summary>
		/// Top of the page in plotter units: PCL measures its cursor down from there. PS sets it;
		/// without one the page top is the X axis.
		/// </summary>
		private double pageTop;
		#endregion

		#region Loading
		/// <summary>
		/// Reads the plot file at <paramref name="path"/> into the converter.
		/// </summary>
		public void LoadFromFile(string path)
		{
			this.FileName = Path.GetFileName(path);
			this.DirName = Path.GetDirectoryName(path);
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				LoadFromStream(stream);
			}
		}

		/// <summary>
		/// Reads the plot from the stream, from its current position to its end, into the
		/// converter. A file cut short loads what it holds.
		/// </summary>
		public void LoadFromStream(Stream stream)
		{
			MemoryStream memory = new MemoryStream();
			byte[] chunk = new byte[65536];
			int count;
			try
			{
				while ((count = stream.Read(chunk, 0, chunk.Length)) > 0)
					memory.Write(chunk, 0, count);
			}
			catch (IOException)
			{
				// A stream that breaks off is read as far as it goes.
			}
			this.FileBufer = memory.ToArray();
			this.streamLength = this.FileBufer.Length;
			this.bufferPosition = 0;
			this.converter.OnBeforeRead(this);
			try
			{
				Parse();
			}
			finally
			{
				try
				{
					FlushStroke();
					this.hpLineBuf.EndRaster();
				}
				catch (Exception)
				{
				}
				this.converter.OnAfterRead(this);
			}
		}

		/// <summary>
		/// Sets everything IN (initialize) sets: pens and their colours and widths, scaling, line
		/// type, fill, label settings and polygon mode. The pen goes to the origin, up.
		/// </summary>
		internal void Reset()
		{
			this.stroke = new List<DPoint>();
			if (this.lineTypes == null)
				this.lineTypes = new Dictionary<string, CADLineType>();
			this.penPos = DPoint.Empty;
			this.pclCursor = DPoint.Empty;
			this.pclUnitsPerInch = 300;
			this.pageTop = 0;
			this.penIsDown = false;
			this.relativeMode = false;
			this.currentPen = 1;
			this.rotation = 0;
			this.P1 = DPoint.Empty;
			this.P2 = new DPoint(Export_DXF.PaperSizeWidth, Export_DXF.PaperSizeHeight, 0);
			this.scaling = false;
			this.scaleType = 0;
			this.scaleParams = null;
			this.SC = DPoint.Empty;
			this.SP = new DPoint(1, 1, 1);
			this.polygonMode = false;
			if (this.pObjs != null)
				this.pObjs.Clear();
			if (this.Scopus != null)
				this.Scopus.Clear();
			this.isActive = true;
			SetDefaults();
			this.widthRelative = false;
			ResetPens();
		}

		/// <summary>
		/// Forgets the layers, line types and text style made so far, for a converter whose
		/// tables have been made anew.
		/// </summary>
		internal void ForgetTables()
		{
			if (this.penTable != null)
				for (int i = 0; i < this.penTable.Length; i++)
					this.penTable[i].Layer = null;
			if (this.lineTypes != null)
				this.lineTypes.Clear();
			this.textStyle = null;
		}

		/// <summary>
		/// The settings DF (default values) restores; unlike IN it keeps P1, P2, the rotation and
		/// the pens.
		/// </summary>
		private void SetDefaults()
		{
			this.Tolerance = (float)DefaultChordAngle;
			this.lineType = 0;
			this.solidLine = true;
			this.lineTypeLength = 4;
			this.lineTypeMode = 0;
			this.savedLineType = NoLineType;
			this.savedLineTypeLength = 4;
			this.savedLineTypeMode = 0;
			this.fillType = 1;
			this.fillSpacing = 0;
			this.fillAngle = 0;
			this.ShadeLevel = 100;
			this.colorRange = new double[] { 0, 255, 0, 255, 0, 255 };
			this.charWidth = HpglDefaults.CharWidthCm * 10 * PlotterUnitsPerMm;
			this.charHeight = HpglDefaults.CharHeightCm * 10 * PlotterUnitsPerMm;
			this.SymbolSize = new DPoint(this.charWidth, this.charHeight, 0);
			this.dirRun = 1;
			this.dirRise = 0;
			this.slantTan = 0;
			this.labelOrigin = 1;
			this.labelTerminator = (byte)HpglDefaults.LabelTerminator;
			this.terminatorPrinted = false;
			this.extraSpace = 0;
			this.extraLine = 0;
			this.standardSet = 277;
			this.alternateSet = 277;
			this.alternateSelected = false;
			this.labelContinues = false;
			this.scaling = false;
		}

		/// <summary>
		/// Gives every pen its default colour (the HP-GL/2 palette: 0 white, 1 black, 2 red,
		/// 3 green, 4 yellow, 5 blue, 6 magenta, 7 cyan, repeated) and width.
		/// </summary>
		private void ResetPens()
		{
			if (this.penTable == null)
				return;
			for (int i = 0; i < this.penTable.Length; i++)
			{
				this.penTable[i].Color = DefaultPenColor(i);
				this.penTable[i].Width = HpglPen.DefaultWidth;
			}
		}

		private static Color DefaultPenColor(int pen)
		{
			// COLOR_COLORS is the black-to-white RGB order with black as the foreground colour;
			// pen n takes entry n - 1, and pen 0 (and every eighth pen) white.
			return Export_DXF.COLOR_COLORS[(pen + 7) & 7];
		}
		#endregion

		#region Parser
		private bool AtEnd
		{
			get { return this.bufferPosition >= this.streamLength; }
		}

		private static bool IsLetter(int c)
		{
			return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z');
		}

		private static bool IsDigit(int c)
		{
			return c >= '0' && c <= '9';
		}

		private void Parse()
		{
			while (this.bufferPosition < this.streamLength)
			{
				int c = this.FileBufer[this.bufferPosition];
				if (c == ESC)
				{
					this.bufferPosition++;
					ReadEscape();
					continue;
				}
				if (c == '@' && StartsWith("@PJL"))
				{
					ReadJobLine();
					continue;
				}
				if (!this.isActive)
				{
					// PCL text and control codes: not drawn.
					this.bufferPosition++;
					continue;
				}
				if (IsLetter(c) && this.bufferPosition + 1 < this.streamLength && IsLetter(this.FileBufer[this.bufferPosition + 1]))
				{
					string mnemonic = new string(new char[] { char.ToUpperInvariant((char)c), char.ToUpperInvariant((char)this.FileBufer[this.bufferPosition + 1]) });
					this.bufferPosition += 2;
					try
					{
						Execute(mnemonic);
					}
					catch (Exception)
					{
						// An instruction that cannot be carried out is left out; the plot goes on
						// with the next one.
						SkipParameters();
					}
					continue;
				}
				// Separators, ';' and stray characters between instructions.
				this.bufferPosition++;
			}
		}

		private bool StartsWith(string text)
		{
			if (this.bufferPosition + text.Length > this.streamLength)
				return false;
			for (int i = 0; i < text.Length; i++)
				if (this.FileBufer[this.bufferPosition + i] != text[i])
					return false;
			return true;
		}

		/// <summary>
		/// A PJL line (job control before the plot): skipped, except that ENTER LANGUAGE switches
		/// to HP-GL/2 or to PCL.
		/// </summary>
		private void ReadJobLine()
		{
			int start = this.bufferPosition;
			while (this.bufferPosition < this.streamLength && this.FileBufer[this.bufferPosition] != '\n' && this.FileBufer[this.bufferPosition] != ESC)
				this.bufferPosition++;
			string line = Encoding.ASCII.GetString(this.FileBufer, start, this.bufferPosition - start).ToUpperInvariant();
			int enter = line.IndexOf("ENTER LANGUAGE");
			if (enter >= 0)
				this.isActive = line.IndexOf("HPGL", enter) >= 0 || line.IndexOf("HP-GL", enter) >= 0;
		}

		/// <summary>
		/// Skips separators and tells whether a number comes next.
		/// </summary>
		private bool NextIsNumber()
		{
			while (this.bufferPosition < this.streamLength)
			{
				int c = this.FileBufer[this.bufferPosition];
				if (c == ',' || (c <= ' ' && c != ESC))
				{
					this.bufferPosition++;
					continue;
				}
				return IsDigit(c) || c == '-' || c == '+' || c == '.';
			}
			return false;
		}

		private bool ReadNumber(out double value)
		{
			value = 0;
			if (!NextIsNumber())
				return false;
			bool negative = false;
			int c = this.FileBufer[this.bufferPosition];
			if (c == '-' || c == '+')
			{
				negative = c == '-';
				this.bufferPosition++;
			}
			bool digits = false;
			double result = 0;
			while (this.bufferPosition < this.streamLength && IsDigit(this.FileBufer[this.bufferPosition]))
			{
				result = result * 10 + (this.FileBufer[this.bufferPosition] - '0');
				this.bufferPosition++;
				digits = true;
			}
			if (this.bufferPosition < this.streamLength && this.FileBufer[this.bufferPosition] == '.')
			{
				this.bufferPosition++;
				double scale = 0.1;
				while (this.bufferPosition < this.streamLength && IsDigit(this.FileBufer[this.bufferPosition]))
				{
					result += (this.FileBufer[this.bufferPosition] - '0') * scale;
					scale *= 0.1;
					this.bufferPosition++;
					digits = true;
				}
			}
			// HP-GL/2 numbers lie within -2^30 .. 2^30 - 1; longer ones are cut to that range.
			value = Math.Max(-1073741824.0, Math.Min(1073741823.0, negative ? -result : result));
			return digits;
		}

		/// <summary>
		/// Reads the numeric parameters of an instruction, up to the terminator or the next
		/// instruction.
		/// </summary>
		private List<double> ReadParams()
		{
			List<double> result = new List<double>();
			double value;
			while (ReadNumber(out value))
				result.Add(value);
			return result;
		}

		private static double Param(List<double> values, int index, double defaultValue)
		{
			return index < values.Count ? values[index] : defaultValue;
		}

		/// <summary>
		/// Skips the parameters of an instruction the reader does not run, quoted strings
		/// included.
		/// </summary>
		private void SkipParameters()
		{
			while (this.bufferPosition < this.streamLength)
			{
				int c = this.FileBufer[this.bufferPosition];
				if (c == ';')
				{
					this.bufferPosition++;
					return;
				}
				if (c == ESC || IsLetter(c))
					return;
				this.bufferPosition++;
				if (c == '"')
				{
					while (this.bufferPosition < this.streamLength && this.FileBufer[this.bufferPosition] != '"')
						this.bufferPosition++;
					this.bufferPosition++;
				}
			}
		}

		private void Execute(string mnemonic)
		{
			List<double> p;
			switch (mnemonic)
			{
				case "IN":
					FlushStroke();
					SkipParameters();
					Reset();
					break;
				case "DF":
					FlushStroke();
					SkipParameters();
					SetDefaults();
					break;
				case "SP":
					p = ReadParams();
					SelectPen((int)Param(p, 0, 0));
					break;
				case "PU":
				case "PD":
					this.penIsDown = mnemonic == "PD";
					if (!this.penIsDown)
						FlushStroke();
					PlotPoints(ReadParams());
					break;
				case "PA":
				case "PR":
					this.relativeMode = mnemonic == "PR";
					PlotPoints(ReadParams());
					break;
				case "PE":
					ReadPolylineEncoded();
					break;
				case "CI":
					p = ReadParams();
					if (p.Count > 0)
						Circle(p[0] * Math.Abs(this.SP.X), Param(p, 1, 0));
					break;
				case "AA":
				case "AR":
					p = ReadParams();
					if (p.Count >= 3)
					{
						DPoint center = mnemonic == "AA" ? UserToPlot(p[0], p[1]) : this.penPos + DeltaToPlot(p[0], p[1]);
						ArcAround(center, p[2], Param(p, 3, 0));
					}
					break;
				case "AT":
				case "RT":
					p = ReadParams();
					if (p.Count >= 4)
					{
						DPoint middle, end;
						if (mnemonic == "AT")
						{
							middle = UserToPlot(p[0], p[1]);
							end = UserToPlot(p[2], p[3]);
						}
						else
						{
							middle = this.penPos + DeltaToPlot(p[0], p[1]);
							end = this.penPos + DeltaToPlot(p[2], p[3]);
						}
						ArcThrough(middle, end);
					}
					break;
				case "BZ":
				case "BR":
					Bezier(ReadParams(), mnemonic == "BR");
					break;
				case "EA":
				case "ER":
				case "RA":
				case "RR":
					p = ReadParams();
					if (p.Count >= 2)
					{
						DPoint corner = mnemonic[1] == 'A' ? UserToPlot(p[0], p[1]) : this.penPos + DeltaToPlot(p[0], p[1]);
						Rectangle(corner, mnemonic[0] == 'R');
					}
					break;
				case "WG":
				case "EW":
					p = ReadParams();
					if (p.Count >= 3)
						Wedge(p[0] * Math.Abs(this.SP.X), p[1], p[2], Param(p, 3, 0), mnemonic == "WG");
					break;
				case "PM":
					p = ReadParams();
					PolygonMode((int)Param(p, 0, 0));
					break;
				case "FP":
					SkipParameters();
					FillPolygonBuffer();
					break;
				case "EP":
					SkipParameters();
					EdgePolygonBuffer();
					break;
				case "FT":
					p = ReadParams();
					SetFillType(p);
					break;
				case "LT":
					p = ReadParams();
					SetLineType(p);
					break;
				case "PW":
					p = ReadParams();
					SetPenWidth(p);
					break;
				case "WU":
					p = ReadParams();
					this.widthRelative = Param(p, 0, 0) == 1;
					for (int i = 0; i < this.penTable.Length; i++)
						this.penTable[i].Width = this.widthRelative ? 0.001 * Diagonal() : HpglPen.DefaultWidth;
					break;
				case "NP":
					SkipParameters();
					ResetPens();
					break;
				case "PC":
					p = ReadParams();
					SetPenColor(p);
					break;
				case "CR":
					p = ReadParams();
					if (p.Count >= 6)
						this.colorRange = p.GetRange(0, 6).ToArray();
					else
						this.colorRange = new double[] { 0, 255, 0, 255, 0, 255 };
					break;
				case "LB":
					ReadLabel();
					break;
				case "DT":
					ReadTerminator();
					break;
				case "SI":
					p = ReadParams();
					if (p.Count >= 2)
						SetCharSize(p[0] * 10 * PlotterUnitsPerMm, p[1] * 10 * PlotterUnitsPerMm);
					else
						SetCharSize(HpglDefaults.CharWidthCm * 10 * PlotterUnitsPerMm, HpglDefaults.CharHeightCm * 10 * PlotterUnitsPerMm);
					break;
				case "SR":
					p = ReadParams();
					SetCharSize(Param(p, 0, 0.75) / 100.0 * Math.Abs(this.P2.X - this.P1.X),
						Param(p, 1, 1.5) / 100.0 * Math.Abs(this.P2.Y - this.P1.Y));
					break;
				case "DI":
				case "DR":
					p = ReadParams();
					SetDirection(p, mnemonic == "DR");
					break;
				case "SL":
					p = ReadParams();
					this.slantTan = Param(p, 0, 0);
					break;
				case "LO":
					p = ReadParams();
					this.labelOrigin = (int)Param(p, 0, 1);
					break;
				case "ES":
					p = ReadParams();
					this.extraSpace = Param(p, 0, 0);
					this.extraLine = Param(p, 1, 0);
					break;
				case "CP":
					p = ReadParams();
					CharacterPlot(p);
					break;
				case "SD":
				case "AD":
					p = ReadParams();
					DefineFont(p, mnemonic == "AD");
					break;
				case "SS":
					SkipParameters();
					this.alternateSelected = false;
					break;
				case "SA":
					SkipParameters();
					this.alternateSelected = true;
					break;
				case "CS":
				case "CA":
					p = ReadParams();
					// HP-GL character set numbers: 0 is ASCII, the others are national variants of
					// it; all of them read the upper half as the default alphabet.
					if (mnemonic == "CS")
						this.standardSet = 277;
					else
						this.alternateSet = 277;
					break;
				case "SC":
					p = ReadParams();
					SetScale(p);
					break;
				case "IP":
					p = ReadParams();
					SetInputPoints(p);
					break;
				case "IR":
					p = ReadParams();
					SetRelativeInputPoints(p);
					break;
				case "RO":
					p = ReadParams();
					FlushStroke();
					this.rotation = ((int)Param(p, 0, 0) % 360 + 360) % 360;
					break;
				case "PS":
					p = ReadParams();
					if (p.Count >= 1)
					{
						double length = p[0];
						double width = Param(p, 1, p[0]);
						this.P1 = DPoint.Empty;
						this.P2 = new DPoint(length, width, 0);
						this.pageTop = width;
						this.pclCursor.Y = this.pageTop;
						UpdateScale();
					}
					break;
				default:
					// An instruction the reader does not run is skipped with its parameters.
					SkipParameters();
					break;
			}
		}
		#endregion

		#region Coordinates
		/// <summary>
		/// A point given in the current units (user units while SC scaling is on) in plotter units.
		/// </summary>
		private DPoint UserToPlot(double x, double y)
		{
			if (!this.scaling)
				return new DPoint(x, y, 0);
			return new DPoint(this.SC.X + x * this.SP.X, this.SC.Y + y * this.SP.Y, 0);
		}

		private DPoint DeltaToPlot(double dx, double dy)
		{
			if (!this.scaling)
				return new DPoint(dx, dy, 0);
			return new DPoint(dx * this.SP.X, dy * this.SP.Y, 0);
		}

		/// <summary>
		/// A plotter point in drawing coordinates: turned by the RO rotation.
		/// </summary>
		private DPoint ToDrawing(DPoint p)
		{
			switch (this.rotation)
			{
				case 90:
					return new DPoint(-p.Y, p.X, 0);
				case 180:
					return new DPoint(-p.X, -p.Y, 0);
				case 270:
					return new DPoint(p.Y, -p.X, 0);
				default:
					return new DPoint(p.X, p.Y, 0);
			}
		}

		private double Diagonal()
		{
			double dx = this.P2.X - this.P1.X;
			double dy = this.P2.Y - this.P1.Y;
			return Math.Sqrt(dx * dx + dy * dy);
		}

		private void SetScale(List<double> p)
		{
			if (p.Count < 4)
			{
				this.scaling = false;
				this.scaleParams = null;
				return;
			}
			this.scaleParams = p.ToArray();
			this.scaleType = (int)Param(p, 4, 0);
			this.scaling = true;
			UpdateScale();
		}

		/// <summary>
		/// Works out the user-to-plotter factors (SP) and offset (SC) from the SC parameters and
		/// the scaling points P1 and P2.
		/// </summary>
		private void UpdateScale()
		{
			if (!this.scaling || this.scaleParams == null)
				return;
			double[] s = this.scaleParams;
			double fx, fy, ox, oy;
			if (this.scaleType == 2)
			{
				// Point factor: Xmin, X factor, Ymin, Y factor.
				fx = s[1];
				fy = s[3];
				ox = this.P1.X - s[0] * fx;
				oy = this.P1.Y - s[2] * fy;
			}
			else
			{
				double ux = s[1] - s[0];
				double uy = s[3] - s[2];
				double px = this.P2.X - this.P1.X;
				double py = this.P2.Y - this.P1.Y;
				fx = ux != 0 ? px / ux : 1;
				fy = uy != 0 ? py / uy : 1;
				ox = this.P1.X - s[0] * fx;
				oy = this.P1.Y - s[2] * fy;
				if (this.scaleType == 1)
				{
					// Isotropic: the smaller factor on both axes, the spare room shared out by the
					// left and bottom percentages (centred by default).
					double f = Math.Min(Math.Abs(fx), Math.Abs(fy));
					fx = fx < 0 ? -f : f;
					fy = fy < 0 ? -f : f;
					double left = s.Length > 5 ? s[5] : 50;
					double bottom = s.Length > 6 ? s[6] : 50;
					ox = this.P1.X + (px - ux * fx) * left / 100.0 - s[0] * fx;
					oy = this.P1.Y + (py - uy * fy) * bottom / 100.0 - s[2] * fy;
				}
			}
			if (fx == 0)
				fx = 1;
			if (fy == 0)
				fy = 1;
			this.SP = new DPoint(fx, fy, 1);
			this.SC = new DPoint(ox, oy, 0);
		}

		private void SetInputPoints(List<double> p)
		{
			if (p.Count >= 2)
			{
				DPoint size = this.P2 - this.P1;
				this.P1 = new DPoint(p[0], p[1], 0);
				this.P2 = p.Count >= 4 ? new DPoint(p[2], p[3], 0) : this.P1 + size;
			}
			else
			{
				this.P1 = DPoint.Empty;
				this.P2 = new DPoint(Export_DXF.PaperSizeWidth, Export_DXF.PaperSizeHeight, 0);
			}
			UpdateScale();
		}

		/// <summary>
		/// IR: P1 and P2 as percentages of the default plotting area.
		/// </summary>
		private void SetRelativeInputPoints(List<double> p)
		{
			double w = Export_DXF.PaperSizeWidth;
			double h = Export_DXF.PaperSizeHeight;
			List<double> absolute = new List<double>();
			for (int i = 0; i < p.Count && i < 4; i++)
				absolute.Add(p[i] / 100.0 * ((i & 1) == 0 ? w : h));
			SetInputPoints(absolute);
		}
		#endregion

		#region Pens
		private void SelectPen(int pen)
		{
			if (pen < 0)
				pen = 0;
			if (pen >= this.penTable.Length)
				pen = pen % this.penTable.Length;
			if (pen != this.currentPen)
			{
				FlushStroke();
				this.currentPen = pen;
			}
		}

		private bool PenDraws
		{
			get { return this.currentPen != 0; }
		}

		private void SetPenWidth(List<double> p)
		{
			FlushStroke();
			double width;
			if (p.Count == 0)
				width = this.widthRelative ? 0.001 * Diagonal() : HpglPen.DefaultWidth;
			else if (this.widthRelative)
				width = p[0] / 100.0 * Diagonal();
			else
				width = p[0] * PlotterUnitsPerMm;
			if (p.Count >= 2)
			{
				int pen = (int)p[1];
				if (pen >= 0 && pen < this.penTable.Length)
					this.penTable[pen].Width = width;
			}
			else
			{
				for (int i = 0; i < this.penTable.Length; i++)
					this.penTable[i].Width = width;
			}
		}

		private void SetPenColor(List<double> p)
		{
			FlushStroke();
			if (p.Count == 0)
			{
				ResetPens();
				return;
			}
			int pen = (int)p[0];
			if (pen < 0 || pen >= this.penTable.Length)
				return;
			if (p.Count < 4)
			{
				this.penTable[pen].Color = DefaultPenColor(pen);
				return;
			}
			int r = RangeToByte(p[1], 0);
			int g = RangeToByte(p[2], 2);
			int b = RangeToByte(p[3], 4);
			// Black is the foreground colour, as pen 1 is by default.
			this.penTable[pen].Color = (r | g | b) == 0 ? CADConst.clNone : Color.FromArgb(r, g, b);
		}

		private int RangeToByte(double value, int index)
		{
			double low = this.colorRange[index];
			double high = this.colorRange[index + 1];
			if (high == low)
				return 0;
			double v = (value - low) / (high - low) * 255.0;
			return (int)Math.Round(Math.Max(0, Math.Min(255, v)));
		}

		private Color PenColor
		{
			get { return this.penTable[this.currentPen].Color; }
		}

		/// <summary>
		/// The layer of the current pen, made the first time the pen draws.
		/// </summary>
		private CADLayer PenLayer()
		{
			HpglPen pen = this.penTable[this.currentPen];
			if (pen.Layer == null)
			{
				CADLayer layer = new CADLayer();
				layer.Name = "Pen " + this.currentPen.ToString();
				layer.Color = pen.Color;
				layer.Visible = true;
				CADGroup layers = this.converter.GetSection(ConvSection.Layers);
				if (layers != null)
					layers.AddEntity(layer);
				this.converter.Loads(layer);
				pen.Layer = layer;
			}
			return pen.Layer;
		}

		/// <summary>
		/// Gives the entity the current pen's colour, layer, width and line type and adds it to
		/// the drawing.
		/// </summary>
		private void AddEntity(CADEntity entity, bool withLineType)
		{
			entity.Color = this.PenColor;
			entity.Layer = PenLayer();
			CADPenLine line = entity as CADPenLine;
			if (line != null)
			{
				line.LineWeight = this.penTable[this.currentPen].Width;
				if (withLineType && !this.solidLine)
					line.LineType = CurrentLineType();
			}
			Store(entity);
		}

		/// <summary>
		/// Loads the entity and adds it to the drawing's entities.
		/// </summary>
		private void Store(CADEntity entity)
		{
			this.converter.Loads(entity);
			CADGroup entities = this.converter.GetSection(ConvSection.Entities);
			if (entities != null)
				entities.AddEntity(entity);
			this.converter.OnCreate(entity);
			this.Object_Count++;
		}
		#endregion

		#region Line types
		private void SetLineType(List<double> p)
		{
			FlushStroke();
			if (p.Count == 0)
			{
				if (!this.solidLine)
				{
					this.savedLineType = this.lineType;
					this.savedLineTypeLength = this.lineTypeLength;
					this.savedLineTypeMode = this.lineTypeMode;
				}
				this.solidLine = true;
				return;
			}
			int type = (int)p[0];
			if (type == 99)
			{
				// Back to the line type in force before the last solid LT.
				if (this.solidLine && this.savedLineType != NoLineType)
				{
					this.lineType = this.savedLineType;
					this.lineTypeLength = this.savedLineTypeLength;
					this.lineTypeMode = this.savedLineTypeMode;
					this.solidLine = false;
				}
				return;
			}
			if (type < -8 || type > 8)
				return;
			this.lineType = type;
			this.lineTypeLength = Param(p, 1, 4);
			if (this.lineTypeLength <= 0)
				this.lineTypeLength = 4;
			this.lineTypeMode = (int)Param(p, 2, 0);
			this.solidLine = false;
		}

		/// <summary>
		/// The line type of the current LT settings, made once for each type and pattern length.
		/// </summary>
		private CADLineType CurrentLineType()
		{
			double length = this.lineTypeMode == 1 ? this.lineTypeLength * PlotterUnitsPerMm : this.lineTypeLength / 100.0 * Diagonal();
			if (length <= 0)
				length = PlotterUnitsPerMm;
			string name = "HPGL_LT" + this.lineType.ToString() + "_" + Math.Round(length).ToString(System.Globalization.CultureInfo.InvariantCulture);
			CADLineType result;
			if (this.lineTypes.TryGetValue(name, out result))
				return result;
			float[] pattern = Export_DXF.LINE_TYPES[this.lineType + 8];
			double[] dashes = new double[pattern.Length];
			for (int i = 0; i < pattern.Length; i++)
				dashes[i] = pattern[i] * length;
			result = new CADLineType();
			result.Name = name;
			result.Lines.Initialize(dashes);
			this.converter.Loads(result);
			CADGroup table = this.converter.GetSection(ConvSection.LTypes);
			if (table != null)
				table.AddEntity(result);
			this.lineTypes[name] = result;
			return result;
		}
		#endregion

		#region Vectors
		/// <summary>
		/// Moves through the coordinate pairs with the current pen state and plot mode.
		/// </summary>
		private void PlotPoints(List<double> p)
		{
			for (int i = 0; i + 1 < p.Count; i += 2)
			{
				DPoint target = this.relativeMode ? this.penPos + DeltaToPlot(p[i], p[i + 1]) : UserToPlot(p[i], p[i + 1]);
				if (this.penIsDown)
					LineTo(target);
				else
					MoveTo(target);
			}
		}

		private void MoveTo(DPoint target)
		{
			this.labelContinues = false;
			if (this.polygonMode)
			{
				StartSubpolygon(target);
			}
			else
			{
				FlushStroke();
			}
			this.penPos = target;
		}

		private void LineTo(DPoint target)
		{
			this.labelContinues = false;
			if (this.polygonMode)
			{
				AddPolygonPoint(target);
			}
			else if (this.PenDraws)
			{
				if (this.stroke.Count == 0)
					this.stroke.Add(this.penPos);
				this.stroke.Add(target);
			}
			this.penPos = target;
		}

		/// <summary>
		/// Makes the vectors drawn since the pen went down into a polyline.
		/// </summary>
		private void FlushStroke()
		{
			if (this.stroke == null || this.stroke.Count == 0)
				return;
			List<DPoint> points = this.stroke;
			this.stroke = new List<DPoint>();
			if (points.Count < 2)
				return;
			AddPolyline(points, false);
		}

		private void AddPolyline(List<DPoint> points, bool closed)
		{
			CADPolyLine polyline = new CADPolyLine();
			for (int i = 0; i < points.Count; i++)
			{
				CADVertex vertex = new CADVertex();
				vertex.Point = ToDrawing(points[i]);
				polyline.AddEntity(vertex);
			}
			polyline.Closed = closed;
			AddEntity(polyline, true);
		}

		/// <summary>
		/// PE: polyline encoded. Numbers are base-64 (or base-32 after '7') digits, the low bit
		/// of each the sign; flags ':' pen, '<' pen up for the next point, '>' fraction bits,
		/// '=' absolute next point.
		/// </summary>
		private void ReadPolylineEncoded()
		{
			// The flags of PE hold inside it only: the pen state before it comes back after it.
			bool wasDown = this.penIsDown;
			bool sevenBit = false;
			bool nextUp = false;
			bool nextAbsolute = false;
			int fractionBits = 0;
			while (this.bufferPosition < this.streamLength)
			{
				int c = this.FileBufer[this.bufferPosition];
				if (c == ';')
				{
					this.bufferPosition++;
					break;
				}
				if (c == ESC)
					break;
				switch (c)
				{
					case ':':
						this.bufferPosition++;
						long pen;
						if (ReadEncoded(sevenBit, out pen))
							SelectPen((int)pen);
						continue;
					case '<':
						this.bufferPosition++;
						nextUp = true;
						continue;
					case '>':
						this.bufferPosition++;
						long bits;
						if (ReadEncoded(sevenBit, out bits))
							fractionBits = (int)Math.Max(0, Math.Min(26, bits));
						continue;
					case '=':
						this.bufferPosition++;
						nextAbsolute = true;
						continue;
					case '7':
						this.bufferPosition++;
						sevenBit = true;
						continue;
				}
				if (c < 63)
				{
					// Spaces and line ends inside the data.
					this.bufferPosition++;
					continue;
				}
				long x, y;
				if (!ReadEncoded(sevenBit, out x) || !ReadEncoded(sevenBit, out y))
					break;
				double divisor = 1L << fractionBits;
				double fx = x / divisor;
				double fy = y / divisor;
				DPoint target = nextAbsolute ? UserToPlot(fx, fy) : this.penPos + DeltaToPlot(fx, fy);
				if (nextUp)
				{
					this.penIsDown = false;
					MoveTo(target);
				}
				else
				{
					this.penIsDown = true;
					LineTo(target);
				}
				nextUp = false;
				nextAbsolute = false;
			}
			if (!wasDown)
				FlushStroke();
			this.penIsDown = wasDown;
		}

		private bool ReadEncoded(bool sevenBit, out long value)
		{
			value = 0;
			long multiplier = 1;
			int baseValue = sevenBit ? 32 : 64;
			while (this.bufferPosition < this.streamLength)
			{
				int c = this.FileBufer[this.bufferPosition];
				int digit;
				bool last;
				if (sevenBit)
				{
					if (c >= 63 && c <= 94) { digit = c - 63; last = false; }
					else if (c >= 95 && c <= 126) { digit = c - 95; last = true; }
					else if (c < 33) { this.bufferPosition++; continue; }
					else return false;
				}
				else
				{
					if (c >= 63 && c <= 126) { digit = c - 63; last = false; }
					else if (c >= 191 && c <= 254) { digit = c - 191; last = true; }
					else if (c < 33) { this.bufferPosition++; continue; }
					else return false;
				}
				this.bufferPosition++;
				value += digit * multiplier;
				multiplier *= baseValue;
				if (last)
				{
					value = (value & 1) != 0 ? -(value >> 1) : value >> 1;
					return true;
				}
				if (multiplier > (1L << 50))
					return false;
			}
			return false;
		}
		#endregion

		#region Arcs and circles
		private double ChordStep(double chord)
		{
			// CT0 (default) gives the chord as an angle; 0 or out of range uses 5 degrees.
			if (chord >= 0.5 && chord <= 180)
				return chord;
			return this.Tolerance;
		}

		private static DPoint PointOnCircle(DPoint center, double radius, double degrees)
		{
			double a = degrees * Math.PI / 180.0;
			return new DPoint(center.X + radius * Math.Cos(a), center.Y + radius * Math.Sin(a), 0);
		}

		private static double AngleOf(DPoint center, DPoint p)
		{
			return Math.Atan2(p.Y - center.Y, p.X - center.X) * 180.0 / Math.PI;
		}

		/// <summary>
		/// Points of an arc from <paramref name="start"/> degrees through <paramref name="sweep"/>
		/// degrees, the first point left out.
		/// </summary>
		private static List<DPoint> ArcPoints(DPoint center, double radius, double start, double sweep, double step)
		{
			List<DPoint> result = new List<DPoint>();
			int count = Math.Max(1, (int)Math.Ceiling(Math.Abs(sweep) / step));
			for (int i = 1; i <= count; i++)
				result.Add(PointOnCircle(center, radius, start + sweep * i / count));
			return result;
		}

		/// <summary>
		/// CI: a circle round the pen position, drawn whatever the pen state; the pen stays.
		/// </summary>
		private void Circle(double radius, double chord)
		{
			radius = Math.Abs(radius);
			if (radius == 0)
				return;
			if (this.polygonMode)
			{
				DPoint back = this.penPos;
				CloseSubpolygon();
				List<DPoint> ring = new List<DPoint>();
				ring.Add(PointOnCircle(back, radius, 0));
				ring.AddRange(ArcPoints(back, radius, 0, 360, ChordStep(chord)));
				this.Scopus.Add(ring);
				StartSubpolygon(back);
				return;
			}
			FlushStroke();
			if (!this.PenDraws)
				return;
			CADCircle circle = new CADCircle();
			circle.Point = ToDrawing(this.penPos);
			circle.Radius = radius;
			AddEntity(circle, true);
		}

		/// <summary>
		/// AA / AR: an arc round <paramref name="center"/> from the pen position through the
		/// sweep (counter-clockwise when positive); the pen ends at the end of the arc.
		/// </summary>
		private void ArcAround(DPoint center, double sweep, double chord)
		{
			double radius = Math.Sqrt((this.penPos.X - center.X) * (this.penPos.X - center.X) + (this.penPos.Y - center.Y) * (this.penPos.Y - center.Y));
			double start = AngleOf(center, this.penPos);
			if (sweep > 360)
				sweep = 360;
			if (sweep < -360)
				sweep = -360;
			DPoint end = radius == 0 ? this.penPos : PointOnCircle(center, radius, start + sweep);
			DrawArc(center, radius, start, sweep, chord, end);
		}

		private void DrawArc(DPoint center, double radius, double start, double sweep, double chord, DPoint end)
		{
			this.labelContinues = false;
			if (radius == 0 || sweep == 0)
			{
				if (this.penIsDown)
					LineTo(end);
				else
					MoveTo(end);
				return;
			}
			if (!this.penIsDown)
			{
				MoveTo(end);
				return;
			}
			if (this.polygonMode)
			{
				foreach (DPoint point in ArcPoints(center, radius, start, sweep, ChordStep(chord)))
					AddPolygonPoint(point);
				this.penPos = end;
				return;
			}
			FlushStroke();
			if (this.PenDraws)
			{
				if (Math.Abs(sweep) >= 360)
				{
					CADCircle circle = new CADCircle();
					circle.Point = ToDrawing(center);
					circle.Radius = radius;
					AddEntity(circle, true);
				}
				else
				{
					double from = sweep > 0 ? start : start + sweep;
					double to = sweep > 0 ? start + sweep : start;
					CADArc arc = new CADArc();
					arc.Point = ToDrawing(center);
					arc.Radius = radius;
					arc.StartAngle = NormalizeAngle(from + this.rotation);
					arc.EndAngle = NormalizeAngle(to + this.rotation);
					AddEntity(arc, true);
				}
			}
			this.penPos = end;
		}

		private static double NormalizeAngle(double degrees)
		{
			degrees %= 360;
			if (degrees < 0)
				degrees += 360;
			return degrees;
		}

		/// <summary>
		/// AT / RT: the arc from the pen position through <paramref name="middle"/> to
		/// <paramref name="end"/>; three points on a line give a line.
		/// </summary>
		private void ArcThrough(DPoint middle, DPoint end)
		{
			DPoint a = this.penPos;
			double d = 2 * (a.X * (middle.Y - end.Y) + middle.X * (end.Y - a.Y) + end.X * (a.Y - middle.Y));
			if (Math.Abs(d) < 1e-9)
			{
				if (this.penIsDown)
					LineTo(end);
				else
					MoveTo(end);
				return;
			}
			double a2 = a.X * a.X + a.Y * a.Y;
			double m2 = middle.X * middle.X + middle.Y * middle.Y;
			double e2 = end.X * end.X + end.Y * end.Y;
			DPoint center = new DPoint(
				(a2 * (middle.Y - end.Y) + m2 * (end.Y - a.Y) + e2 * (a.Y - middle.Y)) / d,
				(a2 * (end.X - middle.X) + m2 * (a.X - end.X) + e2 * (middle.X - a.X)) / d, 0);
			double radius = Math.Sqrt((a.X - center.X) * (a.X - center.X) + (a.Y - center.Y) * (a.Y - center.Y));
			double start = AngleOf(center, a);
			double sweep = NormalizeAngle(AngleOf(center, end) - start);
			// d > 0: the three points turn counter-clockwise.
			if (d < 0)
				sweep -= 360;
			if (a == end)
				sweep = d < 0 ? -360 : 360;
			DrawArc(center, radius, start, sweep, 0, end);
		}

		/// <summary>
		/// BZ / BR: cubic Bezier curves, three points (two control points and the end) each.
		/// </summary>
		private void Bezier(List<double> p, bool relative)
		{
			for (int i = 0; i + 5 < p.Count; i += 6)
			{
				DPoint p0 = this.penPos;
				DPoint p1, p2, p3;
				if (relative)
				{
					p1 = p0 + DeltaToPlot(p[i], p[i + 1]);
					p2 = p0 + DeltaToPlot(p[i + 2], p[i + 3]);
					p3 = p0 + DeltaToPlot(p[i + 4], p[i + 5]);
				}
				else
				{
					p1 = UserToPlot(p[i], p[i + 1]);
					p2 = UserToPlot(p[i + 2], p[i + 3]);
					p3 = UserToPlot(p[i + 4], p[i + 5]);
				}
				const int segments = 16;
				for (int k = 1; k <= segments; k++)
				{
					double t = (double)k / segments;
					double u = 1 - t;
					double b0 = u * u * u, b1 = 3 * u * u * t, b2 = 3 * u * t * t, b3 = t * t * t;
					DPoint q = new DPoint(b0 * p0.X + b1 * p1.X + b2 * p2.X + b3 * p3.X,
						b0 * p0.Y + b1 * p1.Y + b2 * p2.Y + b3 * p3.Y, 0);
					if (this.penIsDown)
						LineTo(q);
					else
						MoveTo(q);
				}
				this.penPos = p3;
			}
		}
		#endregion

		#region Polygons and fills
		private void PolygonMode(int mode)
		{
			switch (mode)
			{
				case 0:
					FlushStroke();
					this.Scopus.Clear();
					this.pObjs.Clear();
					this.polygonMode = true;
					this.pObjs.Add(this.penPos);
					break;
				case 1:
					if (this.polygonMode)
						CloseSubpolygon();
					break;
				case 2:
					if (this.polygonMode)
					{
						CloseSubpolygon();
						this.polygonMode = false;
					}
					break;
			}
		}

		private void AddPolygonPoint(DPoint point)
		{
			if (this.pObjs.Count == 0)
				this.pObjs.Add(this.penPos);
			this.pObjs.Add(point);
		}

		private void StartSubpolygon(DPoint point)
		{
			CloseSubpolygon();
			this.pObjs.Add(point);
		}

		private void CloseSubpolygon()
		{
			List<DPoint> ring = Subpolygon();
			if (ring != null)
				this.Scopus.Add(ring);
			this.pObjs.Clear();
		}

		/// <summary>
		/// The subpolygon being recorded, or null below two points. Its sides were recorded with
		/// the pen down; the closing side is one of them (the first point repeated at the end)
		/// only when the pen is down as it closes, and a ring of two points is one side.
		/// </summary>
		private List<DPoint> Subpolygon()
		{
			if (this.pObjs.Count < 2)
				return null;
			List<DPoint> ring = new List<DPoint>();
			foreach (object o in this.pObjs)
				ring.Add((DPoint)o);
			if (this.penIsDown && ring.Count >= 3)
				ring.Add(ring[0]);
			return ring;
		}

		private List<List<DPoint>> PolygonBuffer()
		{
			List<List<DPoint>> rings = new List<List<DPoint>>();
			foreach (object o in this.Scopus)
				rings.Add((List<DPoint>)o);
			List<DPoint> open = this.polygonMode ? Subpolygon() : null;
			if (open != null)
				rings.Add(open);
			return rings;
		}

		private void FillPolygonBuffer()
		{
			FlushStroke();
			List<List<DPoint>> rings = PolygonBuffer().FindAll(ring => ring.Count >= 3);
			if (rings.Count > 0)
				Fill(rings);
		}

		private void EdgePolygonBuffer()
		{
			FlushStroke();
			if (!this.PenDraws)
				return;
			foreach (List<DPoint> ring in PolygonBuffer())
				AddPolyline(ring, false);
		}

		private void SetFillType(List<double> p)
		{
			int type = (int)Param(p, 0, 1);
			this.fillType = type;
			if (type == 3 || type == 4)
			{
				if (p.Count >= 2)
					this.fillSpacing = p[1] * Math.Abs(this.SP.X);
				if (p.Count >= 3)
					this.fillAngle = p[2];
			}
			else if (type == 10)
			{
				this.ShadeLevel = (byte)Math.Max(0, Math.Min(100, Param(p, 1, 100)));
			}
		}

		/// <summary>
		/// Fills the closed outlines (even-odd) with the current fill type: solid and shaded fills
		/// as a filled polygon, line fills (FT 3 and 4) as a hatch.
		/// </summary>
		private void Fill(List<List<DPoint>> rings)
		{
			if (!this.PenDraws)
				return;
			CADCurvePolygon polygon;
			if (this.fillType == 3 || this.fillType == 4)
			{
				CADHatch hatch = new CADHatch();
				double spacing = this.fillSpacing > 0 ? this.fillSpacing : 0.01 * Diagonal();
				// No more than MaxHatchLines lines across the outlines.
				double extent = 0;
				foreach (List<DPoint> ring in rings)
					foreach (DPoint point in ring)
						extent = Math.Max(extent, Math.Max(Math.Abs(point.X - ring[0].X), Math.Abs(point.Y - ring[0].Y)));
				spacing = Math.Max(spacing, Math.Max(extent / MaxHatchLines, 1));
				AddHatchLine(hatch, this.fillAngle + this.rotation, spacing);
				if (this.fillType == 4)
					AddHatchLine(hatch, this.fillAngle + this.rotation + 90, spacing);
				polygon = hatch;
			}
			else
			{
				polygon = new CADCurvePolygon();
			}
			foreach (List<DPoint> ring in rings)
			{
				if (ring.Count < 3)
					continue;
				CAD2DBoundaryList boundary = new CAD2DBoundaryList();
				boundary.boundaryFlags = 7;
				CAD2DPolyline curve = new CAD2DPolyline();
				foreach (DPoint point in ring)
				{
					DPoint p = ToDrawing(point);
					curve.AddVertex(new CAD2DPoint(p.X, p.Y));
				}
				curve.Closed = true;
				boundary.Add(curve);
				polygon.BoundaryData.Add(boundary);
			}
			if (polygon.BoundaryData.Count == 0)
				return;
			AddEntity(polygon, false);
			if (this.fillType == 10 && this.ShadeLevel < 100)
				polygon.Color = Shade(this.PenColor, this.ShadeLevel);
		}

		private static Color Shade(Color color, double level)
		{
			if (color == CADConst.clNone)
				color = Color.Black;
			double k = Math.Max(0, Math.Min(100, level)) / 100.0;
			return Color.FromArgb(
				(int)Math.Round(255 - (255 - color.R) * k),
				(int)Math.Round(255 - (255 - color.G) * k),
				(int)Math.Round(255 - (255 - color.B) * k));
		}

		private static void AddHatchLine(CADHatch hatch, double angle, double spacing)
		{
			double a = angle * Math.PI / 180.0;
			HatchPatternData pattern = new HatchPatternData();
			pattern.baseP = DPoint.Empty;
			pattern.offset = new DPoint(-Math.Sin(a) * spacing, Math.Cos(a) * spacing, 0);
			pattern.lineAngle = (float)angle;
			pattern.isDash = false;
			pattern.lines = null;
			pattern.dashNum = 0;
			hatch.HatchPatternData.Add(pattern);
		}

		/// <summary>
		/// RA / RR fill, EA / ER edge the rectangle from the pen position to the corner; the pen
		/// stays.
		/// </summary>
		private void Rectangle(DPoint corner, bool fill)
		{
			FlushStroke();
			DPoint a = this.penPos;
			List<DPoint> ring = new List<DPoint>();
			ring.Add(a);
			ring.Add(new DPoint(corner.X, a.Y, 0));
			ring.Add(corner);
			ring.Add(new DPoint(a.X, corner.Y, 0));
			if (fill)
			{
				List<List<DPoint>> rings = new List<List<DPoint>>();
				rings.Add(ring);
				Fill(rings);
			}
			else if (this.PenDraws)
			{
				AddPolyline(ring, true);
			}
		}

		/// <summary>
		/// WG fills, EW edges the wedge (pie slice) round the pen position; the pen stays.
		/// </summary>
		private void Wedge(double radius, double start, double sweep, double chord, bool fill)
		{
			FlushStroke();
			radius = Math.Abs(radius);
			if (radius == 0)
				return;
			DPoint center = this.penPos;
			List<DPoint> ring = new List<DPoint>();
			if (Math.Abs(sweep) >= 360)
			{
				ring.Add(PointOnCircle(center, radius, start));
				ring.AddRange(ArcPoints(center, radius, start, 360, ChordStep(chord)));
				ring.RemoveAt(ring.Count - 1);
			}
			else
			{
				ring.Add(center);
				ring.Add(PointOnCircle(center, radius, start));
				ring.AddRange(ArcPoints(center, radius, start, sweep, ChordStep(chord)));
			}
			if (fill)
			{
				List<List<DPoint>> rings = new List<List<DPoint>>();
				rings.Add(ring);
				Fill(rings);
			}
			else if (this.PenDraws)
			{
				AddPolyline(ring, true);
			}
		}
		#endregion

		#region Labels
		private void SetCharSize(double width, double height)
		{
			this.charWidth = width;
			this.charHeight = height;
			this.SymbolSize = new DPoint(width, height, 0);
		}

		private void SetDirection(List<double> p, bool relative)
		{
			double run = Param(p, 0, 1);
			double rise = Param(p, 1, 0);
			if (relative)
			{
				run *= (this.P2.X - this.P1.X) / 100.0;
				rise *= (this.P2.Y - this.P1.Y) / 100.0;
			}
			if (run == 0 && rise == 0)
				run = 1;
			this.dirRun = run;
			this.dirRise = rise;
		}

		/// <summary>
		/// SD / AD: the symbol set (kind 1), pitch (kind 3) and height in points (kind 4) of the
		/// standard or alternate font.
		/// </summary>
		private void DefineFont(List<double> p, bool alternate)
		{
			for (int i = 0; i + 1 < p.Count; i += 2)
			{
				int kind = (int)p[i];
				double value = p[i + 1];
				switch (kind)
				{
					case 1:
						if (alternate)
							this.alternateSet = (int)value;
						else
							this.standardSet = (int)value;
						break;
					case 3:
						if (!alternate && value > 0)
							this.charWidth = PlotterUnitsPerInch / value / 1.5;
						break;
					case 4:
						if (!alternate && value > 0)
						{
							double height = value / 72.0 * PlotterUnitsPerInch * 0.7;
							this.charWidth *= height / this.charHeight;
							this.charHeight = height;
						}
						break;
				}
			}
			this.SymbolSize = new DPoint(this.charWidth, this.charHeight, 0);
		}

		private void ReadTerminator()
		{
			// DT t[,mode]: t is the character right after DT; mode 0 prints it, 1 does not.
			if (this.bufferPosition >= this.streamLength)
				return;
			int c = this.FileBufer[this.bufferPosition];
			if (c == ';')
			{
				this.labelTerminator = (byte)HpglDefaults.LabelTerminator;
				this.terminatorPrinted = false;
				this.bufferPosition++;
				return;
			}
			this.labelTerminator = (byte)c;
			this.bufferPosition++;
			this.terminatorPrinted = false;
			if (this.bufferPosition < this.streamLength && this.FileBufer[this.bufferPosition] == ',')
			{
				List<double> p = ReadParams();
				this.terminatorPrinted = Param(p, 0, 1) == 0;
			}
			if (this.bufferPosition < this.streamLength && this.FileBufer[this.bufferPosition] == ';')
				this.bufferPosition++;
		}

		private DPoint Direction()
		{
			double length = Math.Sqrt(this.dirRun * this.dirRun + this.dirRise * this.dirRise);
			return new DPoint(this.dirRun / length, this.dirRise / length, 0);
		}

		private double CharAdvance()
		{
			return this.charWidth * (1.5 + 1.5 * this.extraSpace);
		}

		private double LineAdvance()
		{
			return this.charHeight * (2 + 2 * this.extraLine);
		}

		/// <summary>
		/// LB: label text up to the terminator. Carriage return goes back to the start of the
		/// line, line feed one line down, backspace one character back; each run of text between
		/// them becomes a text entity. The pen ends after the last character.
		/// </summary>
		private void ReadLabel()
		{
			FlushStroke();
			if (!this.labelContinues)
				this.DSPoint = this.penPos;
			DPoint dir = Direction();
			DPoint up = new DPoint(-dir.Y, dir.X, 0);
			StringBuilder run = new StringBuilder();
			DPoint runStart = this.penPos;
			bool alternate = this.alternateSelected;
			while (this.bufferPosition < this.streamLength)
			{
				byte b = this.FileBufer[this.bufferPosition];
				if (b == ESC)
					break;
				this.bufferPosition++;
				if (b == this.labelTerminator)
				{
					if (this.terminatorPrinted && b > ' ')
					{
						if (run.Length == 0)
							runStart = this.penPos;
						run.Append(DecodeChar(b, alternate));
						this.penPos = this.penPos + Scale(dir, CharAdvance());
					}
					break;
				}
				switch (b)
				{
					case 13:
						EmitText(run, runStart, dir, up);
						double along = (this.penPos.X - this.DSPoint.X) * up.X + (this.penPos.Y - this.DSPoint.Y) * up.Y;
						this.penPos = this.DSPoint + Scale(up, along);
						continue;
					case 10:
						EmitText(run, runStart, dir, up);
						this.penPos = this.penPos - Scale(up, LineAdvance());
						continue;
					case 8:
						EmitText(run, runStart, dir, up);
						this.penPos = this.penPos - Scale(dir, CharAdvance());
						continue;
					case 14:
						EmitText(run, runStart, dir, up);
						alternate = true;
						continue;
					case 15:
						EmitText(run, runStart, dir, up);
						alternate = false;
						continue;
				}
				if (b < 32)
					continue;
				if (run.Length == 0)
					runStart = this.penPos;
				run.Append(DecodeChar(b, alternate));
				this.penPos = this.penPos + Scale(dir, CharAdvance());
			}
			EmitText(run, runStart, dir, up);
			this.labelContinues = true;
		}

		private static DPoint Scale(DPoint v, double k)
		{
			return new DPoint(v.X * k, v.Y * k, 0);
		}

		private char DecodeChar(byte code, bool alternate)
		{
			int set = alternate ? this.alternateSet : this.standardSet;
			// Windows and ISO Latin 1 sets are read with the ANSI table, all others with Roman-8.
			bool ansi = set == 14 || set == 309 || set == 629 || set == 19 * 32 + 21;
			SignTable table = ansi ? this.myDecryptDict : this.myDefaultDict;
			return HpglDefaults.Decode(table != null ? table.Items : null, code);
		}

		private void EmitText(StringBuilder run, DPoint start, DPoint dir, DPoint up)
		{
			if (run.Length == 0)
				return;
			string text = run.ToString();
			run.Length = 0;
			if (!this.PenDraws || text.Trim().Length == 0)
				return;
			// LO: 1-3 left, 4-6 centred, 7-9 right; 1, 4, 7 bottom, 2, 5, 8 middle, 3, 6, 9 top
			// (11-19 the same, half a character further off).
			int origin = this.labelOrigin > 10 ? this.labelOrigin - 10 : this.labelOrigin;
			if (origin < 1 || origin > 9)
				origin = 1;
			double length = (text.Length - 1) * CharAdvance() + this.charWidth;
			double shiftAlong = -((origin - 1) / 3) * length / 2.0;
			int vertical = (origin - 1) % 3;
			double shiftUp = -vertical * this.charHeight / 2.0;
			if (this.labelOrigin > 10)
			{
				int h = (origin - 1) / 3;
				shiftAlong += h == 0 ? this.charWidth / 2 : (h == 2 ? -this.charWidth / 2 : 0);
				shiftUp += vertical == 0 ? this.charHeight / 2 : (vertical == 2 ? -this.charHeight / 2 : 0);
			}
			DPoint position = start + Scale(dir, shiftAlong) + Scale(up, shiftUp);
			CADText entity = new CADText();
			entity.Style = TextStyle();
			entity.Text = text;
			entity.Height = this.charHeight;
			double ratio = this.charHeight != 0 ? this.charWidth / this.charHeight : 1;
			entity.XScale = (float)(ratio / (HpglDefaults.CharWidthCm / HpglDefaults.CharHeightCm));
			entity.Rotation = (float)NormalizeAngle(Math.Atan2(dir.Y, dir.X) * 180.0 / Math.PI + this.rotation);
			entity.ObliqueAngle = (float)(Math.Atan(this.slantTan) * 180.0 / Math.PI);
			entity.Point = ToDrawing(position);
			entity.Point1 = entity.Point;
			AddEntity(entity, false);
			this.m_TextCount++;
		}

		/// <summary>
		/// The text style of the labels: a TrueType sans-serif font, as SHX fonts are off for
		/// HPGL drawings.
		/// </summary>
		private CADStyle TextStyle()
		{
			if (this.textStyle == null)
			{
				this.textStyle = this.converter.StyleByName("HPGL");
				this.textStyle.FontName = "Arial";
				this.textStyle.PrimaryFont = "arial.ttf";
				this.converter.Loads(this.textStyle);
			}
			return this.textStyle;
		}

		/// <summary>
		/// CP spaces,lines: moves the pen by character cells; CP alone does a carriage return
		/// and line feed.
		/// </summary>
		private void CharacterPlot(List<double> p)
		{
			FlushStroke();
			DPoint dir = Direction();
			DPoint up = new DPoint(-dir.Y, dir.X, 0);
			if (p.Count == 0)
			{
				if (!this.labelContinues)
					this.DSPoint = this.penPos;
				double along = (this.penPos.X - this.DSPoint.X) * up.X + (this.penPos.Y - this.DSPoint.Y) * up.Y;
				this.penPos = this.DSPoint + Scale(up, along) - Scale(up, LineAdvance());
			}
			else
			{
				this.penPos = this.penPos + Scale(dir, Param(p, 0, 0) * CharAdvance()) + Scale(up, Param(p, 1, 0) * LineAdvance());
			}
			this.labelContinues = true;
		}
		#endregion

		#region PCL
		/// <summary>
		/// An escape sequence: ESC E (reset), ESC % n B / A (enter HP-GL/2 / PCL), ESC % -12345 X
		/// (leave the language) and the parameterized PCL commands, whose raster and palette
		/// commands go to the picture part; the data of any other command with a byte count is
		/// skipped.
		/// </summary>
		private void ReadEscape()
		{
			if (this.bufferPosition >= this.streamLength)
				return;
			int c = this.FileBufer[this.bufferPosition++];
			if (c == 'E')
			{
				FlushStroke();
				this.hpLineBuf.EndRaster();
				this.isActive = false;
				return;
			}
			if (c == '%')
			{
				double value;
				int sign;
				ReadEscapeValue(out value, out sign);
				if (this.bufferPosition >= this.streamLength)
					return;
				int command = this.FileBufer[this.bufferPosition++];
				if (command == 'B')
				{
					this.hpLineBuf.EndRaster();
					this.isActive = true;
					if (value == 1 || value == 3)
						this.penPos = this.pclCursor;
				}
				else
				{
					FlushStroke();
					this.isActive = false;
				}
				return;
			}
			if (c < 0x21 || c > 0x2F)
				return;
			int group = 0;
			if (this.bufferPosition < this.streamLength)
			{
				int g = this.FileBufer[this.bufferPosition];
				if (g >= 0x60 && g <= 0x7E)
				{
					group = g;
					this.bufferPosition++;
				}
			}
			while (this.bufferPosition < this.streamLength)
			{
				double value;
				int sign;
				ReadEscapeValue(out value, out sign);
				if (this.bufferPosition >= this.streamLength)
					return;
				int parameter = this.FileBufer[this.bufferPosition++];
				bool last = parameter >= 0x40 && parameter <= 0x5E;
				if (!last && !(parameter >= 0x60 && parameter <= 0x7E))
					return;
				PclCommand(c, group, last ? parameter : parameter - 0x20, value, sign);
				if (last)
					return;
			}
		}

		private bool ReadEscapeValue(out double value, out int sign)
		{
			value = 0;
			sign = 0;
			if (this.bufferPosition < this.streamLength)
			{
				int c = this.FileBufer[this.bufferPosition];
				if (c == '+' || c == '-')
				{
					sign = c == '-' ? -1 : 1;
					this.bufferPosition++;
				}
			}
			bool digits = false;
			double result = 0;
			while (this.bufferPosition < this.streamLength && IsDigit(this.FileBufer[this.bufferPosition]))
			{
				result = result * 10 + (this.FileBufer[this.bufferPosition++] - '0');
				digits = true;
			}
			if (this.bufferPosition < this.streamLength && this.FileBufer[this.bufferPosition] == '.')
			{
				this.bufferPosition++;
				double scale = 0.1;
				while (this.bufferPosition < this.streamLength && IsDigit(this.FileBufer[this.bufferPosition]))
				{
					result += (this.FileBufer[this.bufferPosition++] - '0') * scale;
					scale *= 0.1;
					digits = true;
				}
			}
			value = sign < 0 ? -result : result;
			return digits;
		}

		/// <summary>
		/// The data bytes that follow a command with a byte count; a file cut short gives what
		/// is there.
		/// </summary>
		private byte[] ReadData(double count)
		{
			int n = (int)Math.Max(0, Math.Min(count, this.streamLength - this.bufferPosition));
			byte[] data = new byte[n];
			Array.Copy(this.FileBufer, this.bufferPosition, data, 0, n);
			this.bufferPosition += n;
			return data;
		}

		private double PclToPlot(double value)
		{
			return value * PlotterUnitsPerInch / this.pclUnitsPerInch;
		}

		private void PclCommand(int family, int group, int parameter, double value, int sign)
		{
			HpglPalette raster = this.hpLineBuf;
			if (family == '*' && group == 'b')
			{
				switch (parameter)
				{
					case 'W':
						raster.TransferRow(ReadData(value), this.pclCursor, this.outputDpi);
						return;
					case 'V':
						raster.TransferPlane(ReadData(value), this.pclCursor, this.outputDpi);
						return;
					case 'M':
						raster.Compression = (int)value;
						return;
					case 'Y':
						raster.SkipRows((int)value, this.pclCursor, this.outputDpi);
						return;
				}
			}
			else if (family == '*' && group == 'r')
			{
				switch (parameter)
				{
					case 'S':
						raster.SourceWidth = (int)value;
						return;
					case 'T':
						raster.SourceHeight = (int)value;
						return;
					case 'A':
						raster.StartRaster(value == 0 ? new DPoint(0, this.pclCursor.Y, 0) : this.pclCursor, this.outputDpi);
						return;
					case 'B':
					case 'C':
						raster.EndRaster();
						return;
					case 'U':
						raster.SetSimpleColor((int)value);
						return;
				}
			}
			else if (family == '*' && group == 't' && parameter == 'R')
			{
				if (value > 0)
					this.outputDpi = (int)value;
				return;
			}
			else if (family == '*' && group == 'v')
			{
				switch (parameter)
				{
					case 'W':
						raster.ConfigureImageData(ReadData(value));
						return;
					case 'A':
						raster.SetComponent(0, value);
						return;
					case 'B':
						raster.SetComponent(1, value);
						return;
					case 'C':
						raster.SetComponent(2, value);
						return;
					case 'I':
						raster.AssignColor((int)value);
						return;
				}
			}
			else if (family == '*' && group == 'p')
			{
				switch (parameter)
				{
					case 'X':
						this.pclCursor.X = sign != 0 ? this.pclCursor.X + PclToPlot(value) : PclToPlot(value);
						return;
					case 'Y':
						this.pclCursor.Y = sign != 0 ? this.pclCursor.Y - PclToPlot(value) : this.pageTop - PclToPlot(value);
						return;
					case 'P':
						raster.PushPalette((int)value == 0);
						return;
				}
			}
			else if (family == '&' && group == 'u' && parameter == 'D')
			{
				if (value > 0)
					this.pclUnitsPerInch = value;
				return;
			}
			else if (family == '&' && group == 'a' && (parameter == 'H' || parameter == 'V'))
			{
				// Decipoints (1/720 inch).
				double plot = value * PlotterUnitsPerInch / 720.0;
				if (parameter == 'H')
					this.pclCursor.X = sign != 0 ? this.pclCursor.X + plot : plot;
				else
					this.pclCursor.Y = sign != 0 ? this.pclCursor.Y - plot : this.pageTop - plot;
				return;
			}
			else if (family == '&' && group == 'p' && parameter == 'X')
			{
				ReadData(value);
				return;
			}
			// Any other command with a byte count (fonts, patterns, colour tables): skip its data.
			if (parameter == 'W')
				ReadData(value);
		}

		/// <summary>
		/// Puts a finished raster picture in the drawing with its top left corner at
		/// <paramref name="topLeft"/>, each pixel <paramref name="pixelSize"/> plotter units.
		/// </summary>
		internal void AddRasterImage(Bitmap picture, DPoint topLeft, double pixelSize)
		{
			double width = picture.Width * pixelSize;
			double height = picture.Height * pixelSize;
			CADImageEnt image = new CADImageEnt();
			image.Point = new DPoint(topLeft.X, topLeft.Y - height, 0);
			image.Point1 = new DPoint(width, 0, 0);
			image.Point2 = new DPoint(0, height, 0);
			image.Point3 = DPoint.One;
			image.SetImage(picture);
			this.currentEntity = image;
			image.Layer = PenLayer();
			Store(image);
		}
		#endregion
	}
}
