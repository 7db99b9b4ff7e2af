// 001 CADMText calls the same parser EntityParser, with OutputList/DefaultColor/ParseText for outputList/defaultColor/ParseMText.
global using EntityParser = CADImport.TextParser;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;

namespace CADImport
{
	/// <summary>
	/// Parses the text of a <see cref="CADMText"/> (MText formatting codes) into single-line
	/// <see cref="CADText"/> entities laid out from the origin downwards: the top of the first
	/// line is at Y = 0, lines go down by LineSpacingFactor * 5/3 of their height and are wrapped
	/// at RectWidth when it is set. CADMText.Loaded then places the block.
	/// </summary>
	internal class TextParser
	{
		/// <summary>
		/// Output list. When it is not null the entities go here instead of into the block.
		/// </summary>
		internal ArrayList outputList;

		/// <summary>
		/// 1 when the text is a tolerance: %%v separates the frame cells and ^J breaks the line.
		/// </summary>
		internal int toleranceMode;

		/// <summary>
		/// Colour given to the entities that set no colour of their own (\C, \c).
		/// </summary>
		internal Color defaultColor;

		internal ArrayList OutputList { get { return outputList; } set { outputList = value; } }

		internal Color DefaultColor { get { return defaultColor; } set { defaultColor = value; } }

		internal bool ParseText(CADMText mText, CADBlock block) { return ParseMText(mText, block); }

		private readonly CADConverter converter;

		private const double LineStep = 5.0 / 3.0;

		private class RunState
		{
			internal string FontName;
			internal double Height;
			internal float WidthFactor;
			internal float Oblique;
			internal float Tracking;
			internal Color Color;
			internal bool Bold;
			internal bool Italic;
			internal bool Underline;
			internal bool Strike;

			internal RunState Clone()
			{
				return (RunState)this.MemberwiseClone();
			}
		}

		private class Run
		{
			internal string Text;
			internal RunState State;
			internal double X;
			internal double Width;
		}

		private class Line
		{
			internal List<Run> Runs = new List<Run>();
			internal double Width;
			internal double Height;
		}

		public TextParser(CADConverter aConverter)
		{
			this.converter = aConverter;
			this.defaultColor = CADConst.clByLayer;
		}

		/// <summary>
		/// Parses mText.Text into entities. Returns false when there is nothing to lay out.
		/// </summary>
		internal bool ParseMText(CADMText mText, CADBlock block)
		{
			if (mText == null || string.IsNullOrEmpty(mText.Text))
				return false;
			if (this.outputList == null && block == null)
				return false;
			string text = mText.Text;
			if (this.toleranceMode == 1)
			{
				text = text.Replace("^J", "\\P").Replace("%%v", " | ").Replace("%%V", " | ");
			}
			CADStyle style = mText.Style;
			RunState state = new RunState();
			state.FontName = (style != null) ? style.PrimaryFont : null;
			state.Height = mText.Height;
			if (state.Height <= 0 && style != null)
				state.Height = style.FixedHeight;
			if (state.Height <= 0)
				state.Height = 2.5;
			state.WidthFactor = (style != null && style.WidthFactor > 0) ? style.WidthFactor : 1f;
			state.Oblique = (style != null) ? style.ObliqueAngle : 0f;
			state.Tracking = 1f;
			// Text that sets no colour of its own takes the MText's: ByBlock resolves to the colour
			// of the MText that shows the block (and through it to the layer's when it is ByLayer).
			state.Color = (this.defaultColor == CADConst.clByLayer) ? CADConst.clByBlock : this.defaultColor;
			double wrapWidth = mText.RectWidth;
			double spacing = (mText.LineSpacingFactor > 0) ? mText.LineSpacingFactor : 1.0;

			List<Line> lines = new List<Line>();
			Line line = new Line();
			lines.Add(line);
			Stack<RunState> groups = new Stack<RunState>();
			StringBuilder word = new StringBuilder();

			int i = 0;
			int n = text.Length;
			while (i <= n)
			{
				char c = (i < n) ? text[i] : '\0';
				bool end = i >= n;
				// Everything that ends the current piece of plain text flushes it first.
				if (end || c == '{' || c == '}' || c == '\\' || c == ' ' || c == '\n')
				{
					if (word.Length > 0 || (c == ' ' && !end))
					{
						if (c == ' ')
						{
							word.Append(' ');
							i++;
						}
						line = this.AddWord(lines, line, word.ToString(), state, wrapWidth);
						word.Length = 0;
						if (c == ' ')
							continue;
					}
					if (end)
						break;
				}
				if (c == '{')
				{
					groups.Push(state.Clone());
					i++;
					continue;
				}
				if (c == '}')
				{
					if (groups.Count > 0)
						state = groups.Pop();
					i++;
					continue;
				}
				if (c == '\n')
				{
					line = NewLine(lines);
					i++;
					continue;
				}
				if (c == '%' && i + 2 < n && text[i + 1] == '%')
				{
					char code = char.ToLowerInvariant(text[i + 2]);
					switch (code)
					{
						case 'd': word.Append('\u00B0'); i += 3; continue;
						case 'p': word.Append('\u00B1'); i += 3; continue;
						case 'c': word.Append('\u2205'); i += 3; continue;
						case '%': word.Append('%'); i += 3; continue;
						case 'u':
						case 'o':
							// Underline (and overline, which is drawn as underline) toggles.
							if (word.Length > 0)
							{
								line = this.AddWord(lines, line, word.ToString(), state, wrapWidth);
								word.Length = 0;
							}
							state = state.Clone();
							state.Underline = !state.Underline;
							i += 3;
							continue;
					}
					int digits = 0;
					while (i + 2 + digits < n && digits < 3 && char.IsDigit(text[i + 2 + digits]))
						digits++;
					if (digits > 0)
					{
						word.Append((char)int.Parse(text.Substring(i + 2, digits), CultureInfo.InvariantCulture));
						i += 2 + digits;
						continue;
					}
				}
				if (c != '\\')
				{
					word.Append(c);
					i++;
					continue;
				}
				// A formatting code.
				if (i + 1 >= n)
				{
					i++;
					continue;
				}
				char cmd = text[i + 1];
				string arg;
				switch (cmd)
				{
					case '\\':
					case '{':
					case '}':
						word.Append(cmd);
						i += 2;
						break;
					case '~':
						word.Append('\u00A0');
						i += 2;
						break;
					case 'P':
					case 'n':
						line = NewLine(lines);
						i += 2;
						break;
					case 'L': state = state.Clone(); state.Underline = true; i += 2; break;
					case 'l': state = state.Clone(); state.Underline = false; i += 2; break;
					case 'K': state = state.Clone(); state.Strike = true; i += 2; break;
					case 'k': state = state.Clone(); state.Strike = false; i += 2; break;
					case 'O':
					case 'o':
						i += 2;
						break;
					case 'U':
					case 'u':
						if (i + 6 < n + 0 && text[i + 2] == '+' && IsHex(text, i + 3, 4))
						{
							word.Append((char)int.Parse(text.Substring(i + 3, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
							i += 7;
						}
						else
						{
							word.Append(cmd);
							i += 2;
						}
						break;
					case 'M':
					case 'm':
						// \M+nXXXX: a double-byte character of code page n.
						if (i + 7 < n && text[i + 2] == '+' && IsHex(text, i + 4, 4))
						{
							word.Append(DecodeMultiByte(text.Substring(i + 4, 4)));
							i += 8;
						}
						else
						{
							word.Append(cmd);
							i += 2;
						}
						break;
					case 'S':
						// Stacked text a^b, a/b or a#b is written in line as a/b.
						arg = ReadArgument(text, ref i);
						arg = arg.Replace('^', '/').Replace('#', '/');
						word.Append(arg.Replace("\\", ""));
						break;
					case 'f':
					case 'F':
						arg = ReadArgument(text, ref i);
						state = state.Clone();
						ApplyFont(state, arg);
						break;
					case 'H':
						arg = ReadArgument(text, ref i);
						state = state.Clone();
						if (arg.EndsWith("x", StringComparison.OrdinalIgnoreCase))
						{
							double k;
							if (TryNumber(arg.Substring(0, arg.Length - 1), out k) && k > 0)
								state.Height *= k;
						}
						else
						{
							double h;
							if (TryNumber(arg, out h) && h > 0)
								state.Height = h;
						}
						break;
					case 'W':
						arg = ReadArgument(text, ref i);
						state = state.Clone();
						double w;
						if (TryNumber(arg.TrimEnd('x', 'X'), out w) && w > 0)
							state.WidthFactor = (float)w;
						break;
					case 'Q':
						arg = ReadArgument(text, ref i);
						state = state.Clone();
						double q;
						if (TryNumber(arg, out q))
							state.Oblique = (float)q;
						break;
					case 'T':
						arg = ReadArgument(text, ref i);
						state = state.Clone();
						double t;
						if (TryNumber(arg.TrimEnd('x', 'X'), out t) && t > 0)
							state.Tracking = (float)t;
						break;
					case 'C':
						arg = ReadArgument(text, ref i);
						state = state.Clone();
						int index;
						if (int.TryParse(arg, NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
						{
							if (index == 256)
								state.Color = CADConst.clByLayer;
							else if (index == 0)
								state.Color = CADConst.clByBlock;
							else
								state.Color = CADConverter.IntToColor(index);
						}
						break;
					case 'c':
						arg = ReadArgument(text, ref i);
						state = state.Clone();
						int rgb;
						if (int.TryParse(arg, NumberStyles.Integer, CultureInfo.InvariantCulture, out rgb))
							state.Color = Color.FromArgb(255, (rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
						break;
					case 'A':
					case 'p':
					case 'X':
					case 'x':
						// Paragraph alignment, indents and tabs are not laid out.
						ReadArgument(text, ref i);
						break;
					default:
						word.Append(cmd);
						i += 2;
						break;
				}
			}

			return this.Emit(lines, mText, block, spacing);
		}

		private static Line NewLine(List<Line> lines)
		{
			Line line = new Line();
			lines.Add(line);
			return line;
		}

		/// <summary>
		/// Appends a word (with its trailing space) to the line; when the line would grow past
		/// wrapWidth and already holds something, the word starts a new line.
		/// </summary>
		private Line AddWord(List<Line> lines, Line line, string word, RunState state, double wrapWidth)
		{
			Run last = (line.Runs.Count > 0) ? line.Runs[line.Runs.Count - 1] : null;
			bool sameRun = last != null && SameState(last.State, state);
			string joined = sameRun ? last.Text + word : word;
			double width = this.Measure(joined, state);
			double lineWidth = (sameRun ? last.X : line.Width) + width;
			if (wrapWidth > 0 && lineWidth > wrapWidth && line.Runs.Count > 0 && word.Trim().Length > 0
				&& line.Width > 0)
			{
				line = NewLine(lines);
				string lead = word.TrimStart(' ');
				if (lead.Length == 0)
					return line;
				word = lead;
				sameRun = false;
				joined = word;
				width = this.Measure(word, state);
			}
			if (sameRun)
			{
				last.Text = joined;
				last.Width = width;
				line.Width = last.X + width;
			}
			else
			{
				Run run = new Run();
				run.Text = word;
				run.State = state;
				run.X = line.Width;
				run.Width = width;
				line.Runs.Add(run);
				line.Width += width;
			}
			if (state.Height > line.Height)
				line.Height = state.Height;
			return line;
		}

		private bool Emit(List<Line> lines, CADMText mText, CADBlock block, double spacing)
		{
			double baseline = 0;
			double prevHeight = 0;
			bool any = false;
			bool first = true;
			// Each line is placed in the column of the attachment (left, centre or right of the
			// widest line), as the block as a whole is placed by CADMText.LayoutText.
			double maxWidth = 0;
			foreach (Line line in lines)
			{
				line.Width = this.InkWidth(line);
				if (line.Width > maxWidth)
					maxWidth = line.Width;
			}
			foreach (Line line in lines)
			{
				double shift = 0;
				switch (mText.Align)
				{
					case 2: case 5: case 8: shift = (maxWidth - line.Width) / 2.0; break;
					case 3: case 6: case 9: shift = maxWidth - line.Width; break;
				}
				double h = (line.Height > 0) ? line.Height : ((prevHeight > 0) ? prevHeight : mText.Height);
				if (first)
					baseline = -h;
				else
					baseline -= h * LineStep * spacing;
				first = false;
				prevHeight = h;
				foreach (Run run in line.Runs)
				{
					if (run.Text.Trim().Length == 0)
						continue;
					CADText ent = this.CreateText(run.Text.TrimEnd(' '), run.State, mText);
					ent.Point = new DPoint(run.X + shift, baseline, 0);
					// The block's Loaded only gathers the children's boxes, so each text is loaded here.
					if (this.converter != null)
						this.converter.Loads(ent);
					if (this.outputList != null)
						this.outputList.Add(ent);
					else
						block.AddEntity(ent);
					any = true;
				}
			}
			return any;
		}

		/// <summary>
		/// Width of the line up to the end of its last visible run, without trailing spaces.
		/// </summary>
		private double InkWidth(Line line)
		{
			for (int k = line.Runs.Count - 1; k >= 0; k--)
			{
				Run run = line.Runs[k];
				string body = run.Text.TrimEnd(' ');
				if (body.Trim().Length > 0)
					return run.X + this.Measure(body, run.State);
			}
			return 0;
		}

		private CADText CreateText(string s, RunState state, CADMText mText)
		{
			CADText ent = new CADText();
			ent.insideMTextFlag = true;
			if (mText.Style != null)
				ent.Style = mText.Style;
			ent.FontName = state.FontName;
			ent.Height = state.Height;
			ent.XScale = state.WidthFactor;
			ent.ObliqueAngle = state.Oblique;
			ent.charSpacing = state.Tracking;
			ent.IsBold = state.Bold;
			ent.IsItalic = state.Italic;
			ent.IsUnderlined = state.Underline;
			ent.IsStrikeoutSet = state.Strike;
			ent.Color = state.Color;
			ent.Layer = mText.Layer;
			ent.Text = s;
			return ent;
		}

		/// <summary>
		/// Width of s in drawing units: the text is loaded by the converter and its extents taken;
		/// when that gives nothing, 0.6 of the height per character times the width factor.
		/// </summary>
		private double Measure(string s, RunState state)
		{
			if (string.IsNullOrEmpty(s))
				return 0;
			double estimate = s.Length * 0.6 * state.Height * state.WidthFactor * state.Tracking;
			if (this.converter == null || s.Trim().Length == 0)
				return estimate;
			try
			{
				CADText probe = new CADText();
				probe.insideMTextFlag = true;
				probe.FontName = state.FontName;
				probe.Height = state.Height;
				probe.XScale = state.WidthFactor;
				probe.ObliqueAngle = state.Oblique;
				probe.IsBold = state.Bold;
				probe.IsItalic = state.Italic;
				// Trailing spaces have no extents; they are measured as the width of a character each.
				string body = s.TrimEnd(' ');
				int spaces = s.Length - body.Length;
				probe.Text = body;
				probe.Point = new DPoint(0, 0, 0);
				this.converter.Loads(probe);
				DRect box = probe.ExtentBox;
				if (DRect.IsBadRect(box) || box.Width <= 0)
					return estimate;
				double w = box.right;
				if (w <= 0)
					w = box.Width;
				return w + spaces * w / Math.Max(1, body.Length);
			}
			catch (Exception)
			{
				return estimate;
			}
		}

		private static bool SameState(RunState a, RunState b)
		{
			return a == b || (a.FontName == b.FontName && a.Height == b.Height && a.WidthFactor == b.WidthFactor
				&& a.Oblique == b.Oblique && a.Tracking == b.Tracking && a.Color == b.Color && a.Bold == b.Bold
				&& a.Italic == b.Italic && a.Underline == b.Underline && a.Strike == b.Strike);
		}

		/// <summary>
		/// Reads the argument of the code at i (text[i] is the backslash) up to ';' and moves i
		/// past it. A code without ';' takes the rest of the text.
		/// </summary>
		private static string ReadArgument(string text, ref int i)
		{
			int start = i + 2;
			int stop = text.IndexOf(';', start);
			if (stop < 0)
			{
				i = text.Length;
				return text.Substring(Math.Min(start, text.Length));
			}
			i = stop + 1;
			return text.Substring(start, stop - start);
		}

		/// <summary>
		/// \fName|b1|i0|c0|p34 or \FName.shx|c0.
		/// </summary>
		private static void ApplyFont(RunState state, string arg)
		{
			string[] parts = arg.Split('|');
			if (parts.Length > 0 && parts[0].Length > 0)
				state.FontName = parts[0];
			for (int k = 1; k < parts.Length; k++)
			{
				string p = parts[k];
				if (p.Length < 2)
					continue;
				bool on = p.Substring(1) != "0";
				switch (char.ToLowerInvariant(p[0]))
				{
					case 'b': state.Bold = on; break;
					case 'i': state.Italic = on; break;
				}
			}
		}

		private static bool TryNumber(string s, out double value)
		{
			return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}

		private static bool IsHex(string text, int start, int count)
		{
			if (start + count > text.Length)
				return false;
			for (int k = start; k < start + count; k++)
			{
				if (!Uri.IsHexDigit(text[k]))
					return false;
			}
			return true;
		}

		private static string DecodeMultiByte(string hex)
		{
			int code = int.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			try
			{
				return Encoding.GetEncoding(936).GetString(new byte[] { (byte)(code >> 8), (byte)code });
			}
			catch (Exception)
			{
				return "?";
			}
		}
	}
}
