/*
 * Holds the lifetime code of the HPGL converter and reader and the character tables the reader
 * uses. An HpglReader is built on an HpglConverter, registers itself as that converter's reader,
 * and creates its 256 pens, section, object lists, raster palette and two SignTables up front; its
 * Dispose releases them in turn. SignTable keeps an ordered list of characters that Initialize can
 * replace.
 */
using System;
using System.Collections ;
using System.Drawing.Imaging;

using CADImport;
using CADImport.KernelObject;
using CADImport.Export.MetaExport;

using CADImport.HPGL2.Textes;

namespace HpglInternal
{
												 /*   CLASS  HpglConverter   */



	/// <summary>
	/// Summary description for HPGLConverter_Objects.
	/// </summary>
	internal partial class HpglConverter : CADImport.CADConverter
	{
	
		private HpglReader HpFile;

		public HpglConverter()
		{
		}
		public override void Dispose()
		{
			// HpFile is disposed and dropped before the base cleanup runs.
			CADImport.CADConst.DisposeObject(HpFile);
			HpFile = null;
			base.Dispose ();
		}
		public override void Initialize()
		{
			base.Initialize ();
			this.InitializeSections();
			ClearStruct();
		}

	}


	/// <summary>
	/// Summary description for AGLP.
	/// </summary>		 
	internal partial class HpglReader : System.IDisposable
	{
		protected CADImport.CADConverter	 converter;		

		private byte[]	 FileBufer;
		internal int	bufferPosition;
		internal long	streamLength;
		private ushort	iResLevel;
		#region// Predicates
		// predicates.
		private	bool	CheckColorRange;
		private	bool	ColorRange2b;
		private bool	Pw2Wamm;
		#endregion
		private CADImport.CADLayout			FileLayoutcurrent;
		private string	FileName;
		private string	DirName;
		private int		iFileVersion;
		private	bool	FileVer17;
		private	bool	colexttr;
		private float	FPositionX;
		private bool	DrawPoints;
		private CADImport.DPoint	PixMin;
		private CADImport.DPoint	PixMax;
		// Scale factors for scale transformation.
		private CADImport.DPoint    SC;
		private CADImport.DPoint	SP;
		private CADImport.DPoint	SW;
		private CADImport.DPoint	VW;
		private CADImport.DPoint	ID;
		private CADImport.DPoint	SI;

		
		private double			local_yeilded_wamm_converter;
		private double			local_xeilded_wamm_converter;
		private double			local_xeilded_pts_converter;
		private	float			local_one_mm_pts;
		private CADImport.DPoint		DSPoint;
					
		internal HpglPen[] penTable;
		private int			Object_Count;
		private System.Collections.ArrayList	pObjs;
		private int			objtype;
		private CADImport.FlatPoly			FlatPolyLine;
		private int			PolyLineIdx;
		private CADImport.CADLineType				lt_stored;
		
		private System.Collections.ArrayList	Scopus;
		
		private CADImport.FlatHatch				fh;
		private int			hat_Idx;
		private CADImport.DPoint		RotatePoint;		
		private CADImport.DPoint		SymbolSize;


		private CADImport.CADSection		HpSection;
		private HpglPalette					hpLineBuf;						//  
		private bool				saveGarb;
		private int					PenWidthCount;
		/// <summary>
		/// Static and shared by all readers; HPGLImage copies it into its DefaultDpi when
		/// constructed.
		/// </summary>
		public	static int			DefaultDpi = 0;

		private int					m_TextCount;
		private bool				isActive = true;
		internal	bool			HasOutline;
		internal CADImport.Sorting.ClippedInsert	Output;
		internal float				PenThickness;
		internal byte				ShadeLevel;
		internal float				Tolerance;
		private char[]				charDict;
		private SignTable					myDecryptDict;
		private SignTable					myDefaultDict;
		internal double				maxLength;

		internal int				outputDpi;
		internal CADImport.CADImageEnt		currentEntity;

		#region Constructor
		
		public HpglReader(CADImport.CADConverter	conv)
		{
			this.SP			=new CADImport.DPoint(1,1,1);
			// The converter must be an HpglConverter: the next line casts it and stores this
			// reader on it, and any other type throws InvalidCastException.
			converter		= conv;
			
			((HpglConverter) converter).HPReader		= this;
			 // Every one of the 256 pen slots gets an object, so any byte-sized pen index finds a
			 // pen.
			 penTable		= new HpglPen[256];
			for(int i=0;i<penTable.Length;i++)
			{
				penTable[i]=new HpglPen();
			}
			HpSection	= new CADImport.CADSection();
			pObjs		= new System.Collections.ArrayList();
			Scopus		= new System.Collections.ArrayList();
			// The raster palette keeps this reader as its owner and hands finished pictures back
			// to it through AddRasterImage.
			hpLineBuf	= new HpglPalette(this);
			saveGarb	= false;
			PenWidthCount = 300;
			
			Reset();
			// Codes 65 to 255 give 191 characters, so charDict[0] is 'A' and charDict[190] is code
			// 255.
			this.charDict		=new char[191];
			for(int i=65;i<256;i++)
			{
				charDict[i-65]=(char)i;
			}
			
			myDefaultDict	= new SignTable(charDict);
			// Initialize clears the table first, so each dictionary ends up holding only the given
			// alphabet and the charDict entries are dropped.
			myDefaultDict.Initialize(HpglDefaults.defaultAlphabet);
			myDecryptDict	= new SignTable(charDict);
			myDecryptDict.Initialize(HpglDefaults.acadDecodingAlphabet);
			outputDpi=300;
			maxLength=1016;
		}
		#endregion
		#region IDisposable Members

		public void Dispose()
		{
			// FileBufer
			this.FileBufer = null;
			// FileName
			this.FileName = null;
			this.DirName = null;
			this.penTable = null;
            // The null checks keep a second Dispose from throwing on these lists, which are
            // already null by then.
            if (pObjs != null)
            {
                pObjs.Clear();
            }
			this.pObjs = null;
			this.FlatPolyLine = null;
			this.lt_stored = null;
			if (Scopus != null){ Scopus.Clear();}  
			this.Scopus = null;
			this.fh = null;
			// Owned helpers are disposed through DisposeObject before their references are
			// cleared.
			CADImport.CADConst.DisposeObject(HpSection);
			CADImport.CADConst.DisposeObject(hpLineBuf);
			CADImport.CADConst.DisposeObject(Output);
			this.HpSection=null;
			this.hpLineBuf=null;
			this.Output=null;
			
			this.charDict=null;
			CADImport.CADConst.DisposeObject(myDefaultDict);
			CADImport.CADConst.DisposeObject(myDecryptDict);
			this.myDefaultDict=null;
			this.myDecryptDict=null;
			currentEntity=null;
		}
		#endregion

	}
	/// <summary>
	/// Summary description for SignTable.
	/// </summary>
	internal class SignTable: System.IDisposable
	{
		#region cfields
		/// <summary>
		/// Boxed chars in the order given, so Items[i] is the i-th character passed in.
		/// </summary>
		public System.Collections.ArrayList Items;
		#endregion cfields
		#region ctors
		public SignTable(char[] signs)
		{
			Items=new System.Collections.ArrayList();
			Items.Clear();
			for (int i = 0; i < signs.Length; i++)
			{
				Items.Add(signs[i]);
			}
		}
		#endregion ctors
		#region Members
		public void Initialize(char[] alphabet)
		{
			// Earlier contents, including those from the constructor, are discarded.
			Items.Clear();
			for(int i=0;i<alphabet.Length;i++)
			{
			
				Items.Add(alphabet[i]);
			}
		}
		#endregion Members;
		#region IDisposable Members

		/// <summary>
		/// Items becomes null, so Initialize called after Dispose throws NullReferenceException.
		/// </summary>
		public void Dispose()
		{
			if (Items != null){Items.Clear();}
			this.Items=null;
		}

		#endregion
	}
}
