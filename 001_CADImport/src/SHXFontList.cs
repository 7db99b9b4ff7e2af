/*
 * Keeps search folders for SHX font files, along with the fonts and text styles loaded from them.
 * The constructor splits a semicolon-separated path string into existing folders and finds the
 * default font in the first folder that holds it. AddStyle builds a TextStyle and resolves its
 * font and big font through those folders, falling back to the default path. It loads each new
 * SHXFont into the shared list and records the style. Dispose releases the fonts, styles and name
 * lists.
 */
using System;
using System.Collections;
using System.IO;

namespace CADImport
{
	[Serializable()]
	public class SHXFontList:IDisposable
	{
		/// <summary>
		/// Loaded SHXFont objects; a style's fontIndex and bigFontIndex are positions in this list.
		/// </summary>
		private System.Collections.ArrayList shx_fonts;
		private string defaultShxiFile;

		private string shxFile;
		private SHXFont defaultFont;
		private CADCollection<TextStyle> styles;
		private CADCollection<string> fontNames;
		private CADCollection<string> searchPaths;

		/// <summary>
		/// Fonts that AddStyle adds for styles with an empty name; Dispose disposes its IDisposable
		/// entries too.
		/// </summary>
		private System.Collections.ArrayList shape_fonts;

		public System.Collections.ArrayList ShapeFonts
		{
			get
			{
				return shape_fonts;
			}
			set
			{
				shape_fonts = value;
			}
		}

		public SHXFont DefaultFont 
		{
			get
			{
				return defaultFont;
			}
		}

		public string DefaultFontPath
		{
			get
			{
				// When no default path is set yet, the folders are searched in order for shxFile
				// and the first match is cached. With no match, the null or blank value is
				// returned as is.
				if(defaultShxiFile==null || defaultShxiFile.Trim()==string.Empty)
				{
					if(searchPaths.Count>0)
					{
						for(int i=0;i<searchPaths.Count;i++)
						{
							if(File.Exists(searchPaths[i]+shxFile))
							{
								defaultShxiFile=searchPaths[i]+shxFile;
								break;
							}
						}
					}
				}
				return defaultShxiFile;
			}
			set
			{
				defaultShxiFile=value;
			}
		}
		public ArrayList Fonts
		{
			get 
			{
				return shx_fonts;
			}
		}
		public CADCollection<string> FontNames
		{
			get 
			{
				return fontNames;
			}
		}

		public CADCollection<TextStyle> Styles
		{
			get 
			{
				return styles;
			}
		}

		public CADCollection<string> SearchPath
		{
			get
			{
				return searchPaths;
			}
		}

		/// <summary>
		/// aSearchPath and aDefault must not be null, because ToUpper is called on both.
		/// </summary>
		public SHXFontList(string aSearchPath,string aDefault)
		{
			shx_fonts=new System.Collections.ArrayList();
			styles=new CADCollection<TextStyle>();
			fontNames=new CADCollection<string>();
			searchPaths=new CADCollection<string>();
			shape_fonts = new ArrayList();

			// The whole path string is uppercased, so stored folders and the file paths built from
			// them are uppercase.
			string search=aSearchPath.ToUpper();
			string x="";
			int index=search.IndexOf(";");
			while(index!=-1)
			{
				x=search.Substring(0,index).Trim();
				if(Directory.Exists(x))
				{
					// A trailing backslash lets a file name be appended directly: C:\FONTS becomes
					// C:\FONTS\, and then C:\FONTS\TXT.SHX.
					int len=x.Length-1;
					if(x[len]!='\\')
					{
						x=x + "\\";
					}
					searchPaths.Add(x);
				}
				// Drops the segment and its semicolon, so "A;B" leaves "B" for the check after the
				// loop.
				search=search.Remove(0,index+1);

				index=search.IndexOf(";");
			}
			// The segment after the last semicolon; if it names a missing folder, that folder
			// is skipped.
			x=search.Trim();
			if(x!="" && Directory.Exists(x))
			{
				if(!Directory.Exists(x))
				{
					return;
				}

				int len=x.Length-1;
				if(x[len]!='\\')
				{
					x=x + "\\";
				}
				searchPaths.Add(x);
			}

			// If no folder holds the file, defaultShxiFile stays null and the DefaultFontPath
			// getter repeats the search later.
			shxFile=aDefault.ToUpper();
			for(int i=0;i<searchPaths.Count;i++)
			{
				if(File.Exists(searchPaths[i]+shxFile))
				{
					defaultShxiFile = searchPaths[i]+shxFile;
					break;
				}
			}
		}

		public TextStyle AddStyle(string aName,string aFontName,string aBigFontName,
			bool aVertical,
			bool aUpSideDown,
			bool aBackwards,
			double aObliqueAngle,
			double aWidth)
		{
			TextStyle newStyle;
			SHXFont newFont = null;

			string font=aFontName;
			// .SHX is appended only when it appears nowhere in the name, ignoring case: "txt"
			// becomes "txt.SHX", while "Txt.shx" is kept.
			if(font.ToUpper().IndexOf(".SHX")==-1)
			{
				font+=".SHX";
			}
			newStyle=new TextStyle();
			newStyle.name=aName.ToUpper();
			newStyle.vertical = aVertical;
			newStyle.upSideDown = aUpSideDown;
			newStyle.backwards = aBackwards;
			newStyle.obliqueAngle=aObliqueAngle;
			newStyle.width=aWidth;

			for(int i=0;i<searchPaths.Count;i++)
			{
				// Only the file name part is kept, so a full path in aFontName is looked up in the
				// search folders, not at its own location.
				if(font.IndexOf('\\')>-1)
				{
					font=font.Substring(font.LastIndexOf('\\')+1);
				}
				string fontName=SearchPath[i] + font.ToUpper();
				newStyle.fontExists=File.Exists(fontName);
				if(newStyle.fontExists)
				{
					newStyle.fontPath=fontName;
					break;
				}
			}
			// With no folder match, or no folders at all, fontExists is false and the default font
			// path is used.
			if(!newStyle.fontExists)
			{
				newStyle.fontPath=DefaultFontPath;
			}

			int font_index=shx_fonts.IndexOf(aName);
			if(font_index!=-1)
			{
				newStyle.fontIndex=font_index;
			}
			else
			{
				// A new font is loaded from fontPath; its position in shx_fonts becomes fontIndex,
				// and its path is added to fontNames.
				newFont=new SHXFont(newStyle.fontPath);
				newFont.Load();
				newStyle.fontIndex=shx_fonts.Add(newFont);
				fontNames.Add(newStyle.fontPath);
			}

			// For a style with an empty name, newFont is added to shape_fonts when it is null or
			// uses shape names, unless aFontName is already in that list.
			if(aName==string.Empty)
			{
				if(newFont==null || newFont.usesShapeNames)
				{
					if(shape_fonts.IndexOf(aFontName)<0)
					{
						shape_fonts.Add(newFont);
					}
				}
			}

			string bfont=aBigFontName;
			// An empty big font name gives bigFontIndex -1 and an empty path, meaning the style
			// has no big font.
			if(bfont=="")
			{
				newStyle.bigFontIndex =-1;
				newStyle.bigFontPath="";
			}
			else
			{
				if(bfont.ToUpper().IndexOf(".SHX")==-1)
				{
					bfont+=".SHX";
				}
				for(int i=0;i<searchPaths.Count;i++)
				{
					// This reuses fontExists, so after this loop the flag reports the big font
					// lookup, not the main font lookup.
					newStyle.fontExists=File.Exists(searchPaths[i]+bfont.ToUpper());
					if(newStyle.fontExists)
					{
						newStyle.bigFontPath=searchPaths[i]+bfont.ToUpper();
						break;
					}
				}
				if(!newStyle.fontExists)
				{
					// Falls back to the stored field, not DefaultFontPath, so the folder search is
					// not retried here.
					newStyle.bigFontPath=defaultShxiFile;
				}

				int bigFontIndex=shx_fonts.IndexOf(aBigFontName);
				if(bigFontIndex!=-1)
				{
					newStyle.bigFontIndex=bigFontIndex;
				}
				else
				{
					newFont=new SHXFont(newStyle.bigFontPath);
					newFont.Load();
					newStyle.bigFontIndex=shx_fonts.Add(newFont);
					fontNames.Add(aBigFontName);
				}
			}
			// The same shape-font step runs again; newFont may now be the big font loaded above.
			if(aName==string.Empty)
			{
				if(newFont==null || newFont.usesShapeNames)
				{
					if(shape_fonts.IndexOf(aFontName)<0)
					{
						shape_fonts.Add(newFont);
					}
				}
			}
			styles.Add(newStyle);
			return(newStyle);
		}

		#region IDisposable Members

		/// <summary>
		/// Every IDisposable entry in both font lists is disposed, then the lists are cleared and
		/// set to null; after this, AddStyle throws because the lists are null.
		/// </summary>
		public void Dispose()
		{
			shxFile = null;

			CADConst.DisposeObject(defaultFont);
			defaultFont = null;
			defaultShxiFile = null;

			if(shx_fonts != null)
			{
				for(int i=0;i<shx_fonts.Count;i++)
				{
					if(shx_fonts[i] is IDisposable)
					{
						((IDisposable)shx_fonts[i]).Dispose();
					}
				}
				shx_fonts.Clear();
			}
			shx_fonts = null;

			if(shape_fonts != null)
			{
				for(int i=0;i<shape_fonts.Count;i++)
				{
					if(shape_fonts[i] is IDisposable)
					{
						((IDisposable)shape_fonts[i]).Dispose();
					}
				}
				shape_fonts.Clear();
			}
			shape_fonts = null;

			CADConst.DisposeObject(styles);
			CADConst.DisposeObject(fontNames);
			CADConst.DisposeObject(searchPaths);
			styles = null;
			fontNames = null;
			searchPaths = null;
		}
		#endregion
	}
}
