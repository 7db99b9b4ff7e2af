/*
 * Holds the settings used to draw CAD text: whether SHX and TrueType fonts are used, the SHX
 * search path string, the default SHX font name and a lazily chosen default TrueType family.
 * Setting SHXSearchPaths normalizes the string and then passes it, along with the default SHX
 * font, into the SHXFontList this object owns. The constructor therefore creates that list and
 * sets the default name before Initialize runs the setter. GetFontFamilyByFontName maps a font
 * file name to a family and style through the CADConst.ccs table, and GetFontName and MeasureText
 * build on it. Clone and SetParams copy the flags and path through Initialize, which also drops
 * the cached default family.
 */
using System;
using System.Collections;
using System.Drawing;

namespace CADImport
{
    /// <summary>
    /// Describes how characters from all scripts (character sets) will be drawn in font.
    /// </summary>
    public class FontsParameters : ICloneable, IDisposable
    {
        private bool _mSearchSHXPaths;
        private string _mSHXSearchPaths;
        private string _mSHXDefaultFont;
        private bool _mUseTTF;
        private bool _mUseSHX;
        private bool _mUseMultyTTF;
        /// <summary>
        /// Owned by this instance: it receives the search path and default font from the setters
        /// and is released in Dispose, after which those setters would dereference null.
        /// </summary>
        private SHXFontList _mSHXFonts;
        /// <summary>
        /// Cached result of the DefaultSHXTTFFont getter; null means the next get recomputes it,
        /// and Initialize sets it back to null.
        /// </summary>
        private FontFamily ffDefaultSHXTTFFont;

        /// <summary>
        /// Read only by the constructor, so changing it affects instances created afterwards, not
        /// existing ones.
        /// </summary>
        public static string sDefaultSHXFont = "simplex.shx";
        /// <summary>
        /// These constants are upper case because callers compare them against names already
        /// converted with ToUpper.
        /// </summary>
        internal static string ShxExtension = ".SHX";
        internal static string TxtAlias = "Txt";
        internal static string ArialFontName = "ARIAL";
        internal static string TxtFontName = "TXT";
        internal static string SimplexFontName = "SIMPLEX";

        /// <summary>
        /// Gets or sets a default TTF font, which will be used for drawing of text
        /// </summary>
        public FontFamily DefaultSHXTTFFont
        {
            get
            {
                // The family is chosen once and kept until Initialize or Dispose clears the cache.
                if (ffDefaultSHXTTFFont == null)
                {
                    // get the available list of font families
                    SortedList sl = new SortedList();
                    // Keys are upper-cased family names so the TXT and ARIAL constants can be
                    // looked up directly; SortedList returns null for a missing key, which the
                    // null check below relies on.
                    for (int i = 0; i < FontFamily.Families.Length; i++)
                    {
                        FontFamily ff = FontFamily.Families[i];
                        // Two installed families whose names differ only in case share one key.
                        sl[ff.Name.ToUpper()] = ff;
                    }
                    // When ccs has a TXT entry, the installed family named TXT is preferred;
                    // otherwise the installed ARIAL family is used.
                    if (CADConst.ccs.ContainsKey(TxtFontName))
                    {
                        ffDefaultSHXTTFFont = (FontFamily)sl[TxtFontName];
                    }
                    else
                    {
                        ffDefaultSHXTTFFont = (FontFamily)sl[ArialFontName];
                    }
                    // Where neither family is installed (no Arial on Linux), the system's sans
                    // serif family stands in.
                    if (ffDefaultSHXTTFFont == null)
                    {
                        ffDefaultSHXTTFFont = FontFamily.GenericSansSerif;
                    }
                }
                return ffDefaultSHXTTFFont;
            }
            set
            {
                // Only families that are values in ccs are accepted; any other value is silently
                // ignored and the current default stays.
                if (CADConst.ccs.ContainsValue(value))
                {
                    ffDefaultSHXTTFFont = value;
                }
            }
        }

        /// <summary>
        /// Gets an object supplying information about the SHX fonts
        /// </summary>
        public SHXFontList SHXFonts
        {
            get
            {
                return _mSHXFonts;
            }
        }

        /// <summary>
        /// Indicates whether the SHX fonts are search in the SHX Search Paths
        /// </summary>
        public bool SearchSHXPaths
        {
            get
            {
                return _mSearchSHXPaths;
            }
            set
            {
                _mSearchSHXPaths = value;
            }
        }

        /// <summary>
        /// Indicates whether the TTF fonts use for rendering text
        /// </summary>
        public bool UseTTFFonts
        {
            get
            {
                return _mUseTTF;
            }
            set
            {
                _mUseTTF = value;
            }
        }

        /// <summary>
        /// Indicates whether the SHX fonts use for rendering text
        /// </summary>
        public bool UseSHXFonts
        {
            get
            {
                return _mUseSHX;
            }
            set
            {
                _mUseSHX = value;
            }
        }

        /// <summary>
        /// Indicates whether the TTF fonts may use for rendering text
        /// when the SHX fonts is not available
        /// </summary>
        public bool UseMultyTTFFonts
        {
            get
            {
                return _mUseMultyTTF;
            }
            set
            {
                _mUseMultyTTF = value;
            }
        }

        /// <summary>
        /// Gets or sets a list of SHX Search Paths that are used to query SHX fonts
        /// </summary>
        public string SHXSearchPaths
        {
            get
            {
                return _mSHXSearchPaths;
            }
            set
            {
                _mSHXSearchPaths = value;
                // Collapses runs of semicolons one character per pass, e.g. "a;;;b" becomes "a;;b"
                // and then "a;b". A null value throws here.
                int pos = _mSHXSearchPaths.IndexOf(";;");
                while (pos != -1)
                {
                    _mSHXSearchPaths = _mSHXSearchPaths.Remove(pos, 1);
                    pos = _mSHXSearchPaths.IndexOf(";;");
                }
                // An empty string stays empty. Otherwise one leading semicolon is removed and a
                // trailing one added, so ";a;;b" ends as "a;b;" and ";" alone ends as empty.
                if (_mSHXSearchPaths != string.Empty)
                {
                    if (_mSHXSearchPaths[0] == ';')
                    {
                        _mSHXSearchPaths = _mSHXSearchPaths.Remove(0, 1);
                    }
                    if (_mSHXSearchPaths != string.Empty && _mSHXSearchPaths[_mSHXSearchPaths.Length - 1] != ';')
                    {
                        _mSHXSearchPaths += ";";
                    }
                }
                // The path must be set before the default font is resolved so the lookup searches
                // the new folders.
                _mSHXFonts.SetSearchPath(_mSHXSearchPaths);
                _mSHXFonts.ResolveDefaultFontPath(_mSHXDefaultFont);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FontsParameters"/>   class
        /// </summary>
        public FontsParameters()
        {
            // Set before Initialize because the SHXSearchPaths setter it calls passes this name to
            // the list.
            _mSHXDefaultFont = sDefaultSHXFont;
            _mSHXFonts = new SHXFontList();
            // Defaults: searching SHX paths and SHX fonts on, an empty search path, and both
            // TrueType options off.
            Initialize(true, string.Empty, true, false, false);
        }

        /// <summary>
        /// Finds a System.Drawing.Font that can be used for drawing text
        /// </summary>
        /// <param name="nm">The name of the font</param>
        /// <returns>An instance of a <see cref="System.Drawing.Font"/></returns>
        public Font GetFontFamilyByFontName(string nm)
        {
            // A null name skips all lookups and returns the default family with Regular style or
            // the first fallback style below.
            FontFamily ff = DefaultSHXTTFFont;
            FontStyle fs = FontStyle.Regular;
            if (nm != null)
            {
                string _nm = nm.ToUpper();
                // SHX names map to a TrueType family via ccs by stripping the extension, e.g.
                // "SIMPLEX.SHX" is looked up as "SIMPLEX"; unknown ones use the default family.
                if (_nm.IndexOf(FontsParameters.ShxExtension) != -1)
                {
                    _nm = _nm.Replace(FontsParameters.ShxExtension, string.Empty);
                    if (CADConst.ccs.ContainsKey(_nm))
                    {
                        ff = (FontFamily)CADConst.ccs[_nm];
                    }
                    else
                    {
                        ff = this.DefaultSHXTTFFont;
                    }
                }
                else
                {
                    _nm = _nm.Replace(".TTF", string.Empty);
                    int _l = _nm.Length;
                    // The length check keeps the index _l - 2 valid.
                    if (_l > 1 && (_nm[_l - 1] == 'I' || _nm[_l - 1] == 'B') && !_nm.Contains("UNI"))
                    {
                        if (_nm[_l - 1] == 'I')
                        {
                            fs = FontStyle.Italic;
                        }
                        else if (_nm[_l - 1] == 'B')
                        {
                            fs = FontStyle.Bold;
                        }
                        string _fn = _nm.Substring(0, _l - 1);
                        if (_nm[_l - 2] == 'I' || _nm[_l - 2] == 'B')
                        {
                            if (_nm[_l - 2] == 'I')
                            {
                                fs = FontStyle.Italic;
                            }
                            else if (_nm[_l - 2] == 'B')
                            {
                                fs = FontStyle.Bold;
                            }
                            _fn = _fn.Substring(0, _l - 2);
                        }
                        if (CADConst.ccs.ContainsKey(_fn))
                        {
                            ff = (FontFamily)CADConst.ccs[_fn];
                        }
                    }
                    // An exact match on the whole name wins over the stripped one, but the style
                    // taken from the suffix is kept.
                    if (CADConst.ccs.ContainsKey(_nm))
                    {
                        ff = (FontFamily)CADConst.ccs[_nm];
                    }
                }
            }
            // If the family lacks the wanted style, Italic, Bold, Strikeout and Underline are
            // tried in that order; if none is available, the original style is passed unchanged.
            // The em size of 1 matters little because callers read the name, style and family.
            if (ff.IsStyleAvailable(fs))
            {
                return new Font(ff, 1, fs);
            }
            else if (ff.IsStyleAvailable(FontStyle.Italic))
            {
                fs = FontStyle.Italic;
            }
            else if (ff.IsStyleAvailable(FontStyle.Bold))
            {
                fs = FontStyle.Bold;
            }
            else if (ff.IsStyleAvailable(FontStyle.Strikeout))
            {
                fs = FontStyle.Strikeout;
            }
            else if (ff.IsStyleAvailable(FontStyle.Underline))
            {
                fs = FontStyle.Underline;
            }
            return new Font(ff, 1, fs);
        }

        /// <summary>
        /// Sets the name of the font used for drawing the specified text
        /// </summary>
        /// <param name="text">The text whose font name is set</param>
        public void GetFontName(CADText text)
        {
            Font font;
            string _fontName = string.Empty;
            int _len = 0;
            // A name is derived only for text inside MText or when the style has no font name;
            // otherwise only the big-font override at the end can change FontName.
            if (text.insideMTextFlag || text.Style.FontName == string.Empty)
            {
                if (text.insideMTextFlag)
                {
                    _fontName = text.FontName;
                }
                else
                {
                    _fontName = text.StyleRef.primaryFontFile;
                }
                if (_fontName.Length > 0)
                {
                    // For TrueType files the resolved font's style can set IsItalic or IsBold;
                    // these flags are only ever set to true here, never cleared.
                    if (_fontName.ToUpper().IndexOf(".TTF") > -1)
                    {
                        font = GetFontFamilyByFontName(_fontName);
                        _fontName = font.Name;
                        if (font.Style == FontStyle.Italic)
                        {
                            text.IsItalic = true;
                        }
                        if (font.Style == FontStyle.Bold)
                        {
                            text.IsBold = true;
                        }
                        _len = _fontName.Length;
                        if (_len > 0)
                        {
                            // Outside MText a non-empty style font name takes precedence;
                            // otherwise the resolved family name is passed through CADConst.ccx.
                            if (!text.insideMTextFlag && text.StyleRef.FontName.Length > 0)
                            {
                                text.FontName = text.StyleRef.FontName;
                            }
                            else
                            {
                                text.FontName = CADConst.ccx(_fontName);
                            }
                        }
                        else
                        {
                            text.FontName = text.StyleRef.FontName;
                        }
                    }
                    else if (!text.insideMTextFlag)
                    {
                        // An SHX file becomes its base name, e.g. "romans.shx" gives "romans";
                        // .FON files fall back to Arial, and any other name is used as given.
                        int pos = _fontName.ToUpper().IndexOf(".SHX");
                        if (pos > -1)
                        {
                            text.FontName = _fontName.Substring(0, pos);
                        }
                        else if (_fontName.ToUpper().IndexOf(".FON") > -1)
                        {
                            text.FontName = "Arial";
                        }
                        else
                        {
                            text.FontName = _fontName;
                        }
                    }
                }
                else
                {
                    text.FontName = "Arial";
                }
            }
            // Runs after all branches above and overrides any name they chose whenever the style's
            // bigFontFile and the Unicode content are both non-empty.
            if (text.StyleRef.bigFontFile != string.Empty && text.unicodeContent != string.Empty)
            {
                text.FontName = "Arial Unicode MS";
            }
        }

        internal SizeF MeasureText(CADText cadText, ref FontParams _params)
        {
            // Returns the bounds of the text laid out as a glyph path. It also fills above, below,
            // width and height in _params, all in the units of cadText.Height.
            FontStyle fs = cadText.TextStyle;
            FontFamily ff = GetFontFamilyByFontName(cadText.BaseFontName).FontFamily;
            // Converts font design units to drawing units, e.g. Height 2.5 with an em height of
            // 2048 gives 2.5/2048 per design unit.
            double emHeight = (double)cadText.Height / ff.GetEmHeight(fs);

            _params.above = ff.GetCellAscent(fs) * emHeight;
            _params.below = ff.GetCellDescent(fs) * emHeight;
            _params.height = _params.above + _params.below;
            // Adds one 25.4th of the text height on top of ascent plus descent before the height
            // is used as the em size.
            _params.height = _params.height + cadText.Height / 25.4;
            System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
            try
            {
                // If AddString throws, an empty size is returned; above, below and the padded
                // height stay set, and width is not updated.
                path.AddString(cadText.Text, ff, (int)fs, (float)_params.height, new PointF(0f, 0f), StringFormat.GenericDefault);
            }
            catch
            {
                return new SizeF();
            }
            SizeF ret = path.GetBounds().Size;
            path.Dispose();
            _params.width = ret.Width;
            // The height is overwritten with the measured bounds, while above and below keep the
            // font metric values.
            _params.height = ret.Height;
            return ret;
        }

        #region ICloneable Members

        public object Clone()
        {
            // The copy builds its own SHXFontList in the constructor rather than sharing this one,
            // then takes the flags and search path.
            FontsParameters fp = new FontsParameters();
            fp.SetParams(this);
            return fp;
        }

        #endregion

        internal void Initialize(bool searchSHXPaths, string SHXSearchPaths,
                                bool useSHXFonts, bool useTTFFonts, bool useMultyTTFFonts)
        {
            // The SHXSearchPaths assignment runs its setter, so the path is normalized and passed
            // to the list; a null path throws there. Clearing the cache last makes the next
            // DefaultSHXTTFFont get choose the family again.
            this.UseSHXFonts = useSHXFonts;
            this.UseTTFFonts = useTTFFonts;
            this.UseMultyTTFFonts = useMultyTTFFonts;
            this.SearchSHXPaths = searchSHXPaths;
            this.SHXSearchPaths = SHXSearchPaths;
            ffDefaultSHXTTFFont = null;
        }
        /// <summary>
        /// Copies the parameters of the specified instance to the current instance
        /// </summary>
        /// <param name="fontsParameters"></param>
        public void SetParams(FontsParameters fontsParameters)
        {
            // Copies the two search settings and the three font-use flags only.
            this.Initialize(fontsParameters.SearchSHXPaths, fontsParameters.SHXSearchPaths,
                fontsParameters.UseSHXFonts, fontsParameters.UseTTFFonts,
                fontsParameters.UseMultyTTFFonts);
        }

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing,
        /// or resetting unmanaged resources
        /// </summary>
        public void Dispose()
        {
            this._mSHXSearchPaths = null;
            // Families held in ccs are shared by every instance, so the cached family is disposed
            // only when it is not one of them.
            CADConst.DisposeObject(this._mSHXFonts);
            if (!CADConst.ccs.ContainsValue(this.ffDefaultSHXTTFFont))
                CADConst.DisposeObject(this.ffDefaultSHXTTFFont);
            this._mSHXFonts = null;
            this.ffDefaultSHXTTFFont = null;
        }

        #endregion

        /// <summary>
        /// Gets or sets the default SHX font (used when other fonts are not found).
        /// The default is simplex.shx.
        /// </summary>
        public string SHXDefaultFont
        {
            get
            {
                return _mSHXDefaultFont;
            }
            set
            {
                // The list re-resolves the default font only when the name actually changes.
                if (_mSHXDefaultFont != value)
                {
                    _mSHXDefaultFont = value;
                    _mSHXFonts.ResolveDefaultFontPath(_mSHXDefaultFont);
                }
            }
        }
    }
}
