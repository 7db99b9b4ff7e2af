/*
 * Loads a raster or metafile picture into a CAD image as one image entity on the current layout,
 * sized in drawing units to the picture's width and height. LoadFromFile and LoadFromImage both
 * lead into LoadFromStream(Stream, string), which chooses a decoder by extension: Metafile for
 * EMF/WMF, a cursor drawn onto a bitmap for CUR, GDI+ for TIFF, and a content-detected Bitmap
 * otherwise. Each frame of a TIFF also gets a layout of its own. For GIF files ImageAnimator is
 * registered, a 100 ms timer calls UpdateFrames, and OnFrameChanged invalidates the host control
 * so each new frame is repainted.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using CADImport;

namespace CADImport.RasterImage
{
	public class CADRasterImage : CADImport.CADImage
	{
		internal Control hostControl;
		/// <summary>
		/// Set only when a GIF is loaded; while it is false, the timer tick and the frame-changed
		/// handler both do nothing.
		/// </summary>
		internal bool isAnimating;
		Timer aTimer;
		public Control Control { get { return hostControl; } set { hostControl = value; } }

		private void timer_Tick (object sender, EventArgs e)
		{
			// ImageAnimator advances the current frame only when UpdateFrames is called, so this
			// tick is what moves a GIF forward.
			if (isAnimating)
				ImageAnimator.UpdateFrames ();
		}

		public CADRasterImage (Control parentControl)
			: base ()
		{
			hostControl = parentControl;
			aTimer = new Timer ();
			aTimer.Tick += new EventHandler (timer_Tick);
			aTimer.Interval = 100;
			aTimer.Enabled = true;
			BorderSize = 0;
		}

		public override void Dispose ()
		{
			// The host is cleared before the timer is disposed, so a frame-changed event that
			// arrives late no longer invalidates a control.
			hostControl = null;
			aTimer.Dispose ();
			aTimer = null;
			base.Dispose ();
		}

		private void OnFrameChanged (Object sender, EventArgs e)
		{
			if (hostControl != null && isAnimating)
				hostControl.Invalidate ();
		}

		/// <summary>
		/// hostControl stays null here, so animated frames repaint nothing until Control is
		/// assigned.
		/// </summary>
		public CADRasterImage ()
		{
			aTimer = new Timer ();
			aTimer.Tick += new EventHandler (timer_Tick);
			aTimer.Interval = 100;
			aTimer.Enabled = true;
			BorderSize = 0;
		}

		public override void LoadFromFile (string path)
		{
			FileName = new FileInfo (path);
			LoadFromStream (File.OpenRead (path), Path.GetExtension (path));
		}

		public override void LoadFromStream (Stream str)
		{
			// The ".bmp" extension only routes the stream to the fallback branch, where new
			// Bitmap(stream) detects the real format from the content; this is how the PNG data
			// from LoadFromImage gets read.
			LoadFromStream (str, ".bmp");//in order to read BMP streams
		}

		public virtual void LoadFromImage (Image img)
		{
			var ms = new MemoryStream ();
			img.Save (ms, ImageFormat.Png);
			LoadFromStream (new MemoryStream (ms.ToArray ()));
			ms.Close ();
		}

		//if the stream does not have the valid image format - a exception is thrown
		public virtual void LoadFromStream (Stream str, string ext)
		{
			Metafile aMtf = null;
			Cursor aCur = null;
			string up_ext = ext.ToUpper ();

			Image aImg = null;
			if (up_ext == ".EMF" || up_ext == ".WMF") { //if this is actually native formats
				try {
					aMtf = new Metafile (str);
					aImg = aMtf;
				}
				catch {
				}
			}
			else if (up_ext == ".CUR") { //if this is CUR file 
				try {
					aCur = new Cursor (str);
				}
				catch {
				}
			}
			else if (up_ext == ".TIFF" || up_ext == ".TIF") {
				try {
					aImg = Image.FromStream (str);
				}
				catch {
				}
			}
			// Reached when no special case matched or its decoder threw. A cursor is drawn onto a
			// bitmap of the cursor's size; anything else goes to new Bitmap, which throws on data
			// it cannot decode.
			if (aImg == null) {
				if (aCur == null)
					aImg = new Bitmap (str);
				else {
					aImg = new Bitmap (aCur.Size.Width, aCur.Size.Height);
					GraphicsUnit pageUnit = GraphicsUnit.Display;
					aCur.Draw (Graphics.FromImage (aImg), Rectangle.Ceiling (aImg.GetBounds (ref pageUnit)));
				}
			}

			//Here is our extra processing for TIFF frames!!!
			if (aImg.RawFormat.Guid == ImageFormat.Tiff.Guid) {

				var aGuidList = aImg.FrameDimensionsList;
				FrameDimension aFrameDimension = null;
				int aFrameCount = 0;
				int aLayoutCount = 0;
				// The layout counter runs across all frame dimensions, so two dimensions with 2
				// frames each give layouts Tiff0 to Tiff3.
				for (int j = 0; j < aGuidList.Length; j++) {
					aFrameDimension = new FrameDimension (aGuidList [j]);
					aFrameCount = aImg.GetFrameCount (aFrameDimension);

					for (int i = 0; i < aFrameCount; i++) {
						CADLayout lay = new CADLayout ();
						lay.Name = string.Format ("Tiff{0}", aLayoutCount);
						aLayoutCount++;

						Converter.AddLayout (lay);

						CADImageEnt frameEnt;
						frameEnt = new CADImageEnt ();
						frameEnt.Flags = 1;
						// SetImage keeps a clone of aImg with all its frames, so each frame entity
						// selects its frame on its own copy.
						frameEnt.SetImage (aImg);
						frameEnt.Picture.SelectActiveFrame (aFrameDimension, i);	//Selecting appropriate frame
						frameEnt.Point = DPoint.Empty;
						// Example: a 640×480 frame gets UVector (640,0,0) and VVector (0,480,0),
						// so it covers 640 by 480 drawing units from the origin.
						frameEnt.UVector = new DPoint (aImg.Width, 0, 0);
						frameEnt.VVector = new DPoint (0, aImg.Height, 0);

						Converter.Loads (frameEnt);

						lay.AddEntity (frameEnt);
						Converter.Loads (lay);
						Converter.DoExtents ();
					}
				}
			}

			InitialNewImage ();

			DPoint p1 = new DPoint (0, 0, 0);
			DPoint p2 = new DPoint (aImg.Width, aImg.Height, 0);

			CADImageEnt anEnt = new CADImageEnt ();
			anEnt.SetImage (aImg);
			anEnt.Color = CADConst.clNone;
			anEnt.Point = new DPoint (p1.X, p1.Y, 0);
			anEnt.Point1 = new DPoint (p2.X - p1.X, 0, 0);
			anEnt.Point2 = new DPoint (0, p2.Y - p1.Y, 0);
			anEnt.Point3 = DPoint.One;
			anEnt.Rotate = 0;

			Converter.Loads (anEnt);
			CurrentLayout.Entities.Add (anEnt);

			Converter.OnCreate (anEnt);
			Converter.DoExtents ();

			if (up_ext == ".GIF") {
				isAnimating = true;
				ImageAnimator.Animate (anEnt.pictureImage, new EventHandler (this.OnFrameChanged));
			}
		}

		public void LoadMetafile (Metafile meta)
		{
			Metafile aImg = meta;
			Image img = aImg;

			InitialNewImage ();

			DPoint p1 = new DPoint (0, 0, 0);
			// A metafile is placed at half its reported size with its Y span pointing down:
			// 800×600 gives Point1 (400,0,0) and Point2 (0,-300,0).
			DPoint p2 = new DPoint (img.Width / 2, img.Height / 2, 0);

			CADImageEnt anEnt = new CADImageEnt ();
			anEnt.SetImage (img);
			anEnt.Color = CADConst.clNone;
			anEnt.Point = new DPoint (p1.X, p1.Y, 0);
			anEnt.Point1 = new DPoint (Math.Abs (p2.X - p1.X), p1.Y, 0);
			anEnt.Point2 = new DPoint (p1.X, -Math.Abs (p2.Y - p1.Y), 0);
			anEnt.Point3 = new DPoint (1, 1, 0);
			anEnt.Rotate = 0;

			Converter.Loads (anEnt);
			CurrentLayout.Entities.Add (anEnt);

			Converter.OnCreate (anEnt);
			Converter.DoExtents ();
		}

	}

}
