/*
 * Converts a Windows metafile into DXF drawing entities, and can also hold a new metafile for GDI+
 * drawing, showing or saving. The public converters pass either a clone of the held metafile or
 * one loaded from a file to converionImageToDXF. That method enumerates the metafile with
 * Graphics.EnumerateMetafile and uses metaEPR as the per-record callback. metaEPR copies each
 * record into a byte array and updates the shared drawing state: pen colour, brush pattern, world
 * transform, origin offset, map mode and font. It sends drawing records to reader classes, or to
 * private methods that fill the shared dxfData scratch object and hand it to dxfExporter. Those
 * methods flip Y against canvasHeight, so canvasHeight, dxfData and dxfExporter must be set up by
 * converionImageToDXF before any record arrives.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using CADImport.Export.SimpleCADtoDXF;
using System.Collections;
using GdiObjects;

namespace CADImport.Export.MetaExport
{
	/// <summary>
	/// Owns a metafile, the memory stream behind it when it was built in memory, and a Graphics on
	/// it; Dispose releases all three.
	/// </summary>
	public class MetaForm :System.IDisposable
	{
		/// <summary>
		/// Shared 1x1 bitmap; its Graphics supplies the reference device context for new metafiles
		/// and is the surface converionImageToDXF enumerates on. Being static, every instance uses
		/// the same bitmap.
		/// </summary>
		static Bitmap image=new Bitmap(1,1);
		PaintEventHandler PaintEvent;
		internal Metafile metafile;
		Graphics g=null;
		string name="";
		/// <summary>
		/// Backing store of a metafile built by the EmfType constructor. It stays null for a
		/// file-backed metafile, which makes SaveFromStream return false.
		/// </summary>
		public MemoryStream mfStream;
		/// <summary>
		/// Replaced with a new exporter by converionImageToDXF on each conversion; the convert
		/// methods save from it afterwards.
		/// </summary>
		internal DXFExport dxfExporter;
		/// <summary>
		/// One scratch record that each drawing method clears, fills and hands to dxfExporter.
		/// converionImageToDXF and textWaterMark replace it with a new instance.
		/// </summary>
		internal DXFData dxfData;
		/// <summary>
		/// Pen width from the last EMF+ pen object, copied into dxfData.thickness by the outline
		/// drawers.
		/// </summary>
		internal float lineThickness=0;
		int imageWidth=0;
		/// <summary>
		/// Metafile height in pixels, set per conversion. Drawing code maps a metafile y to
		/// canvasHeight - y so that Y grows upward in the DXF; for example, y 120 on a 500-high
		/// canvas becomes 380.
		/// </summary>
		internal int canvasHeight=0;
		/// <summary>
		/// Selects a name in textLineType; the value 0 picks _SOLID.
		/// </summary>
		byte iBrush=0;
		/// <summary>
		/// Becomes true after a TranslateWorldTransform record and false after ResetWorldTransform.
		/// While it is true, the drawing methods add originOffset to coordinates.
		/// </summary>
		bool penOrWorldTransform=false;
		/// <summary>
		/// Angle in degrees from the last RotateWorldTransform record, used only for strings;
		/// EndContainer sets it back to 0.
		/// </summary>
		float worldRotate=0;
		int polyFillMode;
		/// <summary>
		/// Set by metaEPR for every record from the top four flag bits (4 or 12). When true, the
		/// EMF+ readers take 16-bit integer coordinates instead of 32-bit floats, which halves each
		/// point's stride.
		/// </summary>
		bool LRR=
			false;
		int brushType;
		/// <summary>
		/// Points and point types of the last EMF+ path object; FillPath and DrawPath records draw
		/// whichever path was read last.
		/// </summary>
		PathObject PolyPoints;
		/// <summary>
		/// These clip and bounds edges are filled from BeginContainer records by
		/// read16BitDiagonalRecord.
		/// </summary>
		internal float clipLeft;
		internal float boundsLeft;
		internal float clipTop;
		internal float boundsTop;
		internal float clipRight;
		internal float boundsRight;
		internal float clipBottom;
		internal float boundsBottom;
		private Rop2Mode binaryRasterOperation;
		/// <summary>
		/// Viewport extent from EmfSetViewportExtEx; together with windowExtent it gives the scale
		/// for map modes 7 and 8.
		/// </summary>
		private Point VpExtEx;
		internal int backgroundMode;
		internal Point windowExtent;
		internal Point currentPosition;
		internal int textColor;
		internal Point viewportOrigin;
		internal Point windowOrigin;
		internal int mapMode;
		internal int textAlign;
		internal int stretchBltMode;
		/// <summary>
		/// Last translation read from a TranslateWorldTransform record. A later translation
		/// replaces it rather than adding to it.
		/// </summary>
		internal PointF originOffset=PointF.Empty;
		/// <summary>
		/// Header read from the Header record. Its DPI values feed the fixed-unit map modes, and
		/// its Bounds origin is subtracted by TransformX and TransformY.
		/// </summary>
		internal PrinterMetrics metaHeader=new PrinterMetrics();
		/// <summary>
		/// Created GDI objects keyed by Id. AddToTable refuses a second object whose Id is already
		/// present, and EmfDeleteObject removes entries by id.
		/// </summary>
		internal SortedList gdiObjects=new SortedList();
		internal GdiFont textState=MetafileConstants.MonospacedFont;
		internal GdiPen penState=new GdiPen();
		/// <summary>
		/// PatternStyle -1 means no hatch pattern, which SetHatchStyle turns into style 0. The
		/// constructors and each fill case restore -1.
		/// </summary>
		internal GdiBrush brushState=new GdiBrush();
		/// <summary>
		/// Six-element affine matrix; scaling reads Elements[0] and [3], and translation reads
		/// Elements[4] and [5].
		/// </summary>
		internal AffineTransform worldTransform=new AffineTransform();

		static MetaForm()
		{}

		/// <summary>
		/// Each member is checked for null first, so calling Dispose on a file-backed instance or
		/// after Free does not touch a missing object.
		/// </summary>
		public void Dispose()
		{
			if(this.mfStream!=null)
				this.mfStream.Dispose();
			if(this.g!=null)
				this.g.Dispose();
			if(this.metafile!=null)
				this.metafile.Dispose();
		}

		public DXFExport Exporter
		{
			get {return dxfExporter;}
		}

		/// <summary>
		/// Creates a Graphics on demand when none exists but a metafile does. After Free sets
		/// metafile to null, no new Graphics is made.
		/// </summary>
		public Graphics Graphics 
		{
			get 
			{
				if((g==null) && (metafile!=null))
				{
					g=Graphics.FromImage(metafile);
				}
				return g;
			}
		}

		public string FileName 
		{
			get {return name;}
		}

		public MetaForm()
			: this(EmfType.EmfPlusOnly)			
		{
		}
			
		/// <summary>
		/// Builds an in-memory metafile of the given type (EmfPlusOnly through the parameterless
		/// constructor) that records into mfStream.
		/// </summary>
		public MetaForm(EmfType mfType)
		{
			brushState.PatternStyle=-1;
			mfStream=new MemoryStream();
			// The Metafile constructor needs a reference device context, so one is borrowed from
			// the shared bitmap. It has to be released before grs is disposed, because GetHdc
			// locks that Graphics until ReleaseHdc is called.
			Graphics grs=Graphics.FromImage(image);
			IntPtr hdc=grs.GetHdc();
			metafile=new Metafile(mfStream,hdc,mfType);
			grs.ReleaseHdc(hdc);
			grs.Dispose();
			g=Graphics.FromImage(metafile);
			name=string.Empty;
			PaintEvent=new PaintEventHandler(MetafilePaintEvent);
		}

		public MetaForm(string name,int width,int height)
			:this(name,width,height,EmfType.EmfPlusOnly)			
		{
		}
			
		/// <summary>
		/// Records into the named file, framed by a width by height rectangle in pixels; mfStream
		/// stays null.
		/// </summary>
		public MetaForm(string name,int width,int height,EmfType emfType)
		{
			brushState.PatternStyle=-1;
			Graphics grs=Graphics.FromImage(image);
			IntPtr hdc=grs.GetHdc();
			metafile=new Metafile(name,hdc,new Rectangle(0,0,width,height),MetafileFrameUnit.Pixel,emfType);
			grs.ReleaseHdc(hdc);
			grs.Dispose();
			g=Graphics.FromImage(metafile);
			this.name=name;
			PaintEvent=new PaintEventHandler(MetafilePaintEvent);
		}

		/// <summary>
		/// Unhooks the paint handler and invalidates the control so it repaints without the
		/// metafile.
		/// </summary>
		public void RemoveDrawMetaFormToOnPaint(System.Windows.Forms.Control control)
		{
			control.Paint-=PaintEvent;
			control.Invalidate(); 
		}

		public void RemoveDrawMetaFormToOnPaint(System.Windows.Forms.Form control)
		{
			control.Paint-=PaintEvent;
			control.Invalidate(); 
		}
		
		/// <summary>
		/// Hooks the handler that draws the metafile at the top-left corner on every paint, and
		/// invalidates so the first paint happens at once.
		/// </summary>
		public void AddDrawMetaFormToOnPaint(System.Windows.Forms.Control control)
		{
			control.Paint+=PaintEvent;
			control.Invalidate(); 
		}

		public void AddDrawMetaFormToOnPaint(System.Windows.Forms.Form control)
		{
			control.Paint+=PaintEvent;
			control.Invalidate(); 
		}

		/// <summary>
		/// Disposes and forgets the metafile and empties the GDI object table. After this, paints
		/// draw nothing and the convert methods have no metafile to clone.
		/// </summary>
		public void Free()
		{
			if(metafile!=null)
			{
				metafile.Dispose();
			}
			metafile=null; 
			gdiObjects.Clear();			
		}

		private void MetafilePaintEvent(object Sender,PaintEventArgs Event)
		{
			if(metafile!=null)
				Event.Graphics.DrawImage(metafile,0,0); 
		}
		/// <summary>
		/// Setters that let record readers in other classes replace the current font, pen or brush
		/// state object.
		/// </summary>
		internal void SetTextState(GdiFont Font)
		{
			textState=Font;
		}
		internal void SetPenState(GdiPen pen)
		{
			penState=pen;
		}
		internal void SetBrushState(GdiBrush brush)
		{
			brushState=brush;
		}
		/// <summary>
		/// Per-record callback for EnumerateMetafile. It returns true on every path, so enumeration
		/// does not stop early; a thrown exception only drops the current record, because the catch
		/// swallows it. Records are turned into DXF output, and none is played back onto a
		/// Graphics.
		/// </summary>
		private bool metaEPR(EmfPlusRecordType recordType,int recordFlags,int dataSize,IntPtr pstr,PlayRecordCallback callback)
		{
			TypeObject objectType;
			LegacyPointArrayRecordReader bezierReader;
			PointArrayRecordVariant polylineReader;
			TextOutRecordReader textReader;
			PolylineRecord polylineToReader;
			PolyPolygonRecord polyPolylineReader;
			PolygonRecord polygonReader;
			BoundsRecord rectangleReader;
			WorldTransformRecord imageRecord=new WorldTransformRecord();
			Point linePoint;
			GdiFont font;
			GdiPen pen;
			GdiBrush brush;
			PolyDrawRecord polyDrawReader;
			byte[] data;
			int styleOffset;
			try
			{
				// When pstr is zero, the array stays zero-filled at dataSize length and the
				// handlers read zeros.
				data=new byte[dataSize];
				if(pstr!=IntPtr.Zero)
					Marshal.Copy(pstr,data,0,dataSize);
				// Recomputed for every record, so a compact record does not leave 16-bit reading
				// switched on for the next one; flag values 0x4xxx and 0xCxxx set it.
				if((recordFlags>>12==4)||(recordFlags>>12==12))
					LRR=true;
				else
					LRR=false;
				// Legacy EMF record types go to reader classes or update mapping state, while EMF+
				// record types are handled by the private methods below.
				switch(recordType)
				{
				case EmfPlusRecordType.EmfPolyBezier:
					bezierReader=new LegacyPointArrayRecordReader(false,false);
					bezierReader.PlayPolyBezier(this,data,EmfTypeRecords.Emf);
					break;
				case EmfPlusRecordType.EmfPolygon:
					polygonReader=new PolygonRecord(false);
					polygonReader.DrawPolygon(this,data,EmfTypeRecords.Emf);
					break;
				case EmfPlusRecordType.EmfPolyline:
					polylineReader=new PointArrayRecordVariant(false);
					polylineReader.PlayPolyline(this,data,EmfTypeRecords.Emf);
					break;
				case EmfPlusRecordType.EmfPolyBezierTo:
					bezierReader=new LegacyPointArrayRecordReader(false,true);
					bezierReader.PlayPolyBezier(this,data,EmfTypeRecords.Emf);
					break;
				case EmfPlusRecordType.EmfPolyLineTo:
					polylineToReader=new PolylineRecord(false);
					polylineToReader.DrawPolylineTo(this,data,EmfTypeRecords.Emf);
					break;
				case EmfPlusRecordType.EmfPolyPolyline:
					polyPolylineReader=new PolyPolygonRecord(false);
					polyPolylineReader.DrawPolyPolyline(this,data,EmfTypeRecords.Emf);
					break;
				case EmfPlusRecordType.EmfSetWindowExtEx:
					// Window and viewport origins and extents feed TransformX, TransformY and the
					// ScaleLength methods.
					windowExtent=RecordBase.ReadWindowExtent(data,EmfTypeRecords.Emf);
					break;
				case EmfPlusRecordType.EmfSetWindowOrgEx:
					windowOrigin=RecordBase.ReadPoint(data,EmfTypeRecords.Emf);
					break;
				case EmfPlusRecordType.EmfSetViewportExtEx:
					VpExtEx=RecordBase.ReadViewportPoint(data);
					break;
				case EmfPlusRecordType.EmfSetViewportOrgEx:
					viewportOrigin=RecordBase.ReadViewportPoint(data);
					break;
				// mapMode selects the unit conversion used in ScaleLengthX/Y and
				// InverseTransformX/Y.
				case EmfPlusRecordType.EmfSetMapMode:
					mapMode=MetafileConstants.ReadMode(data,0);
					break;
				case EmfPlusRecordType.EmfSetBkMode:
					backgroundMode=MetafileConstants.ReadMode(data,0);
					break;
				case EmfPlusRecordType.EmfSetROP2:
					binaryRasterOperation=RecordBase.aas(data);
					break;
				case EmfPlusRecordType.EmfSetStretchBltMode:
					stretchBltMode=RecordBase.ReadMode(data,EmfTypeRecords.Emf);
					break;
				case EmfPlusRecordType.EmfSetTextAlign:
					textAlign=RecordBase.aas(data,EmfTypeRecords.Emf);
					break;
				case EmfPlusRecordType.EmfSetTextColor:
					textColor=RecordBase.aas(data,EmfTypeRecords.Emf,0);
					break;
				case EmfPlusRecordType.EmfMoveToEx:
					currentPosition=ObjectRecordBase.ReadMoveToPoint(data,EmfTypeRecords.Emf);
					break;
				case EmfPlusRecordType.EmfSetWorldTransform:
					// The record holds six floats in the same order as worldTransform.Elements.
					worldTransform=new AffineTransform();
					for(int k=0;k<6;k++)
						worldTransform.Elements[k]=MetafileConstants.ReadSingle(data,MetafileConstants.TransformOffset+k*4);
					break;
				case EmfPlusRecordType.EmfModifyWorldTransform:
					worldTransform=BrushStyleHolder.ReadWorldTransform(data,EmfTypeRecords.Emf);
					break;
				case EmfPlusRecordType.EmfSelectObject:
					RecordBase.aas(data,this,EmfTypeRecords.Emf);
					break;
				// Created pens, brushes and fonts go into gdiObjects; when an id is duplicated,
				// the first object is kept.
				case EmfPlusRecordType.EmfCreatePen:
					pen=ClipRecordBase.ReadPen(data,this,EmfTypeRecords.Emf);
					AddToTable((GdiObject)pen);
					break;
				case EmfPlusRecordType.EmfCreateBrushIndirect:
					brush=EmfPlusObjectBase.ReadBrush(data,this,EmfTypeRecords.Emf);
					AddToTable((GdiObject)brush);
					break;
				case EmfPlusRecordType.EmfDeleteObject:
					// Deleted objects leave gdiObjects, so a later create with a reused id is
					// added by AddToTable.
					gdiObjects.Remove((long)MetafileConstants.ReadUInt32(data,0));
					break;
				case EmfPlusRecordType.EmfRectangle:
					rectangleReader=new BoundsRecord();
					rectangleReader.DrawRectangle(data,this,EmfTypeRecords.Emf);
					break;
				case EmfPlusRecordType.EmfLineTo:
					linePoint=StateRecordBase.ReadLineToPoint(data,EmfTypeRecords.Emf);
					// Draws from the current position and then advances it to the end point.
					AddLineSegment(currentPosition,linePoint);
					currentPosition=linePoint;
					break;
				case EmfPlusRecordType.EmfPolyDraw:
					polyDrawReader=new PolyDrawRecord(false);
					polyDrawReader.DrawTypedPoints(data,this,EmfTypeRecords.Emf);
					break;

				// EMF+ object definitions update the current state directly rather than a table;
				// the object type is taken from the record flags.
				case EmfPlusRecordType.Object:
					objectType=RecordFactory.ObjectTypeFromFlags(recordFlags,8);
					switch(objectType)
					{
						case TypeObject.Font:
							textState=PenStyleHolder.ReadFont(data,EmfTypeRecords.EmfPlus);
							break;
						// Brush type 0 stores only a hatch value and marks ColorIndex as -1. Type
						// 1 reads a pattern style at byte 8, reuses it as the colour index, and
						// reads a hatch value from byte 12. Other brush types leave the brush
						// state unchanged.
						case TypeObject.Brush:
							brushType=MetafileConstants.ReadInt32(data,4);
							switch(brushType)
							{
								case 0:
									brushState.HatchIndex=RecordBase.aas(data,EmfTypeRecords.EmfPlus,8);
									brushState.ColorIndex=-1;
									break;
								case 1:
									brushState.PatternStyle=MetafileConstants.ReadInt32(data,8);
									brushState.ColorIndex=brushState.PatternStyle;
									brushState.HatchIndex=RecordBase.aas(data,EmfTypeRecords.EmfPlus,12);
									break;
							}
							break;
						// The pen width is the float at byte 16, and the colour offset depends on
						// the int at byte 8. The colour is kept in penState.LineStyle, which later
						// becomes dxfData.color.
						case TypeObject.Pen:
							lineThickness=MetafileConstants.ReadSingle(data,16);
							styleOffset=RecordFactory.PenBrushOffset(data,MetafileConstants.ReadInt32(data,8));
							penState.LineStyle=RecordFactory.ReadBrushColor(data,styleOffset);
							break;
						case TypeObject.Path:
							readPath(data);
							break;
						case TypeObject.Image:
							imageRecord.ReadImageRecord(data);
							break;
					}
					break;				
				
				// A translate record switches originOffset on, and a reset switches it off while
				// keeping the stored values.
				case EmfPlusRecordType.TranslateWorldTransform:
					readTranslate(data);
					break;
				case EmfPlusRecordType.RotateWorldTransform:
					worldRotate=BitConverter.ToSingle(data,0);
					break;
				// Container records are read with the clip-rectangle and fill-mode helpers;
				// EndContainer also clears the rotation used for strings.
				case EmfPlusRecordType.BeginContainer:
					read16BitDiagonalRecord(data);
					break;
				case EmfPlusRecordType.EndContainer:
					worldRotate=0;
					readDrawRectRecord(data);
					break;
				case EmfPlusRecordType.ResetWorldTransform:
					penOrWorldTransform=false;
					break;

				case EmfPlusRecordType.DrawArc:
					readDrawArc(data);
					break;
				// These fill records reset PatternStyle to -1 after drawing, so a pattern set by a
				// brush object is used by one such fill and then cleared.
				case EmfPlusRecordType.FillEllipse:					
					readDrawEllipse(data,4,true,recordFlags);
					brushState.PatternStyle=-1;						
					break;
				case EmfPlusRecordType.DrawEllipse:
					readDrawEllipse(data,0,false,recordFlags);
					break;						
				// FillRects and DrawRects share drawRect; the flag decides between a hatch and a
				// rectangle outline.
				case EmfPlusRecordType.FillRects:
					drawRect(data,true,recordFlags);
					brushState.PatternStyle=-1;						
					break;
				case EmfPlusRecordType.DrawLines:
					readDrawLines(data);
					break;						
				case EmfPlusRecordType.DrawRects:
					drawRect(data,false,recordFlags);
					break;
				case EmfPlusRecordType.DrawString:
					readDrawString(data);
					break;						
				// FillPolygon uses the three-argument readDrawPolyBezier, which reads a fill
				// colour and emits a hatch. DrawBeziers uses the two-argument form, which emits a
				// Bezier.
				case EmfPlusRecordType.FillPolygon:
					readDrawPolyBezier(data,true,recordFlags);
					brushState.PatternStyle=-1;
					break;						
				case EmfPlusRecordType.DrawBeziers:
					readDrawPolyBezier(data,false);
					break;						
				// Both path records reuse PolyPoints from the last path object. FillPath sends it
				// as one hatch boundary, and DrawPath splits it into subpaths of lines and
				// Beziers.
				case EmfPlusRecordType.FillPath:
					DrawPath(this.PolyPoints);
					break;						
				case EmfPlusRecordType.DrawPath:
					drawPath(this.PolyPoints);
					break;
				case EmfPlusRecordType.Clear:						
					brushState.HatchIndex=RecordBase.aas(data,EmfTypeRecords.EmfPlus,0);
					break;						
				case EmfPlusRecordType.DrawImage:
					imageRecord.ReadImageRecord(data,EmfTypeRecords.EmfPlus);
					break;						
				case EmfPlusRecordType.Header:
					metaHeader=RecordBase.ReadHeader(data,EmfTypeRecords.Emf);
					break;
				case EmfPlusRecordType.EmfPolyline16:
					polylineReader=new PointArrayRecordVariant(true);
					polylineReader.PlayPolyline(this,data,EmfTypeRecords.Emf);						
					break;
				case EmfPlusRecordType.EmfPolyBezierTo16:
					bezierReader=new LegacyPointArrayRecordReader(true,true);
					bezierReader.PlayPolyBezier(this,data,EmfTypeRecords.Emf);
					break;
				case EmfPlusRecordType.EmfPolyBezier16:
					bezierReader=new LegacyPointArrayRecordReader(true,false);
					bezierReader.PlayPolyBezier(this,data,EmfTypeRecords.Emf);
					break;
				case EmfPlusRecordType.EmfExtTextOutW:
					textReader=new TextOutRecordReader(true);
					textReader.PlayTextOut(this,data,EmfTypeRecords.Emf);
					break;
				case EmfPlusRecordType.EmfPolyTextOutA:
					textReader=new TextOutRecordReader(false);
					textReader.PlayTextOut(this,data,EmfTypeRecords.Emf);
					break;
				case EmfPlusRecordType.EmfPolylineTo16:
					polylineToReader=new PolylineRecord(true);
					polylineToReader.DrawPolylineTo(this,data,EmfTypeRecords.Emf);
					break;
				case EmfPlusRecordType.EmfPolyPolyline16:
					polyPolylineReader=new PolyPolygonRecord(true);
					polyPolylineReader.DrawPolyPolyline(this,data,EmfTypeRecords.Emf);
					break;
				case EmfPlusRecordType.EmfPolygon16:
					polygonReader=new PolygonRecord(true);
					polygonReader.DrawPolygon(this,data,EmfTypeRecords.Emf);
					break;
				case EmfPlusRecordType.EmfExtCreateFontIndirect:
					font=PenStyleHolder.ReadFont(data,EmfTypeRecords.Emf);
					AddToTable((GdiObject)font);
					break;
				case EmfPlusRecordType.EmfPolyDraw16:
					polyDrawReader=new PolyDrawRecord(true);
					polyDrawReader.DrawTypedPoints(data,this,EmfTypeRecords.Emf);
					break;
				// Unhandled record types return here, before ReleaseImage runs.
				default: return true;
				}
			}
			catch
			{
			}
			// This also runs after the catch, so an image read by imageRecord is released even
			// when a handler threw.
			imageRecord.ReleaseImage();
			return true;			
		}
		/// <summary>
		/// Returns false for null or for an Id already present, and leaves the stored object
		/// unchanged in that case.
		/// </summary>
		private bool AddToTable(GdiObject obj)
		{
			if (obj != null && (!gdiObjects.ContainsKey(obj.Id)))
			{
				gdiObjects.Add(obj.Id, obj);
				return true;
			}
			return false;
		}					
		/// <summary>
		/// Maps a logical x to output space: subtract the window origin, scale by map mode and
		/// Elements[0], add the world translation Elements[4] and the viewport origin, then
		/// subtract the header bounds. Example with no map-mode scaling, Elements[0]=1,
		/// Elements[4]=5, windowOrigin.X=10, viewportOrigin.X=20 and Bounds.X=3: 100 becomes 90,
		/// then 95, then 115, then 112.
		/// </summary>
		internal int TransformX(int X)
		{
			X-=windowOrigin.X;
			X=ScaleLengthX(X); 
			X+=(int)worldTransform.Elements[4];
			X+=viewportOrigin.X;
			X-=metaHeader.Bounds.X;
			return X;
		}		
		/// <summary>
		/// Same steps on Y, using Elements[3] and [5]; for fixed-unit map modes ScaleLengthY also
		/// flips the sign.
		/// </summary>
		internal int TransformY(int Y)
		{			
			Y-=windowOrigin.Y;
			Y=ScaleLengthY(Y);
			Y+=(int)worldTransform.Elements[5];
			Y+=viewportOrigin.Y;
			Y-=metaHeader.Bounds.Y;
			return Y;
		}
		/// <summary>
		/// Integer arithmetic multiplies before dividing; the result is then multiplied by
		/// Elements[0] and truncated toward zero. Modes 2 to 6 scale by DPI over a fixed count, so
		/// mode 6 with DpiX 96 turns 1440 into 96, and mode 3 turns 2540 into 96. Modes 7 and 8
		/// scale by viewport extent over window extent, so 10 with extents 300 and 1000 gives 3;
		/// these modes need a nonzero windowExtent.X.
		/// </summary>
		internal int ScaleLengthX(int width)
		{
			int iWidth=width;
			switch(mapMode)
			{
				case 4:
					iWidth=iWidth*metaHeader.DpiX/100;
					break;
				case 5:
					iWidth=iWidth*metaHeader.DpiX/1000;
					break;
				case 2:
					iWidth=iWidth*metaHeader.DpiX/254;
					break;
				case 3:
					iWidth=iWidth*metaHeader.DpiX/2540;
					break;
				case 6:
					iWidth=iWidth*metaHeader.DpiX/1440;
					break;
				case 8:
					iWidth=(int)((float)(iWidth*VpExtEx.X)/(float)windowExtent.X);
					break;
				case 7:
					iWidth=iWidth*VpExtEx.X/windowExtent.X;
					break;
				default:
					break;
			}
			float width_res=iWidth*worldTransform.Elements[0];
			return (int)width_res;
		}
		/// <summary>
		/// Modes 2 to 6 negate the result, so with DpiY 96 mode 2 turns 254 into -96. Mode 8 scales
		/// by the Y extents, and every result is then multiplied by Elements[3] and truncated.
		/// </summary>
		internal int ScaleLengthY(int height)
		{
			int iWidth=height;
			switch(mapMode)
			{
				case 4:
					iWidth=-(iWidth*metaHeader.DpiY)/100;
					break;
				case 5:
					iWidth=-(iWidth*metaHeader.DpiY)/1000;
					break;
				case 2:
					iWidth=-(iWidth*metaHeader.DpiY)/254;
					break;
				case 3:
					iWidth=-(iWidth*metaHeader.DpiY)/2540;
					break;
				case 6:
					iWidth=-(iWidth*metaHeader.DpiY)/1440;
					break;
				case 8:
					iWidth=iWidth*VpExtEx.Y/windowExtent.Y;
					break;
				case 7:
					iWidth=iWidth*VpExtEx.X/windowExtent.X;
					break;
				default:
					break;
			}
			float width_res=iWidth*worldTransform.Elements[3];
			return (int)width_res;			
		}	
		/// <summary>
		/// Action 1 resets the matrix to identity, 2 stores mx times the current matrix, and 3
		/// stores the current matrix times mx. Other actions leave it unchanged. Elements is
		/// replaced by a new array rather than updated in place.
		/// </summary>
		internal void SetTransform(int action, float[] mx)
		{
			switch(action)
			{
				case 1:
					worldTransform.Elements=new float[]{1,0,0,1,0,0};
					break;
				case 2:
					worldTransform.Elements=MatrixMultiple(mx,worldTransform.Elements);
					break;
				case 3:
					worldTransform.Elements=MatrixMultiple(worldTransform.Elements,mx);
					break;
				default:break;
			}
		}
		/// <summary>
		/// Multiplies two 2x3 affine matrices stored as {m11,m12,m21,m22,dx,dy}, treating each as
		/// 3x3 with a last column of 0,0,1. With matr1 a translation by 5 (1,0,0,1,5,0) and matr2 a
		/// scale by 2 (2,0,0,2,0,0), the result is (2,0,0,2,10,0). The translation is scaled, so
		/// for row vectors matr1 applies first.
		/// </summary>
		private float[] MatrixMultiple(float[] matr1, float[] matr2)
		{
			float[]result=new float[6];

			result[0]=matr1[0]*matr2[0]+(matr1[1]*matr2[2]);
			result[2]=matr1[2]*matr2[0]+(matr1[3]*matr2[2]);
			result[4]=matr1[4]*matr2[0]+(matr1[5]*matr2[2])+1*matr2[4];

			result[1]=matr1[0]*matr2[1]+(matr1[1]*matr2[3]);
			result[3]=matr1[2]*matr2[1]+(matr1[3]*matr2[3]);
			result[5]=matr1[4]*matr2[1]+(matr1[5]*matr2[3])+1*matr2[5];
			
			return result;
		}		
		/// <summary>
		/// Works through the bounds, viewport, map-mode and Elements[0] steps in reverse order,
		/// then adds the window origin back. Example with no map-mode scaling, Elements[0]=2,
		/// Bounds.X=3, viewportOrigin.X=20 and windowOrigin.X=10: 100 becomes 103, then 83, then 41
		/// after truncating 41.5, then 51.
		/// </summary>
		internal int InverseTransformX(int X)
		{
			X+=metaHeader.Bounds.X;
			X-=viewportOrigin.X;
			switch(mapMode)
			{
				case 4:
					X=X*100/metaHeader.DpiX;
					break;
				case 5:
					X=X*1000/metaHeader.DpiX;
					break;
				case 2:
					X=X*254/metaHeader.DpiX;
					break;
				case 3:
					X=X*2540/metaHeader.DpiX;
					break;
				case 6:
					X=X*1440/metaHeader.DpiX;
					break;
				case 8:
					X=X*windowExtent.X/VpExtEx.X;
					break;
				case 7:
					X=X*windowExtent.X/VpExtEx.X;
					break;
				default:
					break;
			}
			float y=X/worldTransform.Elements[0];
			X=(int)y;
			X+=windowOrigin.X;
			return X;
		}		
		/// <summary>
		/// Y counterpart using DpiY, the Y extents in mode 8 and Elements[3]; the division by
		/// Elements[3] is done in float before truncating.
		/// </summary>
		internal int InverseTransformY(int Y)
		{
			Y+=metaHeader.Bounds.Y;
			Y-=viewportOrigin.Y;
			switch(mapMode)
			{
				case 4:
					Y=Y*100/metaHeader.DpiY;
					break;
				case 5:
					Y=Y*1000/metaHeader.DpiY;
					break;
				case 2:
					Y=Y*254/metaHeader.DpiY;
					break;
				case 3:
					Y=Y*2540/metaHeader.DpiY;
					break;
				case 6:
					Y=Y*1440/metaHeader.DpiY;
					break;
				case 8:
					Y=Y*windowExtent.Y/VpExtEx.Y;
					break;
				case 7:
					Y=Y*windowExtent.X/VpExtEx.X;
					break;
				default:
					break;
			}
			float y=(float)Y/worldTransform.Elements[3];
			Y=(int)y;
			Y+=windowOrigin.Y;
			return Y;
		}		

		/// <summary>
		/// Reads eight floats at bytes 0 to 28, first the clip edges and then the bounds edges,
		/// followed by a fill-mode int at byte 32.
		/// </summary>
		private void read16BitDiagonalRecord(byte[] record)
		{
			clipLeft=MetafileConstants.ReadSingle(record,0);
			clipTop=MetafileConstants.ReadSingle(record,4);
			clipRight=MetafileConstants.ReadSingle(record,8);
			clipBottom=MetafileConstants.ReadSingle(record,12);
			boundsLeft=MetafileConstants.ReadSingle(record,16);
			boundsTop=MetafileConstants.ReadSingle(record,20);
			boundsRight=MetafileConstants.ReadSingle(record,24);
			boundsBottom=MetafileConstants.ReadSingle(record,28);
			polyFillMode=MetafileConstants.ReadInt32(record,32);
		}
		/// <summary>
		/// Takes the fill mode from the first four bytes of the record.
		/// </summary>
		private void readDrawRectRecord(byte[] record)
		{
			polyFillMode=System.BitConverter.ToInt32(record,0);
		}
		/// <summary>
		/// Sets the offset from the two floats at bytes 0 and 4 and turns on penOrWorldTransform. A
		/// translate by (3,4) after one by (10,0) leaves the offset at (3,4).
		/// </summary>
		private void readTranslate(byte[] record)
		{
			penOrWorldTransform=true;
			originOffset.X=MetafileConstants.ReadSingle(record,0);
			originOffset.Y=MetafileConstants.ReadSingle(record,4);
		}
		/// <summary>
		/// Reads the EMF+ path into PolyPoints: point count at byte 4, flags at byte 8, points from
		/// byte 12, then one type byte per point. Type nibble 4 selects 16-bit integer points of 4
		/// bytes each; any other value selects float points of 8 bytes each. For 3 float points,
		/// the points sit at 12, 20 and 28, the loop leaves i at 36, and the types are read from
		/// bytes 36 to 38.
		/// </summary>
		private void readPath(byte[] record)
		{
			int i;
			int length=MetafileConstants.ReadInt32(record,4);
			int flags=MetafileConstants.ReadInt32(record,8);
			int pType=RecordFactory.FlagNibble(flags,12);
			bool _is16Bit=false;
		
			switch(pType)
			{
				case 4:
					_is16Bit=true;
					break;
				case 2:
					break;
				case 3:
					break;
			}
			int size=length;
			if(_is16Bit)
				size=4;
			else
				size=8;
			PolyPoints=new PathObject();
			if(_is16Bit)
			{
				for(i=12;i<length*size+12;i+=4)
				{
					// A point whose second coordinate would start at or past the end of the record
					// stops the point loop.
					if((i+2)>=record.Length)
						break;
					float x=MetafileConstants.ReadInt16(record,i);
					float y=MetafileConstants.ReadInt16(record,i+2);
					PolyPoints.Points.Add(new PointF(x,y));
				}
			}
			else
			{
				for(i=12;i<length*size+12;i+=8)
				{
					if((i+4)>=record.Length)
						break;
					float x=MetafileConstants.ReadSingle(record,i);
					float y=MetafileConstants.ReadSingle(record,i+4);
					PolyPoints.Points.Add(new PointF(x,y));
				}
			}
			// i is left just past the last point read, so the type bytes are read from there.
			PolyPoints.PointTypes=new byte[length];
			for(int j=0;j<length;j++)
				PolyPoints.PointTypes[j]=record[i+j];
		}
		/// <summary>
		/// Splits the path into subpaths at each type 0 point. Each subpath gets the kind of its
		/// last matched type byte: 1 line, 3 Bezier, 129 or 161 closed line, 131 or 163 closed
		/// Bezier. For types 0,1,1,129, one four-point closed-line subpath is made. An empty type
		/// array draws nothing.
		/// </summary>
		private void drawPath(PathObject path)
		{
			if(path.PointTypes.Length==0) 
				return;
			ArrayList path_mas=new ArrayList();
			PathObject path_1=null;
			for (int i=0;i<path.PointTypes.Length;i++)
			{

						// A type 0 point stores the current subpath and starts a new one, whose
						// first point is this one.
						if(path.PointTypes[i]==0)//new line
						{
							if(path_1!=null)
							{
								path_mas.Add(path_1);
								path_1=null;
							}

							path_1=new PathObject();
							path_1.Points=new ArrayList();
						}

						path_1.Points.Add(path.Points[i]);
			
						if(path.PointTypes[i]==1)
							path_1.Kind=ObjTypeRecord.objLine;
						else
						{
							if(path.PointTypes[i]==3) 
								path_1.Kind=ObjTypeRecord.objBezier;
							else
							{
								if((path.PointTypes[i]==129) || (path.PointTypes[i]==161)) 
									path_1.Kind=ObjTypeRecord.objCloseLine;
								else
								{
									if((path.PointTypes[i]==131) || (path.PointTypes[i]==163)) 
										path_1.Kind=ObjTypeRecord.objCloseBezier;
								}
							}
						}
			}
			// The last subpath has no type 0 after it, so it is added after the loop.
			if(path_1!=null)
			{
				path_mas.Add(path_1);
				path_1=null;
			}
			drawPath_1(path_mas);						
		}
		/// <summary>
		/// Open lines emit one segment per adjacent pair of points. Closed lines add a segment from
		/// the last point back to a start point. Bezier kinds send all their points to
		/// AddPolyBezier, and closed ones then add the same closing segment.
		/// </summary>
		private void drawPath_1(ArrayList path_mas)
		{		
			for (int iii=0;iii<path_mas.Count;iii++)
			{
				int n;
				int j;
				switch ((path_mas[iii] as PathObject).Kind)
				{
					case ObjTypeRecord.objCloseLine:					
						n=(path_mas[iii] as PathObject).Points.Count-1;
						j=0;
						for (;j<=n;j++)
						{
							if(j<n)
								AddLineSegment((PointF)(path_mas[iii] as PathObject).Points[j],(PointF)(path_mas[iii] as PathObject).Points[j+1]);									
						}
						// The loop ends with j at n+1, so this puts j on the last point.
						j=j-1;
						// With CloseToIndex at -1, the subpath closes onto its own first point.
						// Otherwise the code walks back through earlier subpaths while their
						// CloseToIndex is set, and closes onto the first point of the subpath
						// index found last.
						if((path_mas[iii] as PathObject).CloseToIndex==-1)//not beginning of subcontur
						{
							if(j<=n)
								AddLineSegment((PointF)(path_mas[iii] as PathObject).Points[j],(PointF)(path_mas[iii] as PathObject).Points[0]);
						}
						else
						{									
							int stmas=(path_mas[iii] as PathObject).CloseToIndex;
							int step=iii;
							while((path_mas[step] as PathObject).CloseToIndex!=-1)
							{
								stmas=(path_mas[step] as PathObject).CloseToIndex;
								step=step-1;
								if(step<0)
									break;
							}							    
							if(j<=n)
								AddLineSegment((PointF)(path_mas[iii] as PathObject).Points[j],(PointF)(path_mas[stmas] as PathObject).Points[0]);
						}
						break;
					case ObjTypeRecord.objLine:
						n=(path_mas[iii] as PathObject).Points.Count-1;
						j=0;
						for (;j<=n;j++)
						{
							if(j<n)
								AddLineSegment((PointF)(path_mas[iii] as PathObject).Points[j],(PointF)(path_mas[iii] as PathObject).Points[j+1]);									
						}
						break;
					case ObjTypeRecord.objCloseBezier:
						ConversionGekkoPointF((path_mas[iii] as PathObject).Points);
						n=(path_mas[iii] as PathObject).Points.Count-1;
						if((path_mas[iii] as PathObject).CloseToIndex==-1)
							AddLineSegment((PointF)(path_mas[iii] as PathObject).Points[n],(PointF)(path_mas[iii] as PathObject).Points[0]);
						else
						{
							int stmas=(path_mas[iii] as PathObject).CloseToIndex;
							int step=iii;
							while((path_mas[step] as PathObject).CloseToIndex!=-1)
							{
								stmas=(path_mas[step] as PathObject).CloseToIndex;
								step=step-1;
								if(step<0)
									break;
							}
							AddLineSegment((PointF)(path_mas[iii] as PathObject).Points[n],(PointF)(path_mas[stmas] as PathObject).Points[0]);
						}					
						break;
					case ObjTypeRecord.objBezier:
						ConversionGekkoPointF((path_mas[iii] as PathObject).Points);											
						break;
				}
			}
		}
		private void LastPathRecord(PathObject path)
		{
			int j,k;
			switch (path.Kind)
			{
				case ObjTypeRecord.objCloseLine:					
					k=path.Points.Count-1;
					j=0;
					for (;j<=k;j++)
					{
						if(j<k)
							AddLineSegment((PointF)path.Points[j],(PointF)path.Points[j+1]);									
					}
					j=j-1;
					if(path.CloseToIndex==-1)
					{
						if(j<=k)
							AddLineSegment((PointF)path.Points[j],(PointF)path.Points[0]);
					}
					else
					{									
						int stmas=path.CloseToIndex;	
					
						int step=0;
						// path.CloseToIndex never changes in this loop, so it runs once when CloseToIndex is not -1
						// and then breaks because step falls below zero.
						while(path.CloseToIndex!=-1)
						{
							stmas=path.CloseToIndex;
							step=step-1;
							if(step<0)
								break;
						}							            
						if(j<=k)
							AddLineSegment((PointF)path.Points[j],(PointF)path.Points[0]);
					}					
					break;
				case ObjTypeRecord.objLine:
					k=path.Points.Count-1;
					j=0;
					for (;j<=k;j++)
					{
						if(j<k)
							AddLineSegment((PointF)path.Points[j],(PointF)path.Points[j+1]);									
					}
					break;
				case ObjTypeRecord.objCloseBezier:
					ConversionGekkoPointF(path.Points);									
					k=path.Points.Count-1;
					if(path.CloseToIndex==-1)
						AddLineSegment((PointF)path.Points[k],(PointF)path.Points[0]);
					else
					{
						int stmas=path.CloseToIndex;
						int step=0;
						while(path.CloseToIndex!=-1)
						{
							stmas=path.CloseToIndex;
							step=step-1;
							if(step<0)
								break;
						}
						AddLineSegment((PointF)path.Points[k],(PointF)path.Points[0]);
					}					
					break;
				case ObjTypeRecord.objBezier:
					ConversionGekkoPointF(path.Points);											
					break;
			}		
		}
		/// <summary>
		/// Sends the path as one hatch boundary in the pen colour with style 0. Points are taken in
		/// order until one equals the point before it. Because prev starts at (0,0), a path whose
		/// first point is the origin yields an empty boundary.
		/// </summary>
		private void DrawPath(PathObject path)
		{			
			dxfData.Clear();
			dxfData.count=1;
			dxfData.points.Add(new ArrayList());
			PointF prev,cur;
			prev=new PointF();
			for (int iii=0;iii<path.Points.Count;iii++)
			{									
				cur=(PointF)path.Points[iii];			 
				if( cur == prev)
					break;

				prev=cur;
				DXFPoint point1=new DXFPoint();
				point1.X=cur.X;
				point1.Y=-cur.Y+canvasHeight;
				point1.Z=0;
				if(penOrWorldTransform)
				{
					point1.X+=originOffset.X;
					point1.Y+=originOffset.Y;
				}
				((ArrayList)dxfData.points[0]).Add(point1);
			}
			dxfData.color=penState.LineStyle;
			SetHatchStyle(-1);
				dxfData.selfType=0;
				dxfExporter.AddHatch(dxfData);		
		}				
		/// <summary>
		/// Emits all points as one Bezier in the pen colour, with count set to the number of
		/// points. Each y becomes canvasHeight - y, and when penOrWorldTransform is set the origin
		/// offset is added after the flip.
		/// </summary>
		private void ConversionGekkoPointF(ArrayList arr)
		{
			dxfData.Clear();
			dxfData.count=arr.Count;
			dxfData.color=penState.LineStyle;
			dxfData.points=new ArrayList();
			dxfData.points.Add(new ArrayList());
			for(int j=0;j<arr.Count;j++)
			{
				
				DXFPoint point_1=new DXFPoint(); 
				point_1.X=((PointF)arr[j]).X;
				point_1.Y=-((PointF)arr[j]).Y+canvasHeight;
				point_1.Z=0;
				if(penOrWorldTransform)
				{
					point_1.X+=originOffset.X;
					point_1.Y+=originOffset.Y;
				}
				((ArrayList)dxfData.points[0]).Add(point_1);
			}
			dxfExporter.AddPolyBezier(dxfData,0);
		}
		/// <summary>
		/// Internal, so record readers can emit single lines. The origin offset is added after the
		/// Y flip: with canvasHeight 500, From (10,20) and offset (5,5), the start point becomes
		/// (15,485).
		/// </summary>
		internal void AddLineSegment(PointF From,PointF To)
		{
			dxfData.Clear();			
			dxfData.color=penState.LineStyle;
			dxfData.point1.X=From.X;
			dxfData.point1.Y=-From.Y+canvasHeight;
			dxfData.point.X=To.X;
			dxfData.point.Y=-To.Y+canvasHeight;
			if(penOrWorldTransform)
			{
				dxfData.point1.X+=originOffset.X;
				dxfData.point1.Y+=originOffset.Y;
				dxfData.point.X+=originOffset.X;
				dxfData.point.Y+=originOffset.Y;
			}
			dxfExporter.AddLine(dxfData);
		}
		/// <summary>
		/// Produces the same line output as AddLineSegment from four raw coordinates. readDrawLines
		/// passes the current point as the start and the previous point as the end.
		/// </summary>
		private void Draw0Pen(float From1,float From2,float To1,float To2)
		{
			dxfData.Clear();			
			dxfData.color=penState.LineStyle;
			dxfData.point1.X=From1;
			dxfData.point1.Y=-From2+canvasHeight;
			dxfData.point.X=To1;
			dxfData.point.Y=-To2+canvasHeight;
			if(penOrWorldTransform)
			{
				dxfData.point1.X+=originOffset.X;
				dxfData.point1.Y+=originOffset.Y;
				dxfData.point.X+=originOffset.X;
				dxfData.point.Y+=originOffset.Y;
			}
			dxfExporter.AddLine(dxfData);
		}
		/// <summary>
		/// Registers the line type names that textLineType selects. In each pattern a positive
		/// entry is a dash and a negative one a gap, so _DASHDOT is 5 on, 2 off, 2 on, 2 off.
		/// </summary>
		void textInitialize()
		{
			dxfExporter.fOffset=50;
			dxfExporter.AddLType("_SOLID",new float[]{5,0});
			dxfExporter.AddLType("_DASH",new float[]{5,-2});
			dxfExporter.AddLType("_DOT",new float[]{2,-2});
			dxfExporter.AddLType("_DASHDOT",new float[]{5,-2,2,-2});
			dxfExporter.AddLType("_DASHDOTDOT",new float[]{5,-2,2,-2,2,-2});
		}
		/// <summary>
		/// The text height is a tenth of canvasHeight. For an 800 by 600 image that is 60, X is 400
		/// - 540 = -140 and Y is 300 + 30 = 330, in colour 1. This method replaces dxfData with a
		/// new object.
		/// </summary>
		void textWaterMark(string text)
		{
			dxfData=new DXFData();
			dxfData.height=canvasHeight/10;
			dxfData.rotation=0;
			dxfData.point.X=imageWidth/2-dxfData.height*9;
			dxfData.point.Y=canvasHeight/2+(float)dxfData.height/2;
			dxfData.color=1;
			dxfData.text=text;
			dxfExporter.AddText(dxfData);
		}
		
		/// <summary>
		/// Sets up a fresh exporter, scratch data and line types, takes width and height from the
		/// metafile, may add a licence notice, and then enumerates every record through metaEPR.
		/// The using block disposes the metafile passed in, so callers pass a clone or a newly
		/// loaded metafile and this.metafile stays usable.
		/// </summary>
		private void converionImageToDXF(Metafile image)
		{
			dxfExporter=new DXFExport();
			dxfData=new DXFData();
			textInitialize();
			using(Metafile mf=image)
			{
				imageWidth=mf.Width;
				canvasHeight=mf.Height;
				// A registration state below 1, or an empty licence type, adds a notice text
				// before any record is converted.
				if(Protection.RegistrationState < 1)
					textWaterMark("CAD Import .NET - evaluation only");			
				else if(Protection.LicenseTypeText==string.Empty)
					textWaterMark("Enterprise license is required");						
				using(Graphics g=Graphics.FromImage(MetaForm.image))				
				{
					// Enumerates over the full metafile rectangle in pixels; metaEPR runs once per
					// record, in file order.
					g.EnumerateMetafile(mf,new Point(0,0),new Rectangle(0,0,imageWidth,canvasHeight),GraphicsUnit.Pixel,new Graphics.EnumerateMetafileProc(this.metaEPR));
				}
			}
		}
		/// <summary>
		/// Writes the whole memory stream to fName, overwriting any existing file. Returns false
		/// for a file-backed instance or after Free.
		/// </summary>
		public bool SaveFromStream(string fName)
		{
			if((mfStream==null) || (metafile==null))
				return false;
			FileStream fst=new FileStream(fName,FileMode.Create);
			this.mfStream.WriteTo(fst);
			fst.Close();
			return true;
		}
		/// <summary>
		/// Converts one metafile file to DXF with unit size 1, using a temporary instance that is
		/// disposed afterwards. An empty outFileName puts the DXF next to the input file.
		/// </summary>
		public static  bool Splitting(string inputFile,string outFileName)
		{
			using (MetaForm emfform=new MetaForm())
			{
				return emfform.ConvertToDXF(inputFile,outFileName);
			}
		}

		/// <summary>
		/// Converts a clone of the held metafile and writes the DXF text to stream; the overload
		/// with unitSize sets the exporter's UnitSize first.
		/// </summary>
		public bool SplitingToStream(StringWriter stream)
		{
			converionImageToDXF((Metafile)metafile.Clone());
			dxfExporter.SaveToStream(stream);
			return true;
		}
		public bool SplitingToStream(StringWriter stream,float unitSize)
		{
			converionImageToDXF((Metafile)metafile.Clone());
			dxfExporter.UnitSize=unitSize;
			dxfExporter.SaveToStream(stream);
			return true;
		}

		/// <summary>
		/// Converts a clone of the held metafile and lets the exporter save in its default way; the
		/// overloads below save to a named file, optionally with a unit size.
		/// </summary>
		public bool ConvertToDXF()
		{
			converionImageToDXF((Metafile)metafile.Clone());
			dxfExporter.Save();
			return true;
		}
		public bool ConvertToDXF(string FileName)
		{
			converionImageToDXF((Metafile)metafile.Clone());
			dxfExporter.SaveToFile(FileName);
			return true;
		}
		public bool ConvertToDXF(string FileName,float unitSize)
		{
			converionImageToDXF((Metafile)metafile.Clone());
			dxfExporter.UnitSize=unitSize;
			dxfExporter.SaveToFile(FileName);
			return true;
		}
		public bool ConvertToDXF(string fromFile,string outFileName)
		{
			return ConvertToDXF(fromFile,outFileName,1);
		}
		/// <summary>
		/// The exporter made here is replaced by the one converionImageToDXF creates, and that one
		/// receives UnitSize and saves. An empty outFileName becomes the input path with a .dxf
		/// extension, so b.emf gives b.dxf.
		/// </summary>
		public bool ConvertToDXF(string fromFile,string outFileName,float unitSize)
		{
			dxfExporter=new DXFExport();
			dxfData=new DXFData();
			textInitialize();
			// The metafile loaded here is disposed by the using block in converionImageToDXF.
			converionImageToDXF(new Metafile(fromFile));
			if(outFileName==string.Empty)
				outFileName=Path.ChangeExtension(fromFile,".dxf");
			dxfExporter.UnitSize=unitSize;
			dxfExporter.SaveToFile(outFileName);
			return true;
		}

		private void drawLine(byte[] record, byte offsetInBytes)
		{
			float x1,y1,x2,y2;
			if(LRR)
			{
				x1=MetafileConstants.ReadInt16(record,offsetInBytes);
				y1=MetafileConstants.ReadInt16(record,offsetInBytes+2);
				x2=MetafileConstants.ReadInt16(record,offsetInBytes+4);
				y2=MetafileConstants.ReadInt16(record,offsetInBytes+6);
			}
			else
			{
				x1=MetafileConstants.ReadSingle(record,offsetInBytes);
				y1=MetafileConstants.ReadSingle(record,offsetInBytes+4);
				x2=MetafileConstants.ReadSingle(record,offsetInBytes+8);
				y2=MetafileConstants.ReadSingle(record,offsetInBytes+12);
			}

			if(penOrWorldTransform)
			{
				x1+=originOffset.X;
				y1+=originOffset.Y;
				x2+=originOffset.X;
				y2+=originOffset.Y;
			}
			dxfData.Clear();
			dxfData.color=penState.LineStyle;
			textLineType(iBrush);
			dxfData.thickness=lineThickness;
			dxfData.point1.X=x1;
			dxfData.point1.Y=-y1+canvasHeight;
			dxfData.point.X=x2;			
			dxfData.point.Y=-y2+canvasHeight;
			dxfExporter.AddLine(dxfData);
		}

		/// <summary>
		/// Emits one rectangle per 8-byte slot (16-bit) or 16-byte slot (float), from sl to the end
		/// of the record. A fill record with top flag nibble 8, 10 or 12 first takes its colour
		/// from byte 0, and fill data starts at byte 8 instead of 4. Only x1 and y1 get the origin
		/// offset, because x2 and y2 are width and height that AddRectangleFromFloats adds to them.
		/// </summary>
		private void drawRect(byte[] record, bool isFilled,int recordFlags)
		{
			int rectCount=MetafileConstants.ReadInt32(record,0); 
			float x1,y1,x2,y2;
			int sl=4;
			if(isFilled)
			{
				int i=recordFlags >> 12;
				if ((i==8) || (i==12) || (i==10))
					penState.LineStyle=RecordBase.aas(record,EmfTypeRecords.EmfPlus,0);				
				sl=8;
			}				
			if(LRR)
			{
				for(int j=sl;j<record.Length;j+=8)
				{
					x1=MetafileConstants.ReadInt16(record,j);
					y1=MetafileConstants.ReadInt16(record,j+2);
					x2=MetafileConstants.ReadInt16(record,j+4);
					y2=MetafileConstants.ReadInt16(record,j+6);
					if(penOrWorldTransform)
					{
						x1+=originOffset.X;
						y1+=originOffset.Y;
					}
					AddRectangleFromFloats(x1,y1,x2,y2,isFilled);
				}
			}
			else
			{
				for(int j=sl;j<record.Length;j+=16)
				{
					x1=MetafileConstants.ReadSingle(record,j);
					y1=MetafileConstants.ReadSingle(record,j+4);
					x2=MetafileConstants.ReadSingle(record,j+8);
					y2=MetafileConstants.ReadSingle(record,j+12);
					if(penOrWorldTransform)
					{
						x1+=originOffset.X;
						y1+=originOffset.Y;
					}
					AddRectangleFromFloats(x1,y1,x2,y2,isFilled);
				}
			}
		}
		/// <summary>
		/// x2 and y2 are width and height. With canvasHeight 500 and (10,20,30,40), point is
		/// (10,480) and point1 is (40,440). Unfilled, this goes out as a rectangle; filled, it
		/// becomes a hatch with corners (10,480), (40,480), (40,440), (10,440) and the brush
		/// pattern style.
		/// </summary>
		internal void AddRectangleFromFloats(float x1, float y1, float x2, float y2,bool isFilled)
		{
			dxfData.Clear();
			dxfData.color=penState.LineStyle;
			textLineType(iBrush);
			dxfData.thickness=lineThickness;
			dxfData.point.X=x1;
			dxfData.point.Y=-y1+canvasHeight;
			dxfData.point1.X=x2+x1;
			dxfData.point1.Y=-y2-y1+canvasHeight;
			if(!isFilled)
				dxfExporter.AddRectangle(dxfData);			
			else
			{	
				dxfData.count=1;
				dxfData.points.Add(new ArrayList());
				DXFPoint p=new DXFPoint();
				p.X=dxfData.point.X;
				p.Y=dxfData.point.Y;
				p.Z=0;
				((ArrayList)dxfData.points[0]).Add(p);
				p=new DXFPoint();
				p.X=dxfData.point1.X;
				p.Y=dxfData.point.Y;
				p.Z=0;
				((ArrayList)dxfData.points[0]).Add(p);
				p=new DXFPoint();
				p.X=dxfData.point1.X;
				p.Y=dxfData.point1.Y;
				p.Z=0;
				((ArrayList)dxfData.points[0]).Add(p);
				p=new DXFPoint();
				p.X=dxfData.point.X;
				p.Y=dxfData.point1.Y;
				p.Z=0;
				((ArrayList)dxfData.points[0]).Add(p);
				SetHatchStyle(brushState.PatternStyle);
				dxfData.selfType=0;
				dxfExporter.AddHatch(dxfData);
			}
		}

		/// <summary>
		/// The colour comes from byte 0, the position from the floats at 12 and 16, and the
		/// character count from the single byte at 8. UTF-16 characters are read from byte 28, and
		/// each 'Æ' is written as %%c. A nonzero rotation turns the point with DPoint.Rotate and
		/// gives the text the negated angle. The text height is 0.9 of the font size.
		/// </summary>
		private void readDrawString(byte[] record)
		{
			float x,y;
			string str="";
			penState.LineStyle=RecordBase.aas(record,EmfTypeRecords.EmfPlus,0);				
			x=MetafileConstants.ReadSingle(record,12);
			y=MetafileConstants.ReadSingle(record,16);
			
			for (int i=0;i<record[8]*2;i+=2)
			{
				char chr=System.Convert.ToChar(MetafileConstants.ReadInt16(record,28 + i));
				if(chr=='Æ')
					str+="%%c";
				else
					str=str+chr;
			}
			dxfData.Clear();
			dxfData.rotation=-worldRotate;
			if(worldRotate==0)
			{
				dxfData.point.X=x;
				dxfData.point.Y=y;
			}
			else
			{
				DPoint pt=DPoint.Rotate(new DPoint(x,y,0),worldRotate);
				dxfData.point=new DXFPoint((float)pt.X,(float)pt.Y,(float)pt.Z);
			}
			
			if(penOrWorldTransform)
			{
				dxfData.point.X+=originOffset.X;
				dxfData.point.Y+=originOffset.Y;
			}
			dxfData.color=penState.LineStyle;
			dxfData.height=textState.FontSize*0.9F;
			dxfData.text=str;
			// ApplyTextFormat wraps dxfData.text, so the text must be set before this call.
			ApplyTextFormat(textState.FontStyle);			
			
			dxfData.point.Y=-dxfData.point.Y+canvasHeight;
			
			dxfExporter.AddMText(dxfData);
		}

		/// <summary>
		/// Wraps the text in MText inline codes: font name, italic flag, bold flag, and \L
		/// underline when style is 4. Only exact values match, so style 3 gets |b0 and |i0. For
		/// style 1, font F and text AB, the result is {\fF|i0|b1;AB}. It then clears
		/// textState.FontName, so a later string with no new font record gets an empty font name.
		/// </summary>
		internal void ApplyTextFormat(int style)
		{
			textState.FontName=textState.FontName.Replace(MetafileConstants.NullCharText,"");
			string _str=dxfData.text;
			if(style==4)
				_str="\\L"+_str;
			_str=";"+_str; 
			if(style==1)
				_str="|b1"+_str;
			else
				_str="|b0"+_str;
			if(style==2)
				_str="|i1"+_str;
			else
				_str="|i0"+_str;
			_str="{\\f"+textState.FontName+_str+"}";
			dxfData.text=_str; textState.FontName="";
		}

		/// <summary>
		/// Takes the bounding square's top-left (x,y), width x2, height y2, start angle x3 and
		/// sweep y3 in degrees. The radius is half the width and point moves to the centre: x 10, y
		/// 20 and width 40 on a 500 canvas give radius 20 and centre (30,460). The angles are
		/// negated for the flipped Y and swapped into order, so start 30 with sweep -90 gives -30
		/// and 60.
		/// </summary>
		private void drawRect(float x, float y, float x2, float y2, float x3, float y3) 
		{
			dxfData.Clear();
			textLineType(iBrush);
			dxfData.thickness=lineThickness;
			dxfData.color=penState.LineStyle;
			dxfData.point.X=x;
			dxfData.point.Y=-y+canvasHeight;
			dxfData.point1.X=x2+x;
			dxfData.point1.Y=-y2-y+canvasHeight;
			dxfData.radius=(dxfData.point1.X-dxfData.point.X)/2;
			dxfData.point.Y-=dxfData.radius;
			dxfData.point1.Y-=dxfData.radius;
			dxfData.point.X+=dxfData.radius;
			dxfData.point1.X+=dxfData.radius;
			dxfData.endAngle=-x3;
			dxfData.startAngle=-y3-x3;
			if(dxfData.startAngle>dxfData.endAngle)
			{
				float j=dxfData.startAngle;
				dxfData.startAngle=dxfData.endAngle;
				dxfData.endAngle=j;
			}
			dxfData.selfType=0;
			dxfExporter.AddArc(dxfData);
		}
		/// <summary>
		/// Subtracts 360 until the value is not above 0: 370 gives -350, 360 gives 0, and 0 or
		/// negative values come back unchanged.
		/// </summary>
		public float Conversion_Angle(float Val)
		{
			while (Val>0)
			{
				Val=Val-360;
			}
			return Val;
		}

		/// <summary>
		/// Reads the start angle and sweep from bytes 0 and 4, then the bounding box as 16-bit ints
		/// or floats from byte 8. Equal width and height go to the circular-arc drawRect; otherwise
		/// an elliptical arc is built.
		/// </summary>
		private void readDrawArc(byte[] record)
		{
			float x,y,width,height;
			float x3 = MetafileConstants.ReadSingle(record,0);
			float y3 = MetafileConstants.ReadSingle(record,4);
			if(LRR)
			{
				x=MetafileConstants.ReadInt16(record,8);
				y=MetafileConstants.ReadInt16(record,10);
				width=MetafileConstants.ReadInt16(record,12);
				height=MetafileConstants.ReadInt16(record,14);
			}
			else
			{
				x=MetafileConstants.ReadSingle(record,8);
				y=MetafileConstants.ReadSingle(record,12);
				width=MetafileConstants.ReadSingle(record,16);
				height=MetafileConstants.ReadSingle(record,20);
			}
			if(penOrWorldTransform)
			{
				x+=originOffset.X;
				y+=originOffset.Y;
			}
			if(width==height)
			{
				drawRect(x,y,width,height,x3,y3);
				return;
			}
			else
			{
				// For the ellipse, point ends at the centre (x + width/2, canvasHeight - y -
				// height/2); for example, x 10, y 20, width 40 and height 20 on a 500 canvas give
				// (30,470). point1 and radius then become an axis vector and an axis ratio.
				dxfData.Clear();
				textLineType(iBrush);
				dxfData.color=penState.LineStyle;
				dxfData.thickness=lineThickness;
				dxfData.point.X=x;
				dxfData.point.Y=-y+canvasHeight;
				dxfData.point1.X=width+x;
				dxfData.point1.Y=-height-y+canvasHeight;
				dxfData.radius=(dxfData.point1.X-dxfData.point.X)/2;
				dxfData.point.Y-=dxfData.radius;
				dxfData.point1.Y-=dxfData.radius;
				dxfData.point.X+=dxfData.radius;
				dxfData.point1.X+=dxfData.radius;
				if(width>height)
				{
					dxfData.point.Y+=(float)(width-height)/2;
					dxfData.point1.Y+=(float)(width-height)/2;
				}
				else
				{
					dxfData.point.Y-=(float)(height-width)/2;
					dxfData.point1.Y-=(float)(height-width)/2;
				}
				dxfData.point1.X=(dxfData.point1.X-dxfData.point.X)/2;
				dxfData.point1.Y=(dxfData.point1.Y-dxfData.point.Y)/2;
				if(dxfData.radius<dxfData.point1.Y)
					dxfData.radius=dxfData.point1.Y;
				dxfData.point1.X=dxfData.point1.X/dxfData.radius;
				dxfData.point1.Y=dxfData.point1.Y/dxfData.radius; 
                if (dxfData.point1.X > dxfData.point1.Y)
                {
                    dxfData.point1.X = dxfData.radius;
                    dxfData.radius = (float)dxfData.point1.Y;
                    dxfData.point1.Y = 0;
                }
                else
                {
                    dxfData.point1.Y = dxfData.radius;
                    dxfData.radius = (float)dxfData.point1.X;
                    dxfData.point1.X = 0;
                }
				dxfData.selfType=1;
				// The record angles run clockwise on the screen and are angles of the ellipse
				// itself; DXF wants counterclockwise ellipse parameters (Y is flipped), so both are
				// negated, put in order and turned into parameters: tan t = width/height * tan a.
				double a1=-Math.Max(x3,y3+x3)*0.017453292, a2=-Math.Min(x3,y3+x3)*0.017453292;
				dxfData.startAngle=(float)Math.Atan2(width*Math.Sin(a1),height*Math.Cos(a1));
				// A sweep of 360 degrees or more makes the end parameter one full turn after the
				// start.
				dxfData.endAngle=Math.Abs(y3)>=360 ? dxfData.startAngle+6.283185f : (float)Math.Atan2(width*Math.Sin(a2),height*Math.Cos(a2));
				dxfExporter.AddArc(dxfData);
			}
		}

		private void readDrawCircle(byte[] record, byte offsetInBytes, bool isFilled)
		{
			float x,y,width,height;
			if(LRR)
			{
				x=MetafileConstants.ReadInt16(record,offsetInBytes);
				y=MetafileConstants.ReadInt16(record,offsetInBytes+2);
				width=MetafileConstants.ReadInt16(record,offsetInBytes+4);
				height=MetafileConstants.ReadInt16(record,offsetInBytes+6);
			}
			else
			{
				x=MetafileConstants.ReadSingle(record,offsetInBytes);
				y=MetafileConstants.ReadSingle(record,offsetInBytes+4);
				width=MetafileConstants.ReadSingle(record,offsetInBytes+8);
				height=MetafileConstants.ReadSingle(record,offsetInBytes+12);
			}
			if(penOrWorldTransform)
			{
				x+=originOffset.X;
				y+=originOffset.Y;
			}
			dxfData.Clear();
			dxfData.color=penState.LineStyle;
			dxfData.thickness=lineThickness;
			dxfData.point.X=x;
			dxfData.point.Y=-y+canvasHeight;
			dxfData.point1.X=width+x;
			dxfData.point1.Y=-height-y+canvasHeight;
			dxfData.radius=(dxfData.point1.X-dxfData.point.X)/2;
			dxfData.point.Y-=dxfData.radius;
			dxfData.point1.Y-=dxfData.radius;
			dxfData.point.X+=dxfData.radius;
			dxfData.point1.X+=dxfData.radius;
			textLineType(iBrush);
			if(!isFilled)
				dxfExporter.AddCircle(dxfData);
			else
			{
				dxfData.startAngle=0;
				dxfData.endAngle=360;
				SetHatchStyle(brushState.PatternStyle);
				dxfData.selfType=1;
				dxfExporter.AddHatch(dxfData);
			}
		}

		/// <summary>
		/// Fill records carry the brush at byte 0 and the rectangle from byte 4; with top flag
		/// nibble 8 or 12, the colour is read from byte 0. The centre and axis math matches
		/// readDrawArc. Filled ellipses become a full 0 to 2π hatch of selfType 2, and outlines go
		/// to AddEllipse.
		/// </summary>
		private void readDrawEllipse(byte[] record, byte offsetInBytes, bool isFilled, int recordFlags)
		{			
			float x,y,width,height;
			if(isFilled)
			{
				int i=recordFlags >> 12;
				if ((i==8) || (i==12))
					penState.LineStyle=RecordBase.aas(record,EmfTypeRecords.EmfPlus,0);
			}			
			if(LRR)
			{
				x=MetafileConstants.ReadInt16(record,offsetInBytes);
				y=MetafileConstants.ReadInt16(record,offsetInBytes+2);
				width=MetafileConstants.ReadInt16(record,offsetInBytes+4);
				height=MetafileConstants.ReadInt16(record,offsetInBytes+6);
			}
			else
			{
				x=MetafileConstants.ReadSingle(record,offsetInBytes);
				y=MetafileConstants.ReadSingle(record,offsetInBytes+4);
				width=MetafileConstants.ReadSingle(record,offsetInBytes+8);
				height=MetafileConstants.ReadSingle(record,offsetInBytes+12);
			}
			if(penOrWorldTransform)
			{
				x+=originOffset.X;
				y+=originOffset.Y;
			}
			dxfData.Clear();
			textLineType(iBrush);			
			dxfData.color=penState.LineStyle;
			dxfData.thickness=lineThickness;
			dxfData.point.X=x;
			dxfData.point.Y=-y+canvasHeight;
			dxfData.point1.X=width+x;
			dxfData.point1.Y=-height-y+canvasHeight;
			dxfData.radius=(dxfData.point1.X-dxfData.point.X)/2;
			dxfData.point.Y-=dxfData.radius;
			dxfData.point1.Y-=dxfData.radius;
			dxfData.point.X+=dxfData.radius;
			dxfData.point1.X+=dxfData.radius;
			if(width>height)
			{
				dxfData.point.Y+=(float)(width-height)/2;
				dxfData.point1.Y+=(float)(width-height)/2;
			}
			else
			{
				dxfData.point.Y-=(float)(height-width)/2;
				dxfData.point1.Y-=(float)(height-width)/2;
			}
			dxfData.point1.X=(dxfData.point1.X-dxfData.point.X)/2;
			dxfData.point1.Y=(dxfData.point1.Y-dxfData.point.Y)/2;
			if(dxfData.radius<dxfData.point1.Y)
				dxfData.radius=dxfData.point1.Y;
			dxfData.point1.X=dxfData.point1.X/dxfData.radius;
			dxfData.point1.Y=dxfData.point1.Y/dxfData.radius; 
            if (dxfData.point1.X > dxfData.point1.Y)
            {
                dxfData.point1.X = dxfData.radius;
                dxfData.radius = (float)dxfData.point1.Y;
                dxfData.point1.Y = 0;
            }
            else
            {
                dxfData.point1.Y = dxfData.radius;
                dxfData.radius = (float)dxfData.point1.X;
                dxfData.point1.X = 0;
            }
			if(!isFilled)
				dxfExporter.AddEllipse(dxfData);		
			else 
			{
				dxfData.startAngle=0;
				dxfData.endAngle=6.283185f;
				SetHatchStyle(brushState.PatternStyle);
				dxfData.selfType=2;
				dxfExporter.AddHatch(dxfData);
			}
		}

		/// <summary>
		/// Writes the line type name into dxfData.text for values 0 to 4 and leaves the text
		/// unchanged otherwise. Callers set it after Clear and before the exporter reads dxfData.
		/// </summary>
		private void textLineType(int type)
		{
			int _b=type;
			switch(_b)
			{
				case 0:
					dxfData.text="_SOLID";break;
				case 1:
					dxfData.text="_DASH";break;
				case 2:
					dxfData.text="_DOT";break;
				case 3:
					dxfData.text="_DASHDOT";break;
				case 4:
					dxfData.text="_DASHDOTDOT";break;
				default:break;
			}
		}
		/// <summary>
		/// Maps pattern styles 0 to 5 to DXF styles 2 to 7, so 3 gives 5; -1 and any other value
		/// give 0.
		/// </summary>
		internal void SetHatchStyle(int type)
		{
			int _b=type;
			switch(_b)
			{
				case 0:
					dxfData.style=2;break;
				case 1:
					dxfData.style=3;break;
				case 2:
					dxfData.style=4;break;
				case 3:
					dxfData.style=5;break;
				case 4:
					dxfData.style=6;break;
				case 5:
					dxfData.style=7;break;
				default:
					dxfData.style=0;break;
			}
		}

		/// <summary>
		/// Connects consecutive points with Draw0Pen, reading 16-bit pairs every 4 bytes or float
		/// pairs every 8 bytes, from byte 4 to the end of the record. The previous point starts as
		/// the first point, so the first call gets that point as both ends.
		/// </summary>
		private void readDrawLines(byte[] record)
		{
			byte j=(byte)MetafileConstants.ReadInt32(record,0);
			int size;
			if(LRR)
				size=2;
			else
				size=4;
			float x,y;
			float x2,y2;
			if(LRR)
			{
				x2=MetafileConstants.ReadInt16(record,4);
				y2=MetafileConstants.ReadInt16(record,4+size);
				for (int i=4;i<record.Length;i+=4)
				{
					x=MetafileConstants.ReadInt16(record,i);
					y=MetafileConstants.ReadInt16(record,i+2);
					Draw0Pen(x,y,x2,y2);
					x2=x;
					y2=y;
				}
			}
			else
			{
				x2=MetafileConstants.ReadSingle(record,4);
				y2=MetafileConstants.ReadSingle(record,4+size);
				for (int i=4;i<record.Length;i+=8)
				{
					x=MetafileConstants.ReadSingle(record,i);
					y=MetafileConstants.ReadSingle(record,i+4);
					Draw0Pen(x,y,x2,y2);
					x2=x;
					y2=y;
				}
			}
		}

		/// <summary>
		/// Used for DrawBeziers: the count is at byte 0 and points start at byte 4. Each y is
		/// flipped to canvasHeight - y before the origin offset is added. Unfilled output goes to
		/// AddPolyBezier and filled output to a hatch.
		/// </summary>
		private void readDrawPolyBezier(byte[] record,bool fillType)
		{
			int j=MetafileConstants.ReadInt32(record,0);
			dxfData.Clear();
			dxfData.color=penState.LineStyle;
			textLineType(iBrush);
			dxfData.thickness=lineThickness;
			dxfData.points.Add(new ArrayList());
			dxfData.count=j;
			float x,y;
			if(LRR)
			{
				for (int i=4;i<record.Length;i+=4)
				{
					x=MetafileConstants.ReadInt16(record,i);
					y=-MetafileConstants.ReadInt16(record,i+2)+canvasHeight;
					if(penOrWorldTransform)
					{
						x+=originOffset.X;
						y+=originOffset.Y;
					}
					((ArrayList)dxfData.points[0]).Add(new DXFPoint(x,y,0));
				}
			}
			else
			{
				for (int i=4;i<record.Length;i+=8)
				{
					x=MetafileConstants.ReadSingle(record,i);
					y=-MetafileConstants.ReadSingle(record,i+4)+canvasHeight;
					if(penOrWorldTransform)
					{
						x+=originOffset.X;
						y+=originOffset.Y;
					}
					((ArrayList)dxfData.points[0]).Add(new DXFPoint(x,y,0));
				}
			}
			if(!fillType)
				dxfExporter.AddPolyBezier(dxfData,0);
			else
			{
				SetHatchStyle(brushState.PatternStyle);
				dxfData.selfType=0;
				dxfExporter.AddHatch(dxfData); 
			}
		}
		
		/// <summary>
		/// Used for FillPolygon: with top flag nibble 8, 10 or 12 the colour is read from byte 0,
		/// the count is at byte 4 and points start at byte 8. A false fillType sends the points to
		/// AddPolyLine; otherwise they become a hatch with the brush pattern style.
		/// </summary>
		private void readDrawPolyBezier(byte[] record,bool fillType,int recordFlags)
		{
			int i=recordFlags >> 12;
			if ((i==8) || (i==12) || (i==10))
				penState.LineStyle=RecordBase.aas(record,EmfTypeRecords.EmfPlus,0);
			int j=MetafileConstants.ReadInt32(record,4);
			dxfData.Clear();

			dxfData.color=penState.LineStyle;
			textLineType(iBrush);
			dxfData.thickness=lineThickness;

			{
				dxfData.points.Add(new ArrayList());
				dxfData.count=j;
				float x,y;
				if(LRR)
				{
					for (i=8;i<record.Length;i+=4)
					{
						x=MetafileConstants.ReadInt16(record,i);
						y=-MetafileConstants.ReadInt16(record,i+2)+canvasHeight;
						if(penOrWorldTransform)
						{
							x+=originOffset.X;
							y+=originOffset.Y;
						}
						((ArrayList)dxfData.points[0]).Add(new DXFPoint(x,y,0));
					}
				}
				else
				{
					for (i=8;i<record.Length;i+=8)
					{
						x=MetafileConstants.ReadSingle(record,i);
						y=-MetafileConstants.ReadSingle(record,i+4)+canvasHeight;
						if(penOrWorldTransform)
						{
							x+=originOffset.X;
							y+=originOffset.Y;
						}
						((ArrayList)dxfData.points[0]).Add(new DXFPoint(x,y,0));
					}
				}
				if(!fillType)
					dxfExporter.AddPolyLine(dxfData,0);
				else
				{
					SetHatchStyle(brushState.PatternStyle);
					dxfData.selfType=0;
					dxfExporter.AddHatch(dxfData); 
				}
			}
		}
	}
}
