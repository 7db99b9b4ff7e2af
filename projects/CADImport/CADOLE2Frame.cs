/*
 * Holds an embedded OLE object as raw bytes and, on load, rebuilds it through the OLE API and
 * draws it into a metafile. ParseHexData collects the bytes from hex text. Loaded copies them into
 * global memory, opens lock bytes and a storage over that memory, and loads the object. It then
 * renders the object into a rectangle whose longer side is 1000 units and whose proportions match
 * the frame from Point to Point1. ReleaseAll is called before each load, on assignment and on
 * disposal.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Globalization;
using System.Runtime.InteropServices;
using CADImport;

namespace CADImport
{
	[Serializable]
	public class CADOLE2Frame : CADCustomVertex 
	{
		/// <summary>
		/// Raw OLE bytes collected by ParseHexData or copied in by AssignEntity; Loaded reads them.
		/// </summary>
		internal List<byte> OleData;
		internal CADImport.Extensions.WinApiModule.OleApi.IOleObject OleObject;
		CADImport.Extensions.WinApiModule.OleApi.ILockBytes lockBytes;
		CADImport.Extensions.WinApiModule.OleApi.IStorage storage;
		DPoint point1;
		internal byte FormatVersion;
		byte aspect;
		internal Metafile Metafile;

		/// <summary>
		/// Disposes the objects
		/// </summary>
		public override void Dispose()
		{
			if (OleData != null)
				OleData.Clear();
			OleData = null;
			ReleaseAll();
			if (Metafile != null)
				Metafile.Dispose();
			base.Dispose();
		}  

		/// <summary>
		/// The second point of the frame
		/// </summary>
		public DPoint Point1
		{
			get
			{
				return point1;
			}
			set
			{
				point1 = value;
			}
		}

		/// <summary>
		/// Aspect code to be used in displaying metafile
		/// </summary>
		public byte Aspect
		{
			get
			{
				return aspect;
			}
			set
			{
				aspect = value;
			}
		}

		/// <summary>
		/// Assigns the entity
		/// </summary>
		/// <param name="source"></param>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			if (source is CADOLE2Frame) 
			{
				CADOLE2Frame olSource = (source as CADOLE2Frame);
				aspect = olSource.aspect;
				// The source bytes are appended to any bytes already held.
				if (olSource.OleData != null)
					OleData.AddRange(olSource.OleData);
				// Any object from an earlier load is released; the copy is drawn again only when
				// Loaded runs.
				ReleaseAll();
				FormatVersion = olSource.FormatVersion;
				point1 = olSource.point1;
			}
		}

		/// <summary>
		/// Creates an instance of CADOLE2Frame
		/// </summary>
		public CADOLE2Frame():base()
		{      
			FormatVersion = 2;
			OleData = new List<byte>();
		}

		/// <summary>
		/// Box of the frame
		/// </summary>
		public override DRect Box
		{
			get
			{
				DRect rt;
				rt=DRect.BadRect;
				rt.Expand(Point);
				rt.Expand(Point1);
				return rt;
			}
		}

		internal void ParseHexData(string a)
		{
			// flag1 marks the first chunk; flag2 marks a first chunk that does not begin with the
			// expected four hex digits.
			var flag1 = (OleData.Count == 0);
			var flag2 = flag1 && (a.Substring(0, 4) != "D0CF");
			// Every two characters become one byte; for example, "0A1F" adds 10 and 31.
			for (var index = 0; index < a.Length; index += 2) {
				OleData.Add(byte.Parse(a.Substring(index, 2), NumberStyles.AllowHexSpecifier));
			}
			// A first chunk without that prefix is handled as a header: byte 24, if present,
			// becomes the aspect, and the chunk's bytes are discarded.
			if (flag1 && flag2) {
				if (OleData.Count >= 25) {
					aspect = Convert.ToByte(OleData[24]);
				}
				OleData.Clear();
			}
		}

		/// <summary>
		/// Returns entity type
		/// </summary>
		public override EntityType EntType
		{
			get
			{
				return EntityType.Ole2Frame;
			}
		}

		/// <summary>
		/// Loads the frame
		/// </summary>
		/// <param name="AConverter"></param>
		public override void Loaded(CADConverter AConverter)
		{
			base.Loaded(AConverter);
			ReleaseAll();
			var index = new Guid(Interop.OleNative.StdOleLinkIid);
			Extensions.WinApiModule.OleApi.IOleClientSite site = null;
			var array = OleData.ToArray();
			// Unmanaged copy of the bytes; the same pointer is handed to
			// CreateILockBytesOnHGlobal.
			var num1 = System.Runtime.InteropServices.Marshal.AllocHGlobal(array.Length);
			int index2;
			try {
				for (index2 = 0; index2 < array.Length; index2++) {
					System.Runtime.InteropServices.Marshal.WriteByte(num1, index2, array[index2]);
				}
				// Passing true lets the lock bytes own and free the HGlobal once created, so the
				// failures after that leave it to them.
				if (!Interop.OleNative.Succeeded(Interop.OleNative.CreateILockBytesOnHGlobal(num1, true, out lockBytes))) {
					System.Runtime.InteropServices.Marshal.FreeHGlobal(num1);
					return;
				}
				// Opens the storage read-write and exclusive; if any step fails, the method
				// returns without making a metafile.
				if (!Interop.OleNative.Succeeded(Interop.OleNative.StgOpenStorageOnILockBytes(lockBytes, null, Interop.OleNative.STGM_READWRITE | Interop.OleNative.STGM_SHARE_EXCLUSIVE, IntPtr.Zero, 0, out storage))) {
					return;
				}
				if (!Interop.OleNative.Succeeded(Interop.OleNative.OleLoad(storage, ref index, site, out OleObject))) {
					return;
				}
			} catch (Exception) {
				System.Runtime.InteropServices.Marshal.FreeHGlobal(num1);
				return;
			}
			if (OleObject == null)
				return;
			var rt = new Rectangle();
			// Width-to-height ratio of the frame; a 4 by 2 frame gives 2 and a 1000 by 500
			// picture, while 2 by 4 gives 0.5 and a 500 by 1000 picture.
			var num3 = Math.Abs((Point1.X - Point.X) / (Point1.Y - Point.Y));
			if (num3 > 1.0)
			{
				rt = new Rectangle(0, 0, 1000, (int)(1000.0/num3));
			}
			else
			{
				rt = new Rectangle(0, 0, (int)(1000.0*num3), 1000);
			}
			var grS = CADConst.Graph;
			var dc = grS.GetHdc();
			// The metafile takes its reference from the shared CADConst.Graph device context,
			// which is released right after.
			Metafile = new Metafile(dc, EmfType.EmfPlusDual);
			grS.ReleaseHdc(dc);
			grS = Graphics.FromImage(Metafile);
			// Paints a window-coloured background first, so the OLE drawing sits on an opaque
			// rectangle.
			grS.FillRectangle(SystemBrushes.Window, new Rectangle(new Point(), rt.Size));
			dc = grS.GetHdc();
			var rect = RECT.FromXYWH(0, 0, rt.Width, rt.Height);
			// Aspect is passed as the draw aspect.
			Interop.OleNative.OleDraw(OleObject, Aspect, dc, ref rect);
			grS.ReleaseHdc();
			grS.Dispose();
		}

		private void ReleaseObject(object obj) {
			if (OleObject != null && System.Runtime.InteropServices.Marshal.IsComObject(OleObject)) {
				System.Runtime.InteropServices.Marshal.ReleaseComObject(OleObject);
			}
			OleObject = null;
		}

		/// <summary>
		/// Runs before each load, so a reload does not keep the previous object.
		/// </summary>
		internal void ReleaseAll() {
			ReleaseObject(OleObject);
			ReleaseObject(storage);
			ReleaseObject(lockBytes);
		}
	}
}
