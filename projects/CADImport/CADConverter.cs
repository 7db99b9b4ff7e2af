using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using BSplines;
using CADImport.FaceModule;

namespace CADImport
{
	public class CADConverter : IDisposable
	{
		#region Private fields

		public FontsParameters SHXSettings
		{
			get
			{
				return this.m_SHXSetting;
			}
		}

		private FontsParameters m_SHXSetting;

		private EventHandler m_AfterReadEvent;

		private bool m_AllArcsAsCurves;

		private bool m_AutoInsert;

		internal CADSection blockSection;

		internal CADTable blockRecordTable;

		private EventHandler m_beforeRead;

		private int m_DefaultLayoutIndex;

		internal CADTable dimStyleTable;

		internal DWGProps dwgProperties;

		private DRect m_Extents;

		private ImportMode m_ImportMode;

		private bool m_IsLoadXrefs;

		private bool m_HasActiveVPort;

		private bool m_PaperSpace;

		private ulong m_MaxHandle;

		internal CADTable layerTable;

		internal CADLayoutCollection layoutCollection;

		internal CADGroup imageDefGroup;

		internal double scaleFactor;

		internal CADTable lineTypeTable;

		internal CADTable mLineStyleTable;

		private CADSection m_Main;

		private int m_NumberOfPartsInSpline;

		private int m_NumberOfPartsInCircle;

		internal static int currentCodePage;

		private CADIterate m_Params;

		internal int pointDisplayStyle;

		private string m_Source;

		internal CADTable m_Styles;

		private CADSection m_Tables;

		internal DRect emptyBox;

		internal bool viewPortCutFlag;

		internal CADMatrix twistMatrix;

		private CADEntityCollection m_xRefs;

		internal List<string> fileNameList;

		internal bool isProcessing;

		private bool m_IsCrossoverMatrix;

		internal StreamReader reader;

		internal int tileModeValue;

		internal float scaleFactorX;

		internal float scaleFactorY;

		internal CADCollection<CADSortEntsTable> sortEntsTables;

		internal bool isBusy;

		internal bool isExtentsRunning;

		internal int revision;

		internal HeadVarStruct headerVars;

		// Names the 001 callers (CADLeader, CADPoint, CADXRef, the painters) and GBRImage use for
		// the members here.
		internal HeadVarStruct headVars { get { return headerVars; } }
		internal HeadVarStruct HeaderVars { get { return headerVars; } }
		internal CADSection blocksSection { get { return blockSection; } }
		internal bool isLoading { get { return isBusy; } set { isBusy = value; } }
		internal bool IsStopped { get { return isBusy; } }
		internal bool IsModelSpace { get { return !PaperSpace; } }
		internal CADConverter CADSettings { get { return this; } }
		internal static int DefaultCodePage { get { return currentCodePage; } }

		private CADVPort m_vPortActive;

		private CADTable m_vPort;

		internal bool readCompleted;

		private EventHandler m_OnCreateEvent;

		private EventHandler m_OnInsertEvent;

		private EventHandler m_OnReadEvent;

		private CADXRefResolver m_OnResolveXRefEvent;

		private EventHandler m_OnViewPortEvent;

		private EventHandler m_onXRefEvent;

		#endregion

		public event EventHandler AfterReadEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.m_AfterReadEvent = (EventHandler)Delegate.Combine(this.m_AfterReadEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.m_AfterReadEvent = (EventHandler)Delegate.Remove(this.m_AfterReadEvent, value);
			}
		}

		public event EventHandler BeforeReadEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.m_beforeRead = (EventHandler)Delegate.Combine(this.m_beforeRead, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.m_beforeRead = (EventHandler)Delegate.Remove(this.m_beforeRead, value);
			}
		}

		/// <summary>
		/// Функция получения числового представления типа стрелки в DWG по названию 
		/// </summary>
		/// <param name="str">Строка - название типа</param>
		/// <param name="defVal">Значение по умолчанию</param>
		/// <returns>Если функция не смогла сопоставить название типу, то возвращается результат defVal,</returns>
		public byte GetArrowTypeByName(string str, byte defVal)
		{
			byte result = defVal;
			string text = str;
			// An empty name returns defVal. Otherwise the name is uppercased and given a leading
			// '_' so it matches the entries in CADConst.ArrowNames; the index of the match is the
			// arrow type.
			if (str.Length > 0)
			{
				text = text.ToUpper();
				if (str[0] != '_')
				{
					text = '_' + text;
				}
				for (int i = 0; i < CADConst.ArrowNames.Length; i++)
				{
					if (!(text != CADConst.ArrowNames[i]))
					{
						result = (byte)i;
						break;
					}
				}
			}
			return result;
		}

		public int GetDWGCodePage(string str)
		{
			int result = 0;
			string text = str.ToUpper();
			// The digits after the prefix are parsed with HexToInt; the result is 0 when no prefix
			// is recognised.
			int num = text.IndexOf("ANSI_");
			if (num >= 0)
			{
				result = CADConst.HexToInt(text.Substring(num + 5, text.Length - num - 5), 0);
			}
			else if ((num = text.IndexOf("DOS")) >= 0)
			{
				result = CADConst.HexToInt(text.Substring(num + 3, text.Length - num - 3), 0);
			}
			else if ((num = text.IndexOf("ISO")) >= 0)
			{
				int num2 = -1;
				// The dash is searched from the start of the whole string, so a dash before "ISO"
				// gives a negative length and Substring throws.
				if ((num2 = text.IndexOf('-', 0)) >= 0)
				{
					num += 3;
					result = CADConst.HexToInt(text.Substring(num, num2 - num), 0);
					num2 = CADConst.HexToInt(text.Substring(num2 + 1, text.Length - num2 - 1), 0);
					// For ISO 8859 strings the result becomes 28590 plus the part number that
					// follows the dash.
					if (result == 8859)
					{
						result = 28590 + num2;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Получение версии DWG из строки версии
		/// </summary>
		/// <param name="str">Строка версии</param>
		/// <returns>Версия чертежа. 255 - ошибка</returns>
		public byte GetDWGVersion(string str)
		{
			byte result = 0;
			try
			{
				// A string shorter than six characters, or empty, throws inside the try block and
				// returns 255. Strings not starting with "AC" map to 1.
				if (str[0] == 'A' && str[1] == 'C')
				{
					int num = CADConst.HexToInt(str.Substring(2, 4), 0);
					int num2 = num;
					switch (num2)
					{
						case 1002:
						case 1003:
						case 1004:
							result = 0;
							break;
						case 1006:
							result = 1;
							break;
						case 1009:
							result = 3;
							break;
						case 1012:
						case 1013:
							result = 4;
							break;
						case 1014:
							result = 5;
							break;
						case 1015:
							result = 6;
							break;
						case 1018:
							result = 7;
							break;
						case 1021:
							result = 8;
							break;
						case 1024:
							result = 9;
							break;
						case 1027:
							result = 10;
							break;
						default:
							// Unknown AC codes give 3 when the parsed number is positive and 2
							// otherwise.
							result = (byte)(2+Convert.ToByte(num>0));
							break;
					}
				}
				else
				{
					result = 1;
				}
				return result;
			}
			catch (Exception)
			{
				result = 255;
				return result;
			}
		}

		/// <summary>
		/// Рисовать ли wipeoutы (залитые белые полигоны). По-умолчанию = false
		/// </summary>
		public bool IsHideWipeouts
		{
			get { return m_bIsHideWipeouts; }
			set { m_bIsHideWipeouts = value; }
		}
		bool m_bIsHideWipeouts = false;

		public event EventHandler OnCreateEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.m_OnCreateEvent = (EventHandler)Delegate.Combine(this.m_OnCreateEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.m_OnCreateEvent = (EventHandler)Delegate.Remove(this.m_OnCreateEvent, value);
			}
		}

		public event EventHandler OnInsertEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.m_OnInsertEvent = (EventHandler)Delegate.Combine(this.m_OnInsertEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.m_OnInsertEvent = (EventHandler)Delegate.Remove(this.m_OnInsertEvent, value);
			}
		}

		internal event EventHandler OnReadEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.m_OnReadEvent = (EventHandler)Delegate.Combine(this.m_OnReadEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.m_OnReadEvent = (EventHandler)Delegate.Remove(this.m_OnReadEvent, value);
			}
		}

		/// <summary>
		/// Функция, вызываемая, если в чертеже пристутствуют внешние ссылки.
		/// </summary>
		public event CADXRefResolver OnResolveXRefEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.m_OnResolveXRefEvent = (CADXRefResolver)Delegate.Combine(this.m_OnResolveXRefEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.m_OnResolveXRefEvent = (CADXRefResolver)Delegate.Remove(this.m_OnResolveXRefEvent, value);
			}
		}

		public event EventHandler OnViewPortEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.m_OnViewPortEvent = (EventHandler)Delegate.Combine(this.m_OnViewPortEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.m_OnViewPortEvent = (EventHandler)Delegate.Remove(this.m_OnViewPortEvent, value);
			}
		}

		internal event EventHandler OnXRefEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.m_onXRefEvent = (EventHandler)Delegate.Combine(this.m_onXRefEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.m_onXRefEvent = (EventHandler)Delegate.Remove(this.m_onXRefEvent, value);
			}
		}

		#region Public Fields

		public ulong MaxHandle
		{
			get { return this.m_MaxHandle; }
			set { this.m_MaxHandle = value; }
		}

		public HeadVarStruct HeadStruct
		{
			get { return this.headerVars; }
			set { this.headerVars = value; }
		}

		internal bool Measurement
		{
			get
			{
				return headerVars.Measurement;
			}
		}

		public void SetHandle(CADEntity ent)
		{
			if (ent == null) return;
			ulong hand = ent.Handle;
			// Entities with no handle get the next free one, for example a max of 0x1A gives 0x1B.
			// Existing handles only raise the max, so later new handles never reuse them.
			if (hand == 0)
			{
				m_MaxHandle++;
				ent.Handle = m_MaxHandle;
				return;
			}
			if (m_MaxHandle < hand) m_MaxHandle = hand;
		}

		public bool AllArcsAsCurves
		{
			get { return m_AllArcsAsCurves; }
			set { m_AllArcsAsCurves = value; }
		}

		public CADBlock Block
		{
			// The bool picks layout 1 (paper space) when set, otherwise layout 0 (model space).
			get { return Layouts[Convert.ToInt32(m_PaperSpace)].PaperSpaceBlock; }
		}

		public float Angle
		{
			get
			{
				return ActiveVPort.ViewTwistAngle;
			}
			set
			{
				ActiveVPort.ViewTwistAngle = value;
			}
		}

		public bool AutoInsert
		{
			get
			{
				return m_AutoInsert;
			}
			set
			{
				m_AutoInsert = value;
			}
		}

		public CADEntityCollection Blocks
		{
			get
			{
				return blockSection.EntityList;
			}
		}

		public DPoint VPort
		{
			get
			{
				return ActiveVPort.ViewDirection;
			}
			set
			{
				ActiveVPort.ViewDirection = value;
			}
		}

		public CADEntityCollection VPorts
		{
			get
			{
				return m_vPort.EntityList;
			}
		}

		public int CodePage
		{
			get
			{
				return currentCodePage;
			}
			set
			{
				currentCodePage = value;
			}
		}

		/// <summary>
		/// Gets or sets the default layout index.
		/// </summary>
		/// <returns>
		/// -1 auto detect, 0 - ModelSpace, Others - PaperSpace
		/// </returns>
		public int DefaultLayoutIndex
		{
			get
			{
				if (m_DefaultLayoutIndex == -1)
				{
					// With auto-detect (-1), paper space is chosen only when TILEMODE is 0 and a
					// paper layout exists. The result is cached, so later changes to tileModeValue
					// do not affect it.
					if (tileModeValue == 0 && layoutCollection.Count > 1)
					{
						m_DefaultLayoutIndex = 1;
					}
					else
					{
						m_DefaultLayoutIndex = 0;
					}
				}
				return m_DefaultLayoutIndex;
			}
			set
			{
				m_DefaultLayoutIndex = value;
			}
		}

		public DWGProps DWGPROPS
		{
			get
			{
				return this.dwgProperties;
			}
		}

		public CADEntityCollection DimensionStyles
		{
			get { return dimStyleTable.EntityList; }
		}

		public bool IsCrossoverMatrix
		{
			get { return m_IsCrossoverMatrix; }
			set { m_IsCrossoverMatrix = value; }
		}

		public bool IsLoadXrefs
		{
			get
			{
				return m_IsLoadXrefs;
			}
			set
			{
				m_IsLoadXrefs = value;
			}
		}

		public bool HasActiveVPort
		{
			get
			{
				return m_HasActiveVPort;
			}
			set
			{
				m_HasActiveVPort = value;
			}
		}

		internal bool PaperSpace
		{
			get
			{
				return m_PaperSpace;
			}
			set
			{
				m_PaperSpace = value;
			}
		}

		public CADEntityCollection Entities
		{
			get
			{
				return Block.EntityList;
			}
		}

		public DRect Extents
		{
			get
			{
				return m_Extents;
			}
			set
			{
				m_Extents = value;
			}
		}

		internal ImportMode ImportMode
		{
			get
			{
				return m_ImportMode;
			}
			set
			{
				m_ImportMode = value;
			}
		}

		public bool Is3D
		{
			get
			{
				// Any X or Y component in the view direction means the view is not straight down
				// the Z axis.
				return VPort.X != 0.0 || VPort.Y != 0.0;
			}
		}

		public CADEntityCollection Layers
		{
			get
			{
				if (layerTable != null)
				{
					return layerTable.EntityList;
				}
				return null;
			}
		}

		public CADLayoutCollection Layouts
		{
			get
			{
				return layoutCollection;
			}
		}

		public CADEntityCollection ImageDefs
		{
			get
			{
				return imageDefGroup.Entities;
			}
		}

		public int LayoutsCount
		{
			get
			{
				return layoutCollection.Count;
			}
		}

		public double LScale
		{
			get
			{
				return headerVars.LScale;
			}
			set
			{
				headerVars.LScale = value;
			}
		}

		public CADEntityCollection LTypes
		{
			get
			{
				if (lineTypeTable != null)
				{
					return lineTypeTable.EntityList;
				}
				return null;
			}
		}

		public CADSection Main
		{
			get { return m_Main; }
		}

		public int NumberOfPartsInSpline
		{
			get
			{
				return m_NumberOfPartsInSpline;
			}
			set
			{
				SetNumberOfPartsInSpline(value);
			}
		}

		public int NumberOfPartsInCircle
		{
			get
			{
				return m_NumberOfPartsInCircle;
			}
			set
			{
				SetNumberOfPartsInCircle(value);
			}
		}

		public CADIterate Params
		{
			get { return m_Params; }
			set { m_Params = value; }
		}

		public int PointDisplayMode
		{
			get
			{
				return pointDisplayStyle;
			}
			set
			{
				pointDisplayStyle = value;
			}
		}

		public string Source
		{
			get { return m_Source; }
			set { m_Source = value; }
		}

		public CADEntityCollection Styles
		{
			get
			{
				if (m_Styles != null)
				{
					return m_Styles.EntityList;
				}
				return null;
			}
		}

		public CADEntityCollection Tables
		{
			get
			{
				return m_Tables.EntityList;
			}
		}

		public bool ViewPortCut
		{
			get { return viewPortCutFlag; }
		}

		public CADEntityCollection XRefs
		{
			get
			{
				return m_xRefs;
			}
		}

		public SHXFontList SHXFonts
		{
			get{return m_SHXSetting.SHXFonts;}
		}

		public CADVPort ActiveVPort
		{
			get
			{
				// When no active viewport is set, one is created on first access and added to the
				// VPorts table, creating that table if needed.
				if (m_vPortActive == null)
				{
					m_vPortActive = new CADVPort();
					if (m_vPort == null)
					{
						SetSection(ConvSection.VPorts, new CADTable());
					}
					m_vPort.AddEntity(m_vPortActive);
				}
				return m_vPortActive;
			}
			set
			{
				m_vPortActive = value;
			}
		}

		#endregion


		private void _initializeProperties()
		{
			m_SHXSetting = new FontsParameters();
			m_SHXSetting.SetParams(CADConst.DefaultSHXParameters);
			m_xRefs = new CADEntityCollection();
			fileNameList = new List<string>();
			m_NumberOfPartsInSpline = 24;
			m_NumberOfPartsInCircle = 47;
			m_DefaultLayoutIndex = -1;
			pointDisplayStyle = 0;
			layoutCollection = new CADLayoutCollection();
			imageDefGroup = new CADGroup();
			m_IsLoadXrefs = true;
			// Two layouts are created at start-up: index 0 for model space and index 1 for paper
			// space. Other code assumes this order.
			this.AddLayout(new CADLayout());
			this.AddLayout(new CADLayout());
			layoutCollection[layoutCollection.Count - 1].Name = CADConst.PaperSpaceName;
			this.Initialize();
			emptyBox = DRect.BadRect;
			viewPortCutFlag = false;
			twistMatrix = new CADMatrix();
			this.twistMatrix.IdentityMat();
			//корректируем системные настройки разделителя дробной части
			CADConst.NumberFormatInfo.NumberDecimalSeparator = ".";
			this.m_Params = new CADIterate();
			if (this.SHXSettings.SearchSHXPaths) m_IsCrossoverMatrix = true;
			dwgProperties = new DWGProps();
		}


		private void _finalizeProperties()
		{
			CADConst.DisposeObject(layoutCollection);
			CADConst.DisposeObject(blockSection);
			CADConst.DisposeObject(dimStyleTable);
			CADConst.DisposeObject(layerTable);
			CADConst.DisposeObject(imageDefGroup);
			CADConst.DisposeObject(lineTypeTable);
			CADConst.DisposeObject(mLineStyleTable);
			CADConst.DisposeObject(m_Main);
			CADConst.DisposeObject(m_Styles);
			CADConst.DisposeObject(m_Tables);
			CADConst.DisposeObject(m_xRefs);
			CADConst.DisposeObject(sortEntsTables);
			CADConst.DisposeObject(m_vPort);
			CADConst.DisposeObject(m_Params);
			CADConst.DisposeObject(m_SHXSetting);
			
			reader = null;
			blockSection = null;
			dimStyleTable = null;
			layerTable = null;
			layoutCollection = null;
			imageDefGroup = null;
			lineTypeTable = null;
			mLineStyleTable = null;
			m_Main = null;
			m_Styles = null;
			m_Tables = null;
			m_xRefs = null;
			fileNameList = null;
			sortEntsTables = null;
			m_vPort = null;
			this.reader = null;
			m_Params = null;
			m_SHXSetting = null;
			// dwgProperties is not set to null here, so its comments are cleared and the
			// reinitialise step then replaces it.
			dwgProperties.ClearComments();
		}

		// Очистка атрибутов конструктора
		internal void Reinitialize()
		{
			this._finalizeProperties();
			this._initializeProperties();
		}

		internal PlaceholderType importState = new PlaceholderType();
		#region "Public Methods"

		/// <summary>
		/// Конструктор
		/// </summary>
		public CADConverter()
		{
			this._initializeProperties();
			this._createHeadStruct();
		}

		private void _createHeadStruct()
		{
			headerVars = new HeadVarStruct();
			headerVars.color = CADConst.clByLayer;
			headerVars.layer = "0";
			headerVars.ELType = CADConst.LineType_ByLayer;
			headerVars.ELTScale = 1;
			headerVars.ELWeight = -1;
			headerVars.CodePage = 0;
			headerVars.DimStyle = "STANDARD";
			headerVars.DimTextStyle = "STANDARD";

			headerVars.dimStyle.AltF = -1;
			headerVars.dimStyle.Alt = false;
			headerVars.dimStyle.Asz = 2.5;
			headerVars.dimStyle.Blk = 0;
			headerVars.dimStyle.Blk1 = 255;
			headerVars.dimStyle.Blk2 = 255;
			headerVars.dimStyle.LrBlk = 255;
			headerVars.dimStyle.Cen = 0;
			headerVars.dimStyle.ClrD = CADConst.clByBlock;
			headerVars.dimStyle.ClrE = CADConst.clByBlock;
			headerVars.dimStyle.ClrT = CADConst.clByBlock;
			headerVars.dimStyle.SD1 = false;
			headerVars.dimStyle.SD2 = false;
			headerVars.dimStyle.SE1 = false;
			headerVars.dimStyle.SE2 = false;
			headerVars.dimStyle.Dec = 4;
			headerVars.dimStyle.Exe = 2.5;
			headerVars.dimStyle.Exo = 1.1;
			headerVars.dimStyle.Gap = 1.1;
			headerVars.dimStyle.LFac = 1;
			headerVars.dimStyle.LwD = -1;
			headerVars.dimStyle.LwE = -1;
			headerVars.dimStyle.Post = "";
			headerVars.dimStyle.Scale = 1;
			headerVars.dimStyle.Tad = 0;
			headerVars.dimStyle.Tih = false;
			headerVars.dimStyle.Tix = 0;
			headerVars.dimStyle.Toh = false;
			headerVars.dimStyle.Txt = 2.5;

			headerVars.TextStyle = "STANDARD";
			headerVars.FilledRadius = 0.5;
			headerVars.InsUnits = InsUnitsStruct.Millimeters;
			headerVars.LScale = 1;
			headerVars.Measurement = false;
			headerVars.PointDisplayMode = 0;
			headerVars.PointDisplaySize = 0;
			headerVars.TextSize = 2.5;
			headerVars.TileMode = 1;
			headerVars.UCSORG = DPoint.Empty;
			headerVars.UCSXDir = new DPoint(1, 0, 0);
			headerVars.UCSYDir = new DPoint(0, 1, 0);
			headerVars.Version = 0;
		}

		public CADLayout ModelLayout
		{
			get { return layoutCollection[0]; }
		}

		internal void PlaceLayout(CADLayout aValue)
		{
			aValue.Converter = this;
			// The model-space block replaces layout 0. A paper-space block with entities is
			// appended as an extra layout; otherwise the layout replaces slot 1. Only the
			// non-model path reaches the index update below.
			if (aValue.PaperSpaceBlock.Name.ToUpper() == CADConst.PSpaceBlockName)
			{
				ReplaceLayout(0, aValue);
				return;
			}
			else
			{
				aValue.Space = CADSpace.Undefined;
				if (aValue.PaperSpaceBlock.Name.ToUpper().IndexOf(CADConst.PaperSpaceBlockName0) != -1 && aValue.PaperSpaceBlock.Count > 0)
				{
					AddLayout(aValue);
				}
				else
				{
					ReplaceLayout(1, aValue);
				}
			}
			if (this.layoutCollection.EntityIndex != null)
			{
				layoutCollection.EntityIndex.AddEntity(aValue);
			}
		}

		internal void ReplaceLayout(int index, CADLayout aValue)
		{
			if (index >= layoutCollection.Count)
			{
				layoutCollection.Entities.Add(aValue);
			}
			else
			{
				// The replacement keeps the existing layout's paper block.
				aValue.paperBlock = Layouts[index].paperBlock;
				layoutCollection[index] = aValue;
			}
		}

		public CADBlock BlockByName(string AName)
		{
			CADEntity res = null;
			blockSection.EntityIndex.TryGetValue(AName.ToUpper(), out res);
			return res as CADBlock;
		}

		public CADLayout LayoutByName(string AName)
		{
			CADEntity res = null;
			layoutCollection.EntityIndex.TryGetValue(AName.ToUpper(), out res);
			return res as CADLayout;
		}

		public int GetCounts(ConvSection aInd)
		{
			CADGroup aSec = GetSection(aInd);
			if (aSec != null)
			{
				return aSec.Count;
			}
			else
			{
				return -1;
			}
		}
		/// <summary> 
		/// Получение любой из секций, из числа секций, определенных декларацией типа ConvSection
		/// </summary>
		/// <param name="Index"> Индекс функции. Один из ConvSection</param>
		/// <returns> ссылка на соответствующую секцию</returns>

		public CADGroup GetSection(ConvSection Index)
		{
			switch (Index)
			{
				case ConvSection.Tables:
					return m_Tables;
				case ConvSection.Blocks:
					return blockSection;
				case ConvSection.DimStyles:
					return dimStyleTable;
				case ConvSection.Entities:
					return this.Block;
				case ConvSection.LTypes:
					return lineTypeTable;
				case ConvSection.Layers:
					return layerTable;
				case ConvSection.Styles:
					return m_Styles;
				case ConvSection.VPorts:
					return this.m_vPort;
				case ConvSection.BlockRecords:
					return this.blockRecordTable;
				case ConvSection.MLine:
					return mLineStyleTable;
				case ConvSection.ImageDefs:
					return imageDefGroup;
				case ConvSection.Layouts:
					return layoutCollection;
			}
			return null;
		}

		/// <summary> 
		/// Установка любой из секций, из числа секций, определенных декларацией типа ConvSection
		/// </summary>
		/// <param name="Index"> Индекс функции. Один из ConvSection</param>
		/// <param name="Value"> Устанавливаемая секция</param>
		/// <returns>Void</returns>

		public void SetSection(ConvSection Index, CADPlotEntity Value)
		{
			switch (Index)
			{
				case ConvSection.Tables:
					this.m_Tables = Value as CADSection;
					break;
				case ConvSection.Blocks:
					this.blockSection = Value as CADSection;
					break;
				case ConvSection.DimStyles:
					this.dimStyleTable = Value as CADTable;
					break;
				case ConvSection.LTypes:
					this.lineTypeTable = Value as CADTable;
					break;
				case ConvSection.Layers:
					this.layerTable = Value as CADTable;
					break;
				case ConvSection.Styles:
					this.m_Styles = Value as CADTable;
					break;
				case ConvSection.VPorts:
					this.m_vPort = Value as CADTable;
					break;
				case ConvSection.BlockRecords:
					this.blockRecordTable = Value as CADTable;
					break;
				case ConvSection.MLine:
					this.mLineStyleTable = Value as CADTable;
					break;
				case ConvSection.ImageDefs:
					this.imageDefGroup = Value as CADGroup;
					break;
				case ConvSection.Layouts:
					this.layoutCollection = Value as CADLayoutCollection;
					break;
			}
		}

		internal void SetPartCounts(CADEntity aEnt, int aCircles, int aSplines)
		{
			m_NumberOfPartsInCircle = aCircles;
			// A part count of 1 or less falls back to the default, 47 for circles and 24 for
			// splines, so a curve always has at least two segments.
			if (m_NumberOfPartsInCircle <= 1)
			{
				m_NumberOfPartsInCircle = 47;
			}
			m_NumberOfPartsInSpline = aSplines;
			if (m_NumberOfPartsInSpline <= 1)
			{
				m_NumberOfPartsInSpline = 24;
			}
			Loads(aEnt);
		}

		private void SetNumberOfPartsInSpline(int value)
		{
			m_NumberOfPartsInSpline = value;
			if (m_NumberOfPartsInSpline <= 1)
			{
				m_NumberOfPartsInSpline = 24;
			}
			// Changing the count reloads the affected entities so they are rebuilt with the new
			// setting. For xrefs inside blocks, only the nested converter's field is set; those
			// entities are not reloaded.
			int Num = this.GetCounts(ConvSection.Entities);
			for (int i = 0; i <= Num - 1; i++)
			{
				if (this.Entities[i] is CADSpline || this.Entities[i] is CADXRef)
				{
					Loads(this.Entities[i]);
				}
			}
			Num = this.GetCounts(ConvSection.Blocks);
			for (int i = 0; i <= Num - 1; i++)
			{
				CADBlock block = (CADBlock)this.Blocks[i];
				int num1 = block.Count;
				for (int j = 0; j <= num1 - 1; j++)
				{
					if (block.Entities[j] is CADSpline)
					{
						Loads(block.Entities[j]);
					}
					else if (block.Entities[j] is CADXRef && ((CADXRef)block.Entities[j]).CADImage != null)
					{
						CADImage cadImage = ((CADXRef)block.Entities[j]).CADImage;
						// The raw value is copied without the fallback for values of 1 or less, so
						// a nested converter can keep 0 or 1.
						cadImage.Converter.m_NumberOfPartsInSpline = value;
					}
				}
			}
		}

		private void SetNumberOfPartsInCircle(int value)
		{
			m_NumberOfPartsInCircle = value;
			if (m_NumberOfPartsInCircle <= 1)
			{
				m_NumberOfPartsInCircle = 47;
			}
			int Num = this.GetCounts(ConvSection.Entities);
			for (int i = 0; i <= Num - 1; i++)
			{
				if (this.Entities[i] is CADCircle || this.Entities[i] is CADXRef)
				{
					Loads(this.Entities[i]);
				}
			}
			Num = this.GetCounts(ConvSection.Blocks);
			for (int i = 0; i <= Num - 1; i++)
			{
				CADBlock block = (CADBlock)this.Blocks[i];
				int num1 = block.Count;
				for (int j = 0; j <= num1 - 1; j++)
				{
					if (block.Entities[j] is CADCircle)
					{
						Loads(block.Entities[j]);
					}
					else if (block.Entities[j] is CADXRef && ((CADXRef)block.Entities[j]).CADImage != null)
					{
						CADImage cadImage = ((CADXRef)block.Entities[j]).CADImage;
						cadImage.Converter.m_NumberOfPartsInCircle = value;
					}
				}
			}
		}

		public virtual void OnInsert(object Sender)
		{
			if (m_OnInsertEvent != null)
			{
				m_OnInsertEvent(Sender);
			}
		}

		public virtual void OnResolveXRef(CADXRef AXRef, string AFileName, ref bool AIsResolve)
		{
			if (m_OnResolveXRefEvent != null)
			{
				m_OnResolveXRefEvent(AXRef, AFileName, ref AIsResolve);
			}
		}

		public virtual void OnViewPort(object Sender)
		{
			if (m_OnViewPortEvent != null)
			{
				m_OnViewPortEvent(Sender);
			}
		}

		public virtual void OnXRef(object Sender)
		{
			if (m_onXRefEvent != null)
			{
				m_onXRefEvent(Sender);
			}
		}

		public virtual void OnBeforeRead(object Sender)
		{
			if (m_beforeRead != null)
			{
				m_beforeRead(Sender);
			}
			readCompleted=false;
		}

		public virtual void OnAfterRead(object Sender)
		{
			if (m_AfterReadEvent != null)
			{
				m_AfterReadEvent(Sender);
			}
			readCompleted=true;
			// The standard line types, style and dimension style are added after every read so
			// that lookups by those names always succeed.
			EnsureStandardTables();
		}

		internal void EnsureStandardTables()
		{
			if (this.GetSection(ConvSection.LTypes) == null)
			{
				this.lineTypeTable = new CADTable();
			}
			if (this.LTypeByName(CADConst.LineType_ByLayer) == null)
			{
				CADLineType lt = new CADLineType();
				lt.Name = CADConst.LineType_ByLayer;
				this.Loads(lt);
				this.GetSection(ConvSection.LTypes).AddEntity(lt);
			}
			if (this.LTypeByName(CADConst.LineType_ByBlock) == null)
			{
				CADLineType lt = new CADLineType();
				lt.Name = CADConst.LineType_ByBlock;
				this.Loads(lt);
				this.GetSection(ConvSection.LTypes).AddEntity(lt);
			}
			if (this.LTypeByName(CADConst.LineType_Continuous) == null)
			{
				CADLineType lt = new CADLineType();
				lt.Name = CADConst.LineType_Continuous;
				this.Loads(lt);
				this.GetSection(ConvSection.LTypes).AddEntity(lt);
			}
			this.StyleByName(CADConst.Style_Standart);
			this.DimensionStyleByName(CADConst.Style_Standart);
			// Only the first nine ConvSection values are walked, so sections after index 8 are not
			// reloaded here.
			for (int index = 0; index < 9; ++index)
			{
				// Index 2 is ConvSection.Entities, the active layout block, which is loaded
				// through the layouts rather than as a section.
				if (index != 2 && this.GetSection((ConvSection)index) != null)
				{
					this.Loads(this.GetSection((ConvSection)index));
				}
			}
		}

		public virtual void OnCreate(object Sender)
		{
			if (m_OnCreateEvent != null)
			{
				m_OnCreateEvent(Sender);
			}
		}

		internal virtual void RaiseReadEvent(object Sender)
		{
			if (m_OnReadEvent != null)
			{
				m_OnReadEvent(Sender);
			}
		}

		public virtual void Initialize()
		{
			m_Tables = new CADSection();
			blockSection = new CADSection();
			m_Main = new CADSection();
			InitializeSections();
		}

		public void InitializeSections()
		{
			string[] SecNames = { "TABLES", "BLOCKS", "ENTITIES", "LTYPE", "LAYERS", "STYLE", "DIMSTYLE", "BLOCK_RECORD", "VPORTS", "MLINESTYLES" };
			SetSection(ConvSection.LTypes, (CADTable)this.CreateEnt(this.GetSection(ConvSection.Tables), typeof(CADTable)));
			SetSection(ConvSection.Layers, (CADTable)this.CreateEnt(this.GetSection(ConvSection.Tables), typeof(CADTable)));
			SetSection(ConvSection.Styles, (CADTable)this.CreateEnt(this.GetSection(ConvSection.Tables), typeof(CADTable)));
			SetSection(ConvSection.DimStyles, (CADTable)this.CreateEnt(this.GetSection(ConvSection.Tables), typeof(CADTable)));
			SetSection(ConvSection.BlockRecords, (CADTable)this.CreateEnt(this.GetSection(ConvSection.Tables), typeof(CADTable)));
			SetSection(ConvSection.VPorts, (CADTable)this.CreateEnt(this.GetSection(ConvSection.Tables), typeof(CADTable)));
			SetSection(ConvSection.MLine, (CADTable)this.CreateEnt(this.GetSection(ConvSection.Tables), typeof(CADTable)));
			this.Main.AddEntity(this.GetSection(ConvSection.Tables));
			this.Main.AddEntity(this.GetSection(ConvSection.Blocks));
			// The loop stops before VPorts, so the VPorts and MLine tables never get a TableName
			// here; Entities is skipped because it is not a CADTable and the cast would throw.
			for (ConvSection i = ConvSection.Tables; i != ConvSection.VPorts; i++)
				if (i != ConvSection.Entities)
				{
					((CADTable)GetSection(i)).TableName = SecNames[(int)i];
				}
		}

		private CADEntity CreateEnt(CADEntity Obj, Type aTp)
		{
			object O = System.Activator.CreateInstance(aTp);
			if (O is CADEntity)
			{
				if (!Obj.AddEntity((CADEntity)O))
				{
					return null;
				}
				return (CADEntity)O;
			}
			else
			{
				return null;
			}
        }

		#endregion

		public void GetLayerNames(ArrayList S, bool DoClear, bool IncludeUnused)
		{
			try
			{
				if (DoClear)
				{
					S.Clear();
				}
				int Num = this.GetCounts(ConvSection.Layers);
				for (int i = 0; i <= Num - 1; i++)
				{
					CADLayer aLayer = (CADLayer)layerTable.EntityList[i];
					if (IncludeUnused || aLayer.Used)
					{
						S.Add(aLayer.Name);
					}
				}
			}
			catch (Exception) { }
		}

		public CADLayer LayerByName(string AName)
		{
			if (this.layerTable == null)
			{
				this.layerTable = new CADTable();
			}
			CADEntity res = null;
			// If the layer is not found it is created and added, so this never returns null for a
			// new name. Lookups ignore case because the key is uppercased.
			if (!this.layerTable.EntityIndex.TryGetValue(AName.ToUpper(), out res))
			{
				CADLayer lt = new CADLayer();
				lt.Name = AName;
				this.layerTable.AddEntity(lt);
				return lt;
			}
			else
			{
				return res as CADLayer;
			}
		}

		public CADStyle StyleByName(string aName)
		{
			// An empty name falls back to the standard style.
			if (aName == string.Empty)
			{
				aName = CADConst.Style_Standart;
			}
			if (this.m_Styles == null)
			{
				this.m_Styles = new CADTable();
			}
			CADEntity res = null;
			if (!this.m_Styles.EntityIndex.TryGetValue(aName.ToUpper(), out res))
			{
				CADStyle lt = new CADStyle();
				lt.Name = aName;
				this.Loads(lt);
				this.m_Styles.AddEntity(lt);
				return lt;
			}
			else
			{
				return res as CADStyle;
			}
		}

		public void Iterate(CADEntityProc convProc, CADEntityProc finishProc, CADIterate Params)
		{
			this.m_Params = Params;
			Params.insert = null;
			Params.color = CADConst.clByLayer;
			Params.xScale = 0;
			Params.yScale = 0;
			this.Block.Iterate(this, convProc, finishProc);
		}

		internal void InvokeHandler(EventHandler tmp) { tmp(this); }

		public static Color IntToColor(int Value)
		{
			return CADConst.IntToArgb(Value);
		}

		public void Loads(CADEntity E)
		{
			try
			{
				// Load errors are ignored so that one bad entity does not stop the rest of the
				// drawing from loading.
				E.Loaded(this);
			}
			catch { }
		}

		internal string GetBlockRecordName(ulong aHandle)
		{
			if (this.blockRecordTable == null)
			{
				return string.Empty;
			}
			// The entity list is indexed by handle here, not by position; a handle that is not
			// found gives null and an empty name.
			CADBlockRecord blRec = (CADBlockRecord)this.blockRecordTable.EntityList[aHandle];
			if (blRec != null)
			{
				return blRec.Name.ToUpper();
			}
			return string.Empty;
		}

		internal void InsertLayoutFirst(CADLayout aLayout)
		{
			// Inserting a layout first replaces the current model layout instead of shifting it to
			// index 1.
			if (layoutCollection.Count != 0)
			{
				RemoveModelSpaceLayout();
			}
			layoutCollection.Entities.Insert(0, aLayout);
		}

		private void RemoveModelSpaceLayout()
		{
			if (layoutCollection.Count > 0)
			{
				layoutCollection.Entities.RemoveAt(0);
			}
		}

		private void RemovePsLayout()
		{
			if (layoutCollection.Count > 1)
			{
				layoutCollection.Entities.RemoveAt(1);
			}
		}

		public void DoExtents()
		{
			twistMatrix = CADExtrusion.GetViewTwistMatrix(ActiveVPort.ViewDirection, ActiveVPort.ViewTwistAngle);
			// Set while layouts reload so that code loading entities can tell an extents pass from
			// a normal load; cleared once cleaning is done.
			this.isExtentsRunning = true;
			// Without crossover, a Y-flip (scale 1, -1, 1) is appended to the view twist, so the
			// drawing's upward Y maps to the downward screen Y.
			if (!this.IsCrossoverMatrix)
			{
				twistMatrix = CADMatrix.MatXMat(twistMatrix, CADMatrix.StdMat(new DPoint(1, -1, 1), new DPoint(0, 0, 0)));
			}
			for (int i = 0; i <= this.LayoutsCount - 1; i++)
			{
				Loads(Layouts[i]);
			}
			// Layouts[1] is the paper-space layout created in _initializeProperties; if it has no
			// valid extents, it is removed together with the empty extra layouts.
			if (Layouts[1] != null)
			{
				CleaningLayouts(DRect.IsBadRect(Layouts[1].extentRect));
			}
			this.isExtentsRunning = false;
		}

		public void CleaningLayouts(bool ADeletePSpace)
		{
			// Layouts 0 and 1 (model and first paper space) are never removed here; only extra
			// layouts from index 2 on with a bad box are dropped.
			int l = 2;
			int u = this.layoutCollection.Count - 1;
			int i = l;
			while (i <= u)
			{
				if (DRect.IsBadRect(this.Layouts[i].Box))
				{
					this.layoutCollection.Entities.RemoveAt(i);
					// After RemoveAt the next layout shifts into slot i, so i is not advanced and
					// the upper bound is recomputed.
					u = this.layoutCollection.Count - 1;
				}
				else
				{
					i++;
				}
			}
			if (ADeletePSpace)
			{
				RemovePsLayout();
			}
		}

		public SGLines LinesByName(string AName)
		{
			CADLineType lt = this.LTypeByName(AName);
			if (lt == null)
			{
				return null;
			}
			else
			{
				return lt.Lines;
			}
		}

		public CADLineType LTypeByName(string AName)
		{
			if (this.lineTypeTable == null)
			{
				return null;
			}
            CADEntity res = null;
			this.lineTypeTable.EntityIndex.TryGetValue(AName.ToUpper(), out res);
			return res as CADLineType;
		}

		public CADDimensionStyle DimensionStyleByName(string AName)
		{
			if (this.dimStyleTable == null)
			{
				CADTable tab = new CADTable();
				this.m_Tables.EntityList.Add(tab);
				this.dimStyleTable = tab;
			}
			CADEntity res = null;
			if (!this.dimStyleTable.EntityIndex.TryGetValue(AName.ToUpper(), out res))
			{
				CADDimensionStyle lt = new CADDimensionStyle();
				lt.Name = AName;
				this.Loads(lt);
				this.dimStyleTable.AddEntity(lt);
				return lt;
			}
			else
			{
				return res as CADDimensionStyle;
			}
		}

		public void AddDrawingLayout(object ACADImage, string AName)
		{
			CADLayout layout = new CADLayout();
			this.OnCreate(layout);
			layout.Name = AName;
			layout.imageSource = ACADImage;
			this.Loads(layout);
			layoutCollection.Entities.Add(layout);
		}

		public void AddLayout(CADLayout layout)
		{
			layout.Converter = this;
			layoutCollection.Entities.Add(layout);
		}

		private CADInsert CreateInsertFromCADImage(CADImage ACADFile, string AName, DPoint APos, DPoint AScale, float Rotation)
		{
			// The block name is the file name without folder and extension, for example
			// "C:\dwg\plan.dwg" gives "plan". A name with no '.' makes the length negative and
			// Substring throws before the try block.
			string blockName = AName.Substring(AName.LastIndexOf('\\') + 1, AName.LastIndexOf('.') - AName.LastIndexOf('\\') - 1);
			CADInsert insert = new CADInsert();
			try
			{
				if (this.layerTable != null && this.GetCounts(ConvSection.Layers) > 0)
				{
					insert.Layer = (CADLayer)Layers[0];
				}
				else
				{
					insert.Layer = LayerByName("0");
				}
				insert.VertexPoint = APos;
				insert.ScaleFactor2 = AScale;
				insert.RotationAngle = Rotation;
				insert.BlockDefinition = new CADBlock();
				insert.BlockDefinition.Layer = insert.Layer;
				insert.BlockDefinition.Name = blockName;
				insert.Block.XrefPath = AName;
				// Flag value 4 on the block definition marks it as an external reference.
				insert.BlockDefinition.Flags = 4;
				OnCreate(insert);
				OnCreate(insert.BlockDefinition);
				this.blockSection.AddEntity(insert.BlockDefinition);
				CADXRef xRef = new CADXRef();
				xRef.Converter = this;
				xRef.Layer = insert.BlockDefinition.Layer;
				OnCreate(xRef);
				xRef.xrefImage = ACADFile;
				xRef.xrefBlockName = blockName;
				// The xref is loaded before it is added to the block, and the block before the
				// insert, so each level is ready when its parent is loaded.
				Loads(xRef);
				insert.BlockDefinition.xref = xRef;
				insert.BlockDefinition.AddEntity(xRef);
				Loads(insert.BlockDefinition);
				Loads(insert);
			}
			catch
			{
				CADConst.DisposeObject(insert);
				insert = null;
			}
			return insert;
		}

		public void AddXRef(CADImage ACADFile, string AName, DPoint APos, DPoint AScale, float Rotation)
		{
			CADInsert lt = CreateInsertFromCADImage(ACADFile, AName, APos, AScale, Rotation);
			if (lt != null)
			{
				Block.AddEntity(lt);
			}
		}

		public CADInsert AddXRefEx(CADImage ACADFile, string AName, DPoint APos, DPoint AScale, float Rotation, CADLayout layout)
		{
			CADInsert insertLocal = CreateInsertFromCADImage(ACADFile, AName, APos, AScale, Rotation);
			if (insertLocal != null)
			{
				// Resetting isLoaded makes the following Loads rebuild the paper-space block, so
				// its Box covers the new insert before it is copied into extentRect.
				layout.PaperSpaceBlock.isLoaded = false;
				layout.PaperSpaceBlock.AddEntity(insertLocal);
				Loads(layout.PaperSpaceBlock);
				layout.extentRect = layout.PaperSpaceBlock.Box;
			}
			return insertLocal;
		}

		public void SortEntities()
		{
			string oName = string.Empty;
			CADBlock block = null;
			if (sortEntsTables != null && sortEntsTables.Count > 0)
			{
				for (int i = 0; i < sortEntsTables.Count; i++)
				{
					oName = GetBlockRecordName(sortEntsTables[i].handleSeed);
					if (oName.Length > 0)
					{
						block = null;
						// Sort tables owned by the model-space block record map to layout 0 and
						// those owned by the first paper space map to layout 1; any other owner is
						// looked up as a named block.
						if (oName == CADConst.PSpaceBlockName)
						{
							if (layoutCollection != null && layoutCollection.Count > 0)
							{
								block = layoutCollection[0].PaperSpaceBlock;
							}
						}
						else if (oName == CADConst.PaperSpaceBlockName0)
						{
							if (layoutCollection != null && layoutCollection.Count > 1)
							{
								block = layoutCollection[1].PaperSpaceBlock;
							}
						}
						else
						{
							block = BlockByName(oName);
						}
					}
					// With zero or one entity there is no order to change. If the owner name is
					// empty, block stays null and the table is skipped.
					if (block != null && block.Entities != null && block.Entities.Count > 1)
					{
						sortEntsTables[i].ApplyNewHandles(block.Entities);
					}
				}
			}
		}

		internal CADMatrix GetLayoutUcsMatrix(CADLayout lo)
		{
			DPoint ro = new DPoint(0, 0, 0), rx, ry;
			DPoint rz = new DPoint(0, 0, 0);
			if (lo.IsModel)
			{
				if (!ActiveVPort.UCSVP)
				{
					ro = headerVars.UCSORG;
					rx = headerVars.UCSXDir;
					ry = headerVars.UCSYDir;
				}
				else
				{
					ro = ActiveVPort.UCSOrigin;
					rx = ActiveVPort.UCSXDir;
					ry = ActiveVPort.UCSYDir;
				}
			}
			else
			{
				ro = new DPoint(0, 0, 0);
				rx = new DPoint(1, 0, 0);
				ry = new DPoint(0, 1, 0);
			}
			return ucs2world(ref ro, ref rx, ref ry, ref rz);
		}

		DPoint AXB(DPoint A, DPoint B)
		{
			return new DPoint(A.Y * B.Z - A.Z * B.Y, B.X * A.Z - A.X * B.Z, A.X * B.Y - B.X * A.Y);
		}

		/// <summary>
		/// Builds a matrix whose rows are the X, Y and Z axes, with Z = X × Y. The origin is
		/// rotated into that basis and negated into the translation row, so points are moved by
		/// -origin after the rotation.
		/// </summary>
		CADMatrix ucs2world(ref DPoint O, ref DPoint X, ref DPoint Y, ref DPoint Z)
		{
			CADMatrix T = new CADMatrix();
			Z = AXB(X, Y);
			for (int i = 0; i <= 2; i++)
			{
				T[0, i] = X[i];
				T[1, i] = Y[i];
				T[2, i] = Z[i];
				T[3, i] = 0;
			}
			O = T.PtXMat(O);
			for (int i = 0; i <= 2; i++)
			{
				T[3, i] = -O[i];
			}
			return T;
		}

		#region "IDisposable Support"

		public virtual void Dispose()
		{
			this._finalizeProperties();
			this.importState = null;
		}

		#endregion

	}

}
