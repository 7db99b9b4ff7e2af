using System;
using System.Drawing;

namespace CADImport
{
	/// <summary>
	/// Text style table entry: the font files, the Windows font and the default shape of the text
	/// (width factor, oblique angle, backward and upside-down generation) of the texts that use it.
	/// </summary>
	[Serializable]
	public class CADStyle : CADPenTableItem
	{
		/// <summary>
		/// Primary font file name (e.g. "txt.shx" or "arial.ttf"); the PrimaryFont property.
		/// </summary>
		internal string primaryFontFile;
		/// <summary>
		/// Big font file name, empty when the style has none; the BigFont property.
		/// </summary>
		internal string bigFontFile;
		/// <summary>
		/// Width factor; the WidthFactor property.
		/// </summary>
		internal float widthFactor;
		/// <summary>
		/// The style as registered in the converter's SHX font list on load, or null when its
		/// font is not an SHX font or SHX fonts are not in use.
		/// </summary>
		[NonSerialized]
		internal TextStyle shxTextStyle;
		internal string fontName;
		internal FontStyle fontStyle;
		internal float obliqueAngle;
		internal byte textGenFlags;
		internal double fixedHeight;
		internal double lastHeightUsed;

		// The names the 007 SHXFontsParameters reads PrimaryFont and BigFont by.
		internal string aPrimaryFontFileName => this.primaryFontFile;

		internal string bigFontFilename => this.bigFontFile;

		public CADStyle()
		{
			this.primaryFontFile = string.Empty;
			this.bigFontFile = string.Empty;
			this.widthFactor = 1;
			this.fontName = string.Empty;
			this.fontStyle = FontStyle.Regular;
			this.lastHeightUsed = 0.2;
		}

		/// <summary>
		/// Windows (TrueType) font family name, empty when the style uses its font file only.
		/// </summary>
		public string FontName
		{
			get { return this.fontName; }
			set { this.fontName = value; }
		}

		/// <summary>
		/// Style (bold, italic) of the Windows font.
		/// </summary>
		public FontStyle FontStyle
		{
			get { return this.fontStyle; }
			set { this.fontStyle = value; }
		}

		/// <summary>
		/// Primary font file name.
		/// </summary>
		public string PrimaryFont
		{
			get { return this.primaryFontFile; }
			set { this.primaryFontFile = value; }
		}

		/// <summary>
		/// Big font file name.
		/// </summary>
		public string BigFont
		{
			get { return this.bigFontFile; }
			set { this.bigFontFile = value; }
		}

		/// <summary>
		/// Oblique angle in degrees.
		/// </summary>
		public float ObliqueAngle
		{
			get { return this.obliqueAngle; }
			set { this.obliqueAngle = value; }
		}

		public float WidthFactor
		{
			get { return this.widthFactor; }
			set { this.widthFactor = value; }
		}

		/// <summary>
		/// Text generation flags: 2 = backward (mirrored in X), 4 = upside down (mirrored in Y).
		/// </summary>
		public byte TextGenFlags
		{
			get { return this.textGenFlags; }
			set { this.textGenFlags = value; }
		}

		/// <summary>
		/// Bit 2 of TextGenFlags.
		/// </summary>
		public bool Backward
		{
			get { return (this.textGenFlags & 2) != 0; }
			set
			{
				if (value)
				{
					this.textGenFlags |= 2;
				}
				else
				{
					this.textGenFlags &= unchecked((byte)~2);
				}
			}
		}

		/// <summary>
		/// Bit 4 of TextGenFlags.
		/// </summary>
		public bool UpsideDown
		{
			get { return (this.textGenFlags & 4) != 0; }
		}

		/// <summary>
		/// Fixed text height; 0 when the height is not fixed.
		/// </summary>
		public double FixedHeight
		{
			get { return this.fixedHeight; }
			set { this.fixedHeight = value; }
		}

		public double LastHeightUsed
		{
			get { return this.lastHeightUsed; }
			set { this.lastHeightUsed = value; }
		}

		/// <summary>
		/// Registers the style in the converter's SHX font list when SHX fonts are in use and the
		/// primary font is not a TrueType file, so that texts can be laid out with its SHX font.
		/// </summary>
		public override void Loaded(CADConverter AConverter)
		{
			base.Loaded(AConverter);
			this.shxTextStyle = null;
			if (this.primaryFontFile == null || this.primaryFontFile.Length == 0 || this.primaryFontFile.ToUpper().IndexOf(".TTF") > -1)
			{
				return;
			}
			if (AConverter.SHXSettings == null || !AConverter.SHXSettings.UseSHXFonts)
			{
				return;
			}
			SHXFontList fonts = AConverter.SHXFonts;
			if (fonts == null || fonts.SearchPath.Count == 0)
			{
				return;
			}
			// Bit 4 of the table flags marks vertical text.
			this.shxTextStyle = fonts.AddStyle(this.Name, this.primaryFontFile, this.bigFontFile == null ? string.Empty : this.bigFontFile,
				(this.Flags & 4) != 0, this.UpsideDown, this.Backward, this.obliqueAngle, this.widthFactor);
		}

		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			if (source is CADStyle)
			{
				CADStyle aStyle = source as CADStyle;
				this.primaryFontFile = aStyle.primaryFontFile;
				this.bigFontFile = aStyle.bigFontFile;
				this.widthFactor = aStyle.widthFactor;
				this.shxTextStyle = aStyle.shxTextStyle;
				this.fontName = aStyle.fontName;
				this.fontStyle = aStyle.fontStyle;
				this.obliqueAngle = aStyle.obliqueAngle;
				this.textGenFlags = aStyle.textGenFlags;
				this.fixedHeight = aStyle.fixedHeight;
				this.lastHeightUsed = aStyle.lastHeightUsed;
			}
		}

		public override void Dispose()
		{
			this.shxTextStyle = null;
			base.Dispose();
		}
	}
}
