/*
 * Turns a raster or metafile picture into image entities in the drawing. LoadFromFile,
 * LoadFromImage and the one-argument LoadFromStream all lead into LoadFromStream(Stream, string).
 * That method picks a decoder by extension and falls back to a Bitmap. A TIFF also gets one extra
 * layout per frame. The whole picture is then placed at the origin of the current layout. For
 * GIFs, a 100 ms timer drives ImageAnimator, and each frame change repaints the host control. The
 * source stream is held until Dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace CADImport.RasterImage
{
    public class CADRasterImage : CADImage
    {
        /// <summary>
        /// Repainted on every GIF frame change. It stays null after the parameterless constructor
        /// until Control is set, and then frames advance without any repaint.
        /// </summary>
        internal Control HostControl;
        /// <summary>
        /// Set only when a ".GIF" extension is loaded. It gates both the timer tick and the
        /// frame-changed handler, so other images never animate.
        /// </summary>
        internal bool isAnimating;
        private Timer animationTimer;
        /// <summary>
        /// Source of the loaded picture; GDI+ reads its frames from it, so it is closed on Dispose.
        /// </summary>
        private Stream imageStream;

        public CADRasterImage(Control parentControl)
        {
            HostControl = parentControl;
            animationTimer = new Timer();
            animationTimer.Tick += new EventHandler(OnAnimationTimerTick);
            // The timer starts enabled for every image, but its tick does nothing until
            // isAnimating is true. This lets frames advance at most ten times a second.
            animationTimer.Interval = 100;
            animationTimer.Enabled = true;
            BorderSize = 0d;
        }

        public CADRasterImage()
        {
            animationTimer = new Timer();
            animationTimer.Tick += new EventHandler(OnAnimationTimerTick);
            animationTimer.Interval = 100;
            animationTimer.Enabled = true;
            BorderSize = 0d;
        }

        public Control Control
        {
            get { return HostControl; }
            set { HostControl = value; }
        }

        /// <summary>
        /// UpdateFrames advances each animated image whose frame delay has passed. That raises
        /// OnFrameChanged for the picture registered in LoadFromStream.
        /// </summary>
        private void OnAnimationTimerTick(object sender, EventArgs e)
        {
            if (isAnimating)
            {
                ImageAnimator.UpdateFrames();
            }
        }

        private void OnFrameChanged(object sender, EventArgs e)
        {
            if (HostControl != null && isAnimating)
            {
                HostControl.Invalidate();
            }
        }

        /// <summary>
        /// HostControl is cleared first so that a late frame change cannot invalidate a control.
        /// The timer is then stopped before the held stream is closed.
        /// </summary>
        public override void Dispose()
        {
            HostControl = null;
            animationTimer.Dispose();
            animationTimer = null;
            if (imageStream != null)
            {
                imageStream.Close();
            }
            base.Dispose();
        }

        public override void LoadFromFile(string path)
        {
            fileInfo = new FileInfo(path);
            // The file stream opened here is closed on Dispose.
            LoadFromStream(File.OpenRead(path), Path.GetExtension(path));
        }

        /// <summary>
        /// With ".bmp" assumed, none of the special branches match, so the picture is decoded by
        /// the Bitmap constructor.
        /// </summary>
        public override void LoadFromStream(Stream str)
        {
            LoadFromStream(str, ".bmp");
        }

        public virtual void LoadFromImage(Image img)
        {
            // The image is re-encoded as PNG so that it can go through the same stream path as a
            // file.
            MemoryStream stream = new MemoryStream();
            img.Save(stream, ImageFormat.Png);
            stream.Position = 0;
            LoadFromStream(stream);
            stream.Close();
        }

        public virtual void LoadFromStream(Stream str, string ext)
        {
            Metafile metafile = null;
            Cursor cursor = null;
            // Upper-casing makes the checks case-insensitive, so ".tif" and ".TIF" both match.
            string extension = ext.ToUpper();
            Image image = null;

            if (extension == ".EMF" || extension == ".WMF")
            {
                // Decoding errors are swallowed here. The image stays null and is retried through
                // the Bitmap constructor below, which may still throw.
                try
                {
                    metafile = new Metafile(str);
                    image = metafile;
                }
                catch
                {
                }
            }
            else if (extension == ".CUR")
            {
                try
                {
                    cursor = new Cursor(str);
                }
                catch
                {
                }
            }
            else if (extension == ".TIFF" || extension == ".TIF")
            {
                try
                {
                    image = Image.FromStream(str);
                }
                catch
                {
                }
            }

            // This path is reached for unlisted extensions and for failed decodes. A cursor is
            // drawn onto a new bitmap the size of the cursor.
            if (image == null)
            {
                if (cursor == null)
                {
                    image = new Bitmap(str);
                }
                else
                {
                    image = new Bitmap(cursor.Size.Width, cursor.Size.Height);
                    GraphicsUnit unit = GraphicsUnit.Display;
                    cursor.Draw(Graphics.FromImage(image), Rectangle.Ceiling(image.GetBounds(ref unit)));
                }
            }

            // The test uses the decoded format rather than the extension, so a TIFF that reached
            // the Bitmap fallback still gets its pages.
            if (image.RawFormat.Guid == ImageFormat.Tiff.Guid)
            {
                Guid[] dimensions = image.FrameDimensionsList;
                int pageIndex = 0;
                // Each frame of every frame dimension becomes its own layout named Tiff0, Tiff1
                // and so on.
                for (int i = 0; i < dimensions.Length; i++)
                {
                    FrameDimension dimension = new FrameDimension(dimensions[i]);
                    int frameCount = image.GetFrameCount(dimension);
                    for (int frame = 0; frame < frameCount; frame++)
                    {
                        CADLayout layout = new CADLayout();
                        layout.Name = string.Format("Tiff{0}", pageIndex);
                        pageIndex++;
                        Converter.AddLayout(layout);
                        CADImageEnt pageEntity = new CADImageEnt();
                        pageEntity.Flags = 1;
                        pageEntity.SetImage(image);
                        // The entity's picture is switched to this frame. For example, a
                        // three-page TIFF yields layouts Tiff0, Tiff1 and Tiff2, each showing its
                        // own page.
                        pageEntity.Picture.SelectActiveFrame(dimension, frame);
                        pageEntity.Point = DPoint.Empty;
                        pageEntity.Size = new DPoint(image.Width, image.Height, 0d);
                        Converter.Loads(pageEntity);
                        layout.AddEntity(pageEntity);
                        Converter.Loads(layout);
                        Converter.DoExtents();
                    }
                }
            }

            // The full picture is always added to the current layout at the origin, sized in
            // pixels. For example, a 640x480 bitmap spans (0,0) to (640,480).
            InitialNewImage();
            DPoint origin = new DPoint(0d, 0d, 0d);
            DPoint size = new DPoint(image.Width, image.Height, 0d);
            CADImageEnt imageEntity = new CADImageEnt();
            imageEntity.SetImage(image);
            imageEntity.Color = CADConst.clNone;
            imageEntity.Point = new DPoint(origin.X, origin.Y, 0d);
            imageEntity.Size = new DPoint(size.X, size.Y, 0d);
            imageEntity.Rotate = 0d;
            Converter.Loads(imageEntity);
            CurrentLayout.Entities.Add(imageEntity);
            Converter.OnCreate(imageEntity);
            Converter.DoExtents();
            // Animation depends only on the extension, so a GIF loaded through LoadFromImage or
            // the one-argument LoadFromStream does not animate.
            if (extension == ".GIF")
            {
                isAnimating = true;
                ImageAnimator.Animate(imageEntity.Picture, new EventHandler(OnFrameChanged));
            }
            // Keeps the stream, even one passed in by the caller, until Dispose.
            imageStream = str;
        }

        public void LoadMetafile(Metafile meta)
        {
            Image image = meta;
            InitialNewImage();
            DPoint origin = new DPoint(0d, 0d, 0d);
            // Integer division halves the pixel size before conversion. For example, a width of
            // 101 gives 50.
            DPoint corner = new DPoint((double)(image.Width / 2), (double)(image.Height / 2), 0d);
            CADImageEnt imageEntity = new CADImageEnt();
            imageEntity.SetImage(image);
            imageEntity.Color = CADConst.clNone;
            imageEntity.Point = new DPoint(origin.X, origin.Y, 0d);
            // Point1 runs along +X and Point2 runs downward along -Y, each by the half size
            // measured from the origin.
            imageEntity.Point1 = new DPoint(Math.Abs(corner.X - origin.X), origin.Y, 0d);
            imageEntity.Point2 = new DPoint(origin.X, -Math.Abs(corner.Y - origin.Y), 0d);
            imageEntity.Point3 = new DPoint(1d, 1d, 0d);
            imageEntity.Rotate = 0d;
            Converter.Loads(imageEntity);
            CurrentLayout.Entities.Add(imageEntity);
            Converter.OnCreate(imageEntity);
            Converter.DoExtents();
        }
    }
}
