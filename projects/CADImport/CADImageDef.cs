/*
 * Holds an image definition: a file name and the Bitmap read from it. Loading happens in Loaded,
 * which sends web paths to LoadFromWeb and all others to LoadFile. Both fall back on
 * CADImage.LastLoadedFilePath to find the file relative to the last loaded drawing. AssignEntity
 * copies only the file name, so a copied definition has no picture until it is loaded.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace CADImport
{
    [Serializable]
    public class CADImageDef : CADObjectEntity
	{
		internal Bitmap bitmap;
		internal string fileName;

		public String FileName
		{
			get
			{
				return this.fileName;
			}
			set
			{
				this.fileName = value;
			}
		}

		/// <summary>
		/// Reads the bitmap's pixel dimensions, so it needs a loaded Picture.
		/// </summary>
		public DPoint Size
		{
			get
			{
				return new DPoint(this.bitmap.Width, this.bitmap.Height, 0.0);
			}
		}
		public Bitmap Picture
		{
			get
			{
				return this.bitmap;
			}
			set
			{
				this.bitmap = value;
			}
		}

		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
            if (source is CADImageDef)
            {
                this.FileName = ((CADImageDef)source).FileName;
            }
		}

		public override void Loaded(CADConverter AConverter)
		{
			base.Loaded(AConverter);
			if (CADConst.IsWebPath(fileName))
			{
				LoadFromWeb(fileName);
			}
			else
			{
				LoadFile(fileName);
			}
		}

		protected virtual bool LoadFile(String path)
		{
			String str = path;
			// Only when the last loaded path is a non-empty local path and the name is missing is
			// the name combined with that path, and then with just the file name.
			if (((CADImage.LastLoadedFilePath != null) && (CADImage.LastLoadedFilePath != String.Empty)) && !CADConst.IsWebPath(CADImage.LastLoadedFilePath))
			{
				if (!File.Exists(str))
				{
					str = CADConst.ccv(CADImage.LastLoadedFilePath, str);
					if (!File.Exists(str))
					{
                        str = CADConst.ccv(CADImage.LastLoadedFilePath, Path.GetFileName(str));
					}
				}
			}
			// If the file is still missing, everything up to the last backslash is stripped, so
			// dir\sub\img.png becomes img.png, a name looked up relative to the current directory.
			if (!File.Exists(str))
			{
				int num = str.IndexOf("\\");
				while (num != -1)
				{
					str = str.Remove(0, num + 1);
					num = str.IndexOf("\\");
				}
			}
			if (File.Exists(str))
			{
				this.bitmap = new Bitmap(str);
			}
			else if (CADConst.IsWebPath(CADImage.LastLoadedFilePath))
			{
                // A web base path gets the name appended directly, with no separator added.
                this.LoadFromWeb(CADImage.LastLoadedFilePath + str);
			}
			// Returns true even when no file was found; the bitmap then stays as it was.
			return true;
		}

		protected virtual bool LoadFromWeb(String path)
		{
			Stream stream = null;
			try
			{
				// Tries the path as given, then joined to the last loaded path with a slash;
				// returns false when neither yields a stream.
				stream = CADConst.LoadDataFromWeb(path);
				if (stream == null)
				{
					String URL = String.Format("{0}/{1}", CADImage.LastLoadedFilePath, path);
					stream = CADConst.LoadDataFromWeb(URL);
					if (stream == null)
					{
						return false;
					}
				}
				if (stream != null)
				{
					try
					{
						try
						{
							// A stream that can't be decoded leaves bitmap null, and the method
							// still returns true. The stream is not disposed on success, because a
							// GDI+ Bitmap made from a stream needs it open for its lifetime.
							this.bitmap = new Bitmap(stream);
						}
						catch (Exception)
						{
							CADConst.DisposeObject(bitmap);
							this.bitmap = null;
						}
					}
					finally
					{
						stream = null;
					}
				}
			}
			catch 
			{
				CADConst.DisposeObject(stream);
				stream = null;
				return false;
			}
            return true;
		}

		public override EntityType EntType
		{
			get
			{
				return EntityType.ImageEnt;
			}
		}

		public override void Dispose()
		{
			CADConst.DisposeObject(bitmap);
			this.bitmap = null;
			this.fileName = null;
			base.Dispose();
		}
	}
}
