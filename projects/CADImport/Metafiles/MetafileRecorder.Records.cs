/*
 * Holds MetafileRecorder's state: a Metafile, plus a Graphics drawing into it, stored either in a
 * named file or in a memory stream. Each constructor creates the metafile against a device context
 * borrowed from the given form and releases it at once. With draw set, it hooks the form's Paint
 * to show the recorded picture and invalidates the form. The static fields are shared by every
 * instance.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;

namespace Metafiles
{
	internal partial class MetafileRecorder
	{
		protected Metafile metafile;
		public Graphics graphics;
		public String fileName;
		public System.IO.MemoryStream memoryStream;

		private static string gFontName;
		private static float gFontSize;
		private static bool gPathActive;
		internal static float offsetX;
		internal static float offsetY;
		internal static float originZ;
		internal static float scaleX;
		internal static float scaleY;
		internal static float scaleZ;
		internal static float rotationAngle;
		internal static float zoomFactor;
		private static CADImport.Export.SimpleCADtoDXF.DXFExport dxfExport;
		private static CADImport.Export.SimpleCADtoDXF.DXFData dxfData;
		
		public MetafileRecorder(string aName, System.Windows.Forms.Form aForm,int Width,int Height, System.Drawing.Imaging.EmfType mfType,bool draw)
		{
			// The reference device context comes from the form and is released right after the
			// metafile is created.
			Graphics grReference = aForm.CreateGraphics();
			IntPtr ptrRefer = grReference.GetHdc();
			// Any existing file of that name is deleted before recording starts.
			if (File.Exists(aName)) 
			{
				File.Delete(aName);
			}
			// The frame spans 0,0 to Width,Height in pixels.
			metafile = new Metafile(aName, ptrRefer,new Rectangle(0,0,Width,Height),MetafileFrameUnit.Pixel,mfType);
			
			grReference.ReleaseHdc(ptrRefer);
			grReference.Dispose();
			// Drawing on graphics records into the metafile.
			graphics = Graphics.FromImage(metafile);
			fileName = aName;
			if(draw)
			{
				aForm.Paint+=new System.Windows.Forms.PaintEventHandler(this.ImportToFile);
				aForm.Invalidate();
			}
		}

		public MetafileRecorder(System.Windows.Forms.Form aForm, System.Drawing.Imaging.EmfType mfType, bool draw)
		{
			memoryStream = new System.IO.MemoryStream();
			Graphics grScreen = aForm.CreateGraphics();
			IntPtr ptrScreen =grScreen.GetHdc();
			// The frame uses the form's outer Width and Height.
			metafile = new Metafile(memoryStream, ptrScreen, new Rectangle(0, 0, aForm.Width, aForm.Height), MetafileFrameUnit.Pixel,mfType);
			grScreen.ReleaseHdc(ptrScreen);
			grScreen.Dispose();
			graphics = Graphics.FromImage(metafile);
			if (draw == true)
			{
				aForm.Paint += new System.Windows.Forms.PaintEventHandler(this.ImportToMemory);
				aForm.Invalidate();
			}				
		}

		/// <summary>
		/// Paint handler of the file constructor: shows the picture recorded so far at the form
		/// origin, unscaled.
		/// </summary>
		private void ImportToFile(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			DrawRecorded(e.Graphics);
		}

		/// <summary>
		/// Paint handler of the memory-stream constructor, drawing like ImportToFile.
		/// </summary>
		private void ImportToMemory(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			DrawRecorded(e.Graphics);
		}

		private void DrawRecorded(Graphics target)
		{
			// Nothing is drawn while no metafile exists.
			if (metafile != null)
				target.DrawImage(metafile, 0, 0);
		}

		private static Metafile MapMetafile = null;
		private static float MapDpi = 0;
		private static int MapSize = 0;
		private static int MapOffsetX = 0;
		private static int MapOffsetY = 0;
		private static int MapPageWidth = 0;
		private static string MapFileName = "";
		private static int MapMinSize = 0;
		private static int MapVisibleSize = 0;

		private static float MapHatchScale = 0;

		/// <summary>
		/// Pi / 180; multiplying degrees by it gives radians, e.g. 90 gives about 1.5708.
		/// </summary>
		private static readonly float Deg2Rad = 0.017453292f;

		private static byte gRop2Mode = 0;
		private static int gMapMode = 0;
		private static int gMapModeExt = -1;  
		private static bool gFillModeAlternate = false;
		private static PointF gCurrentPoint = default(PointF);

		private static int TextAlign = 0;
		private static int gWindowsVersion = 0;

		private static MetafileRecord gCurrentRecord = null;
	}

	/// <summary>
	/// Holds one record's bytes, its list of parameters and its type; parameterIndex starts at -1.
	/// </summary>
	internal class MetafileRecord
	{
		public byte[] data;
		public ArrayList parameters = new ArrayList();
		public int parameterIndex = -1;
		public CADImport.Export.MetafileToDXF.ObjTypeRecord typeRecord;		
	}
}
