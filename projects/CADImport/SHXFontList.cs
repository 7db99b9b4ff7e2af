/*
 * Holds SHX font settings: search folders, a default font file found in them, and text styles
 * whose font files are located, loaded and kept in a shared font list. SetSearchPath splits a
 * semicolon list into existing folders and re-resolves the default font name against them.
 * AddStyle then looks for each style's font and big font folder by folder through FindFile, falls
 * back to a default path when no folder has the file, and records the loaded font's position in
 * Fonts on the style. The folders must be set before the default is resolved, and Dispose releases
 * the fonts and collections.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;


namespace CADImport
{  [Serializable]
    public struct SHXVertex
    {
        #region variables
        public CAD2DPoint pos;
        public double bulge;
        public bool penDown;
        #endregion

        #region Properties
        /// <summary>
        /// pos is a field of this struct, so setting X or Y changes the stored point in place.
        /// </summary>
        public double X { get { return pos.X; } set { pos.X = value; } }
        public double Y { get { return pos.Y; } set { pos.Y = value; } }
        #endregion
    }
    /// <summary>
    /// Settings of one text style; fontIndex and bigFontIndex are positions in SHXFontList.Fonts
    /// set by AddStyle, and bigFontIndex is -1 when the style has no big font.
    /// </summary>
    [Serializable]
    public class TextStyle : IDisposable
    {
        public string fontPath;          // path to font file name
        public string bigFontPath;       // path to big font file name
        public string name;              // style name
        public double obliqueAngle;      // oblique text angle
        public double width;             // text width factor
        public bool vertical;            // vertical text mode
        public bool upSideDown;          // upside-down text mode
        public bool backwards;           // backwards text mode
        public int fontIndex;            // index of the font
        public int bigFontIndex;         // index of the big font
        public bool fontExists;          // defines whether the font file is found

        /// <summary>
        /// Clears only the three strings; the fonts themselves stay in the SHXFontList, which
        /// disposes them.
        /// </summary>
        public void Dispose()
        {
            this.fontPath = (string)null;
            this.bigFontPath = (string)null;
            this.name = (string)null;
        }
    }  
  [Serializable]
    public class SHXFontList : IDisposable
    {
        /// <summary>
        /// Upper-cased name of the default font file that DefaultFontPath and
        /// ResolveDefaultFontPath look for in the search folders.
        /// </summary>
        private string fFontsPath;
        private SHXFont fDefaultFont;
        private string fDefaultFontPath;
        /// <summary>
        /// Loaded SHXFont objects in the order AddStyle added them; styles refer to them by index.
        /// </summary>
        private ArrayList fFonts;
        private ArrayList fShapeFonts;
        private CADCollection<TextStyle> fStyles;
        /// <summary>
        /// AddStyle adds one entry here each time it adds a font to fFonts: the found path for a
        /// font, or the given name for a big font.
        /// </summary>
        private CADCollection<string> fFontNames;
        /// <summary>
        /// Existing folders from SetSearchPath, each ending with a backslash so that a file name
        /// can be appended.
        /// </summary>
        private CADCollection<string> fSearchPath;
        /// <summary>
        /// Cleared whenever the search path is replaced.
        /// </summary>
        private Dictionary<string, int> searchedFonts;

        public ArrayList ShapeFonts
            {
                get { return fShapeFonts; }
                set { fShapeFonts = value; }
            }
      
        public SHXFont DefaultFont
        {
          get
          {
            return this.fDefaultFont;
          }
        }

        public string DefaultFontPath
        {
            get
            {
                // Resolved lazily. When no path is cached, the first search folder holding the
                // default font name wins and is cached, so later reads skip the search. If no
                // folder has it, the empty or null value is returned and the search runs again on
                // the next read.
                if ((fDefaultFontPath == null || fDefaultFontPath.Trim() == string.Empty))
                {
                    if (fSearchPath.Count > 0)
                    {
                        for (int i = 0; i < fSearchPath.Count; i++)
                        {
                            string found = FindFile(fSearchPath[i], fFontsPath);
                            if (found != null)
                            {
                                fDefaultFontPath = found;
                                break;
                            }
                        }
                    }
                }

                return fDefaultFontPath;
            }
            set
            {
                fDefaultFontPath = value;
            }
        }
      
        public ArrayList Fonts
        {
          get
          {
            return this.fFonts;
          }
        }
      
        public CADCollection<string> FontNames
        {
          get
          {
            return this.fFontNames;
          }
        }
      
        public CADCollection<TextStyle> Styles
        {
          get
          {
            return this.fStyles;
          }
        }
      
        public CADCollection<string> SearchPath
        {
          get
          {
            return this.fSearchPath;
          }
        }

        public Dictionary<string, int> SearchedFonts
        {
            get
            {
                return searchedFonts;
            }
        }
      
        public SHXFontList()
        {
          this.fFonts = new ArrayList();
          this.fStyles = new CADCollection<TextStyle>();
          this.fFontNames = new CADCollection<string>();
          this.fSearchPath = new CADCollection<string>();
            searchedFonts = new Dictionary<string, int>();
          this.fFontsPath = "";
          this.fDefaultFontPath = "";
        }

        /// <summary>
        /// A list searching the folders of aSearchPath (semicolon-separated) with aDefault as the
        /// default font file, looked up in those folders.
        /// </summary>
        public SHXFontList(string aSearchPath, string aDefault) : this()
        {
          // A null argument becomes empty, which gives no folders and no default font.
          this.SetSearchPath(aSearchPath ?? "");
          // Runs after the folders are set because it only looks in them.
          this.ResolveDefaultFontPath(aDefault ?? "");
        }

        public TextStyle AddStyle(string aName, string aFontName, string aBigFontName, bool aVertical, bool aUpSideDown, bool aBackwards, double aObliqueAngle, double aWidth)
        {
          SHXFont a1 = (SHXFont) null;
          string a2 = aFontName;
          // The extension is added unless ".SHX" appears anywhere in the name, in any case, so
          // "txt" becomes "txt.SHX" while "romans.shx" stays as it is.
          if (a2.ToUpper().IndexOf(".SHX") == -1)
            a2 += ".SHX";
          TextStyle a3 = new TextStyle();
          a3.name = aName.ToUpper();
          a3.vertical = aVertical;
          a3.upSideDown = aUpSideDown;
          a3.backwards = aBackwards;
          a3.obliqueAngle = aObliqueAngle;
          a3.width = aWidth;
          // Folders are tried in order, and the first that holds the file gives the path. With no
          // folders or no hit, the style falls back to DefaultFontPath, which may run its own lazy
          // search.
          for (int index = 0; index < this.fSearchPath.Count; ++index)
          {
              if (a2.IndexOf('\\') > -1)
              {
                  // Only the part after the last backslash is looked up, so "C:\Fonts\txt.SHX" is
                  // searched for as "TXT.SHX" in each folder.
                  a2 = a2.Substring(a2.LastIndexOf('\\') + 1);
              }
            string a4 = FindFile(this.SearchPath[index], a2.ToUpper());
            a3.fontExists = a4 != null;
            if (a3.fontExists)
            {
              a3.fontPath = a4;
              break;
            }
          }
          if (!a3.fontExists)
            a3.fontPath = this.DefaultFontPath;
          int a5 = this.fFonts.IndexOf((object) aName);
          if (a5 != -1)
          {
            a3.fontIndex = a5;
          }
          else
          {
            // A font not found in the list is loaded now and appended; the index Add returns
            // becomes the style's fontIndex, and fFontNames gets the path at the same time.
            a1 = new SHXFont(a3.fontPath);
            a1.Load();
            a3.fontIndex = this.fFonts.Add((object) a1);
            this.fFontNames.Add(a3.fontPath);
          }
          // When the style name is empty and either no font was loaded here or the loaded font has
          // no name entry, the font is also added to ShapeFonts.
          if (aName == string.Empty && (a1 == null || a1.hasNoNameEntry))
          {
              if (ShapeFonts.IndexOf(aFontName) < 0)
                  ShapeFonts.Add(a1);
          }
          string a6 = aBigFontName;
          // An empty big font name means the style has none: index -1 and an empty path.
          if (a6 == "")
          {
            a3.bigFontIndex = -1;
            a3.bigFontPath = "";
          }
          else
          {
            if (a6.ToUpper().IndexOf(".SHX") == -1)
              a6 += ".SHX";
            // Big fonts use the same ordered folder search; when no folder has the file, the path
            // comes from the fDefaultFontPath field directly.
            for (int aCount = 0; aCount < this.fSearchPath.Count; ++aCount)
            {
              a3.bigFontPath = FindFile(this.fSearchPath[aCount], a6.ToUpper());
              a3.fontExists = a3.bigFontPath != null;
              if (a3.fontExists)
              {
                break;
              }
            }
            if (!a3.fontExists)
              a3.bigFontPath = this.fDefaultFontPath;
            a5 = this.fFonts.IndexOf((object) aBigFontName);
            if (a5 != -1)
            {
              a3.bigFontIndex = a5;
            }
            else
            {
              a1 = new SHXFont(a3.bigFontPath);
              a1.Load();
              a3.bigFontIndex = this.fFonts.Add((object) a1);
              this.fFontNames.Add(aBigFontName);
            }
          }
          if (aName == string.Empty && (a1 == null || a1.hasNoNameEntry))
          {
              if (fShapeFonts.IndexOf(aFontName) < 0)
                  this.fShapeFonts.Add((object)a1);
          }
          // The style is appended even when no font file was found, in which case it uses the
          // default path.
          this.fStyles.Add(a3);
          return a3;
        }
      
        /// <summary>
        /// Each IDisposable entry of both font lists is disposed before the lists are cleared and
        /// dropped. Every collection field is null afterwards, so the object cannot be used again.
        /// </summary>
        public void Dispose()
        {
          CADConst.DisposeObject((IDisposable) this.fDefaultFont);
          this.fDefaultFont = (SHXFont) null;
          this.fFontsPath = (string) null;
          this.fDefaultFontPath = (string) null;
          if (this.fFonts != null)
          {
            for (int index = 0; index < this.fFonts.Count; ++index)
            {
              if (this.fFonts[index] is IDisposable)
                (this.fFonts[index] as IDisposable).Dispose();
            }
            this.fFonts.Clear();
          }
          this.fFonts = (ArrayList) null;
          if (this.fShapeFonts != null)
          {
            for (int index = 0; index < this.fShapeFonts.Count; ++index)
            {
              if (this.fShapeFonts[index] is IDisposable)
                (this.fShapeFonts[index] as IDisposable).Dispose();
            }
            this.fShapeFonts.Clear();
          }
          this.fShapeFonts = (ArrayList) null;
          CADConst.DisposeObject((IDisposable) this.fStyles);
          CADConst.DisposeObject((IDisposable) this.fFontNames);
          CADConst.DisposeObject((IDisposable) this.fSearchPath);
          this.fStyles = (CADCollection<TextStyle>) null;
          this.fFontNames = (CADCollection<string>) null;
          this.fSearchPath = (CADCollection<string>) null;
          this.searchedFonts = null;
        }
      
        internal void SetSearchPath(string aSearchPath)
        {
            // A new search path resets the record of searched fonts and starts a fresh ShapeFonts
            // list.
            searchedFonts.Clear();
            fSearchPath.Clear();
            fShapeFonts = new ArrayList();
          // The folders keep their letter case: file systems other than Windows' tell it apart.
          string str1 = aSearchPath;
          string str2 = "";
          // Each segment before a semicolon is trimmed and kept only if the folder exists. For
          // example, "C:\Fonts; D:\Gone;E:\Shx" keeps "C:\Fonts\" here and, as the last segment,
          // "E:\Shx\" below.
          for (int length = str1.IndexOf(";"); length != -1; length = str1.IndexOf(";"))
          {
            str2 = str1.Substring(0, length).Trim();
            if (Directory.Exists(str2))
            {
              int index = str2.Length - 1;
              // 92 is the backslash character code; the separator is added so FindFile can join
              // folder and name by plain concatenation.
              if ((int) str2[index] != 92)
                str2 += "\\";
              this.fSearchPath.Add(str2);
            }
            // Drops the segment and its semicolon, so the loop ends when only the last segment
            // remains.
            str1 = str1.Remove(0, length + 1);
          }
          string sPath = str1.Trim();
          if (sPath != "")
          {
            if (!Directory.Exists(sPath))
              return;
            int index = sPath.Length - 1;
            if ((int) sPath[index] != 92)
              sPath += "\\";
            this.fSearchPath.Add(sPath);
          }
          // Re-resolves the stored default font name against the new folders.
          ResolveDefaultFontPath(this.fFontsPath);
        }
      
        internal void ResolveDefaultFontPath(string aFontsPath)
        {
          // The name is stored upper-cased. An empty name leaves the current default path
          // unchanged, and so does a name that no folder holds.
          this.fFontsPath = aFontsPath.ToUpper();
          if (this.fFontsPath.Length <= 0)
            return;
          for (int index = 0; index < this.fSearchPath.Count; ++index)
          {
            string str = FindFile(this.fSearchPath[index], this.fFontsPath);
            if (str != null)
            {
              this.fDefaultFontPath = str;
              break;
            }
          }
        }

        /// <summary>
        /// The folder's file named aName in any letter case (font names are upper-cased as on
        /// Windows, while other file systems keep the case of names), or null when there is none.
        /// </summary>
        internal static string FindFile(string aFolder, string aName)
        {
          // A direct match on the joined path is tried first. Otherwise the folder's files are
          // listed and compared by name ignoring case, so "TXT.SHX" finds "txt.shx".
          if (File.Exists(aFolder + aName))
            return aFolder + aName;
          // Backslashes become the platform's separator so the folder can be listed where '/' is
          // used; an empty or missing folder gives null.
          string dir = aFolder.Replace('\\', Path.DirectorySeparatorChar);
          if (dir == "" || !Directory.Exists(dir))
            return null;
          foreach (string file in Directory.GetFiles(dir))
          {
            if (string.Equals(Path.GetFileName(file), aName, StringComparison.OrdinalIgnoreCase))
              return file;
          }
          return null;
        }
    }
}
