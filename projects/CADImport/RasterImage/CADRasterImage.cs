/*
 * Turns a raster picture (bitmap, GIF, TIFF, cursor or metafile) into a CAD drawing. Loading
 * decodes the picture and builds a CADImageEnt sized to its pixel dimensions, then registers it
 * with the Converter and recomputes extents. Both constructors start a 100 ms WinForms timer that
 * drives ImageAnimator once a GIF is loaded, and each frame change invalidates the host control so
 * it repaints. TIFF input also gets one layout per frame before the main entity is added. The
 * source stream is kept until Dispose closes it along with the timer.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace CADImport.RasterImage
{
	public class CADRasterImage : CADImage
	{
		internal Control hostControl;
        internal bool isAnimated =false;
		/// <summary>
		/// Ticks from construction onward, but frames only advance while isAnimated is set, and
		/// only a ".GIF" load sets it.
		/// </summary>
		private Timer timer;
		/// <summary>
		/// Source of the loaded picture; GDI+ reads its frames from it, so it is closed on Dispose.
		/// </summary>
		private Stream imageStream;

		public Control Control
		{
			get
			{
				return hostControl;
			}
			set
			{
				hostControl = value;
			}
		}

		/// <summary>
		/// UpdateFrames advances every image registered with ImageAnimator.Animate whose frame time
		/// has passed, which in turn raises OnFrameChanged.
		/// </summary>
		void Timer1Tick(object sender, EventArgs e)
		{
			if (isAnimated)
			{
				ImageAnimator.UpdateFrames();
			}
		}


		public CADRasterImage(Control parentControl)
		{
			hostControl = parentControl;
			timer = new Timer();
			timer.Tick += new System.EventHandler(Timer1Tick);
			timer.Interval = 100;
			timer.Enabled = true;
			BorderSize = 0;
		}

		public override void Dispose()
		{
			// Clearing the host first stops OnFrameChanged from invalidating a control after
			// disposal, since it checks for null.
			hostControl = null;
			timer.Dispose();
			timer = null;
			if (imageStream != null)
			{
				imageStream.Close();
			}
			base.Dispose();
		}

		/// <summary>
		/// With no host, as after the parameterless constructor or Dispose, frames still advance
		/// but nothing repaints.
		/// </summary>
		void OnFrameChanged(object sender, EventArgs e)
		{
            if (hostControl != null && isAnimated)
            {
                hostControl.Invalidate();
            }
		}

		public CADRasterImage()
		{
			timer = new Timer();
			timer.Tick += new System.EventHandler(Timer1Tick);
			timer.Interval = 100;
			timer.Enabled = true;
			BorderSize = 0;
		}

		public override void LoadFromFile(string path)
		{
            SourceFile = new FileInfo(path);
            // The stream opened here is not closed here; it passes to LoadFromStream, which keeps
            // it until Dispose. The extension picks the decoder, so "scan.TIF" takes the TIFF
            // path.
            LoadFromStream(File.OpenRead(path), Path.GetExtension(path));
		}

		public override void LoadFromStream(Stream str)
		{
			// ".bmp" routes the stream to the Bitmap constructor, which GDI+ also uses for PNG,
			// JPEG and GIF data.
			LoadFromStream(str, ".bmp");
		}

		public virtual void LoadFromImage(Image img)
		{
			MemoryStream ms = new MemoryStream();
			img.Save(ms, ImageFormat.Png);
			// Rewinds after saving so the decoder reads the PNG from its first byte.
			ms.Position = 0;
			LoadFromStream(ms);
			ms.Close();
		}

		/// <summary>
		/// The extension test ignores case. Decoder failures for EMF, WMF, CUR and TIFF are
		/// swallowed and leave img null, which then fails at the RawFormat check. The stream stays
		/// open for the picture's frames until Dispose.
		/// </summary>
		public virtual void LoadFromStream(Stream str, string ext)
		{
            Guid[] frameDimensions;
            FrameDimension frameDimension;
            Metafile met = null;
			Cursor cur = null;
			string extUp = ext.ToUpper();
			Image img = null;
			if (extUp == ".EMF" || extUp == ".WMF")
			{
				try
				{
					met = new Metafile(str);
					img = met;
				}
				catch
				{
				}
			}
			else
			{
				if (extUp == ".CUR")
				{
					try
					{
						cur = new Cursor(str);
						// A Cursor is not an Image, so it is drawn at its own size into a fresh
						// bitmap.
						img = new Bitmap(cur.Size.Width, cur.Size.Height);
						using (Graphics g = Graphics.FromImage(img))
						{
							cur.Draw(g, new Rectangle(0, 0, cur.Size.Width, cur.Size.Height));
						}
					}
					catch
					{
					}
				}
				else
				if (extUp == ".TIFF" || extUp == ".TIF")
				{
					try
					{
						img = Image.FromStream(str);
					}
					catch
					{
					}
				}
				else
				{
					if (met == null)
					{
						if (cur == null)
						{
							// Default decoder for all other extensions; unlike the branches above,
							// a decode failure here throws to the caller.
							img = new Bitmap(str);
						}
						else
						{
							img = new Bitmap(cur.Size.Width, cur.Size.Height);
							GraphicsUnit units = GraphicsUnit.Display;
							cur.Draw(Graphics.FromImage(img), Rectangle.Ceiling(img.GetBounds(ref units)));
						}
					}
					else
					{
						img = met;
					}
				}
			}




            // Every frame of each frame dimension gets its own layout named Tiff0,
            // Tiff1 and so on, in order across dimensions.
            if (img.RawFormat.Guid==ImageFormat.Tiff.Guid)
            {
                frameDimensions = img.FrameDimensionsList;

                int frames = 0;
                int layers = 0;
                frameDimension = null;



                for (int dimens = 0; dimens < frameDimensions.Length; dimens++)
                {
                    //create the frame dimension
                    frameDimension = new FrameDimension(frameDimensions[dimens]);

                    //Gets the total number of frames in the .tiff file
                    frames = img.GetFrameCount(frameDimension);
                    for (int fram = 0; fram < frames; fram++)
                    {
                        //Create new layout//
                        CADLayout lay = new CADLayout();
                        lay.Name = string.Format( "Tiff{0}", layers);
                        layers++;

                        Converter.AddLayout(lay);

                        //Create Raster Image Ent//
                        
                        CADImageEnt ent = new CADImageEnt();
                        ent.Flags = 1;
                        ent.SetImage(img);
                        // Each layout's entity shares the same picture but selects its own frame
                        // within the current dimension.
                        ent.Picture.SelectActiveFrame( frameDimension, fram);


                        ent.Point = DPoint.Empty;
                        // One drawing unit per pixel, anchored at the origin.
                        ent.Size = new DPoint(img.Width, img.Height, 0);

                        //Add Raster Image Ent to Layout//
                        Converter.Loads(ent);
                        lay.AddEntity(ent);

                        /*Update layouts*/
                        Converter.Loads(lay);;
                        Converter.DoExtents();
                    }
                }
            }




            {
                // The main entity is added for every format, TIFF included, after any per-frame
                // layouts.
                InitialNewImage();

                DPoint p0 = new DPoint(0, 0, 0);
                DPoint p1 = new DPoint(img.Width, img.Height, 0);

                CADImageEnt re = new CADImageEnt();
                re.SetImage(img);
                re.Color = CADConst.clNone;
                re.Point = new DPoint(p0.X, p0.Y, 0);
                re.Size = new DPoint(p1.X, p1.Y, 0);
                re.Rotate = 0;
                this.Converter.Loads(re);

                CurrentLayout.Entities.Add(re);
                Converter.OnCreate(re);

                Converter.DoExtents();
                // Only the ".GIF" extension enables animation. A GIF loaded through LoadFromImage
                // or LoadFromStream(str) arrives as ".bmp" and stays static.
                if (extUp == ".GIF")
                {
                    isAnimated = true;
                    ImageAnimator.Animate(re.image, OnFrameChanged);
                }
            }
            // Assigned only after a load finishes, so Dispose closes the stream of the last
            // successfully loaded picture.
            imageStream = str;
		}

		/// <summary>
		/// Half the metafile's size sets the axis vectors. For example, 800 by 600 gives Point1
		/// (400, 0) and Point2 (0, -300), with the vertical vector negated. No stream is kept, so
		/// the caller still owns the metafile.
		/// </summary>
		public void LoadMetafile(Metafile meta)
		{
			Metafile met = meta;
			Image img = met;
			InitialNewImage();
			DPoint p0 = new DPoint( 0, 0, 0);
			DPoint p1 = new DPoint(img.Width / 2, img.Height / 2, 0);

			CADImageEnt re = new CADImageEnt();
			re.SetImage(img);
			re.Color = CADConst.clNone;
			re.Point = new DPoint(p0.X, p0.Y, 0);
			re.Point1 = new DPoint(Math.Abs(p1.X - p0.X), p0.Y, 0);
			re.Point2 = new DPoint(p0.X, -Math.Abs(p1.Y - p0.Y), 0);
			re.Point3 = new DPoint(1, 1, 0);
			re.Rotate = 0;
			this.Converter.Loads(re);

			CurrentLayout.Entities.Add(re);
			Converter.OnCreate(re);

			Converter.DoExtents();
		}
	}
}
