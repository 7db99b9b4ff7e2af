namespace CADImport.HPGL2.Textes
{
	/// <summary>
	/// Character tables and text defaults of the HPGL reader. Each alphabet has one character for
	/// each code from 65 to 255 (191 entries, entry i for code i + 65), the range of the reader's
	/// SignTable; codes below 65 are the same in every table and are taken as they are.
	/// </summary>
	internal static class HpglDefaults
	{
		/// <summary>
		/// First code an alphabet holds.
		/// </summary>
		internal const int FirstCode = 65;
		/// <summary>
		/// Default character size of HP-GL/2 labels (SI), in centimetres.
		/// </summary>
		internal const double CharWidthCm = 0.285;
		internal const double CharHeightCm = 0.375;
		/// <summary>
		/// Label terminator until a DT instruction sets another one (ETX).
		/// </summary>
		internal const char LabelTerminator = '\x0003';

		/// <summary>
		/// HP Roman-8, the symbol set labels use unless the file selects another one (PCL symbol
		/// set 277, "8U").
		/// </summary>
		internal static readonly char[] defaultAlphabet = BuildAlphabet(
			"\u00A0\u00C0\u00C2\u00C8\u00CA\u00CB\u00CE\u00CF\u00B4\u02CB\u02C6\u00A8\u02DC\u00D9\u00DB\u20A4" +
			"\u00AF\u00DD\u00FD\u00B0\u00C7\u00E7\u00D1\u00F1\u00A1\u00BF\u00A4\u00A3\u00A5\u00A7\u0192\u00A2" +
			"\u00E2\u00EA\u00F4\u00FB\u00E1\u00E9\u00F3\u00FA\u00E0\u00E8\u00F2\u00F9\u00E4\u00EB\u00F6\u00FC" +
			"\u00C5\u00EE\u00D8\u00C6\u00E5\u00ED\u00F8\u00E6\u00C4\u00EC\u00D6\u00DC\u00C9\u00EF\u00DF\u00D4" +
			"\u00C1\u00C3\u00E3\u00D0\u00F0\u00CD\u00CC\u00D3\u00D2\u00D5\u00F5\u0160\u0161\u00DA\u0178\u00FF" +
			"\u00DE\u00FE\u00B7\u00B5\u00B6\u00BE\u2014\u00BC\u00BD\u00AA\u00BA\u00AB\u25A0\u00BB\u00B1\u00FF",
			0xA0);

		/// <summary>
		/// Windows Latin 1 (code page 1252), in which AutoCAD and the Windows drivers write label
		/// text (PCL symbol sets 9U, 19U and ISO 8859-1).
		/// </summary>
		internal static readonly char[] acadDecodingAlphabet = BuildAlphabet(
			"\u20AC\u0081\u201A\u0192\u201E\u2026\u2020\u2021\u02C6\u2030\u0160\u2039\u0152\u008D\u017D\u008F" +
			"\u0090\u2018\u2019\u201C\u201D\u2022\u2013\u2014\u02DC\u2122\u0161\u203A\u0153\u009D\u017E\u0178",
			0x80);

		/// <summary>
		/// Builds a table that is the identity from code 65 up, with the given characters from
		/// code <paramref name="from"/> on.
		/// </summary>
		private static char[] BuildAlphabet(string upper, int from)
		{
			char[] table = new char[256 - FirstCode];
			for (int code = FirstCode; code < 256; code++)
				table[code - FirstCode] = (char)code;
			for (int i = 0; i < upper.Length && from + i < 256; i++)
				table[from + i - FirstCode] = upper[i];
			return table;
		}

		/// <summary>
		/// The character a label byte stands for in the given alphabet (a list of chars as the
		/// SignTable keeps them); codes outside the table are taken as they are.
		/// </summary>
		internal static char Decode(System.Collections.IList alphabet, int code)
		{
			int index = code - FirstCode;
			if (alphabet == null || index < 0 || index >= alphabet.Count)
				return (char)code;
			return (char)alphabet[index];
		}
	}
}
