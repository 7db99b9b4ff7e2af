/*
 * Holds the text-font settings for the drawing: whether SHX and TrueType fonts are used, the SHX
 * search paths, and the SHXFontList built from those paths. It also maps SHX and TrueType font
 * file names to installed font families. When tempObject is set, the flag and font-list getters
 * read from it, and any of their setters detaches it. GetFontName decides a CADText's FontName.
 * getSize uses GetFontFamilyByFontName to measure the text with a GraphicsPath. Dispose releases
 * the font list and, when it is not shared through CADConst.MultyFonts, the default family.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Drawing.Drawing2D;


namespace CADImport
{
	/// <summary>
	/// Summary description for SHXFontsParameters.
	/// </summary>
	public class SHXFontsParameters:ICloneable, IDisposable
	{
		private bool isSearchSHXPaths;
		private string shxSearchPaths;
		private bool useTTFFonts;
		private bool useSHXFonts;
		private bool useMultyTTFFonts;
		private SHXFontList shxFont;
		private FontFamily defaultSHXTTFFont;
		/// <summary>
		/// When non-null, the SHXFonts, SearchSHXPaths, UseTTFFonts, UseSHXFonts and
		/// UseMultyTTFFonts getters return this object's values instead of the local fields.
		/// Setting any of those properties resets it to null.
		/// </summary>
		internal SHXFontsParameters tempObject;

		public static string sDefaultSHXFont = "simplex.shx";

		public FontFamily DefaultSHXTTFFont
		{
			// Resolved lazily and cached. Installed families are indexed by upper-case name, and
			// "TXT" is chosen when MultyFonts has a TXT entry, otherwise "ARIAL". If the chosen
			// family is not installed, the lookup returns null.
			get
			{
				if (defaultSHXTTFFont == null)
				{
					SortedList fnt2 = new SortedList();
					for (int i = 0; i < FontFamily.Families.Length; i++)
					{ FontFamily f = FontFamily.Families[i]; fnt2.Add(  f.Name.ToUpper(),   f); }

					if (CADConst.MultyFonts.ContainsKey(SHXFontTXT))
						defaultSHXTTFFont = (FontFamily)fnt2[SHXFontTXT];
					else
						defaultSHXTTFFont = (FontFamily)fnt2[SHXFontARIAL];
				}
				return defaultSHXTTFFont;
			}
			// Only families that are already values in CADConst.MultyFonts are accepted. Any other
			// value is ignored.
			set
			{
				if (CADConst.MultyFonts.ContainsValue(value))
					defaultSHXTTFFont=value;
			}
		}

		/// <summary>
		/// Property to obtain the SHX font list.
		/// </summary>
		public SHXFontList SHXFonts
		{
			get
			{
				if (tempObject!=null)
					return tempObject.SHXFonts;
				else
					return shxFont;
			}
			set
			{
				tempObject=null;
				shxFont=value;
			}
		} 

		/// <summary>
		/// A value indicating whether to search for the SHX font in particular path.
		/// </summary>
		public bool SearchSHXPaths
		{
			get
			{
				if (tempObject!=null)
					return tempObject.SearchSHXPaths;
				else
					return isSearchSHXPaths;
			}
			set
			{
				tempObject=null;
				isSearchSHXPaths = value;
			}
		}

		/// <summary>
		/// A value indicating whether to use TTF fonts.
		/// </summary>
		public bool UseTTFFonts
		{
			get
			{
				if (tempObject!=null)
					return tempObject.UseTTFFonts;
				else
					return this.useTTFFonts;
			}
			set		
			{
				tempObject=null;
				this.useTTFFonts = value;
			}
		}

		/// <summary>
		/// A value indicating whether to use SHX fonts.
		/// </summary>
		public bool UseSHXFonts
		{
			get
			{
				if (tempObject!=null)
					return tempObject.UseSHXFonts;
				else
					return this.useSHXFonts;
			}
			set
			{
				tempObject=null;
				this.useSHXFonts = value;
			}
		}
		
		/// <summary>
		/// A value indicating whether to use multiple TTF fonts.
		/// </summary>
		public bool UseMultyTTFFonts
		{
			get
			{
				if (tempObject!=null)
					return tempObject.UseMultyTTFFonts;
				else
					return this.useMultyTTFFonts;
			}
			set
			{
				tempObject=null;
				this.useMultyTTFFonts = value;
			}
		}
		public string SHXSearchPaths
		{
			get
			{
				return this.shxSearchPaths;
			}
			// When SearchSHXPaths is on, runs of semicolons are collapsed to one and that form is
			// stored. For example, "A;;;B" is stored as "A;B". The font list is then rebuilt from
			// a copy that gets a trailing semicolon, "A;B;". When searching is off, only the raw
			// string is stored.
			set
			{
				shxSearchPaths=value;
				if(SearchSHXPaths)
				{
					string s=this.shxSearchPaths;
					int i=s.IndexOf(";;");
					while(i != -1)
					{
						s=s.Remove(i,1);
						i=s.IndexOf(";;");
					}
					this.shxSearchPaths=s;
					if(s!=string.Empty)
					{
						if(s[0]==';')
							s.Remove(0,1);
						if(s[s.Length-1]!=';')
							s += ";";
					}  
					shxFont=new SHXFontList(s,sDefaultSHXFont);
				}
			}
		}

		/// <summary>
		/// SHXSearchPaths is assigned while SearchSHXPaths is still false, so the setter does no
		/// cleanup. The font list is then built from the raw path string.
		/// </summary>
		public SHXFontsParameters(bool isSearchSHXPaths, string shxSerachPaths,
			bool useSHXFonts, bool useTTFFonts, bool useMultipleFonts)
		{
			this.SHXSearchPaths=shxSerachPaths;
			this.UseSHXFonts=useSHXFonts;
			this.UseTTFFonts=useTTFFonts;
			this.UseMultyTTFFonts=useMultipleFonts;
			this.SearchSHXPaths=isSearchSHXPaths;
			shxFont=new SHXFontList(shxSerachPaths,sDefaultSHXFont);	
			tempObject=null;
			defaultSHXTTFFont=null;		
		}


		static internal string SHXFontSsubstring=".SHX";
		static internal string sTxt = "Txt";
		static internal string SHXFontARIAL = "ARIAL";
		static internal string SHXFontTXT = "TXT";
		static internal string SHXFontCOMPLEX = "SIMPLEX";

		/// <summary>
		/// Gets a font name by the specified font name.
		/// </summary>
		/// <param name="nm">A name of the desired font.</param>
		/// <returns>A font name.</returns>
		public Font GetFontFamilyByFontName(string nm)
		{
			FontFamily f=DefaultSHXTTFFont;
			FontStyle fs=FontStyle.Regular;
			if (nm!=null)
			{
				string t1=nm.ToUpper();			
				if (t1.IndexOf(SHXFontsParameters.SHXFontSsubstring)!=-1)
				{
					t1=t1.Replace(SHXFontsParameters.SHXFontSsubstring,string.Empty);
					if(CADConst.MultyFonts.ContainsKey(t1))
						f=(FontFamily)CADConst.MultyFonts[t1];
					else 
						f = DefaultSHXTTFFont; 
				}
				else
				{
					t1=t1.Replace(".TTF",string.Empty);
					int len=t1.Length;
					string sTest;
					char ch=t1[len-1];
					char ch1=t1[len-2];
					if(ch == 'I' || ch =='B')
					{
						if(!t1.Contains("UNI"))
						{
							if(ch == 'I')
								fs = FontStyle.Italic;
							else if(ch =='B')
								fs = FontStyle.Bold;
							sTest = t1.Substring(0,len-1);
							if (ch1 == 'I' || ch1 =='B')
							{
								if(ch1 == 'I')
									fs = FontStyle.Italic;
								else if(ch1 =='B')
									fs = FontStyle.Bold;
								sTest = sTest.Substring(0,len-2);
							}
							if(CADConst.MultyFonts.ContainsKey(sTest))
								f=(FontFamily)CADConst.MultyFonts[sTest];
						}
					}
					if(CADConst.MultyFonts.ContainsKey(t1))
						f=(FontFamily)CADConst.MultyFonts[t1];
				}
			}
		
			if (f.IsStyleAvailable(fs))
				return new Font(f,1.0f,fs);
			else 
			{
				if (f.IsStyleAvailable(FontStyle.Italic))
					fs=FontStyle.Italic;
				else if (f.IsStyleAvailable(FontStyle.Bold))
					fs=FontStyle.Bold;
				else if (f.IsStyleAvailable(FontStyle.Strikeout))
					fs=FontStyle.Strikeout;
				else if (f.IsStyleAvailable(FontStyle.Underline))
					fs=FontStyle.Underline;
				return new Font(f,1.0f,fs);
			}
		}


		/// <summary>
		/// Gets font name for the specified text.
		/// </summary>
		/// <param name="text">The text for which you wish to get a font name.</param>	
		public void GetFontName(CADText text)
		{
			Font f;
			string fontName = string.Empty;
			int len=0;

			// Is not specified  
			if(text.isInsertText || text.Style.FontName == string.Empty)
			{
				if(text.isInsertText)
					fontName = text.FontName;
				else
					fontName = text.Style.aPrimaryFontFileName;
          
				if(fontName.Length>0)
				{
					
					if (fontName.ToUpper().IndexOf(".TTF")>-1)
					{
						f=(this.GetFontFamilyByFontName(fontName));
						fontName = f.Name;
						if  ( f.Style == FontStyle.Italic )
							text.Oblique_Italic = true;
						if  ( f.Style == FontStyle.Bold )
							text.Bold = true;
						len = fontName.Length;
						if  (len > 0) 
						{
							if (!text.isInsertText && text.Style.FontName.Length>0)
								text.FontName = text.Style.FontName;
							else
								text.FontName=CADConst.validString(fontName);
						}
						else
							text.FontName =  text.Style.FontName;
						   

					}
					else
					  if(!text.isInsertText)
					{
						int pos = fontName.ToUpper().IndexOf(".SHX");
						if(pos >-1)
							text.FontName = fontName.Substring(0,pos);
						else
							if (fontName.ToUpper().IndexOf(".FON")>-1)
							text.FontName="Arial";
						else
							text.FontName=fontName;
					}
				}
				else
					text.FontName="Arial";
			}
			// Applied last, so a big-font file together with character sets overrides every choice
			// made above.
			if (text.Style.bigFontFilename!=string.Empty && text.textCharsets != string.Empty)
				text.FontName="Arial Unicode MS";

		}


		/// <summary>
		/// For example, with Height 10 and a family whose em height is 2048, ascent 1854 and
		/// descent 434, above is about 9.05 and below about 2.12. The height is then about 11.17
		/// plus 10/25.4 ≈ 0.39, giving about 11.57. That height sizes the path. The path's bounds
		/// then replace width and height. If AddString throws, an empty size is returned with above
		/// and below already set.
		/// </summary>
		internal SizeF getSize(CADText txt, ref FontParams fp)
		{			
			FontStyle sty=txt.TextStyle;			
			FontFamily ff=this.GetFontFamilyByFontName(txt.txtStyleName).FontFamily;
			
			double emSize=txt.Height/ff.GetEmHeight(sty);
			fp.above=ff.GetCellAscent(sty)*emSize;
			fp.below=ff.GetCellDescent(sty)*emSize;
			fp.height=fp.above+fp.below;
			fp.height=fp.height+(txt.Height/25.4);

			GraphicsPath GP = new GraphicsPath();			
			try
			{					
				GP.AddString(txt.Text,ff,(int)sty,(float)fp.height,new PointF(0,0),StringFormat.GenericDefault);		
			}
			catch
			{
				return new SizeF();
			}		
			SizeF sz = GP.GetBounds().Size;
			GP.Dispose();
			
			fp.width=sz.Width;
			fp.height=sz.Height;

			return sz;

			
		}

		#region ICloneable Members

		/// <summary>
		/// Built from the getters, so values come from tempObject when one is attached. The copy
		/// rebuilds its own SHX font list and resolves its default family again when first needed.
		/// </summary>
		public object Clone()
		{
			return new SHXFontsParameters(
				SearchSHXPaths,
				SHXSearchPaths,
				UseSHXFonts,
				UseTTFFonts,
				UseMultyTTFFonts);
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// The default family is disposed only when it is not one of the shared MultyFonts values,
		/// which other objects still use.
		/// </summary>
		public void Dispose()
		{
			shxSearchPaths=null;
			CADConst.DisposeObject(shxFont);
			if (!CADConst.MultyFonts.ContainsValue(defaultSHXTTFFont))
				CADConst.DisposeObject(defaultSHXTTFFont);
			shxFont=null;
			defaultSHXTTFFont=null;
			tempObject=null;
		}

		#endregion
	}
}
