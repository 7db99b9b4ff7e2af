using System;
using System.Globalization;
using System.Text;

namespace CADImport
{
	/// <summary>
	/// Import-time text state of a CADConverter: turns the control codes of a text's raw
	/// content into the characters to display (CADText.UnicodeText).
	/// </summary>
	internal class PlaceholderType
	{
		/// <summary>
		/// Code pages of the \M+n escapes, by n: 1 Japanese, 2 Traditional Chinese, 3 Korean
		/// (Wansung), 4 Korean (Johab), 5 Simplified Chinese.
		/// </summary>
		private static readonly int[] multiByteCodePages = new int[] { 0, 932, 950, 949, 1361, 936 };

		/// <summary>
		/// Decodes content into unicode: \U+XXXX and \M+nXXXX escapes, %%c (diameter), %%d
		/// (degree), %%p (plus/minus), %%% (percent) and %%nnn (character code nnn); the %%u and
		/// %%o toggles are dropped, since underline and overline are drawn by the MText route.
		/// When content has no code at all, unicode is set to an empty string so the caller falls
		/// back to the plain text. text.unicodeFlag tells whether a \U+ or \M+ escape was met.
		/// winFont and useSHXFonts are kept for the caller's contract; the same characters are
		/// produced for TrueType and SHX fonts.
		/// </summary>
		internal void DecodeControlCodes(string content, bool winFont, ref string unicode, CADText text, bool useSHXFonts)
		{
			unicode = "";
			if (text != null)
				text.unicodeFlag = false;
			if (string.IsNullOrEmpty(content))
				return;
			StringBuilder sb = new StringBuilder(content.Length);
			bool hasCode = false;
			bool hasUnicode = false;
			int i = 0;
			while (i < content.Length)
			{
				char c = content[i];
				if (c == '\\' && Matches(content, i, "\\U+") && IsHex(content, i + 3, 4))
				{
					sb.Append((char)int.Parse(content.Substring(i + 3, 4), NumberStyles.HexNumber));
					i += 7;
					hasCode = hasUnicode = true;
					continue;
				}
				if (c == '\\' && Matches(content, i, "\\M+") && i + 3 < content.Length
					&& content[i + 3] >= '1' && content[i + 3] <= '5' && IsHex(content, i + 4, 4))
				{
					int code = int.Parse(content.Substring(i + 4, 4), NumberStyles.HexNumber);
					sb.Append(DecodeMultiByte(multiByteCodePages[content[i + 3] - '0'], code));
					i += 8;
					hasCode = hasUnicode = true;
					continue;
				}
				if (c == '%' && i + 2 < content.Length && content[i + 1] == '%')
				{
					char k = content[i + 2];
					string replacement = null;
					int skip = 3;
					switch (char.ToLowerInvariant(k))
					{
						case 'c': replacement = "\u00D8"; break;
						case 'd': replacement = "\u00B0"; break;
						case 'p': replacement = "\u00B1"; break;
						case '%': replacement = "%"; break;
						case 'u':
						case 'o': replacement = ""; break;
						default:
							if (IsDigits(content, i + 2, 3))
							{
								replacement = DecodeAnsi(int.Parse(content.Substring(i + 2, 3), CultureInfo.InvariantCulture));
								skip = 5;
							}
							break;
					}
					if (replacement != null)
					{
						sb.Append(replacement);
						i += skip;
						hasCode = true;
						continue;
					}
				}
				sb.Append(c);
				i++;
			}
			if (!hasCode)
				return;
			unicode = sb.ToString();
			if (text != null)
				text.unicodeFlag = hasUnicode;
		}

		private static bool Matches(string s, int index, string prefix)
		{
			return string.Compare(s, index, prefix, 0, prefix.Length, StringComparison.OrdinalIgnoreCase) == 0;
		}

		private static bool IsHex(string s, int index, int count)
		{
			if (index + count > s.Length)
				return false;
			for (int i = index; i < index + count; i++)
				if (!Uri.IsHexDigit(s[i]))
					return false;
			return true;
		}

		private static bool IsDigits(string s, int index, int count)
		{
			if (index + count > s.Length)
				return false;
			for (int i = index; i < index + count; i++)
				if (s[i] < '0' || s[i] > '9')
					return false;
			return true;
		}

		/// <summary>
		/// %%nnn counts in the Windows Latin-1 code page (so %%128 is the euro sign); codes
		/// above 255 are taken as unicode.
		/// </summary>
		private static string DecodeAnsi(int code)
		{
			if (code < 256)
			{
				try
				{
					return Encoding.GetEncoding(1252).GetString(new byte[] { (byte)code });
				}
				catch (Exception)
				{
				}
			}
			return ((char)code).ToString();
		}

		/// <summary>
		/// The four hex digits are the lead and trail byte of one double-byte character.
		/// </summary>
		private static string DecodeMultiByte(int codePage, int code)
		{
			try
			{
				byte[] bytes = (code > 0xFF) ? new byte[] { (byte)(code >> 8), (byte)code } : new byte[] { (byte)code };
				return Encoding.GetEncoding(codePage).GetString(bytes);
			}
			catch (Exception)
			{
				return ((char)code).ToString();
			}
		}
	}
}
