using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
 
using CADImport;
using CADImport.FaceModule;
using CADImport.GDIModule;
using CADImport.GLModule;
using Professional = CADImport.Professional;
using CADImport.Professional;
using System.Drawing.Imaging;

namespace CADImport
{
  /// <summary>
  /// ImageDef class.
  /// <para><b>2D</b></para>
  /// </summary>
  [Serializable]
  public class CADImageDef : CADObjectEntity
  {
    /// <summary>Local storage for bitmap.</summary>
    internal Bitmap pictureBitmap;
    /// <summary>Picture file name.</summary>
    internal string filePath;
    /// <summary>
    ///   FileName for this ImageDef.
    /// </summary>
    public string FileName
    {
      get 
      {
        return(filePath);
      }
      set 
      {
        filePath = value;
      }
    }

    /// <summary>
    ///   Picture for this ImageDef.
    /// </summary>
    public Bitmap Picture
    {
      get 
      {
        return(pictureBitmap);
      }
      set 
      {
        pictureBitmap = value;
      }
    }

    /// <summary>
    ///	Overridden. Assigns from needed entity second instance properties.
    /// </summary>
    public override void AssignEntity(CADEntity source)
    {
      base.AssignEntity(source);
      if (source is CADImageDef) 
        FileName = (source as CADImageDef).FileName;
    }

    /// <summary>
    ///	Overridden. Does the entity loaded by setting converter property.
    /// </summary>
    public override void Loaded(CADConverter AConverter)
    {
      base.Loaded(AConverter);
      // Web paths are fetched through CADConst.LoadDataFromWeb; every other path goes through
      // LoadFile.
      if (CADConst.IsWebPath(filePath))
        LoadFromWeb(filePath);
      else
        LoadFile(filePath); 
    }

    /// <summary>
    ///   Loads file for this ImageDef.
    /// </summary>
    protected virtual bool LoadFile(string path)
    {
      string fullname;
      // The lookup order starts with filePath as stored. If that is missing and a drawing folder
      // is known, it tries that folder plus filePath with every ".\" removed.
      if ((CADImage.LastLoadedFilePath != null) && (CADImage.LastLoadedFilePath != string.Empty) && !File.Exists(filePath))
        fullname = string.Format(@"{0}\{1}", CADImage.LastLoadedFilePath, filePath.Replace(@".\", string.Empty));
      else
        fullname = filePath;
      if (!File.Exists(fullname))
      {
        // If the file is still missing, it strips everything up to the last backslash, so
        // "C:\img\a.png" becomes "a.png", resolved against the working directory.
        int i = fullname.IndexOf(@"\");
        while (i != -1)
        {
          fullname = fullname.Remove(0, i + 1);
          i = fullname.IndexOf(@"\");
        }
      }
      if (File.Exists(fullname))
      {
        // A Bitmap built from a file keeps that file locked until the Bitmap is disposed.
        pictureBitmap = new Bitmap(fullname);
      }
      // This returns true whether or not a file was found; pictureBitmap then keeps its previous
      // value.
      return (true);
    }

    protected virtual bool LoadFromWeb(string path)
    {
      Stream fs = null;
      try
      {
        fs = CADConst.LoadDataFromWeb(path);
        if (fs == null)
        {
          // The second attempt treats the path as relative to the last loaded drawing's location,
          // joined with "/".
          string fullname = string.Format("{0}/{1}", CADImage.LastLoadedFilePath, path);
          fs = CADConst.LoadDataFromWeb(fullname);
          if (fs == null)
            return(false);
        }
        if (fs != null)
        {
          try
          {
            // GDI+ needs the source stream alive for the lifetime of a Bitmap made from it.
            // Copying into a new Bitmap lets the stream be disposed below.
            using (Bitmap loaded = new Bitmap(fs))
              pictureBitmap = new Bitmap(loaded);
          }
          catch(Exception)
          {
            // An undecodable image leaves Picture null, but the method still returns true. False
            // means only that no stream was obtained or an outer error occurred.
            CADConst.DisposeObject(pictureBitmap);
            pictureBitmap = null;
          }
          finally
          {
            CADConst.DisposeObject(fs); fs = null;
          }
        }
      }
      catch
      {
        CADConst.DisposeObject(fs); fs = null;
        return(false);
      }
      return (true);
    }

    /// <summary>
    ///   Gets the type of this instance.
    /// </summary>
    public override EntityType EntType
    {
      get
      {
        return(EntityType.ImageEnt);
      }
    }

    /// <summary>
    ///   Dispose that instance
    /// </summary>
    public override void Dispose()
    {
      CADConst.DisposeObject(pictureBitmap);
      pictureBitmap = null;
      filePath = null;
      base.Dispose();
    }
  }

  /// <summary>
  /// ImageEnt class.
  /// <para><b>2D</b></para>
  /// </summary>
  [Serializable]
  public class CADImageEnt : CADWipeout
  {
    /// <summary>Picture image.</summary>
    internal Image pictureImage;
    /// <summary>ImageDef entity.</summary>
    internal CADImageDef imageDefinition;
    /// <summary>Rotate angle.</summary>
    internal double rotateAngle;
    /// <summary>monochrome picture.</summary>
    internal bool monoChrome;
    /// <summary>Flags.</summary>
    internal byte flagsExtra;
    /// <summary>Transparency flag.</summary>
    private bool isTrans;
    /// <summary>Transparent color.</summary>
    private Color tColor;
    /// <summary>Cached bitmap.</summary>
    private Bitmap bmp;
    public byte FlagsEx
    {
      get 
      {
        return(flagsExtra);
      }
      set 
      {
        flagsExtra = value;
      }
    }
    public DPoint Point1
    {
      get 
      {
        // The getters derive corners from Size through InsertPoint, while the setters write
        // UVector, VVector and Size. A value read back therefore need not equal the one assigned.
        return (InsertPoint(Size.X, 0));
      }
      set
      {
        UVector = value;
       }
    }
    public DPoint Point2
    {
      get 
      {
        return (InsertPoint(0, Size.Y));
      }
      set
      {
        VVector = value;
      }
    }
    public DPoint Point3
    {
      get 
      {
        return (InsertPoint(Size.X, Size.Y));
      }
      set 
      {
        Size = value;
      }
    }

    private bool ImageDefOk()
    {
      // This is true only when a definition exists and pictureImage is a separate object from its
      // Picture, meaning this entity owns a copy it may dispose.
      bool result = imageDefinition != null;
      if (result)
        result = !(pictureImage == imageDefinition.Picture);
      return(result);
    }
    private void SetImageDefWork(CADImageDef def)
    {
      // Only the entity's own copy is disposed, never the definition's shared Picture.
      if (ImageDefOk() && (pictureImage != null))
      {
        CADConst.DisposeObject(pictureImage);
        pictureImage = null;
      }
      imageDefinition = def;
      if ((imageDefinition != null) && (imageDefinition.Picture != null))
      {
        // Each entity holds its own clone, so disposing the entity leaves the definition's bitmap
        // intact.
        pictureImage = (Image)imageDefinition.Picture.Clone();
        OnImageChanged();
      }
    }

    /// <summary>
    ///   Gets the type of this instance.
    /// </summary>
    public override EntityType EntType
    {
      get
      {
        return(EntityType.ImageEnt);
      }
    }

    /// <summary>
    /// Default color code.
    /// </summary>
    internal int defaultColorCode = 13369376;

    /// <summary>
    ///	Constructs a new CADImageEnt instance.
    /// </summary>
    public CADImageEnt()
    {
      tColor = System.Drawing.Color.White;
    }

    /// <summary>
    ///   Get Image from that entity.
    /// </summary>
    public Image Picture
    {
      get
      {
        return (pictureImage);
      }
    }
    /// <summary>
    ///   Assigns imageDef.
    /// </summary>
    public CADImageDef ImageDef
    {
      get 
      {
        return(imageDefinition);
      }
      set 
      {
        SetImageDefWork(value);
      }
    }

    /// <summary>
    ///   Rotate interested angle for this instance.
    /// </summary>
    public double Rotate
    {
      get 
      {
        return(rotateAngle);
      }
      set 
      {
        rotateAngle = value;
      }
    }

    /// <summary>
    ///   Color visible for this instance.
    /// </summary>
    public bool IsMonoChrome
    {
      get 
      {
        return(monoChrome);
      }
      set 
      {
        monoChrome = value;
      }
    }

    /// <summary>
    ///   Entity name.
    /// </summary>
    public override string EntName
    {
      get 
      {
        string result = base.EntName;
        // This appends the pixel size, e.g. the base name followed by " 640 x 480".
        if (pictureImage != null)
          result = string.Format("{0} {1} x {2}", result, pictureImage.Width, pictureImage.Height);
        return(result);
      }
    }

    /// <summary>
    ///	Add the source point to the destination.
    /// </summary>
    public void AddPt(DPoint Src, ref DPoint Dst)
    {
      Dst.X = Dst.X + Src.X;
      Dst.Y = Dst.Y + Src.Y;
      Dst.Z = Dst.Z + Src.Z;
    }

    /// <summary>
    ///	Performs some operations for this intance.
    /// </summary>
    public override bool ChangeEntity(DPoint[] pts, CADConverter conv) 
    {
      if (!CADConst.Valid(Point, Point3))
      {
        // This is the only path that returns false; all other paths report success.
        if (CADConst.Valid(pts[0], pts[1]))
          return(false);
        if (first != pts[0])
          first = pts[0];
        else
        {
          // This path reads pts[0] through pts[3], so pts needs at least four entries here.
          first = new DPoint(pts[3].X, pts[2].Y, pts[0].Z);
          if (Point1 != pts[1])
            Point1 = pts[1];
          else
            Point1 = new DPoint(pts[2].X, pts[3].Y, pts[1].Z);
        }
      }
      return(true);
    }

    /// <summary>
    ///	Performs some operations for this intance.
    /// </summary>
    public override bool ChangeEntity(double dx, double dy, double dz, CADConverter conv) 
    {
      Point = new DPoint(Point.X + dx, Point.Y + dy, Point.Z + dz);
      return(true);
    }

    /// <summary>
    ///	Plays the trace of this instance.
    /// </summary>
    public override void DrawEntityTrace(int dx, int dy, CADImage img, Control control)
    {
      Point ft = img.GDIPainter.GetPoint(Point);
      Point t = img.GDIPainter.GetPoint(Point1);
      PenXorDrawing.DrawXORRectangle(ft.X + dx, ft.Y + dy, t.X + dx, t.Y + dy, false, true, control, false);
    }

    /// <summary>
    ///   Transparency color.
    /// </summary>
    public bool Transparency
    {
      get 
      {
        return(isTrans);
      }
      set 
      {
        isTrans = value;
      }
    }

    /// <summary> 
    ///   AutoCAD color when Transparency is selected.
    /// </summary>
    public Color TransparentColor
    {
      get 
      {
        return(tColor);
      }
      set 
      {
        tColor = value;
      }
    }

    /// <summary>
    ///	Make up markers for editing entity such as insert, move, scale etc.
    /// </summary>
    public override void MakeMarkers(CADCollection<CADImport.Professional.Marker> collectMarker) 
    {
      // No markers are made while ortho mode is on or when there is no target collection.
      if (CADImage.OrthoCheck())
        return;
      if (collectMarker == null)
        return; 
      DRect br;
      if (!CADConst.Valid(Point, Point3))
        br = new DRect(Point.X, Point.Y, Point1.X, Point1.Y);
      else
        br = new DRect(Point3.X, Point3.Y, Point.X, Point.Y);
      // This adds four corner markers, indices 0 to 3, all of kind 10.
      collectMarker.Add(new CADImport.Professional.Marker(this, 10, 0, new DPoint(br.left, br.top, br.z1)));
      collectMarker.Add(new CADImport.Professional.Marker(this, 10, 1, new DPoint(br.left + br.Width, br.top - br.Height, br.z1)));
      collectMarker.Add(new CADImport.Professional.Marker(this, 10, 2, new DPoint(br.left + br.Width, br.top, 0)));
      collectMarker.Add(new CADImport.Professional.Marker(this, 10, 3, new DPoint(br.left, br.top - br.Height, 0))); 
    }

    /// <summary>
    ///	Overridden. Does the entity loaded by setting converter property.
    /// </summary>
    public override void Loaded(CADConverter AConverter)
    {
      // The cached bitmap is dropped before base loading so it is not reused after reload.
      if (bmp != null)
      {
        bmp.Dispose();
        bmp = null;
      }
      base.Loaded(AConverter);
    }
    internal void OnImageChanged()
    {
    } 

    /// <summary>
    ///	Sets the given image.
    /// </summary>
    public void SetImage(Image image)
    {
      if (!ImageDefOk())
        pictureImage = null;
      // This stores a clone, so the caller keeps ownership of image. A null image throws here.
      pictureImage = (Image)image.Clone();
      OnImageChanged();
    }

    /// <summary>
    ///	Overridden. Assigns from needed entity second instance properties.
    /// </summary>
    public override void AssignEntity(CADEntity source)
    {
      base.AssignEntity(source);
      if (source is CADImageEnt)
      {
        CADImageEnt ent = source as CADImageEnt;
        if (bmp != null)
        {
          bmp.Dispose();
          bmp = null;
        }
        // Setting imageDefinition before the branch means ImageDefOk inside SetImageDefWork
        // compares against the source's definition.
        imageDefinition = ent.ImageDef;
        rotateAngle = ent.rotateAngle;
        FlagsEx = ent.FlagsEx;
        isTrans = ent.isTrans;
        tColor = ent.tColor;
        // When the source owns a private picture, it is copied and the definition detached.
        // Otherwise the picture is cloned from the shared definition through the ImageDef setter.
        if (ent.ImageDefOk())
        {
          imageDefinition = null;
          pictureImage = (Image)ent.Picture.Clone();
        }
        else
          ImageDef = ent.imageDefinition;
      }
    }

    /// <summary>
    ///	Overridden. Associates outer box of this instance.
    /// </summary>
    public override void ApplyBox()
    {
      base.ApplyBox();       
      // The box is extended by all four image corners after the base box is applied.
      CADConst.Valid(ref box, Point);
      CADConst.Valid(ref box, Point1);
      CADConst.Valid(ref box, Point2);
      CADConst.Valid(ref box, Point3);
    }

    /// <summary>
    ///   Dispose that instance
    /// </summary>
    public override void Dispose()
    {
      // This follows the same ownership rule as ImageDefOk: the definition's Picture is left for
      // CADImageDef.Dispose.
      if (imageDefinition == null || pictureImage != imageDefinition.Picture)
        CADConst.DisposeObject(pictureImage);
      pictureImage = null;
      imageDefinition = null;
      base.Dispose();
    }
  }
} 
