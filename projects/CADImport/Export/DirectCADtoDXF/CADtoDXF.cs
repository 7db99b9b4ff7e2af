/*
 * Serializes a loaded CADImage as ASCII DXF text: SaveToStream emits the HEADER, CLASSES, TABLES,
 * BLOCKS, ENTITIES and OBJECTS sections in that order into a memory buffer, then copies the buffer
 * to the caller's stream. Every group passes through WriteCode followed by a typed value writer,
 * and many groups appear only when (int)Version clears a threshold. Handles come from nextHandle,
 * which grows whenever an object without its own handle is written; its final value is
 * back-patched into $HANDSEED. Block handles resolve through blockRecords, so the block-record
 * table has to be written before anything that asks GetHandle for a block.
 */
using System;
using System.IO;
using System.Drawing;
using System.Text;

using CADImport.Export.SimpleCADtoDXF;
using CADImport.FaceModule;

namespace CADImport.Export.DirectCADtoDXF
{
	/// <summary>
	/// Summary description for CADtoDXF.
	/// </summary>
	public class CADtoDXF: CADExport
	{
		/// <summary>
		/// Creates the new object of CADtoDXF class
		/// </summary>
		/// <param name="img">An instance of the CADImage class</param>
		public CADtoDXF(CADImage img): base(img)
		{
			// Handles handed out by this writer start one above agz.Converter.MaxHandle, so they
			// cannot coincide with a handle a drawing object already carries; a MaxHandle of 0x1F0
			// makes the first allocated handle 0x1F1.
			nextHandle = agz.Converter.MaxHandle + 1;

			int state = Protection.RegistrationState;
			// The watermark block is built when RegistrationState is below 1, when img.eer is set,
			// or when LicenseTypeText is empty; in every other case watermarkBlock stays null, and
			// both WriteEntities and EnumerateBlocks skip it.
			if ((state < 1 || img.eer)||Protection.LicenseTypeText == string.Empty)
			{
				// The block is not added to the converter; it exists only in this writer and
				// reaches the file through EnumerateBlocks and the inserts made in WriteEntities.
				watermarkBlock = new CADBlock();
				watermarkBlock.Name = "defender";
				watermarkBlock.LineWeight = 0;
				CADMText mText = new CADMText();
				mText.RectWidth = 0.5f;
				mText.LineSpacingFactor = 1;
				mText.LineWeight = 0;
				mText.Height = 0.05;
				mText.Color = Color.LightGray;
				mText.Text = "Trial version CAD .NET - www.contoso.example";
				// Reached only when state is positive but img.eer is set or the license text is
				// empty; a different message and a slightly larger height then replace the
				// defaults.
				if (state > 0)
				{
					mText.Text = "Enterprise license is required";
					mText.Height = 0.06f;
				}
				watermarkBlock.AddEntity(mText);
			}
			// Output defaults to ACR2000 ($ACADVER AC1015). A caller may change Version before
			// SaveToStream, and most writers below compare (int)Version against fixed thresholds
			// to decide which groups to emit.
			Version = DWGVersion.ACR2000;
		}
		internal CADBlock watermarkBlock;
		/// <summary>
		/// Next free handle. WriteHandleOf and WriteBlockRecord take it and advance it,
		/// WriteObjects refers to fixed offsets from it, and WriteEof stores its final value plus
		/// one as $HANDSEED.
		/// </summary>
		private ulong nextHandle;
		/// <summary>
		/// Handle given to the first block record. GetHandle adds a block's index in blockRecords
		/// to it, which works because block records take consecutive handles with no other
		/// allocation in between.
		/// </summary>
		private ulong blockRecordBaseHandle;
		/// <summary>
		/// Tracks whether the layout being written already has the viewport with id 1;
		/// WriteLayoutEntities resets it and adds such a viewport to any paper layout that lacks
		/// one.
		/// </summary>
		private bool hasMainViewport = false;
		/// <summary>
		/// While true, BeginEntity marks every entity with group 67 = 1, so the entity is read as
		/// paper space.
		/// </summary>
		private bool isPaperSpace;
		/// <summary>
		/// Created fresh in SaveToStream; every Write helper uses it, so those helpers may only run
		/// during that call.
		/// </summary>
		private StreamWriter writer;
		private DWGVersion version;
		/// <summary>
		/// Blocks in the order their BLOCK_RECORD entries were written, so a block's index here
		/// matches its offset from blockRecordBaseHandle.
		/// </summary>
		private CADCollection<CADBlock> blockRecords = new CADCollection<CADBlock>();

		internal DWGVersion Version
		{
			get
			{
				return version;
			}
			set
			{
				version = value;
			}
		}

		/// <summary>
		/// Generates text of DXF file and saves it to the stream
		/// </summary>
		/// <param name="wr">A stream where a new DXF file will be saved</param>
		public override void SaveToStream(Stream wr)
		{
			// The file is assembled in memory because WriteEof must seek back into the header to
			// patch $HANDSEED; this works even when wr itself cannot seek.
			MemoryStream ms = new MemoryStream();
			
			// The stream is built with Encoding.Default. Text that might not survive that encoding
			// is escaped to ASCII by EncodeString and GetEncodedText before it is written.
			// Where the default is UTF-8 (Mono on Linux) no byte-order mark is written: DXF readers
			// expect the first group code at the very start of the file.
			writer = new StreamWriter(ms, Encoding.Default.CodePage == 65001 ? new UTF8Encoding(false) : Encoding.Default);

			// WriteHeader returns the stream offset of the $HANDSEED placeholder, or 0 when the
			// version writes none; WriteEof needs that offset once every other handle has been
			// allocated.
			long handseedpos = WriteHeader();
			WriteClasses();
			// Tables precede blocks and entities so that WriteBlockRecordTable fills blockRecords
			// before any block handle is requested.
			WriteTables();
			WriteBlocks();
			WriteEntities();
			WriteObjects();
			WriteEof(handseedpos);
			// Flush moves buffered text into ms; MemoryStream.WriteTo then copies the whole
			// buffer, whatever its current position, which WriteEof left inside the header.
			writer.Flush();
			ms.WriteTo(wr);

			ms.Close();
			ms.Dispose();
		}
		
		/// <summary>
		/// Lays a grid of rotated "Trial version" texts over the rectangle from agz.efi, agz.efk to
		/// agz.efh, agz.efj, adding each text to cADLayout through AddText.
		/// </summary>
		private void AddTrialText(CADLayout cADLayout)
		{
			double abs_height = agz.AbsHeight;
			double abs_width = agz.AbsWidth;

			// Each ratio cancels to about 5 and 3, so a column step is roughly a fifth of AbsWidth
			// and a row step a third of AbsHeight.
			int n = Math.Abs((int)(abs_width / (abs_width / 5)));
			int m = Math.Abs((int)(abs_height / (abs_height / 3)));
			
			double x_shift = (abs_width / n); 
			double y_shift = (abs_height / m);

			// Text height is a tenth of the column step; with AbsWidth 100 and n equal to 5, the
			// step is 20 and the height 2.
			double ht = (abs_width / n) / 10;

			// Rows start at agz.efk and advance by y_shift while below agz.efj; within each row,
			// columns run from agz.efi while below agz.efh.
			double startY = agz.efk;
			while (startY < agz.efj)
			{
				double startX = agz.efi;
				while (startX < agz.efh)
				{
					AddText(startX, startY, 0, ht, 45, @"Trial version", cADLayout);
					startX += x_shift;
				}
				startY += y_shift;
			}
		}
		/// <summary>
		/// Builds one light-grey single-line text with a fresh style using font "txt".
		/// Converter.Loads runs on the entity before it joins Layout.Entities, and
		/// Converter.OnCreate runs after.
		/// </summary>
		private void AddText(double x, double y, double z, double ht, float angle, string text, CADLayout Layout)
		{
			DPoint pt = new DPoint(x, y, z);

			CADText ent = new CADText();
			CADStyle style = new CADStyle();
			style.FontName = "txt";
			ent.Style = style;
			ent.Color = Color.LightGray;
			// The insertion point sits ht below and to the left of the requested point; with ht 2
			// and a request at (10,10) the text starts at (8,8).
			ent.Point = new DPoint(pt.X - ht, pt.Y - ht, pt.Z);
			ent.Height = ht;
			ent.Rotation = angle;
            ent.Text = text;
			ent.LineWeight = 0.10;
			agz.Converter.Loads(ent);
			Layout.Entities.Add(ent);
			agz.Converter.OnCreate(ent);
		}

		/// <summary>
		/// Ends the file and then, when the header reserved a $HANDSEED slot, seeks back to it and
		/// overwrites the placeholder group in place.
		/// </summary>
		private void WriteEof(long handseedpos)
		{
			WriteString(0, "EOF");
			if (handseedpos > 0)
			{
				writer.BaseStream.Seek(handseedpos, SeekOrigin.Begin);
				// A ulong formatted with X16 is always exactly 16 hex digits, the same width as
				// the right-aligned 16-character placeholder, so the overwrite replaces only the
				// reserved bytes and nothing after them shifts.
				string hs = string.Format("{0}", (nextHandle + 1).ToString("X16"));
				WriteString(5, hs);
			}
		}

		/// <summary>
		/// Writes one LAYOUT object: name, flags, tab order, limits and extents from layout.Box,
		/// fixed origin and axis vectors, and the handle of the owning paper-space block record.
		/// </summary>
		private void WriteLayout(CADLayout layout, int tab)
		{
			WriteString(0, "LAYOUT");
			WriteHandleOf(layout, 5, 0);
			WriteSubclass("PlotSettings");
			WriteSubclass("Layout");
			WriteString(1, layout.Name);
			WriteInt(70, layout.layoutFlags);
			// tab is the layout's position plus one, as passed by WriteObjects, so agz.Layouts[0]
			// gets tab 1.
			WriteInt(71, tab);
			DRect extents = layout.Box;
			// Codes 10 and 11 carry the box corners as 2D limits; codes 14 and 15 repeat them in
			// 3D with ZMin and ZMax as the extents.
			Write2DPoint(10, new CAD2DPoint(extents.left, extents.bottom));
			Write2DPoint(11, new CAD2DPoint(extents.right, extents.top));
			WritePoint(12, DPoint.Empty);
			WritePoint(14, new DPoint(extents.left, extents.bottom, extents.ZMin));
			WritePoint(15, new DPoint(extents.right, extents.top, extents.ZMax));
			WriteDouble(146, 0.0);
			WritePoint(13, DPoint.Empty);
			WritePoint(16, new DPoint(1, 0, 0));
			WritePoint(17, new DPoint(0, 1, 0));
			WriteInt(76, 0);
			// GetHandle maps the paper-space block to the handle of its BLOCK_RECORD, so this
			// relies on WriteBlockRecordTable having run earlier in the same save.
			WriteHandle(330, GetHandle(layout.PaperSpaceBlock));
		}
		/// <summary>
		/// Writes the root dictionary and the fixed objects it names, then layouts and image
		/// definitions. With nextHandle at H, the root takes H and its entries point ahead:
		/// ACAD_GROUP H+1, ACAD_MATERIAL H+2, ACAD_WIPEOUT_VARS H+3, ACAD_MLINESTYLE H+4 and
		/// ACAD_LAYOUT H+6, while the MLINESTYLE object itself takes H+5.
		/// </summary>
		private void WriteObjects()
		{
			int cnt = agz.Converter.LayoutsCount;
			BeginSection("OBJECTS");
			WriteString(0, "DICTIONARY");
			WriteHandleOf(null, 5, 0);
			WriteSubclass("Dictionary");
			WriteString(3, "ACAD_GROUP");
			WriteHandle(350, nextHandle);
			WriteString(3, "ACAD_MATERIAL");
			WriteHandle(350, (nextHandle + 1));
			WriteString(3, "ACAD_WIPEOUT_VARS");
			WriteHandle(350, nextHandle + 2);
			WriteString(3, "ACAD_MLINESTYLE");
			WriteHandle(350, nextHandle + 3);
			// The layout dictionary is referenced here, and written further down, only for
			// versions above 5 with more than one layout; both checks must agree so the reference
			// always has a target.
			if ((int)Version > 5 && cnt > 1)
			{
				WriteString(3, "ACAD_LAYOUT");
				WriteHandle(350, nextHandle + 5);
			}
			// These objects must stay in this order, each allocating exactly one handle, because
			// the root entries above and the STANDARD entry below were computed from that
			// sequence.
			WriteString(0, "DICTIONARY");
			WriteHandleOf(null, 5, 0);
			WriteSubclass("Dictionary");
			WriteString(0, "DICTIONARY");
			WriteHandleOf(null, 5, 0);
			WriteSubclass("Dictionary");
            WriteString(0, "WIPEOUTVARIABLES");
			WriteHandleOf(null, 5, 0);
			WriteSubclass("WipeoutVariables");
			// Group 70 is 1 when the converter does not hide wipeouts and 0 when it does.
			WriteInt(70, Convert.ToInt32(!agz.Converter.IsHideWipeouts));
			WriteString(0, "DICTIONARY");
			WriteHandleOf(null, 5, 0);
			WriteSubclass("Dictionary");
			WriteString(3, "STANDARD");
			// At this point nextHandle is the handle the MLINESTYLE written next will take.
			WriteHandle(350, nextHandle);
			WriteString(0, "MLINESTYLE");
			WriteHandleOf(null, 5, 0);
			WriteSubclass("MlineStyle");
			WriteString(2, "STANDARD");
			WriteInt(70, 0);
			WriteString(3, "");
			WriteInt(62, 256);
			WriteDouble(51, 90);
			WriteDouble(52, 90);
			WriteInt(71, 2);
			WriteDouble(49, 0.5);
			WriteInt(62, 256);
			WriteString(6, CADConst.ByLayerLineTypeName);
			WriteDouble(49, -0.5);
			WriteInt(62, 256);
			WriteString(6, CADConst.ByLayerLineTypeName);

			if ((int)Version > 5 && cnt > 1)
			{
				WriteString(0, "DICTIONARY");
				WriteHandleOf(null, 5, 0);
				WriteSubclass("Dictionary");
				// Each entry pairs a layout's name with its own Handle; WriteLayout then emits the
				// layouts in the same order, so every entry points at a LAYOUT written right
				// after.
				for (int i = 0; i < cnt; i++)
				{
					WriteString(3, agz.Layouts[i].Name);
					WriteHandle(350, agz.Layouts[i].Handle);
				}
				for (int i = 0; i < cnt; i++)
				{
					WriteLayout(agz.Layouts[i], (i + 1));
				}
			}
			// Each image definition becomes an IMAGEDEF object; WriteWipeout links image entities
			// to them through ImageDef.Handle.
			for (int i = 0; i < agz.Converter.ImageDefs.Count; i++)
				WriteImageDef(i);
			EndSection();
		}
		/// <summary>
		/// Writes model entities, then the optional watermark inserts, then the paper layout chosen
		/// by GetPaperLayout. Only that one paper layout has its entities here; other layouts reach
		/// the file as paper-space blocks through EnumerateBlocks.
		/// </summary>
		private void WriteEntities()
		{
			BeginSection(@"ENTITIES");

			WriteLayoutEntities(agz.Layouts[0]);
			if (watermarkBlock != null)
			{
				// The watermark is placed as a 3 by 3 grid over the first layout's box, each
				// insert scaled to one cell. For a box 300 wide and 150 tall, cells are 100 by 50,
				// dx is 50 and dy 12.5, so X runs left+50, +150, +250 and Y runs top-12.5, -62.5,
				// -112.5.
				DRect l = agz.Layouts[0].Box;
				int cnt = 3; 
				double dx = ((l.right - l.left) / cnt) / 2;
				double dy = ((l.top - l.bottom) / cnt) / 4;

				DPoint ucs = new DPoint((l.right - l.left) / cnt, (l.top - l.bottom) / cnt, (l.ZMax - l.ZMin) / cnt);

				for (int i = 0; i < cnt; i++)
				{
					for (int j = 0; j < cnt; j++)
					{
						CADInsert ins = new CADInsert();
						// An angle of 315 degrees tilts each watermark to run from upper left to
						// lower right; Z sits halfway between ZMin and ZMax.
						ins.Angle = 315;
						ins.Block = watermarkBlock;
						ins.Scale = new DPoint(ucs.X, ucs.Y, 1);
						ins.Point = new DPoint(l.left + i * ucs.X + dx, l.top - j * ucs.Y - dy, ((l.ZMin + l.ZMax) / 2));
						// The inserts are written right after the first layout's entities, so they
						// carry the isPaperSpace value that layout left behind.
						WriteEntity(ins);
						ins = null;
					}
				}
			}
			// GetPaperLayout may return null, in which case WriteLayoutEntities writes nothing.
			WriteLayoutEntities(GetPaperLayout());
			// Cleared so that no later BeginEntity call inherits the paper-space flag.
			isPaperSpace = false;
			EndSection();
		}
		/// <summary>
		/// Writes every entity of one layout with isPaperSpace set from IsModel; a paper layout
		/// whose entities include no viewport with id 1 gets one synthesized from its box.
		/// </summary>
		private void WriteLayoutEntities(CADLayout cADLayout)
		{
			// Reset before the null check, so a null layout also leaves the flag false.
			hasMainViewport = false;
			if (cADLayout == null)
				return;
			isPaperSpace = !cADLayout.IsModel;
			for(int ent = 0; ent < cADLayout.Count; ent++)
				WriteEntity(cADLayout.Entities[ent]);

			if (!cADLayout.IsModel && !hasMainViewport)
			{
				CADViewPort ent = new CADViewPort();
				DRect box = cADLayout.Box;
				// The synthesized viewport covers the whole layout box: center at the box
				// midpoint, width and height equal to the box, and model-space center and height
				// copied from paper space.
				ent.PSpaceCenter = new DPoint(0.5 * (box.right + box.left),
					0.5 * (box.top + box.bottom), 0);
				ent.PSpaceWidth = (box.right - box.left);
				ent.PSpaceHeight = (box.top - box.bottom);
				ent.statusValue = 1;
				// Id 1 marks it as the layout's main viewport, the id WriteViewport checks when
				// setting hasMainViewport.
				ent.idValue = 1;
				ent.MSpaceCenter = ent.PSpaceCenter;
				ent.ViewDirection = new DPoint(0, 0, 1);
				ent.ViewTarget = DPoint.Empty;
				ent.Flags = 32768 + 32;
				ent.FrontClipPlane = 0;
				ent.BackClipPlane = 0;
				ent.MSpaceHeight = ent.PSpaceHeight;
				ent.ViewTwistAngle = 0;
				WriteEntity(ent);
			}
		}
		/// <summary>
		/// Writes one CLASS entry. classDxfName gets an AcDb prefix, so "RasterImage" becomes
		/// AcDbRasterImage at code 2, and the class version is written only for ACR2004 and later.
		/// </summary>
		private void WriteClass(string className, string classDxfName, string cppClassName, int flag, bool allowProxy, int version)
		{
			WriteString(0, "CLASS");
			WriteString(1, className);
			WriteString(2, "AcDb" + classDxfName);
			WriteString(3, cppClassName);
			WriteInt(90, flag);
			if (Version >= DWGVersion.ACR2004)
				WriteInt(90, version);
			WriteInt(280, 0);
			// allowProxy becomes 1 or 0 in group 281.
			WriteInt(281, Convert.ToByte(allowProxy));
		}
		/// <summary>
		/// Declares the custom classes used by entities and objects later in the file: images,
		/// image definitions, wipeouts, wipeout variables and multi-polygons.
		/// </summary>
		private void WriteClasses()
		{
			BeginSection(@"CLASSES");
			WriteClass(@"IMAGE",@"RasterImage",@"ISM",0x87F,true,1);
			WriteClass(@"IMAGEDEF",@"RasterImageDef",@"ISM",0,false,1);
			WriteClass(@"WIPEOUT",@"Wipeout",@"""WipeOut""",0x87F,true,1);
			WriteClass(@"WIPEOUTVARIABLES",@"WipeoutVariables",@"""Wipeout""",0,false,1);
			WriteClass(@"MPOLYGON",@"MPolygon",@"""AcMPolygonObj15""",0xBFF,true,1);
			EndSection();
		}
		/// <summary>
		/// Model space and paper space get empty BLOCK definitions first; every other block then
		/// goes through the same enumeration used for block records, so BLOCKS and BLOCK_RECORD
		/// list the same blocks in the same order with the same names.
		/// </summary>
		private void WriteBlocks()
		{
			BeginSection(@"BLOCKS");
			// A null block makes WriteBlock emit an empty definition with base point 0,0.
			WriteBlock(null, CADConst.ModelSpaceBlockName);
			WriteBlock(null, CADConst.PaperSpaceBlockName);
			EnumerateBlocks(new BlockVisitor(WriteBlock));
			EndSection();
		}
		/// <summary>
		/// Tables are written in a fixed order. BLOCK_RECORD comes before DIMSTYLE, whose arrow
		/// references call GetHandle for blocks; both tables appear only for versions from 5 on.
		/// </summary>
		private void WriteTables()
		{
			BeginSection(@"TABLES");
			WriteAppIdTable();
			if ((int)Version >= 5)
				WriteBlockRecordTable();
			WriteStyleTable();
			WriteLineTypeTable();
			WriteLayerTable();
			WriteViewportTable();
			WriteFirstEmptyTable();
			WriteSecondEmptyTable();
			if ((int)Version >= 5)
				WriteDimStyleTable();
			EndSection();
		}
		/// <summary>
		/// Versions from 5 on use the "*" prefix for the model space name and earlier ones "$";
		/// EnumerateBlocks filters both spellings.
		/// </summary>
		private string GetModelSpaceName()
		{
			if ((int)Version >= 5)
				return @"*MODEL_SPACE";
			else
				return @"$MODEL_SPACE";
		}
		/// <summary>
		/// Same prefix rule as GetModelSpaceName, applied to the paper space name.
		/// </summary>
		private string GetPaperSpaceName()
		{
			if ((int)Version >= 5)
				return @"*PAPER_SPACE";
			else
				return @"$PAPER_SPACE";
		}
		/// <summary>
		/// The UCS table is written with no entries.
		/// </summary>
		private void WriteFirstEmptyTable()
		{
			BeginTable(null, CADConst.UcsTableName);
			EndTable();
		}
		private void WriteViewportTable()
		{
			BeginTable(null, CADConst.VPortTableName);
			WriteActiveViewport(null);
			EndTable();
		}
		/// <summary>
		/// The VIEW table is written with no entries.
		/// </summary>
		private void WriteSecondEmptyTable()
		{
			BeginTable(null, CADConst.ViewTableName);
			EndTable();
		}
		/// <summary>
		/// Writes the single *ACTIVE VPORT entry, sized from the first layout's box after
		/// TransRectCorners applies agz.GetLayoutMatrix. vp only supplies the entry's handle; the
		/// call in WriteViewportTable passes null, so a new handle is allocated.
		/// </summary>
		private void WriteActiveViewport(CADVPort vp)
		{
			CADViewPort mViewPort;
			DRect bounds;
			mViewPort = new CADViewPort();
			bounds = agz.Layouts[0].Box;
			bounds.TransRectCorners(agz.GetLayoutMatrix());
			mViewPort.PSpaceCenter = new DPoint(0.5 * (bounds.right + bounds.left), 0.5 * (bounds.top + bounds.bottom), 0);
			mViewPort.PSpaceWidth = (bounds.right - bounds.left);
			mViewPort.PSpaceHeight = (bounds.top - bounds.bottom);
			mViewPort.MSpaceCenter = mViewPort.PSpaceCenter;
			mViewPort.ViewDirection = new DPoint(0, 0, 1);
			mViewPort.ViewTarget = DPoint.Empty;
			mViewPort.FrontClipPlane = 0;
			mViewPort.BackClipPlane = 0;
			mViewPort.MSpaceHeight = mViewPort.PSpaceHeight;

			// When the converter reports a crossover matrix, its VPort direction and Angle are
			// used; otherwise the view looks down -Z with a 180 degree twist.
			if(agz.Converter.IsCrossoverMatrix)
			{
				mViewPort.ViewDirection = agz.Converter.VPort;
				mViewPort.ViewTwistAngle = agz.Converter.Angle;
			}
			else
			{
				mViewPort.ViewDirection = new DPoint(0, 0, -1);
				mViewPort.ViewTwistAngle = 180;

			}

			BeginTableEntry(vp, CADConst.VPortTableName, @"Viewport", @"*ACTIVE", 5, 0);
			Write2DPoint(10, CAD2DPoint.Empty);
			Write2DPoint(11, new CAD2DPoint(1.0, 1.0));

			// Versions up to 3 take a 2D view center; later ones write it as a 3D point through
			// WritePoint.
			if ((int)Version <= 3)
			{
				Write2DPoint(12, mViewPort.MSpaceCenter);
			}
			else
			{
				WritePoint(12, mViewPort.MSpaceCenter);
			}

			Write2DPoint(13, CAD2DPoint.Empty);
			Write2DPoint(14, new CAD2DPoint(1.0, 1.0));
			Write2DPoint(15, new CAD2DPoint(1.0, 1.0));
			WritePoint(16, agz.Converter.VPort);
			WritePoint(17, mViewPort.ViewTarget);
			WriteDouble(40, mViewPort.PSpaceHeight);
			// The height is divided by itself, so the aspect ratio written is 1 for any nonzero
			// height.
			WriteDouble(41, mViewPort.PSpaceHeight / mViewPort.PSpaceHeight);
			WriteDouble(42, 50.0);
			WriteDouble(43, mViewPort.FrontClipPlane);
			WriteDouble(44, mViewPort.BackClipPlane);
			WriteDouble(50, 0.0);
			WriteDouble(51, agz.Converter.Angle);
			WriteInt(71, 0);
			WriteInt(72, 100);
			WriteInt(73, 1);
			WriteInt(74, 1);
			WriteInt(75, 0);
			WriteInt(76, 0);
			WriteInt(77, 0);
			WriteInt(78, 0);
		}
		/// <summary>
		/// Writes a DPoint's X and Y as a 2D pair, Y at code n + 10, dropping Z; code 10 gives
		/// groups 10 and 20.
		/// </summary>
		private void Write2DPoint(int n, DPoint aPt)
		{
			WriteDouble(n, aPt.X);
			WriteDouble(n + 10, aPt.Y);
		}
		/// <summary>
		/// Writes one STYLE entry. Names pass through EncodeString, and a style with flag bit 0x1
		/// set is written with an empty name.
		/// </summary>
		private void WriteStyle(CADStyle label)
		{
			string nm = EncodeString(label.Name);
			if ((label.Flags & 0x1) != 0)
				nm = string.Empty;

			BeginTableEntry(label, CADConst.StyleTableName, @"TextStyle", nm, 5, label.Flags);
			WriteDouble(40, label.FixedHeight);
			WriteDouble(41, label.WidthFactor);
			WriteDouble(50, label.ObliqueAngle);
			WriteInt(71, (int)label.TextGenFlags);
			WriteDouble(42, label.LastHeightUsed);
			WriteString(3, EncodeString(label.PrimaryFont));
			WriteString(4, EncodeString(label.BigFont));
			// TrueType styles also get ACAD extended data holding the font name, but only for
			// versions from 5 on, a non-empty FontName, and a primary font containing ".TTF" in
			// any letter case.
			if ((int)Version >= 5 && label.FontName != "" && label.PrimaryFont.ToUpper().IndexOf(".TTF") > -1)
			{
				WriteString(1001, AcadAppName);
				WriteString(1000, EncodeString(label.FontName));
				WriteInt(1071, 0);
			}
		}
		/// <summary>
		/// Writes the STYLE table from the converter's style section: a fallback standard style
		/// first when the section is missing or lacks that name, then every converter style.
		/// </summary>
		private void WriteStyleTable()
		{
			BeginTable(agz.Converter.GetSection(ConvSection.Styles), CADConst.StyleTableName);
			// A default style named CADConst.StandardStyleName is added when the drawing's style table lacks it.
			if (agz.Converter.GetSection(ConvSection.Styles) == null ||
				((CADTable)agz.Converter.GetSection(ConvSection.Styles)).EntityIndex[CADConst.StandardStyleName] == null)
			{
				BeginTableEntry(null, CADConst.StyleTableName, @"TextStyle", CADConst.StandardStyleName, 5, 0);
				WriteDouble(40, 0.0);
				WriteDouble(41, 1.0);
				WriteDouble(50, 0.0);
				WriteInt(71, 0);
				WriteDouble(42, 10.0);
				// The fallback uses FontsParameters.sDefaultSHXFont as primary font and no big
				// font.
				WriteString(3, FontsParameters.sDefaultSHXFont);
				WriteString(4, "");
			}
			for (int i = 0, cnt = agz.Converter.GetCounts(ConvSection.Styles); i < cnt; i++)
				WriteStyle((CADStyle)agz.Converter.Styles[i]);
			EndTable();
		}
		/// <summary>
		/// Writes every linetype of the drawing, noting along the way whether the continuous and
		/// by-layer names were seen so the missing ones can be appended afterwards.
		/// </summary>
		private void WriteLineTypeTable()
		{
			BeginTable(agz.Converter.GetSection(ConvSection.LTypes), CADConst.LineTypeTableName);
			bool isContinClass = false;
			bool isByBlockClass = false;
			for (int i = 0, cnt = agz.Converter.GetCounts(ConvSection.LTypes); i < cnt; i++)
				WriteLineTypeEntry((CADLineType)agz.Converter.LTypes[i], ref isContinClass, ref isByBlockClass);
			// One blank CADLineType serves both fallbacks; only its Name changes between the two
			// writes.
			CADLineType lt = new CADLineType();
			// The two linetypes named by CADConst.ContinuousLineTypeName and CADConst.ByLayerLineTypeName are always present in the
			// table. They are added here if the drawing did not define them.
			if (!isContinClass)
			{
				lt.Name  = CADConst.ContinuousLineTypeName; 
				WriteLineTypeEntry(lt, ref isContinClass, ref isByBlockClass);
			}
			if (!isByBlockClass)
			{
				lt.Name = CADConst.ByLayerLineTypeName;
				WriteLineTypeEntry(lt, ref isContinClass, ref isByBlockClass);
			}
			EndTable();
		}
		/// <summary>
		/// Writes one LTYPE entry and updates the two seen-flags by case-insensitive name match.
		/// The description string and total length are derived from the dash list before each
		/// element is written.
		/// </summary>
		private void WriteLineTypeEntry(CADLineType ltype, ref bool isContinClass, ref bool isByBlockClass)
		{
			BeginTableEntry(ltype, CADConst.LineTypeTableName, @"Linetype", EncodeString(ltype.Name), 5, (int)ltype.Flags);

			if (!isContinClass)
				isContinClass = ltype.Name.ToUpper() == CADConst.ContinuousLineTypeName.ToUpper();
			if (!isByBlockClass)
				isByBlockClass = ltype.Name.ToUpper() == CADConst.ByLayerLineTypeName.ToUpper();
			int cnt = ltype.Lines.Elements.Count;
			double totLength = 0;
			LTypeElementStruct seg;
			StringBuilder sb = new StringBuilder(cnt);
			for (int i = 0; i < cnt; i++)
			{
				seg = (LTypeElementStruct)ltype.Lines.Elements[i];
				double dash = seg.Dash;

				// Dashes are summed by absolute value; positive values draw, zero is a dot and
				// negative is a gap. For dashes 0.5, -0.25, 0, -0.25 the description is "_ . " and
				// the pattern length 1.0.
				totLength += Math.Abs(dash);
				if (dash > 0)
				{ //draw element
					sb.Append('_');
				}
				else
				{
					if (dash == 0)
					{ // dot 
						sb.Append('.');
					}
					else
					{ // space
						sb.Append(' ');
					}
				}
			}
			WriteString(3, sb.ToString());
			WriteInt(72, 65);//alignment code 'A'
			WriteInt(73, cnt);
			WriteDouble(40, totLength);

			for (int i = 0; i < cnt; i++)
			{
				seg = (LTypeElementStruct)ltype.Lines.Elements[i];
				WriteDouble(49, Convert.ToDouble( seg.Dash));
				// Versions above 3 also write each element's complex type. Complex elements add
				// the first text character code (0 when the text is empty), the style handle or 0,
				// scale, rotation and offsets; elements with bit 2 of the type also write the text
				// itself.
				if ((int)Version > 3)
				{
					WriteInt(74, (int)seg.ComplexType);
					if (seg.ComplexType > 0)
					{
						if (seg.Text != string.Empty)
							WriteInt(75, (int)seg.Text[0]);
						else WriteInt(75, 0);
						ulong id = GetHandle(seg.Style);
						if (id > 0)
						{
							WriteHandle(340, id);
						}
						else
						{
							WriteHandle(340, (ulong)0);
						}
						WriteDouble(46, seg.Scale);
						WriteDouble(50, seg.Rotation);
						WriteDouble(44, seg.XOffset);
						WriteDouble(45, seg.YOffset);
						if ((seg.ComplexType & 2) != 0)
							WriteString(9, seg.Text);
					}
				}
			}
		}
		/// <summary>
		/// Writes the LAYER table, adding layer "0" first when the drawing's layer section has no
		/// entry by that name, then every converter layer.
		/// </summary>
		private void WriteLayerTable()
		{
			BeginTable(agz.Converter.GetSection(ConvSection.Layers), CADConst.LayerTableName);
			if (((CADTable)agz.Converter.GetSection(ConvSection.Layers)).EntityIndex[@"0"] == null)
			{
				BeginTableEntry(null, CADConst.LayerTableName, @"Layer", @"0", 5, 0);
				// The default layer "0" uses color 7 and the Continuous linetype; versions above 5
				// add line weight -3 and a zero plot-style handle.
				WriteInt(62, 7);
				WriteString(6, @"Continuous");
				if ((int)Version > 5)
				{
					WriteInt(370, -3);
					WriteInt(390, 0);
				}
			}
			for (int i = 0, cnt = agz.Converter.GetCounts(ConvSection.Layers); i < cnt; i++)
				WriteLayer((CADLayer)agz.Converter.Layers[i]);
			EndTable();
		}
		/// <summary>
		/// Writes one LAYER entry and always returns true. A hidden layer is written with its color
		/// negated, and a by-layer color is written as 7.
		/// </summary>
		private bool WriteLayer(CADLayer layer)
		{
			// The mask clears bits 0x10, 0x20 and 0x40 of the flags; flags 0x35 are written as
			// 0x05.
			BeginTableEntry(layer, CADConst.LayerTableName, @"Layer", NormalizeLayerName(layer.Name), 5, (layer.Flags & (~0x70)));
			if (layer.Color == CADConst.clByLayer)
			{
				if (layer.Visible)
					WriteInt(62, 7);
				else
					WriteInt(62, -7);
			}
			else
			{
				// ColorToDXF gives the index; an index of 3 is written as -3 when the layer is
				// invisible.
				if (layer.Visible)
					WriteInt(62, SimpleCADtoDXF.DXFExport.ColorToDXF(layer.Color));
				else
					WriteInt(62, -SimpleCADtoDXF.DXFExport.ColorToDXF(layer.Color));
			}
			WriteLineType(layer.lineType);
			if ((int)Version > 5)
			{
				// Versions above 5 write a plot flag from IsPlotting, except that a layer named
				// DEFPOINTS in any case is written as not plotting.
				if (layer.Name.ToUpper() != @"DEFPOINTS")
					WriteInt(290, Convert.ToInt32(layer.IsPlotting));
				else
					WriteInt(290, 0);

				WriteLineWeight(layer.LineWeight);
				WriteString(390, "0");
			}
			return true;
		}
		/// <summary>
		/// A null line type writes nothing.
		/// </summary>
		private void WriteLineType(CADLineType ltype)
		{
			if (ltype != null)
				WriteString(6, EncodeString(ltype.Name));
		}

		/// <summary>
		/// Zero weights and versions below 6 write nothing; other values go through
		/// NormalizeLineWeight.
		/// </summary>
		private void WriteLineWeight(double lineweight)
		{
			if (lineweight != 0 && (int)Version >= 6)
				WriteDouble(370, NormalizeLineWeight(lineweight));
		}
        /// <summary>
        /// Converts a weight to hundredths and snaps it down to an entry of
        /// CADConst.DXFLineWeights. Zero or negative values come back unchanged, and anything at or
        /// above 2.11 becomes 211.
        /// </summary>
        private double NormalizeLineWeight(double dOut)
        {
            double lw = dOut;

            if (lw <= 0)
                return lw;
            // The loop stops at the first table entry larger than lw and keeps the one before it:
            // if the table held 30 followed by 35, a weight of 0.33 would become 33 and then 30.
            // When no entry is larger, lw keeps its floored value.
            lw = Math.Floor(dOut * 100);
            if (lw >= 211)
                lw = 211;
            else
            {
                int length = CADConst.DXFLineWeights.Length;
                for (int i = 1; i < length; i++)
                    if (lw < CADConst.DXFLineWeights[i])
                    {
                        lw = CADConst.DXFLineWeights[i - 1];
                        break;
                    }
            }
            return lw;
        }
		/// <summary>
		/// Returns its argument as is.
		/// </summary>
		private string ConvertLineTypeName(string linetypeName)
		{
			string name = linetypeName;
			return name;
		}
		/// <summary>
		/// The color group is omitted when the color equals CADConst.clByLayer.
		/// </summary>
		private void WriteColor(System.Drawing.Color clr)
		{
			if (clr != CADConst.clByLayer)
				WriteInt(62, ColorToDxf(clr));
		}

		/// <summary>
		/// Writes an extended-data pair, id at 1070 and handle at 1005, only when ent resolves to a
		/// nonzero handle; a null ent writes nothing.
		/// </summary>
		private void WriteXDataHandle(int id, CADEntity ent)
		{
			ulong extId = GetHandle(ent);
			if (extId > 0)
			{
				WriteInt(1070, id);
				WriteHandle(1005, extId);
			}
		}
		/// <summary>
		/// Writes one DIMSTYLE entry with its handle at code 105 instead of 5, and always returns
		/// true. Arrow types index CADConst.ArrowBlockNames, and the named blocks are written as
		/// block-record handles through WriteXDataHandle.
		/// </summary>
		private bool WriteDimStyle(CADDimensionStyle dim)
		{
			BeginTableEntry(dim, DimStyleTableName, @"DimStyle", dim.Name, 105, 0);
			WriteDouble(41, dim.ArrowSize);
			WriteDouble(42, dim.ExtLineOffset);
			WriteDouble(44, dim.ExtLineExt);

			WriteInt(73, Convert.ToInt32(dim.DIMTIH));
			WriteInt(74, Convert.ToInt32(dim.DIMTOH));
			WriteInt(77, Convert.ToInt32(dim.TextPosVert));
			WriteDouble(140, dim.TextHeight);
			WriteDouble(141, dim.SizeCenterMark);
			WriteDouble(144, dim.DIMLFAC);
			WriteDouble(147, dim.TextOffset);
			WriteInt(174, dim.DIMTIX);
			WriteInt(271, dim.DIMDEC);
			// A missing text style is written as 0 instead of a handle.
			if (dim.TextStyle == null)
				WriteInt(340, 0);
			else
				WriteHandle(340, dim.TextStyle.HandleValue);

			WriteXDataHandle(343, agz.Converter.BlockByName(CADConst.ArrowBlockNames[(int)dim.ArrowType1]));
			WriteXDataHandle(344, agz.Converter.BlockByName(CADConst.ArrowBlockNames[(int)dim.ArrowType2]));
			return true;
		}
		/// <summary>
		/// Versions from 6 on add a table-level subclass and counts before the entries; a fallback
		/// standard dimension style is written when the section is missing or lacks that name.
		/// </summary>
		private void WriteDimStyleTable()
		{
			BeginTable(agz.Converter.GetSection(ConvSection.DimStyles), DimStyleTableName);
			if ((int)Version >= 6)
			{
				WriteInt(70, 1);
				WriteSubclass(@"DimStyleTable");
				WriteInt(71, 0);
			}
			// This adds the default dimension style when the table is missing or lacks
			// CADConst.StandardStyleName.
			if (agz.Converter.GetSection(ConvSection.DimStyles) == null || ((CADTable)agz.Converter.GetSection(ConvSection.DimStyles)).EntityIndex[CADConst.StandardStyleName] == null)
			{
				BeginTableEntry(null, DimStyleTableName, @"DimStyle", CADConst.StandardStyleName, 105, 0);
				WriteString(340, "0");
			}
			// Entries come straight from the section's Entities, so a null section writes only the
			// fallback.
			if (agz.Converter.GetSection(ConvSection.DimStyles) != null)
			{
				int num = agz.Converter.GetSection(ConvSection.DimStyles).Count;
				for (int j = 0; j < num; j++)
					WriteDimStyle((CADDimensionStyle)agz.Converter.GetSection(ConvSection.DimStyles).Entities[j]);
			}
			EndTable();
		}

		/// <summary>
		/// Writes BLOCK_RECORD entries in the same order WriteBlocks uses, fixing
		/// blockRecordBaseHandle first so each record's handle equals the base plus its index in
		/// blockRecords.
		/// </summary>
		private void WriteBlockRecordTable()
		{
			BeginTable(null, BlockRecordName);
			// Set after BeginTable has taken its own handle, so the first record gets exactly this
			// value.
			blockRecordBaseHandle = nextHandle;
			// The model space record is paired with the first layout's PaperSpaceBlock, and the
			// paper space record with the paper layout's block, or null when there is no paper
			// layout.
			WriteBlockRecord(agz.Layouts[0].PaperSpaceBlock, CADConst.ModelSpaceBlockName);
			CADLayout extLayout = GetPaperLayout();
			CADBlock pspace;
			if (extLayout == null)
				pspace = null;
			else
				pspace = extLayout.PaperSpaceBlock;
			WriteBlockRecord(pspace, CADConst.PaperSpaceBlockName);
			EnumerateBlocks(new BlockVisitor(WriteBlockRecord));
			EndTable();
		}

		/// <summary>
		/// Registers only the ACAD application, the name every extended-data block in this writer
		/// uses under code 1001.
		/// </summary>
		private void WriteAppIdTable()
		{
			BeginTable(null, AppIdName);
			BeginTableEntry(null, AppIdName, @"RegApp", AcadAppName, 5, 0);
			EndTable();
		}


		/// <summary>
		/// Opens a table; tab supplies its handle when it has one, otherwise a new handle is
		/// allocated, and either happens only for versions from 5 on.
		/// </summary>
		private void BeginTable(CADGroup tab, string tabType)
		{
			WriteString(0, "TABLE");
			WriteString(2, tabType);
			WriteHandleOf(tab, 5, 0);
			WriteSubclass(@"SymbolTable");
		}
		private void EndTable()
		{
			WriteString(0, @"ENDTAB");
		}
		private void BeginSection(string sectionType)
		{
			WriteString(0, @"SECTION");
			WriteString(2, sectionType);
		}
		private void EndSection()
		{
			WriteString(0, @"ENDSEC");
		}
		/// <summary>
		/// Maps Version to the $ACADVER string; ACR13 and ACR14 share AC1014, and versions not
		/// listed produce an empty string.
		/// </summary>
		private string GetAcadVersion()
		{
			switch (Version)
			{
				case DWGVersion.ACR9:
				case DWGVersion.ACR10:
				case DWGVersion.ACR11:
				case DWGVersion.ACR12:
					return @"AC1009";
				case DWGVersion.ACR13:
				case DWGVersion.ACR14:
					return @"AC1014";
				case DWGVersion.ACR2000:
					return @"AC1015";
				case DWGVersion.ACR2004:
					return @"AC1018";
				case DWGVersion.ACR2007:
					return @"AC1021";
				default:
					return "";
			}
		}
		/// <summary>
		/// Writes the HEADER section from converter header variables and returns the offset where
		/// the $HANDSEED value will be patched, or 0 when the version writes no handle seed.
		/// </summary>
		private long WriteHeader()
		{
			DRect bounds;
			long handseedpos = 0;

			WriteString(999, @"Created by Contoso Ltd. www.contoso.example");
			WriteString(999, DxfVersionString);
			BeginSection(@"HEADER");
			WriteString(9, "$ACADVER");
			WriteString(1, GetAcadVersion());

			WriteString(9, "$CECOLOR");
			WriteInt(62, ColorToDxf(agz.Converter.HeaderVars.color));

			WriteString(9, "$CLAYER");
			WriteString(8, agz.Converter.HeaderVars.layer);

			WriteString(9, "$CELTYPE");
			WriteString(6, agz.Converter.HeaderVars.ELType);

			WriteString(9, "$CELTSCALE");
			WriteDouble(40, agz.Converter.HeaderVars.ELTScale);

			WriteString(9, "$CELWEIGHT");
			// The current line weight is snapped like entity weights and truncated to an integer.
			WriteInt(370, (int)Math.Floor(NormalizeLineWeight(agz.Converter.HeaderVars.ELWeight)));

			WriteString(9, @"$DIMSTYLE");
			WriteString(2, agz.Converter.HeadStruct.DimStyle);

			WriteString(9, @"$DIMALT");
			WriteInt(70, Convert.ToInt32(agz.Converter.HeaderVars.DimStyleVars.Alt));
			WriteString(9, @"$DIMALTF");
			WriteDouble(40, agz.Converter.HeaderVars.DimStyleVars.AltF);
			WriteString(9, @"$DIMAPOST");
			WriteString(1, agz.Converter.HeaderVars.DimStyleVars.APost);
			WriteString(9, @"$DIMASZ");
			WriteDouble(40, agz.Converter.HeaderVars.DimStyleVars.Asz);

			WriteString(9, @"$DIMCLRD");
			WriteInt(70, ColorToDxf(agz.Converter.HeaderVars.DimStyleVars.ClrD));

			WriteString(9, @"$DIMCLRE");
			WriteInt(70, ColorToDxf(agz.Converter.HeaderVars.DimStyleVars.ClrE));

			WriteString(9, @"$DIMCLRT");
			WriteInt(70, ColorToDxf(agz.Converter.HeaderVars.DimStyleVars.ClrT));

			WriteString(9, @"$DIMEXE");
			WriteDouble(40, agz.Converter.HeaderVars.DimStyleVars.Exe);

			WriteString(9, @"$DIMEXO");
			WriteDouble(40, agz.Converter.HeaderVars.DimStyleVars.Exo);

			WriteString(9, @"$DIMGAP");
			WriteDouble(40, agz.Converter.HeaderVars.DimStyleVars.Gap);

			WriteString(9, @"$DIMLFAC");
			WriteDouble(40, agz.Converter.HeaderVars.DimStyleVars.LFac);

			WriteString(9, @"$DIMDEC");
			WriteInt(70, agz.Converter.HeaderVars.DimStyleVars.Dec);

			WriteString(9, @"$DIMTAD");
			WriteInt(70, agz.Converter.HeaderVars.DimStyleVars.Tad);

			WriteString(9, @"$DIMTIH");
			WriteInt(70, Convert.ToInt32(agz.Converter.HeaderVars.DimStyleVars.Tih));

			WriteString(9, @"$DIMTIX");
			WriteInt(70,agz.Converter.HeaderVars.DimStyleVars.Tix);

			WriteString(9, @"$DIMTOH");
			WriteInt(70, Convert.ToInt32(agz.Converter.HeaderVars.DimStyleVars.Toh));

			WriteString(9, @"$DIMPOST");
			WriteString(1, agz.Converter.HeaderVars.DimStyleVars.Post);

			WriteString(9, @"$DIMBLK");
			// Arrow marks beyond the built-in table fall back to the first arrow name for DIMBLK
			// and to an empty string for the other arrow variables.
			WriteString(1, GetArrowBlockName(agz.Converter.HeaderVars.DimStyleVars.Blk, CADConst.ArrowBlockNames[0]));

			WriteString(9, @"$DIMBLK1");
			WriteString(1, GetArrowBlockName(agz.Converter.HeaderVars.DimStyleVars.Blk1, ""));

			WriteString(9, @"$DIMBLK2");
			WriteString(1, GetArrowBlockName(agz.Converter.HeaderVars.DimStyleVars.Blk2, ""));

			WriteString(9, @"$DIMLDRBLK");
			WriteString(1, GetArrowBlockName(agz.Converter.HeaderVars.DimStyleVars.LrBlk, ""));

			WriteString(9, @"$DIMTXT");
			WriteDouble(40, agz.Converter.HeaderVars.DimStyleVars.Txt);

			WriteString(9, @"$DIMTXSTY");
			WriteString(7, EncodeString(agz.Converter.HeaderVars.DimTextStyle));

			WriteString(9, @"$TEXTSIZE");
			WriteDouble(40, agz.Converter.HeaderVars.TextSize);

			WriteString(9, @"$TEXTSTYLE");
			WriteString(7, EncodeString(agz.Converter.HeaderVars.TextStyle));

			if ((int)Version > 3)
			{
				WriteString(9, @"$HANDSEED");
				// AutoFlush makes the writer push everything into ms before Position is read, so
				// the offset is exact; it stays on for the rest of the save.
				writer.AutoFlush = true;

				handseedpos = writer.BaseStream.Position;
				// handseedpos is taken before the group code, so WriteEof rewrites the code line
				// too; the placeholder is 0 right-aligned in 16 characters, the width of the hex
				// value written over it.
				WriteString(5, String.Format("{0, 16:D}", 0));
			}

			WriteString(9, @"$FILLETRAD");
			WriteDouble(40, agz.Converter.HeadStruct.FilledRadius);

			WriteString(9, @"$INSUNITS");
			WriteInt(70, (int)agz.Converter.HeadStruct.InsUnits);

			// Model limits come from agz.Extents as 2D corners at codes 10 and 20.
			bounds = agz.Extents;
			WriteString(9, @"$LIMMIN");
			Write2DPoint(10, new CAD2DPoint(bounds.left, bounds.bottom));
			WriteString(9, @"$LIMMAX");
			Write2DPoint(10, new CAD2DPoint(bounds.right, bounds.top));

			WriteString(9, @"$LTSCALE");
			WriteDouble(40, agz.Converter.LScale);

			WriteString(9, @"$MEASUREMENT");
			WriteInt(70, Convert.ToInt32(agz.Converter.HeadStruct.Measurement));

			WriteString(9, @"$ATTMODE");
			WriteInt(70, (int)agz.Converter.HeadStruct.AttributeMode);

			WriteString(9, @"$PDMODE");
			WriteInt(70, agz.Converter.HeadStruct.PointDisplayMode);

			WriteString(9, @"$PDSIZE");
			WriteDouble(40, agz.Converter.HeadStruct.PointDisplaySize);

			// Paper limits use the second layout's box and are skipped when there is only one
			// layout.
			if (agz.Converter.LayoutsCount > 1 && agz.Layouts[1] != null)
			{
				bounds = agz.Layouts[1].Box;
				WriteString(9, @"$PLIMMIN");
				Write2DPoint(10, new CAD2DPoint(bounds.left, bounds.bottom));
				WriteString(9, @"$PLIMMAX");
				Write2DPoint(10, new CAD2DPoint(bounds.right, bounds.top));
			}

			WriteString(9, @"$TILEMODE");
			// TILEMODE is 1 when the current layout is model space and 0 otherwise.
			WriteInt(70, Convert.ToInt32(agz.CurrentLayout.IsModel));

			WriteString(9, @"$PSLTSCALE");
			WriteInt(70, Convert.ToInt32(agz.Converter.HeadStruct.PSLTScale));

			WriteString(9, @"$UCSORG");
			WritePoint(10, agz.Converter.HeaderVars.UCSORG);
			WriteString(9, @"$UCSXDIR");
			WritePoint(10, agz.Converter.HeaderVars.UCSXDir);
			WriteString(9, @"$UCSYDIR");
			WritePoint(10, agz.Converter.HeaderVars.UCSYDir);
			EndSection();
			return handseedpos;
		}

		private string GetArrowBlockName(byte mark, string customName)
		{
			// A mark within the CADConst.ArrowBlockNames table selects a built-in arrow name. Any other mark
			// falls back to customName.
			if (mark < CADConst.ArrowBlockNames.Length)
				return CADConst.ArrowBlockNames[mark];
			else
				return customName;
		}

		/// <summary>
		/// CAD2DPoint overload of Write2DPoint, with the same code pairing as the DPoint version.
		/// </summary>
		private void Write2DPoint(int id, CAD2DPoint pt)
		{
			WriteDouble(id, pt.X);
			WriteDouble(id + 10, pt.Y);
		}
		/// <summary>
		/// Delegates to the simple exporter's color mapping so layers and entities share one
		/// conversion.
		/// </summary>
		private int ColorToDxf(Color color)
		{
			return SimpleCADtoDXF.DXFExport.ColorToDXF(color);
		}
		/// <summary>
		/// Encodes the name and, for versions up to 5, replaces '#' and spaces with underscores, so
		/// "Wall #2" becomes "Wall__2".
		/// </summary>
		private string NormalizeLayerName(string layerName)
		{
			string rString = EncodeString(layerName);
			if (((int)Version <= 5) && (rString.IndexOf('#') > -1))
				rString = rString.Replace('#', '_');

			if (((int)Version <= 5) && (rString.IndexOf(' ') > -1))
				rString = rString.Replace(' ', '_');

			return rString;
		}
		/// <summary>
		/// Returns the current layout when it is not the first one; otherwise the second layout if
		/// one exists, else null.
		/// </summary>
		private CADLayout GetPaperLayout()
		{
			CADLayout xlayout = null;

			if (agz.CurrentLayout != agz.Layouts[0])
				xlayout = agz.CurrentLayout;
			else
				if (agz.LayoutsCount > 1)
				xlayout = agz.Layouts[1];

			return xlayout;
		}
		/// <summary>
		/// Visits every converter block except SpecPaperSpace blocks and model or paper space ones,
		/// then the watermark block, then the paper-space blocks of layouts other than the one
		/// GetPaperLayout picks. BLOCK_RECORD and BLOCKS both use it, so they list the same blocks
		/// in the same order.
		/// </summary>
		private void EnumerateBlocks(BlockVisitor callback)
		{
			CADBlock blk;
			string name;
			int n;

			for (n = 0; n < agz.Converter.GetCounts(ConvSection.Blocks); n++)
			{
				blk = (CADBlock)agz.Converter.Blocks[n];
				if (!blk.SpecPaperSpace)
				{
					// Names are normalized and uppercased before the four reserved names are
					// compared, so either prefix in any case is filtered.
					name = NormalizeBlockName(blk.Name).ToUpper();
					if ((name != @"$MODEL_SPACE")&& 
						(name != @"*MODEL_SPACE")&& 
						(name != @"$PAPER_SPACE")&& 
						(name != @"*PAPER_SPACE"))
					{
						// An empty name is replaced by the block's hash code; WriteInsert applies
						// the same substitution, so references still match within one save.
						if (name == "")
							name = blk.GetHashCode().ToString();
						callback(blk, EncodeString(name));
					}
				}
			}

			if (watermarkBlock != null)
			{
				callback(watermarkBlock, EncodeString(watermarkBlock.Name));
			}

			// With three layouts and Layouts[0] current, GetPaperLayout picks Layouts[1], so only
			// Layouts[2] is visited here and its block is named PaperSpaceBlockName followed by 2.
			for (n = 1; n < agz.Converter.LayoutsCount; n++)
			{
				if (agz.Layouts[n] != GetPaperLayout())
				{
					callback(agz.Layouts[n].PaperSpaceBlock, CADConst.PaperSpaceBlockName + n.ToString());
				}
			}
		}
		/// <summary>
		/// Takes the next handle for the record and appends blk to blockRecords in the same step,
		/// keeping GetHandle's index arithmetic valid.
		/// </summary>
		private void WriteBlockRecord(CADBlock blk, string name)
		{
			WriteString(0, BlockRecordName);
			WriteHandle(5, nextHandle);
			blockRecords.Add(blk); 
			nextHandle++; 
			WriteSubclass(@"SymbolTableRecord"); 
			WriteSubclass(@"BlockTableRecord");
			WriteString(2, name); //  Block name
		}
		/// <summary>
		/// Opens a BLOCK definition; versions up to 5 get the name uppercased.
		/// </summary>
		private void BeginBlock(string name, int flag, CADBlock ent)
		{ // A block definition marker
			BeginEntity(ent, "BLOCK");
			WriteSubclass(@"BlockBegin");
			if ((int)Version > 5)
				WriteString(2, name); 
			else
				WriteString(2, name.ToUpper()); 
			WriteInt(70, flag);
		}
		private void BeginEntity(CADEntity ent, string tp)
		{ // now the entity data
			BeginEntity(ent, tp, "");
		}
		/// <summary>
		/// Starts any entity: type, handle, entity subclass, the paper-space marker when
		/// isPaperSpace is set, then the layer, which when ln is empty becomes the entity's
		/// normalized layer name or "0".
		/// </summary>
		private void BeginEntity(CADEntity ent, string tp, string ln)  
		{
			WriteString(0, tp);
			WriteHandleOf(ent, 5, 0);
			WriteSubclass(@"Entity");
			if (isPaperSpace)
				WriteInt(67, 1);
			if (ln.Length < 1)
				ln = GetLayerName(ent);
			WriteString(8, ln);
		}
		private string GetLayerName(CADEntity ent)
		{
			if (ent != null && ent.Layer != null)
				return NormalizeLayerName(ent.Layer.Name);
			else
				return "0";
		}
		/// <summary>
		/// Writes a complete BLOCK to ENDBLK pair. A real block gets its flags, base point, name,
		/// xref path and entities; a null block yields an empty definition.
		/// </summary>
		private void WriteBlock(CADBlock blk, string name)
		{
			int n;
			if (blk != null)
			{ 
				BeginBlock(name, (int)blk.Flags, blk); 
				WritePoint(10, blk.Offset);
				WriteString(3, name); 
				WriteString(1, blk.XrefPath);
				for (n = 0; n < blk.Count; n++) 
					WriteEntity(blk.Entities[n]);
			}
			else
			{
				BeginBlock(name, 0, blk);
				Write2DPoint(10, CAD2DPoint.Empty);
			}
			// ENDBLK has no entity of its own, so it takes a new handle and layer "0".
			BeginEntity(null, @"ENDBLK");
			WriteSubclass(@"BlockEnd"); 
		}
		/// <summary>
		/// Writes X, Y and Z at id, id + 10 and id + 20, so WritePoint(10, p) gives groups 10, 20
		/// and 30.
		/// </summary>
		private void WritePoint(int id, DPoint aPt)
		{
			WriteDouble(id, aPt.X);
			WriteDouble(id + 10, aPt.Y);
			WriteDouble(id + 20, aPt.Z);
		}
		private void WriteDouble(int code, double value)
		{
			WriteCode(code);
			// Doubles are formatted with CADConst.InvariantNumberFormat rather than the current culture, so the
			// decimal separator does not depend on the machine's settings.
			string str = value.ToString(CADConst.InvariantNumberFormat);
			writer.WriteLine(str);
		}
		/// <summary>
		/// Opens a table record; lngCode picks the handle group (105 for DIMSTYLE, 5 otherwise),
		/// and a negative v leaves out the flags group 70.
		/// </summary>
		private void BeginTableEntry(CADEntity ent, string tp, string tn, string nm, int lngCode, int v)
		{ // TableEntryMarker
			WriteString(0, tp); // Marker
			WriteHandleOf(ent, lngCode, 0);
			WriteSubclass(@"SymbolTableRecord"); 
			WriteSubclass(tn + @"TableRecord");
			WriteString(2, nm); // the table name
			if (v >= 0)
				WriteInt(70, v);
		}
		/// <summary>
		/// Subclass markers exist only from version 5 on; earlier versions write nothing here.
		/// </summary>
		private void WriteSubclass(string xdataApp)
		{
			if ((int)Version >= 5)
				WriteString(100, "AcDb" + xdataApp);
		}
		private void WriteInt(int n, int v)
		{
			WriteCode(n);
			string str = v.ToString();
			writer.WriteLine(str);
		}

		/// <summary>
		/// Versions below 5 write no handles. Otherwise an entity's own nonzero Handle is kept, and
		/// anything else takes nextHandle, which then advances by one.
		/// </summary>
		private void WriteHandleOf(CADEntity ent, int lngCode, uint ownerId)
		{
			if ((int)Version >= 5)
			{
				ulong rv = 0;
				if (ent != null)
					rv = ent.Handle;
				if (rv == 0)
				{
					rv = nextHandle; nextHandle++;
				}

				WriteHandle(lngCode, rv);
				if ((int)Version >= 6 && ownerId > 0)
					WriteHandle(330, (ulong)ownerId);
			}
		}
		/// <summary>
		/// Handles are uppercase hex without leading zeros: 0x2A formats as 000000002A and is
		/// written as 2A, and zero is written as 0.
		/// </summary>
		private void WriteHandle(int n, ulong v)
		{
			WriteCode(n);
			string str = v.ToString("X10", CADConst.InvariantNumberFormat).TrimStart(new char[] { @"0"[0] });
			if (str == String.Empty)
				str = "0";
			writer.WriteLine(str);
		}

		private void WriteString(int n, string v)
		{
			WriteCode(n);
			writer.WriteLine(v);
		}
		/// <summary>
		/// Group codes are right-aligned to three characters: 0 becomes "  0", 62 becomes " 62",
		/// and 1001 keeps all four digits.
		/// </summary>
		private void WriteCode(int a)
		{
			writer.WriteLine(String.Format("{0, 3:D}", a));
		}
		/// <summary>
		/// Dispatches by EntType; types not listed are skipped with no output.
		/// </summary>
		private void WriteEntity(CADEntity ent)
		{
			switch (ent.EntType)
			{
				case EntityType.Line:
					WriteLine((CADLine)ent);
					break;
				case EntityType.Point:
					WritePointEntity((CADPoint)ent);
					break;
				case EntityType.Solid:
				case EntityType.Trace:
					WriteSolid((CADSolid)ent);
					break;
				case EntityType.Circle:
					WriteCircle((CADCircle)ent);
					break;
				case EntityType.Arc:
					WriteArc((CADArc)ent);
					break;
				case EntityType.Ellipse:
					WriteEllipse((CADEllipse)ent);
					break;
				case EntityType.Polyline: 
				case EntityType.LWPolyline: 
				case EntityType.DWGPolyline:
					WritePolyline((CADPolyLine)ent);
					break;
				case EntityType.Spline:
					WriteSpline((CADSpline)ent);
					break;
				case EntityType.Insert:
					WriteInsert((CADInsert)ent);
					break;
				case EntityType.Text: 
				case EntityType.Attdef: 
				case EntityType.Attrib: 
					WriteText((CADText)ent);
					break;
				case EntityType.Shape:
					WriteShape((CADShape)ent);
					break;
				case EntityType.MText:
					WriteMText((CADMText)ent);
					break;
				case EntityType.Dimension:
					WriteDimension((CADDimension)ent);
					break;
				case EntityType.Tolerance:
					WriteTolerance((CADTolerance)ent);
					break;
				case EntityType._3DFace:
					Write3dFace((CAD3dFace)ent);
					break;
				case EntityType.Leader:
					WriteLeader((CADLeader)ent);
					break;
				case EntityType.Hatch: 
				case EntityType.PolyPolygon: 
				case EntityType.CurvePolygon: 
				case EntityType.GradientPolygon: 
				case EntityType.MPolygon:
					WritePolyPolygon((CADPolyPolygon)ent);
					break;
				case EntityType.Viewport:
					WriteViewport((CADViewPort)ent);
					break;
				case EntityType.Region: 
				case EntityType._3DSolid: 
				case EntityType.Body:
					WriteAcisEntity((CADACISEntity)ent);
					break;
				case EntityType.FlatPoly:
					WriteFlatPoly((FlatPoly)ent);
					break;
				case EntityType.FlatHatch:
					WriteFlatHatch((FlatHatch)ent);
					break;
				case EntityType.ImageEnt:
				case EntityType.Wipeout:
					WriteWipeout((CADWipeout)ent);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Indexed by EntType + 1 in WriteEntityHeader, so each slot is one past the enum value;
		/// the empty slots yield an empty entity type name.
		/// </summary>
		private static string[] EntityNames ={@"#ENTITY",//0-TFaceEntity
								 @"LINE",//1
								 @"SOLID",//2
								 @"CIRCLE",//3
								 @"ARC",//4
								 @"ELLIPSE",//5
								 @"POLYLINE",//6
								 @"LWPOLYLINE",//7
								 @"SPLINE",//8
								 @"INSERT",//9
								 @"DIMENSION",//10
								 @"MTEXT",//11
								 @"TEXT",//12
								 @"ATTDEF",//13
								 @"ATTRIB",//14
								 @"3DFACE",//15
								 @"POINT",//16
								 @"HATCH",//17
								 @"VIEWPORT",//18
								 @"LEADER",//19
								 @"HATCH",//20
								 @"HATCH",//21
								 @"IMAGE",//22
								 @"HATCH",//23
								 @"MPOLYGON",//24
								 @"REGION",//25
								 @"3DSOLID",//26
								 @"BODY",//27
								 @"LWPOLYLINE",//28
								 @"HATCH",//29
								 @"OLE2FRAME",//30
								 @"POLYLINE",//31
								 @"#PATTERN",//32
								 @"HATCH",//33
								 @"ACAD_TABLE",//34
								 @"XREF",//35
								 @"ACAD_PROXY_ENTITY",//36
								 "",//37
								 "",//38
								 "",//39
								 "",//40
								 "",//41
								 @"TOLERANCE"};//42
		/// <summary>
		/// Subclass names aligned slot for slot with EntityNames.
		/// </summary>
		private static string[] SubclassNames ={@"#Entity",//0-TFaceEntity
								 @"Line",
								 @"Trace",
								 @"Circle",
								 @"Circle",
								 @"Ellipse",
								 @"3dPolyline",
								 @"Polyline",
								 @"Spline",
								 @"BlockReference",
								 @"Dimension",
								 @"MText",
								 @"Text",
								 @"Text",
								 @"Text",
								 @"Face",
								 @"Point",
								 @"Hatch",
								 @"Viewport",
								 @"Leader",
								 @"Hatch",
								 @"Hatch",
								 @"RasterImage",
								 @"Hatch",
								 @"MPolygon",
								 @"ModelerGeometry",
								 @"ModelerGeometry",
								 @"ModelerGeometry",
								 @"Polyline",
								 @"Hatch",
								 @"Ole2Frame",
								 @"Polyline",
								 @"#Pattern",
								 @"Hatch",
								 @"Table",
								 @"Xref",
								 @"ProxyEntity",
								 "",
								 "",
								 "",
								 "",
								 "",
								 @"Fcf"};//42


		/// <summary>
		/// When extPt is a non-default extrusion, the point passes through
		/// CADExtrusion.DoPreExtrusion before writing; otherwise it is written as given.
		/// </summary>
		private void WriteExtrudedPoint(int n, DPoint ent, DPoint extPt)
		{
			DPoint v = ent;
			if (DPoint.Extruded(extPt))
			{
				CADExtrusion.DoPreExtrusion(ref v, extPt);
				WritePoint(n, v);
			}
			else
				WritePoint(n, ent);
		}
		/// <summary>
		/// Common entity prefix: start, subclass, hidden flag, line weight, color, linetype scale
		/// and linetype. Arcs, circles, ellipses and solids also write their extrusion here, so
		/// their own writers do not repeat it.
		/// </summary>
		private void WriteEntityHeader(CADPlotEntity ent, string entName, string sbcName)
		{
			BeginEntity(ent, entName);
			WriteSubclass(sbcName);
			// An MPolygon writes 70 = 1 directly after its subclass.
			if (ent.EntType == EntityType.MPolygon)
				WriteInt(70, 1);
			WriteInvisible(!ent.Visibility);
			WriteLineWeight(ent.LineWeight);
			WriteColor(ent.Color);
			WriteLineTypeScale(ent.LineTypeScale);

			if (ent is CADPenLine) // can have a CADLineType
			{
				WriteLineType(((CADPenLine)ent).LineType);
			}
			// These four types are cast to CADPenLine to read Extrusion.
			if ((ent.EntType == EntityType.Arc) || (ent.EntType == EntityType.Circle) || (ent.EntType == EntityType.Ellipse) || (ent.EntType == EntityType.Solid))
					WriteExtrusion(((CADPenLine)ent).Extrusion);
		}

		/// <summary>
		/// A thickness of 0 is omitted.
		/// </summary>
		private void WriteThickness(double thck)
		{
			if (thck != 0)
				WriteDouble(39, thck);
		}
		private void WriteInvisible(bool Frozen)
		{
			if (Frozen)
				WriteInt(60, 1);
		}
		private void WriteExtrusion(DPoint extPt)
		{
			if (DPoint.Extruded(extPt))
				WritePoint(210, extPt);
		}
		/// <summary>
		/// A linetype scale of 1 is omitted.
		/// </summary>
		private void WriteLineTypeScale(double linetypeScale)
		{
			if (linetypeScale != 1)
				WriteDouble(48, linetypeScale);
		}
		private string NormalizeBlockName(string name)
		{
			// If the CADConst.DimensionBlockPrefix marker occurs with text after it, the name becomes the marker,
			// then "0", then the text after it. Anything before the marker is dropped.
			int pos = name.IndexOf(CADConst.DimensionBlockPrefix);
			if (pos < 0)
				return name;

			// With marker M, "XM12" becomes "M012", while "XM" with nothing after the marker stays
			// unchanged.
			int lgth = (pos + CADConst.DimensionBlockPrefix.Length);
			if (name.Length > lgth)
				return CADConst.DimensionBlockPrefix + @"0" + name.Substring(lgth, name.Length - lgth);
			return name;
		}
		/// <summary>
		/// Picks the text field by entity type (attribute Value, Text, or MText text) and escapes
		/// it for the drawing's code page; other types give an empty string.
		/// </summary>
		private string GetEncodedText(CADEntity tn)
		{
			string s;
			switch (tn.EntType)
			{
				case EntityType.Attdef:
				case EntityType.Attrib:
					s = ((CADAttdef)tn).Value;
					break;
				case EntityType.Text:
					s = ((CADText)tn).Text;
					break;
				case EntityType.MText:
				case EntityType.Tolerance:
					s = ((CADMText)tn).Text;
					break;
				default:
					s = string.Empty;
					break;
			}

            byte codeType;
			// Only code pages 932, 936, 949 and 950 use the \M+ byte-pair escape; codeType is the
			// digit that follows that prefix.
			switch (agz.Converter.CodePage)
			{
				case 932:
                    codeType = 0x01;
					break;
				case 936:
                    codeType = 0x05;
					break;
				case 949:
                    codeType = 0x03;
					break;
				case 950:
                    codeType = 0x02;
					break;
				default:
                    // Outside the four double-byte code pages, entity text is escaped the same way
                    // as EncodeString does.
                    return EncodeString(s);
			}
			Encoding cp = Encoding.GetEncoding(agz.Converter.HeadStruct.CodePage);
			byte[] buf = cp.GetBytes(s.ToCharArray());
			int i = 0;
			int len = buf.Length;
			s = string.Empty;
			while (i < len)
			{
				// Printable ASCII and space pass through, as does a lone final byte; any other
				// byte starts a pair written in hex. With codeType 1, bytes 41 82 A0 produce
				// "A\M+182A0".
				if (((buf[i] >= 0x21) && (buf[i] <= 0x7E)) || ((buf[i] == 0x20) || (i + 1 >= len)))
				{
					s += (char)buf[i];
					i++;
				}
				else
				{
					s += @"\M+" + codeType + String.Format("{0:X2}{1:X2}", buf[i], buf[i + 1]);
					i += 2;
				}
			}
			return s;
		}
		/// <summary>
		/// Escapes a name or string for DXF. For the four double-byte code pages it emits \M+ byte
		/// pairs like GetEncodedText; for any other code page each UTF-16 character outside
		/// 0x20..0x7E becomes \U+ and four hex digits, so "é" becomes "\U+00E9".
		/// </summary>
		private string EncodeString(string str)
		{
			// GetEncoding runs before the switch, so an unsupported header code page throws here
			// for every input.
			Encoding cp = Encoding.GetEncoding(agz.Converter.HeadStruct.CodePage);
			byte[] buf = cp.GetBytes(str.ToCharArray());
			string s;
			int i, len;
			byte codeType;

			switch (agz.Converter.CodePage)
			{
				case 932:
                    codeType = 0x01;
					break;
				case 936:
                    codeType = 0x05;
					break;
				case 949:
                    codeType = 0x03;
					break;
				case 950:
                    codeType = 0x02;
					break;
				default:
                    {
                        int curByte = 0;
                        s = "";
                        for (i = 0; i < str.Length; i++)
                        {
                            curByte = Convert.ToInt32(str[i]);
                            // Characters outside the range, including control characters, are
                            // escaped; a tab becomes "\U+0009".
                            if (((curByte >= 0x21) && //!
                                (curByte <= 0x7E)) || 	//~
                                ((curByte == 0x20) || 	//Space
                                (i >= str.Length)))		//Last
                            {
                                s = s + str[i];
                            }
                            else
                            {
                                s = s + @"\U+" + String.Format("{0:X4}", curByte);
                            }
                        }							
                        return s;
                    }
			}

			s = string.Empty;
			i = 0;
			len = buf.Length;

			while (i < len)
			{
				if (((buf[i] >= 0x21) && (buf[i] <= 0x7E)) || ((buf[i] == 0x20) || (i + 1 >= len)))
				{
					s += (char)buf[i];
					i++;
				}
				else
				{
                    s += @"\M+" + codeType + String.Format("{0:X2}{1:X2}", buf[i], buf[i + 1]);
					i += 2;
				}
			}
			return s;
		}
		/// <summary>
		/// Written as the second 999 comment in the header.
		/// </summary>
		internal static readonly string DxfVersionString = "1.0";
		private static string BlockRecordName = "BLOCK_RECORD";
		private static string AppIdName = "APPID";
		private static string AcadAppName = "ACAD";
		private static string DimStyleTableName = "DIMSTYLE";
		/// <summary>
		/// Value written at group 94 for every spline boundary edge.
		/// </summary>
		private static int SplineEdgeFitType = 3;
		/// <summary>
		/// MText longer than this is split into code 3 chunks of this length before the final code
		/// 1 remainder.
		/// </summary>
		private static int MTextChunkLength = 250;
	
		
		/// <summary>
		/// Writes a TOLERANCE with an ACAD DSTYLE override list holding dimension line color, text
		/// style handle when it resolves, overall scale and text height.
		/// </summary>
		private void WriteTolerance(CADTolerance ent) 
		{
			WriteEntityHeader(ent as CADPlotEntity);
			WriteString(3, EncodeString(ent.DimStyle.Name));
			WritePoint(10, ent.Point);
			WriteString(1, ent.Text);
			if (ent.HasSecond)
			{
				WritePoint(11, ent.Point1);
			}
			WriteExtrusion(ent.Extrusion);

			WriteString(1001, AcadAppName);
			WriteString(1000, @"DSTYLE");
			WriteString(1002, "{");
			WriteInt(1070, 176);//dimclrd
			WriteInt(1070, ColorToDxf(ent.DimlineColor));
            ulong xId = GetHandle(ent.Style);
			if (xId > 0)
			{
				WriteInt(1070, 340);//dimtxsty
                WriteHandle(1005, xId);
			}
			WriteInt(1070, 40);
			WriteDouble(1040, ent.DimScaleOverall);
			WriteInt(1070, 140);//dimtxt
			WriteDouble(1040, ent.Height);
			WriteString(1002, "}");
		}
		/// <summary>
		/// Returns 0 for null; a block maps to its BLOCK_RECORD handle through its index in
		/// blockRecords, and any other entity gives its own Handle.
		/// </summary>
		private ulong GetHandle(CADEntity ent)
		{
			if (ent == null)
				return 0;
			if (ent is CADBlock)
				return (ulong)blockRecords.IndexOf((CADBlock)ent) + blockRecordBaseHandle;
			else
				return ent.Handle;
		}
		private void WriteShape(CADShape dxfent)
		{
			WriteEntityHeader(dxfent as CADPlotEntity);

			WritePoint(10, dxfent.Point);
			WriteDouble(40, dxfent.Height);
			WriteString(2, dxfent.ShapeName);
			WriteDouble(50, dxfent.Rotation);
			WriteDouble(41, dxfent.XScale);
			WriteDouble(51, dxfent.ObliqueAngle);
		}
		/// <summary>
		/// Writes an IMAGEDEF with the file name; the size and pixel-size groups are zeroed.
		/// </summary>
		private void WriteImageDef(int index)
		{
			WriteString(0, @"IMAGEDEF");
			WriteHandleOf(agz.Converter.ImageDefs[index], 5, 0);
			WriteSubclass(@"RasterImageDef");
			WriteInt(90, 0);
			WriteString(1, ((CADImageDef)(agz.Converter.ImageDefs[index])).FileName);
			Write2DPoint(10, new CAD2DPoint(0, 0));
			Write2DPoint(11, new CAD2DPoint(0, 0));
			WriteInt(280, 1);
			WriteInt(281, 2);
		}
		/// <summary>
		/// Serves both images and wipeouts. Only an image with an ImageDef links a definition
		/// handle at 340, wipeouts write 0, clip vertices follow only when ClippingBoundaryType is
		/// nonzero, and the method always returns true.
		/// </summary>
		private bool WriteWipeout(CADWipeout ent)
		{
			WriteEntityHeader(ent as CADPlotEntity);

			WritePoint(10, ent.Point);
			WritePoint(11, ent.UVector);
			WritePoint(12, ent.VVector);
			Write2DPoint(13, ent.Size);
			ulong extId = 0;
			if (ent.EntType == EntityType.ImageEnt)
			{
				if (((CADImageEnt)ent).ImageDef != null)
					extId = ((CADImageEnt)ent).ImageDef.Handle;
			}
			WriteHandle(340, extId);
			WriteInt(70, ent.Flags);
			WriteInt(280, Convert.ToInt32(ent.IsUseClipping));

			WriteInt(281, 50);
			WriteInt(282, 50);
			WriteInt(283, 0);

			WriteHandle(360, 0);
			if (ent.ClippingBoundaryType != 0)//0: Not used. 1: Poly clip
			{
				WriteInt(71, (int)(ent.ClippingBoundaryType));

				WriteInt(91, ent.ClipPoints.Count);//Number of vertices

				for (int ii = 0; ii < ent.ClipPoints.Count; ii++)
					Write2DPoint(14, (CAD2DPoint)ent.ClipPoints[ii]);//vertices
			}
			return true;
		}

		
		/// <summary>
		/// Counts 2, 4, 3, 7, 0 give one hatch with two loops of 4 and 3 points (points 0..3 and
		/// 4..6); the 7 is skipped and the 0 ends the loop. pIndex keeps growing across hatches, so
		/// successive hatches read successive points.
		/// </summary>
		private bool WriteFlatHatch(FlatHatch entity)
		{
			int pIndex = 0;
			// Counts is a flat list. Each hatch is a loop count, that many vertex counts and the
			// hatch's total point count (FlatHatch.Add), which the loop's ci++ skips. A loop
			// count of zero ends the output.
			for (int ci = 0; ci < entity.Counts.Count; ci++)
			{
				int bSize = entity.Counts[ci];
				ci++;
				if (bSize == 0) break;

				WriteEntityHeader(entity as CADPlotEntity);
				WritePoint(10, new DPoint(0, 0, 0));//Base Point Base Point of the Hatch
				WritePoint(210, new DPoint(0, 0, 1));// (210,220,230) - DXF: Hatch normal vector (in World Coordinates)
				WriteString(2, @"SOLID"); //HatchName
				WriteInt(70, 1); //1 means solid hatch;
				WriteInt(71, 0); //0 means pattern hatch
				WriteInt(91, bSize);  //Number of Boundary Paths(Loops)

				for (int j = 0; j < bSize; j++)
				{
					WriteInt(92, 1); //Boundary path type flag
					int count = entity.Counts[ci]; ci++;
					WriteInt(93, count); //Number of edges in this boundary path(Number of points that describe this Boundary Path)

					// The edges join consecutive points, starting from the second point of the
					// loop. The closing edge below runs from the last point back to the first.
					for (int i = pIndex + 1; i < pIndex + count; i++)
					{
						WriteInt(72, 1); //Edge type (=1: Line; =2: Circular arc; =3: Elliptic arc; =4: Spline
						Write2DPoint(10, entity.GetXY(i - 1));
						Write2DPoint(11, entity.GetXY(i));
					}
					WriteInt(72, 1);
					Write2DPoint(10, entity.GetXY(pIndex + count - 1));
					Write2DPoint(11, entity.GetXY(pIndex));

					WriteInt(97, 0); //no of source boundary objects
					pIndex += count;
				}

				WriteInt(75, 0); //outermost hatch
				WriteInt(76, 1); //1 means pattern hatch
				WriteInt(98, 0); //no of seed points
			}
			return true;
		}

		/// <summary>
		/// Each count in Counts is one shape: more than 2 points write the entity's own type with
		/// 2D vertices, exactly 2 write a LINE, and 0 or 1 write nothing but still advance pIndex.
		/// Counts 4, 2, 1, 3 give a shape over points 0..3, a line over 4..5, nothing for point 6
		/// and a shape over 7..9.
		/// </summary>
		private bool WriteFlatPoly(FlatPoly entity)
		{
			int pIndex = 0;
			for (int ci = 0; ci < entity.Counts.Count; ci++)
			{
				int cnt = entity.Counts[ci];
				if (cnt > 2)
				{
					WriteEntityHeader(entity as CADPlotEntity);
					WriteInt(90, cnt);
					for (int i = pIndex; i < pIndex + cnt; i++)
					{
						Write2DPoint(10, entity.GetXY(i));
					}
				}
				else
					if (cnt == 2)
				{
					WriteEntityHeader(entity as CADPlotEntity, @"LINE", @"Line");
					Write2DPoint(10, entity.GetXY(pIndex));
					Write2DPoint(11, entity.GetXY(pIndex + 1));
				}
				pIndex += cnt;
			}
			return true;
		}

		/// <summary>
		/// Region, solid and body entities are written as their contained entity list; polylines go
		/// straight to WritePolyline and the rest through WriteEntity.
		/// </summary>
		private bool WriteAcisEntity(CADACISEntity entity)
		{
			for (int i = 0; i < entity.Count; i++)
			{
				if (entity.EntityList[i] is CADPolyLine)
				{
					WritePolyline((CADPolyLine)entity.EntityList[i]);
				}
				else
					WriteEntity(entity.EntityList[i]);
			}
			return true;
		}

		private bool WriteViewport(CADViewPort ent)
		{
			// Once a viewport with id 1 has been written in the current layout, the flag stays set
			// until WriteLayoutEntities resets it.
			if (!hasMainViewport)
				hasMainViewport = ent.ThisID == 1;
			WriteEntityHeader(ent as CADPlotEntity);
			WritePoint(10, ent.PSpaceCenter);
			WriteDouble(40, ent.PSpaceWidth);
			WriteDouble(41, ent.PSpaceHeight);
			WriteInt(68, ent.StatusField);
			WriteInt(69, ent.ThisID);
			// Versions above 5 carry the view parameters as regular groups plus a boundary handle
			// (0 when none); older ones put them in ACAD MVIEW extended data.
			if ((int)Version > 5)
			{
				WritePoint(12, ent.MSpaceCenter);
				WritePoint(16, ent.ViewDirection);
				WritePoint(17, ent.ViewTarget);
				WriteDouble(42, 50.0);
				WriteDouble(43, ent.FrontClipPlane);
				WriteDouble(44, ent.BackClipPlane);
				WriteDouble(45, ent.MSpaceHeight);
				WriteDouble(51, ent.ViewTwistAngle);
				WriteInt(90, ent.Flags);
				ulong bId = GetHandle(((CADViewPort)ent).GetBoundary(agz.Converter));
				if (bId > 0)
					WriteHandle(340, bId);
				else
					WriteHandle(340, (ulong)0);
			}
			else
			{
				WriteString(1001, AcadAppName);
				WriteString(1000, @"MVIEW");
				WriteString(1002, @"{");
				WriteInt(1070, 16);
				WritePoint(1010, ent.ViewTarget);
				WritePoint(1010, ent.ViewDirection);
				WriteDouble(1040, ent.ViewTwistAngle);
				WriteDouble(1040, ent.MSpaceHeight);
				WriteDouble(1040, ent.MSpaceCenter.X);
				WriteDouble(1040, ent.MSpaceCenter.Y);
				WriteDouble(1040, 50);
				WriteDouble(1040, ent.FrontClipPlane);
				WriteDouble(1040, ent.BackClipPlane);
				WriteString(1002, @"}");
			}
			return true;
		}

		/// <summary>
		/// Writes a hatch-style entity. isMPG holds for a closed CADCurvePolygon and switches to
		/// the MPOLYGON group layout: hatch name with fill flag 71, no outer style 75, and fill
		/// color, offset and seed count 99 at the end.
		/// </summary>
		private bool WritePolyPolygon(CADPolyPolygon ent)
		{
			bool hasScale = false;
			CADCurvePolygon cent = ent as CADCurvePolygon;
			bool isMPG = cent != null && cent.isClosed;
			WriteEntityHeader(ent as CADPlotEntity);
			if (ent is CADCurvePolygon)
			{
				WritePoint(10, cent.Elevation);
				WritePoint(210, cent.Extrusion);
			}
			else
			{
				WritePoint(10, new DPoint(0, 0, 0));//Base Point Base Point of the Hatch
				WritePoint(210, new DPoint(0, 0, 1));// (210,220,230) - DXF: Hatch normal vector (in World Coordinates)
			}

			// Non-hatch polygons are written as SOLID fills; a Hatch writes its own name and sets
			// the solid flag only when HatchStyle is 0.
			if (!isMPG)
			{
				if (ent.EntType != EntityType.Hatch)
				{
					WriteString(2, @"SOLID"); //HatchName
					WriteInt(70, 1); //1 means solid hatch;                
				}
				else
				{
					CADHatch mChKHatch = (CADHatch)ent;
					WriteString(2, mChKHatch.HatchName);
					WriteInt(70, (((int)mChKHatch.HatchStyle == 0) ? 1 : 0));
				}
                WriteInt(71, 0); //0 means pattern hatch
			}
			else
			{
				CADMPolygon mGradPoly = (CADMPolygon)ent;
				WriteString(2, mGradPoly.HatchName);
				WriteInt(71, ((int)mGradPoly.HatchStyle == 0) ? 1 : 0);
			}

			// Edge boundary data
			if (ent is CADCurvePolygon)
			{
				WriteInt(91, cent.BoundaryData.Count);  //Number of Boundary Paths(Loops)
				for (int ci = 0; ci < cent.BoundaryData.Count; ci++)
					WriteBoundary(cent.BoundaryData[ci], ref hasScale, isMPG); //Line or arc data
				if (!isMPG)
					WriteInt(75, 0); //outermost hatch
				// Pattern lines are written only for hatches or MPOLYGONs that carry pattern data;
				// otherwise 76 = 1 ends the pattern part.
				if (((ent.EntType == EntityType.Hatch) || isMPG) && ((CADHatch)ent).HatchPatternData.Count > 0)
					WriteHatchPattern((CADHatch)ent as CADHatch);//Hatch Pattern Data
				else
				{
					WriteInt(76, 1); //1 means predefined pattern hatch
				}
			}
			else
			{
				// Plain polypolygons write one point-list boundary for each entry in Boundaries.
				WriteInt(91, ent.Boundaries.Count);  //Number of Boundary Paths(Loops)
				WriteInt(92, 2); //Boundary path type flag (polyline, 2 bit - 'External')
				for (int ci = 0; ci < ent.Boundaries.Count; ci++)
					WritePointBoundary(ent.Boundaries[ci]); //Line or arc data
				WriteInt(75, 0); //outermost hatch
				WriteInt(76, 1); //1 means pattern hatch
			}

			if (isMPG)
			{
				CADMPolygon mp = (CADMPolygon)ent;
				// The fill color group is 63 from version 7 on and 94 before.
				WriteInt((int)Version >= 7 ? 63 : 94, ColorToDxf(mp.FillColor));//  Colour number
				Write2DPoint(11, (DPoint)mp.Offset);//   Linear Offset vector
				WriteInt(99, 0); //no of seed points
			}
			else
			{
				// The pixel-size group is added when any boundary had flag value 2 or 4, as
				// recorded by WriteBoundary.
				if (hasScale)
				{
					WriteDouble(47, 0.000001); //Pixel size used to determine the density to perform various intersection and ray casting operations in hatch pattern computation
				}
				WriteInt(98, 0); //no of seed points
			}

			// Gradient groups are written from version 7 on, for MPOLYGONs and for gradient
			// polygons with a non-empty name.
			if((int)Version >= 7)
			{
				if (isMPG || (ent is CADGradientPolygon && ((CADGradientPolygon)ent).GradientName != string.Empty))
				{
					CADGradientPolygon gpoly = ent as CADGradientPolygon;

					WriteInt(450, isMPG ? 0 : 1);
					WriteInt(451, 0);

					// The stored angle is in degrees while the group takes radians, so 90 becomes
					// about 1.5708.
					WriteDouble(460, (gpoly.gradientAngle * Math.PI) / 180); //angle of gradient(rotation)
					WriteDouble(461, Convert.ToDouble(gpoly.gradientReversed));

					WriteInt(452, 1); //single color gradient/two color gradient

					WriteDouble(462, 1.0);

					WriteInt(453, 2);

					WriteDouble(463, 0.0);

					Color c = gpoly.Color;

					// Rebuilding the color from R, G and B drops its alpha, so ToArgb returns a
					// full-alpha value; pure red gives 0xFFFF0000, written as -65536.
					Color cc = Color.FromArgb(c.R, gpoly.Color.G, gpoly.Color.B);

					WriteInt(421, cc.ToArgb()); //color

					WriteDouble(463, 1.0);

					Color c1 = gpoly.GradientColor;
					Color cc1 = Color.FromArgb(c1.R, gpoly.GradientColor.G, gpoly.GradientColor.B);

					WriteInt(421, cc1.ToArgb()); //built in color of the gradient
					WriteString(470, gpoly.GradientName); //string representing the name of the gradient
				}
			}
			return true;
		}

		/// <summary>
		/// Writes one boundary loop. Flag value 2 means a polyline path with optional bulges,
		/// otherwise the loop is a list of typed edges; flag 2 or 4 also sets hasScale for the
		/// caller.
		/// </summary>
		private void WriteBoundary(CAD2DBoundaryList boundObj, ref bool hasScale, bool isMPG)
		{
			WriteInt(92, boundObj.boundaryFlags); //Boundary path type flag
			hasScale = hasScale || ((boundObj.boundaryFlags & 2) != 0) || ((boundObj.boundaryFlags & 4) != 0);

			if ((boundObj.boundaryFlags & 0x02) != 0)
			{
				CAD2DPolyline path = (CAD2DPolyline)boundObj[0];
				bool hasBulges = (path.Bulges != null) && path.Bulges.Count > 0;
				// MPOLYGON writes 73 before 72 and fixes 73 at 1; hatches write the bulge flag
				// then the path's Closed flag, and only hatches end the path with the
				// source-object count.
				if (isMPG)
				{
					WriteInt(73, 1);
					WriteInt(72, (hasBulges ? 1 : 0));
				}
				else
				{
					WriteInt(72, Convert.ToInt32(hasBulges));
					WriteInt(73, Convert.ToInt32(path.Closed));
				}
				WriteInt(93, path.vertices.Count);
				for (int i = 0; i < path.vertices.Count; i++)
				{
					Write2DPoint(10, path.vertices[i]); //Start point X
					if (hasBulges)
						WriteDouble(42, Convert.ToDouble(path.bulgeValues[i])); //Bulge (optional; default = 0)
				}
				if (!isMPG)
					WriteInt(97, 0); //No source boundary objects
				return;
			}
			else
			{
				// An edge whose type is outside 1..4 writes only its type code.
				WriteInt(93, boundObj.Count);  //Number of edges in this boundary path

				for (int ei = 0; ei < boundObj.Count; ei++)
				{
					CAD2DCurve edge = (CAD2DCurve)boundObj[ei];
					WriteInt(72, (int)edge.EdgeType); //Edge type (=1: Line; =2: Circular arc; =3: Elliptic arc; =4: Spline
					switch (edge.EdgeType)
					{
						case 1:
							{
								Write2DPoint(10, edge.StartPoint);
								Write2DPoint(11, edge.EndPoint);
							}
							break;
						case 2:
							{
								Write2DPoint(10, ((CAD2DArc)edge).CenterPoint);
								WriteDouble(40, ((CAD2DArc)edge).Radius);
								WriteDouble(50, ((CAD2DArc)edge).StartParam);
								WriteDouble(51, ((CAD2DArc)edge).EndParam);
								WriteInt(73, Convert.ToInt32(((CAD2DArc)edge).CounterClockWise));
							}
							break;
						case 3:
							{
								Write2DPoint(10, ((CAD2DEllipse)edge).CenterPoint);
								Write2DPoint(11, ((CAD2DEllipse)edge).majorPoint);
								WriteDouble(40, ((CAD2DEllipse)edge).Radius);
								WriteDouble(50, ((CAD2DEllipse)edge).StartParam);
								WriteDouble(51, ((CAD2DEllipse)edge).EndParam);
								WriteInt(73, 1); //presenting type (1 - counterclockwise)
							}
							break;
						case 4:
							{
								CAD2DSpline spline = (CAD2DSpline)edge;
								// Spline edges write knot and control counts, then all knots, then
								// all control points; no weights or fit data are written.
								WriteInt(94, SplineEdgeFitType);
								WriteInt(73, 0); // fitting type(0 for nonrational, 1 for rational)
								WriteInt(74, 0); // periodic
								WriteInt(95, spline.knots.Count);
								WriteInt(96, spline.controlPoints.Count);
								for (int i = 0; i < spline.knots.Count; i++)
								{
									WriteDouble(40, (double)spline.knots[i]);
								}
								for (int i = 0; i < spline.controlPoints.Count; i++)
								{
									Write2DPoint(10, spline.controlPoints[i]);
								}
							}
							break;
					}
				}
				WriteInt(97, 0); //No source boundary objects
			}
		}
		/// <summary>
		/// Closes the point list into a loop: n points give n - 1 joining edges plus one closing
		/// edge, so 93 carries n and 4 points produce 4 edges.
		/// </summary>
		private void WritePointBoundary(CADCollection<CAD2DPoint> points)
		{
			WriteInt(92, 1); //path type (external)
			WriteInt(93, points.Count);
			for (int i = 1; i < points.Count; i++)
			{
				WriteInt(72, 1);
				Write2DPoint(10, points[i - 1]);
				Write2DPoint(11, points[i]);
			}
			WriteInt(72, 1);
			Write2DPoint(10, points[points.Count - 1]);
			Write2DPoint(11, points[0]);
			WriteInt(97, 0); //No source boundary objects
		}

		/// <summary>
		/// Writes pattern definition groups: 76 is 0 for a null name or for "USER" in any case and
		/// 1 for other names; angle and scale are fixed at 0 and 1.
		/// </summary>
		private void WriteHatchPattern(CADHatch ents)
		{
			if (ents.HatchName == null)
				WriteInt(76, 0); //1 means solid or a predefined pattern
			else
				WriteInt(76, Convert.ToInt32(ents.HatchName.ToUpper() != @"USER"));
			WriteDouble(52, 0.0);//angle of the hatch pattern
			WriteDouble(41, 1);
			WriteInt(77, 0);
			WriteInt(78, ents.HatchPatternData.Count);
			for (int ci = 0; ci < ents.HatchPatternData.Count; ci++)
			{ //each pattern line
				HatchPatternData mLine = (HatchPatternData)ents.HatchPatternData[ci];
				WriteDouble(53, mLine.lineAngle);//pattern line angle
				WriteDouble(43, mLine.baseP.X);
				WriteDouble(44, mLine.baseP.Y);
				WriteDouble(45, mLine.offset.X);
				WriteDouble(46, mLine.offset.Y);
				CADCollection<double> pattData = mLine.lines;
				if (pattData != null)
				{
					WriteInt(79, pattData.Count);
					// The stored dash list keeps the file's order (CADHatch.ParseLines reverses
					// only a copy), so it is written as it is.
					for (int c = 0; c < pattData.Count; c++)
						WriteDouble(49, Convert.ToSingle(pattData[c]));

				}
				else
					WriteInt(79, 0);
			}
		}

		/// <summary>
		/// Writes a LEADER with its control points and an ACAD DSTYLE override for arrow scale and
		/// size, plus the arrow block handle when ent.Insert.Block resolves to one.
		/// </summary>
		private bool WriteLeader(CADLeader ent) 
		{
			WriteEntityHeader(ent as CADPlotEntity);
			WriteString(3, CADConst.StandardStyleName);
			WriteInt(71, Convert.ToInt32(ent.Arrowhead));
			WriteInt(72, Convert.ToInt32(ent.IsSpline));
			WriteInt(73, 0);
			WriteInt(74, 0);
			WriteDouble(40, 1);
			WriteDouble(41, 1);

			WriteInt(76, ent.ControlCount);
			{
				for (int i = 0; i < ent.ControlCount; i++)
					WritePoint(10, ent.Controls[i]);
			}
			WriteInt(340, 0);

			WriteString(1001, AcadAppName);
			WriteString(1000, @"DSTYLE");
			WriteString(1002, @"{");
			WriteInt(1070, 40);
			WriteDouble(1040, ent.ArrowScale);
			WriteInt(1070, 41);//dimasz
			WriteDouble(1040, ent.ArrowSize);
			ulong idx = GetHandle(ent.Insert.Block);
			if (idx > 0)
			{
				WriteInt(1070, 341);//dimldrblk
				WriteHandle(1005, idx);
			}
			WriteString(1002, @"}");
			return true;

		}
		private bool Write3dFace(CAD3dFace ent)
		{
			WriteEntityHeader(ent as CADPlotEntity);
			WritePoint(10, ent.Point);
			WritePoint(11, ent.Point1);
			WritePoint(12, ent.Point2);
			WritePoint(13, ent.Point3);
			WriteInt(70, ent.Flags);
			return true;
		}

		/// <summary>
		/// Indexed by the low five bits of the dimension flags; slots 0 and 1 both use Aligned.
		/// </summary>
		private static string[] DimensionSubclassNames ={@"Aligned",//0
								@"Aligned",//1
								@"2LineAngular",//2
								@"Diametric",//3 
								@"Radial",//4
								@"3PointAngular",//5 
								@"Ordinate"};//6
		/// <summary>
		/// Dimensions without a block are skipped and return false; others write their block name,
		/// definition points and a subclass for their type.
		/// </summary>
		private bool WriteDimension(CADDimension ent) 
		{
			if (ent.Block == null)
				return false;
			WriteEntityHeader(ent as CADPlotEntity);
			if (ent.TextOverride != String.Empty)
				WriteString(1, ent.TextOverride); // Dimension text explicitly entered by the user

			if (ent.Style != null)
				WriteString(3, ent.Style.Name);
			WriteString(2, NormalizeBlockName(ent.Block.Name));//The name of the (anonymous) BLOCK containing the dimension
			WritePoint(10, ent.DefPoint);
			WritePoint(11, ent.MiddlePoint);
			WriteExtrusion(ent.Extrusion);
			WriteInt(70, (int)ent.Flags);
			WriteInt(71, 5);
			WriteDouble(42, ent.measuredLength);//Actual measurement
			WriteExtrudedPoint(12, ent.Point, ent.Extrusion);//Insertion point for clones of a dimension Baseline, ordinate, and rotated dimensions

			// Only the low five bits select the type: flags 33 give 33 & 31 = 1, an aligned
			// dimension. Types above 6 get no type subclass or extra points.
			int cs = (ent.Flags & 0x1f);
			if ((cs > -1) && (cs < 7))
				WriteSubclass(DimensionSubclassNames[cs] + "Dimension");
			switch (cs)
			{
				// Rotated dimensions write the Aligned subclass first and then a Rotated subclass
				// after the angle.
				case 0:// rotated
					WritePoint(13, ent.LinDefPoint1);
					WritePoint(14, ent.LinDefPoint2);
					
					WriteDouble(50, ent.angle);//Angle of rotated, horizontal, or vertical dimensions
					WriteSubclass(@"RotatedDimension");
					break;
				case 1: //aligned
				case 6: //ord
					WritePoint(13, ent.LinDefPoint1);//First point of dimension line
					WritePoint(14, ent.LinDefPoint2);//Second point of dimension line
					break;
				case 2:
				case 5: //3p angul
					WritePoint(13, ent.LinDefPoint1);
					WritePoint(14, ent.LinDefPoint2);
					WritePoint(15, ent.RadDefPoint);//Angular dimension's center point
					WritePoint(16, ent.ArcDefPoint);//Point defining dimension arc for angular dimensions
					break;
				case 3:
				case 4: //radial
					WritePoint(15, ent.RadDefPoint);//Definition point for diameter, radius, and angular dimensions
					WriteDouble(40, ent.LeaderLength);//Leader length for radius and diameter dimensions
					break;
				default:
					break;
			}
			return true;
		}
		/// <summary>
		/// Writes MTEXT; the text is escaped first and then split into chunks.
		/// </summary>
		private bool WriteMText(CADMText ent) 
		{
			WriteEntityHeader(ent as CADPlotEntity);

			// Text Color
			WriteColor(ent.Color);

			WritePoint(10, ent.Point); //ins point
			WriteDouble(40, ent.Height);
			string s = GetEncodedText(ent);
			// i is the number of whole chunks and k starts at 1, so i - 1 chunks go to code 3 and
			// the rest to code 1. A 600-character text gives one 250-character chunk and a
			// 350-character remainder; 400 characters go entirely to code 1.
			for (int i = (int)Math.Floor(s.Length / (double)MTextChunkLength), k = 1; k < i; k++)
			{
				WriteLimitedString(3, MTextChunkLength, s);
				if (s.Length > MTextChunkLength)
					s = s.Substring(MTextChunkLength);
			}
			WriteString(1, s);
			WriteDouble(50, ent.Angle);
			WriteDouble(41, ent.RectWidth);
			if (ent.Style != null) WriteString(7, EncodeString(ent.Style.Name));
			WriteInt(71, (int)ent.Align);
			if (ent.HasSecond) WritePoint(11, ent.Point1);
			WriteExtrusion(ent.Extrusion);

			return true;
		}
		/// <summary>
		/// Writes at most strng characters of v under the given code.
		/// </summary>
		private void WriteLimitedString(int code, int strng, string v)
		{
			WriteCode(code);
			string str = v;
			if (v.Length < (strng))
                writer.WriteLine(str);
			else
                writer.WriteLine(v.Substring(0, strng));
		}

		/// <summary>
		/// Writes TEXT, ATTRIB or ATTDEF; attributes take their value through GetEncodedText and
		/// add tag, flags and vertical alignment after their subclass.
		/// </summary>
		private bool WriteText(CADText entity) 
		{ 
			WriteEntityHeader(entity as CADPlotEntity);
			WritePoint(10, entity.Point);
			WriteDouble(40, entity.Height);
			WriteString(1, GetEncodedText(entity));
			WriteDouble(50, entity.Rotation);
			WriteDouble(41, entity.WidthScale);
			WriteDouble(51, entity.ObliqueAngle);
			WriteString(7, EncodeString(entity.Style.Name));
			WriteInt(71, (int)entity.Generation);
			WriteInt(72, (int)entity.HAlign);
			if (entity.HasSecond)
				WritePoint(11, entity.Point1);
			WriteExtrusion(entity.Extrusion);
            if (entity.EntType == EntityType.Text)
            {
                WriteSubclass(@"Text");
                WriteInt(73, (int)entity.VAlign);
            }
            else
            {
                if (entity.EntType == EntityType.Attrib)
                {
                    WriteSubclass(@"Attribute");
                }
                else
                {
                    // An attribute definition writes its Tag at code 3 as well as at code 2.
                    WriteSubclass(@"AttributeDefinition");
                    WriteString(3, ((CADAttdef)entity).Tag);
                }
                WriteString(2, ((CADAttdef)entity).Tag);
                WriteInt(70, (int)(((CADAttdef)entity).Flags));
                WriteInt(74, (int)(entity.VAlign));
            }

            return true;
		}
		
		/// <summary>
		/// Inserts without a block return false; attributes follow the INSERT when present,
		/// announced by 66 and closed by SEQEND.
		/// </summary>
		private bool WriteInsert(CADInsert entity)
		{
            if (entity.Block == null) return false;
            int attSize = entity.Attribs.Count;
			WriteEntityHeader(entity as CADPlotEntity);
			if (attSize > 0)
				WriteInt(66, 1);//objects follow after the attrib
			// Name handling matches EnumerateBlocks: normalized, uppercased, hash code for an
			// empty name, then encoded.
			string blockName = NormalizeBlockName(entity.Block.Name).ToUpper();
			if (blockName == "")
				blockName = entity.Block.GetHashCode().ToString();
			WriteString(2, EncodeString(blockName));
			WritePoint(10, entity.VertexPoint);//base point of the block being referenced
			WriteDouble(41, entity.Scale.X);
			WriteDouble(42, entity.Scale.Y);
			WriteDouble(43, entity.Scale.Z);
			// An angle of 0 is omitted.
			if (entity.Angle != 0.0f)
				WriteDouble(50, entity.Angle);

			WriteExtrusion(entity.Extrusion);
			if (entity is CADMInsert)
			{
				CADMInsert mEnt = entity as CADMInsert;
				WriteInt(70, (int)mEnt.NumCols);
				WriteInt(71, (int)mEnt.NumRows);
				WriteDouble(44, mEnt.ColSpacing);
				WriteDouble(45, mEnt.RowSpacing);
			}
			if (attSize > 0)
			{
				for (int n = 0; n < attSize; n++)
					WriteText((CADText)entity.Attribs[n]);
				BeginEntity(null, @"SEQEND");
			}
			return true;
		}

		/// <summary>
		/// Versions above 3 get a SPLINE; earlier ones get the entity written as a polyline.
		/// </summary>
		private bool WriteSpline(CADSpline entity)
		{ 
			if ((int)Version > 3)
			{
				WriteEntityHeader(entity as CADPlotEntity);
				WriteInt(70, entity.Flags);
				WriteInt(71, (int)entity.Degree);
				// The control-point form is used while the knot count is at most ControlCount + 4;
				// 10 control points allow 14 knots, and more knots switch to writing PolyPoints as
				// fit points.
				if (entity.Knots.Count <= entity.ControlCount + 4)
				{
					WriteInt(72, entity.Knots.Count);
					WriteInt(73, entity.ControlCount);
					if (entity.IsByAngles)
					{
						WriteInt(74, entity.FitCount);
						WritePoint(12, entity.BeginningTangent);
						WritePoint(13, entity.EndingTangent);
					}
					for (int i = 0; i < entity.Knots.Count; i++)
					{
						WriteDouble(40, Convert.ToSingle(entity.Knots[i]));
					}
					for (int i = 0; i < entity.ControlCount; i++)
					{
						WritePoint(10, entity.Controls[i]);
					}
					for (int i = 0; i < entity.Weights.Count; i++)
					{
						WriteDouble(41, Convert.ToSingle(entity.Weights[i]));
					}
					if (entity.IsByAngles)
					{
						for (int i = 0; i < entity.FitCount; i++)
						{
							WritePoint(11, entity.Fit[i]);
						}
					}
				}
				else
				{
					WriteInt(74, entity.PolyPoints.Count);
					for (int i = 0; i < entity.PolyPoints.Count; i++)
					{
						WritePoint(11, entity.PolyPoints[i]);
					}
				}
			}
			else
				WritePolyline(entity as CADPolylineBase);
			return true;
		}
		/// <summary>
		/// Writes one VERTEX of a POLYLINE on the parent's layer and color. The subclass depends on
		/// the mesh kind: flags 0x80 in a face mesh give a face record, and bit 0x40 in a polygon
		/// mesh a mesh vertex.
		/// </summary>
		private void WriteVertex(CADVertex ent, bool isFaceCntr, bool isMesh, CADPolyLine ctrPoly, string layerName)
		{
			BeginEntity(null, @"VERTEX", layerName);

			if (isFaceCntr && (ent.flags == 0x80))
				WriteSubclass(@"FaceRecord");
			else
			{ // AcDbVertex first
				WriteSubclass(@"Vertex");
				if (isMesh && ((ent.flags & 0x40)!=0)) // Polygon mesh
					WriteSubclass(@"PolygonMeshVertex");
				else if (isFaceCntr && (ent.flags!=0x80)) // Face vertex
					WriteSubclass(@"PolyFaceMeshVertex");
				else
					WriteSubclass(@"3dPolylineVertex");
			}
			WriteColor(ctrPoly.Color);

			DPoint nrkPt = ent.Point;
			// ccv converts the point with the parent polyline's extrusion before it is written.
			CADConst.ccv(ref nrkPt, ctrPoly.Extrusion);
			WritePoint(10, (nrkPt));
			if (ent.StartWidth != 0)
				WriteDouble(40, ent.StartWidth);
			if (ent.EndWidth != 0)
				WriteDouble(41, ent.EndWidth);
			if (ent.Bulge != 0)
				WriteDouble(42, ent.Bulge);
			WriteInt(70, (int)ent.Flags);
			// Face indexes are written only when at least one is nonzero.
			if ((ent.PolyFaceVertexIndex1 != 0) ||(ent.PolyFaceVertexIndex2 != 0) ||(ent.PolyFaceVertexIndex3 != 0) ||(ent.PolyFaceVertexIndex4 != 0))
			{
				WriteInt(71, ent.PolyFaceVertexIndex1);
				WriteInt(72, ent.PolyFaceVertexIndex2);
				WriteInt(73, ent.PolyFaceVertexIndex3);
				WriteInt(74, ent.PolyFaceVertexIndex4);
			}			
		}

		/// <summary>
		/// Returns false and writes nothing when there are no vertices and no PolyPoints.
		/// LWPolyline writes 2D vertices; Polyline and DWGPolyline write a POLYLINE with VERTEX
		/// entries and SEQEND; other types build a 3D POLYLINE from PolyPoints.
		/// </summary>
		private bool WritePolyline(CADPolylineBase ent) 
		{
			CADPolyLine ply = ent as CADPolyLine;
			bool wasPolygon = ply.Count > 0 || ply.PolyPoints.Count > 0;
			if (!wasPolygon)	
				return wasPolygon;
			switch (ply.EntType)
			{
				case EntityType.LWPolyline:
				{
					WriteEntityHeader((CADPlotEntity)ply);

					WriteThickness(ply.ZThick);
					if (ply.Count > 0)
						WriteDouble(38, ((CADVertex)ply.Entities[0]).Point.Z);
					WriteInt(90, ply.Count);
					WriteInt(70, ply.Flags);
					if (ply.GlobalWidth != 0)
						WriteDouble(43, ply.GlobalWidth);
					{
						int cnt = ply.Count;
						for (int i = 0; i < cnt; i++)
						{
							CADVertex vertex = (CADVertex)ply.Entities[i];
							Write2DPoint(10, new DPoint(vertex.point.X, vertex.point.Y, 0));
							// Per-vertex widths are written as a pair when either is nonzero.
							if (vertex.StartWidth != 0 || vertex.EndWidth != 0)
							{
								WriteDouble(40, vertex.StartWidth);
								WriteDouble(41, vertex.EndWidth);
							}
							if (vertex.Bulge != 0)
								WriteDouble(42, vertex.Bulge);
						}
					}

					WriteExtrusion(ply.Extrusion);

					break;
				}
				case EntityType.DWGPolyline:
				case EntityType.Polyline:
				{//polyline 3d
					bool isMesh = ply.IsPolygonMesh;
					bool isFaceMesh = ply.IsPolyFaceMesh;
					if (isMesh)
						WriteEntityHeader((CADPlotEntity)ply, EntityNames[6], @"PolygonMesh");
					else if (isFaceMesh)
						WriteEntityHeader((CADPlotEntity)ply, EntityNames[6], @"PolyFaceMesh");
					else
						WriteEntityHeader((CADPlotEntity)ply, EntityNames[6], @"3dPolyline");
					// 66 = 1 announces that VERTEX entities follow until SEQEND.
					WriteInt(66, 1);
					WritePoint(10, DPoint.Empty);
					WriteThickness(ply.ZThick);
					WriteInt(70, ply.Flags);
					{
						// Without a global width the default start and end widths are written;
						// otherwise the global width fills both.
						if (ply.GlobalWidth == 0)
						{
							WriteDouble(40, ply.defaultWidth);
							WriteDouble(41, ply.defaultEndWidth);
						}
						else
						{
							WriteDouble(40, ply.GlobalWidth);
							WriteDouble(41, ply.GlobalWidth);
						}
					}
					if (ply.MeshM > 0)
						WriteInt(71, ply.MeshM);
					if (ply.MeshN > 0)
						WriteInt(72, ply.MeshN);
					{
						int cnt = ply.Count;
						for (int i = 0; i < cnt; i++)
						{
							WriteVertex((CADVertex)ply.Entities[i], isFaceMesh, isMesh, ply, GetLayerName(ent));
						}
					}
					BeginEntity(null, @"SEQEND");
					break;
				}
				default:
				{//polyline 3d
					WriteEntityHeader((CADPlotEntity)ply, EntityNames[6], @"3dPolyline");
					WriteInt(66, 1);
					WritePoint(10, DPoint.Empty);
					WriteThickness(ply.ZThick);
					// 0x8 is the DXF 3D polyline flag, added to the entity's own flags; each
					// vertex gets flag 32, the 3D polyline vertex flag.
					WriteInt(70, ply.Flags | 0x8);
					int cnt = ply.PolyPoints.Count;
					for (int i = 0; i < cnt; i++)
					{
						BeginEntity(null, @"VERTEX");
						WriteSubclass(@"Vertex");
						WriteSubclass(@"3dPolylineVertex");
						WritePoint(10, ply.PolyPoints[i]);
						WriteInt(70, 32);
					}
					BeginEntity(null, @"SEQEND");
					break;
				}
			}
			return wasPolygon;
		}
		
		/// <summary>
		/// Versions above 3 get an ELLIPSE; earlier ones get a polyline.
		/// </summary>
		private bool WriteEllipse(CADEllipse ent) 
		{
			if ((int)Version > 3)
			{
				WriteEntityHeader(ent as CADPlotEntity);
				WriteExtrudedPoint(10, ent.Point, ent.Extrusion);
				WriteExtrudedPoint(11, ent.RadPt, ent.Extrusion);
				WriteDouble(40, ent.Ratio);
				// Start and end angles are written, in radians, only when they differ by more than
				// 1e-6; equal angles leave a full ellipse.
				if (Math.Abs(ent.StartAngle - ent.EndAngle) > 1e-6)
				{ 
					WriteDouble(41, (float)CADMath.Radian(ent.StartAngle));
					WriteDouble(42, (float)CADMath.Radian(ent.EndAngle));
				}
	
			}
			else
				WritePolyline(ent as CADPolylineBase);
			return true;
		}
		/// <summary>
		/// Writes the arc's center and radius, then the Arc subclass and the angles as stored.
		/// </summary>
		private bool WriteArc(CADArc entity) 
		{
			WriteEntityHeader(entity as CADPlotEntity);
			WriteThickness(entity.ZThick);
			WritePoint(10, entity.Point);
			WriteDouble(40, entity.Radius);
			WriteSubclass(@"Arc");
			WriteDouble(50, entity.StartAngle);
			WriteDouble(51, entity.EndAngle);
			return true;
		}
		private bool WriteCircle(CADCircle entity) 
		{
			WriteEntityHeader(entity as CADPlotEntity);
			WriteThickness(entity.ZThick);
			WritePoint(10, entity.Point);
			WriteDouble(40, entity.Radius);
			return true;
		}
		private bool WriteSolid(CADSolid drawentity) 
		{
			WriteEntityHeader(drawentity as CADPlotEntity);
			WriteExtrudedPoint(10, drawentity.Point, drawentity.Extrusion);
			WriteExtrudedPoint(11, drawentity.Point1, drawentity.Extrusion);
			WriteExtrudedPoint(12, drawentity.Point2, drawentity.Extrusion);
			WriteExtrudedPoint(13, drawentity.Point3, drawentity.Extrusion);
			return true;
		}
		private bool WriteLine(CADLine entity) 
		{ 
			WriteEntityHeader(entity as CADPlotEntity);
			WriteThickness(entity.ZThick);
			WritePoint(10, entity.Point);
			WritePoint(11, entity.Point1);

			return true;
		}
		
		private bool WritePointEntity(CADPoint entity) 
		{
			WriteEntityHeader(entity as CADPlotEntity);
			WriteThickness(entity.ZThick);
			WritePoint(10, entity.Point);
			return true;
		}
		/// <summary>
		/// Picks entity and subclass names from EntityNames and SubclassNames using EntType + 1.
		/// </summary>
		private void WriteEntityHeader(CADPlotEntity entity) 
		{ // also lineweight
			WriteEntityHeader(entity, EntityNames[(int)entity.EntType + 1], SubclassNames[(int)entity.EntType + 1]);
		}

		/// <summary>
		/// Callback used by EnumerateBlocks; WriteBlock and WriteBlockRecord both fit it.
		/// </summary>
		internal delegate void BlockVisitor(CADBlock block, string name);
	}
}
