using System;

namespace CADImport
{
	using CADImport.FaceModule;
	/// <summary>
	/// Summary description for CADLayout.
	/// </summary>
    [System.Serializable]
	public class CADLayout : CADPlotEntity
    {
		internal int layoutFlags;
		/// <summary>
		/// BadRect marks a layout with no extents; IsEmpty tests for it.
		/// </summary>
		internal DRect extentRect=DRect.BadRect;
		private DRect FExtMin;
		internal object imageSource;
		private CADSpace m_Space;
		private string FName;
		internal CADBlock paperBlock;
		private BSplines.SizeRecord FPlotSettings;
		internal CADMatrix transform;
		private double FRotAngle;
		internal bool boxDirty;
		private DPoint FUCSOrigin;
		private DPoint FUCSXDir;
		private DPoint FUCSYDir;
		/// <summary>
		/// Add entity to block
		/// </summary>
		/// <param name="E">new enit</param>
		/// <returns>The value False returned if entity not assign</returns>
		public override bool AddEntity(CADEntity E)
		{
			// Entities go into the paper-space block. The getter below creates that block when a
			// converter is set, and the call fails if no converter is set.
			return PaperSpaceBlock.AddEntity(E);
		}

		/// <summary>
		/// Collection of entity
		/// </summary>
		public override CADEntityCollection Entities
		{
			get
			{
				if (this.PaperSpaceBlock == null) return null;
				return PaperSpaceBlock.EntityList;
			}
		}

		internal DPoint UCSOrigin
		{
			get{return FUCSOrigin;}
			set{FUCSOrigin=value;}
		}
		internal DPoint UCSXDir
		{
			get{return FUCSXDir;}
			set{FUCSXDir=value;}
		}
		internal DPoint UCSYDir
		{
			get{return FUCSYDir;}
			set{FUCSYDir=value;}
		}
		/// <summary>
		/// Count entities
		/// </summary>
		public override int Count
		{
			get
			{
                if (this.PaperSpaceBlock == null) return 0;
                return this.PaperSpaceBlock.Count;
			}
		}
		internal CADSpace Space
		{
			get{return m_Space;}
			set{m_Space=value;}
		}
		/// <summary>
		/// Get or set Name value
		/// </summary>
		public string Name
		{
			get{return FName;}
			set{FName=value;}
		}
		/// <summary>
		/// Get or set PaperSpaceBlock value
		/// </summary>
		public CADBlock PaperSpaceBlock
		{
			get
			{
				// The block is created once and only when a converter is set. It is named after
				// the layout in brackets, for example "[Layout1]", then added to Blocks and given
				// a handle.
				if (paperBlock == null && converter != null)
				{
					paperBlock = new CADBlock();
					paperBlock.SpecPaperSpace = true;
					paperBlock.Name =  "[" + FName + "]";
					converter.GetSection(ConvSection.Blocks).AddEntity(paperBlock);
					converter.SetHandle(paperBlock);
				}
				return paperBlock;
			}
			set 
			{
                // Only one block at a time carries the paper-space mark: the old block loses it
                // and the new one gets it.
                if (paperBlock != null)
                    paperBlock.SpecPaperSpace = false;
				paperBlock = value;
                if (paperBlock != null)
                    paperBlock.SpecPaperSpace = true;
			}
		}
		internal BSplines.SizeRecord PlotSettings
		{
			get { return FPlotSettings; }
			set { FPlotSettings = value; }
		}
		internal int PlotPaperUnits
		{
			// The paper units are stored in the plot settings record, so this throws if
			// PlotSettings has been set to null.
			get { return FPlotSettings.SecondIndex; }
			set { FPlotSettings.SecondIndex = value; }
		}

		/// <summary>
		/// Get or set PSLTScalingByViewport value
		/// </summary>
		public bool PSLTScalingByViewport
		{
			get{return ( layoutFlags & 0x01 ) != 0;}
			// Only bit 0 of the layout flags is written; the higher bits are kept.
			set{layoutFlags = layoutFlags & 0xfe | (value?0x01:0);}
		}

		internal double RotZAngle
		{
			get{return FRotAngle;}
			set{FRotAngle=value;}
		}
		/// <summary>
		/// Check for empty layout
		/// </summary>
		public bool IsEmpty
		{
			get{return DRect.IsBadRect(extentRect); }
		}
		internal bool IsModel
		{
			get{return this.IsModelLayout(); }
		}
		/// <summary>
		/// Get draw rect of layout
		/// </summary>
		public override DRect Box
		{
			get{return extentRect;}
			set
			{
				boxDirty = true;
                // The set value does not replace the extents. It is merged into FExtMin, and
                // RecalculateBox later uses that to limit the extents.
                FExtMin.Union(value);
			}
		}
		/// <summary>
		/// Name of layout, or the base name when the layout has none
		/// </summary>
		public override string EntName
		{
			get
			{
				string result = FName;
				// Only an empty name falls back to the base name; a null name is returned as null.
				if (result == string.Empty)
					result =  base.EntName;
				return result;
			}
		}
		/// <summary>
		/// Create a new instance of the CADLayout class
		/// </summary>
		public CADLayout()
		{
            this.layoutFlags = 0;
            this.extentRect =DRect.BadRect;
            this.FExtMin =DRect.BadRect;
            this.FName = CADConst.ModelLayoutName;
            this.FPlotSettings = new BSplines.SizeRecord();
            // These are the defaults for a new layout's plot settings.
            this.FPlotSettings.FirstIndex = 688;
            this.FPlotSettings.SecondIndex = 0;
            this.FPlotSettings.Kind = 16;
            this.FPlotSettings.Scale = 1.0;
            this.FPlotSettings.Offset = 1.0;
			m_Space=CADSpace.S3D;
			transform = new CADImport.CADMatrix();
			transform.IdentityMat();
        }
        private bool has_visible_entities(CADBlock block)
        {
			CADLayer o;
			bool result = false;
			for (int i=0; i<block.Count; i++)
			{
				o = (CADLayer)(block.Entities[i].Layer);
                // One visible, unfrozen layer is enough. Entities with no layer do not count.
                if (o != null && o.Visible && !o.IsFrozenByViewPort && !o.Frozen)
				{
					result=true;
					break;
				}
			}
			return result;
		}

		private bool InVisible(CADEntity E)
		{
			CADLayer l;
			// Bare CADEntity objects, points while a point display mode is set, and hidden
			// entities are always left out. Viewports are judged only by these tests.
			bool Result = (E.GetType() == typeof(CADEntity)) 
                || (E is CADPoint && converter != null && converter.PointDisplayMode != 0)
				|| (!E.Visibility);
			if (Result || E is CADViewPort) return Result;
			l=E.Layer;
			Result=l!=null && (!l.Visible || l.Frozen);
			// An insert on a hidden but not frozen layer still counts as visible if its block has
			// an entity on a visible layer.
			if (Result && l!=null && !l.Frozen && E is CADInsert && ((CADInsert)E).Block!=null)
				Result= !has_visible_entities(((CADInsert)E).Block);
			return Result;}

		internal void RecalculateBox()
		{
			int i;
			// The paper block is marked as not loaded so that it is reloaded after the extents
			// change.
			if (paperBlock!=null) paperBlock.isLoaded=false;
			extentRect= DRect.BadRect;
			for (i=0;i<Count;i++)
			{
				if (!this.InVisible(Entities[i]))
					extentRect.Union(Entities[i].Box);
			}
			// This must run after the union so that the limit from an assigned Box is applied to
			// the new extents.
			FixExtMin();
		}

		private void FixExtMin()
		{
            // The limit applies only after Box has been set and FExtMin holds a real rectangle.
            if (!this.boxDirty || DRect.IsBadRect(FExtMin)) return;
			double left = extentRect.left;
			// Here top is the larger Y value, so the names are crossed over to build a DRect as
			// (left, top, right, bottom).
			double bottom = extentRect.top;
			double right = extentRect.right;
			double top = extentRect.bottom;
            if (extentRect.left < FExtMin.left) left = FExtMin.left;
            if (extentRect.top > FExtMin.top) bottom = FExtMin.top;
            if (extentRect.right > FExtMin.right) right = FExtMin.right;
            if (extentRect.bottom < FExtMin.bottom) top = FExtMin.bottom;
            extentRect = new DRect(left, bottom, right, top);
		}

		internal void SetTransform(CADMatrix m)
		{
			transform = m;
		}
		/// <summary>
		/// Browse entities of layout 
		/// </summary>
		/// <param name="AConverter">Convertor</param>
		/// <param name="Proc">Procedure to use for every entity</param>
		public void Iterate(CADConverter AConverter, CADEntityProc convProc, CADEntityProc Proc)
		{
			if (AConverter.Params==null) AConverter.Params=new CADIterate();
			// Each pass starts with no insert, colour set to by-layer and the scales cleared.
			AConverter.Params.insert=null;
			AConverter.Params.color=CADConst.clByLayer;
			AConverter.Params.xScale=0;
			AConverter.Params.yScale=0;
			if (imageSource==null)
				PaperSpaceBlock.Iterate(AConverter, convProc,Proc);
			else
			{
				// Parameters and state are saved before the pass because the referenced image's
				// iteration can change them; they are restored afterwards.
				CADIterate saveParams = (CADIterate)AConverter.Params.Clone();
			    bool oldPaperSpace;
				bool oldViewPortCut;
				bool oldAutoInsert;
				oldPaperSpace=((CADImage)imageSource).Converter.PaperSpace;
				DRect temp=((CADImage)imageSource).Converter.emptyBox;
                oldViewPortCut = ((CADImage)imageSource).Converter.ViewPortCut;
                oldAutoInsert = ((CADImage)imageSource).Converter.AutoInsert;
                ((CADImage)imageSource).Converter.PaperSpace = false;
                ((CADImage)imageSource).Converter.emptyBox = AConverter.emptyBox;
                ((CADImage)imageSource).Converter.viewPortCutFlag = AConverter.ViewPortCut;
                ((CADImage)imageSource).Converter.AutoInsert = AConverter.AutoInsert;
                ((CADImage)imageSource).Converter.Iterate(convProc,Proc,AConverter.Params);
				AConverter.Params = (CADIterate)saveParams.Clone();
                ((CADImage)imageSource).Converter.PaperSpace = oldPaperSpace;
                ((CADImage)imageSource).Converter.emptyBox = temp;
                ((CADImage)imageSource).Converter.viewPortCutFlag = oldViewPortCut;
                ((CADImage)imageSource).Converter.AutoInsert = oldAutoInsert;
			}
		}

		/// <summary>
		/// Check if current layout is model layout
		/// </summary>
		/// <returns>true - if layout is model layout</returns>
		protected bool IsModelLayout()
		{
			// A layout with no converter counts as the model layout.
			bool result = this.converter == null;
            if (result) return result;
            return this == converter.ModelLayout;
        }
		private CADBlock load_pspace_block(string blockname, CADConverter Convertor)
		{
			return Convertor.BlockByName(blockname);
		}
		/// <summary>
		/// Loaded layout
		/// </summary>
		/// <param name="AConverter">Convertor</param>
		public override void Loaded(CADConverter AConverter)
		{
			converter = AConverter;
			// Extents are recomputed from the entities first; a layout backed by an image then
			// takes the image extents and 2D space instead.
			RecalculateBox();
			if (imageSource != null)
			{
                m_Space = CADSpace.S2D;
                extentRect = ((CADImage)imageSource).Extents;
			}
			base.Loaded(AConverter);
		}

		/// <summary>
		/// Dispose items
		/// </summary>
		public override void Dispose()
		{
			// paperBlock is set to null before DisposeObject is called, so the block is not
			// disposed here and no base Dispose runs.
			imageSource = null;
			paperBlock = null;
			FPlotSettings = null;
			transform = null;
			FName = null;
            CADConst.DisposeObject(paperBlock);
			paperBlock = null;
			FPlotSettings = null;
		}
    }

    /// <summary>
    /// Class to represent a viewport table record
    /// </summary>
    [System.Serializable]
	public class CADVPort : CADEntity
	{
		internal int circleZoom;
		internal string viewportName;
		internal double aspectRatio;
		internal DPoint viewCenter;
		internal DPoint viewDir;
		internal double  viewHeightValue;
		internal DPoint viewTargetPoint;
		internal float twistAngle;
		internal DPoint ucsOriginPoint;
		internal DPoint ucsYPoint;
		internal DPoint ucsXPoint;
		internal bool  ucsVpEnabled;

        /// <summary>
        /// Dispose items
        /// </summary>
        public override void Dispose()
        {
            viewportName = null;
            base.Dispose();
        }

        /// <summary>
        /// Get or set View Target
        /// </summary>
        public DPoint ViewTarget
		{
			get{return viewTargetPoint;}
			set{viewTargetPoint = value;}
		}
		/// <summary>
		/// Get or set UCSVP value
		/// </summary>
		public bool UCSVP
		{
			get{return ucsVpEnabled;}
			set{ucsVpEnabled = value;}
		}
		/// <summary>
		/// Get or set UCSXDir value
		/// </summary>
		public DPoint UCSXDir
		{
			get{return ucsXPoint;}
			set{ucsXPoint = value;}
		}
		/// <summary>
		/// Get or set UCSYDir value
		/// </summary>
		public DPoint UCSYDir
		{
			get{return ucsYPoint;}
			set{ucsYPoint = value;}
		}
		/// <summary>
		/// Get or set UCSOrigin value
		/// </summary>
		public DPoint UCSOrigin
		{
			get{return ucsOriginPoint;}
			set{ucsOriginPoint = value;}
		}
		/// <summary>
		/// Get or set ViewCenterPoint value
		/// </summary>
		public DPoint ViewCenterPoint
		{
			get{return viewCenter;}
			set{viewCenter = value;}
		}
		/// <summary>
		/// Get or set ViewAspectRatio value
		/// </summary>
		public double ViewAspectRatio
		{
			get{return aspectRatio;}
			set{aspectRatio = value;}
		}
		/// <summary>
		/// Get or set CircleZoomPercent value
		/// </summary>
		public int CircleZoomPercent
		{
			get{return circleZoom;}
			set{circleZoom = value;}
		}
		/// <summary>
		/// Get or set Name value
		/// </summary>
		public string Name
		{
			get{return viewportName;}
			set{viewportName = value;}
		}
		/// <summary>
		/// Get or set ViewDirection value
		/// </summary>
		public DPoint ViewDirection
		{
			get{return viewDir;}
			set{viewDir = value;}
		}
		/// <summary>
		/// Get or set ViewHeight value
		/// </summary>
		public double ViewHeight
		{
			get{return viewHeightValue;}
			set{viewHeightValue = value;}
		}
		/// <summary>
		/// Get or set ViewTwistAngle value
		/// </summary>
		public float ViewTwistAngle
		{
			get{return twistAngle;}
			set{twistAngle = value;}
		}
		public CADVPort():base()
		{
			// A new viewport record looks along +Z until a direction is loaded.
			viewDir = new DPoint(0, 0, 1);
		}

		public override void Loaded(CADConverter AConverter)
		{
			base.Loaded (AConverter);
			// Loading any viewport record tells the converter that an active viewport exists.
			AConverter.HasActiveVPort = true;
		}

    }

    /// <summary>
    /// Summary description for CADLineType.
    /// </summary>
    [System.Serializable]
	public class CADLineType : CADPenTableItem
	{
		internal SGLines FLines;

        /// <summary>
        /// Dispose items
        /// </summary>
        public override void Dispose()
        {
            CADConst.DisposeObject(FLines);
            FLines = null;
            base.Dispose();
        }

		/// <summary>
		/// Get or set Lines value
		/// </summary>
		public SGLines Lines
		{
			get{return FLines;}
		}

		/// <summary>
		/// Create CADLineType instanse
		/// </summary>
		public CADLineType()
		{
			FLines=new SGLines();
		}

		/// <summary>
		/// Get or set MaxSizeOfPatterns value
		/// </summary>
		public double MaxSizeOfPatterns
		{
			get{return FLines.MaxSize;}
		}
		public override void Loaded(CADConverter AConverter)
		{
			base.Loaded(AConverter);
			FLines.Loaded(AConverter);
            // After the patterns load, the CONTINUOUS line type, matched in any case, has its
            // pattern elements cleared so it draws as solid.
            if (this.name.ToUpper() == "CONTINUOUS")
			{
				FLines.Elements.Clear();
				return;
			}
		}

		/// <summary>
		/// Assign entity from source
		/// </summary>
		/// <param name="source">source</param>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
            if (source is CADLineType)
            {
                CADLineType cls = source as CADLineType;
                this.Lines.Assign(cls.Lines);
            }
        }
    }

    /// <summary>
    /// Summary description for CADXRef.
    /// </summary>
    [System.Serializable]
	public class CADXRef : CADPlotEntity
	{
		private  DRect FExtents = new DRect();
		internal CADImage FCADImage;
		internal string name;
		private string FPath;
		// Names CADConverter.CreateInsertFromCADImage and the 001 painter use for the fields above.
		internal CADImage xrefImage { get { return FCADImage; } set { FCADImage = value; } }
		internal string xrefBlockName { get { return name; } set { name = value; } }
        /// <summary>
        /// Create a new instance of the CADXRef class
        /// </summary>
        public CADXRef()
            : base()
        {
        }

        /// <summary>
        /// Create a new instance of the CADXRef class
        /// </summary>
        /// <param name="AConverter">CADConvertor</param>
        public CADXRef(CADConverter AConverter)
            : base()
        {
            // converter starts out null here, so the one given is always used.
            if (converter == null)
                converter = AConverter;
        }

        /// <summary>
        /// Assign entity from source
        /// </summary>
        /// <param name="source">source</param>
        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            if (source is CADXRef)
            {
                CADXRef xref = source as CADXRef;
                FExtents = xref.FExtents;
                FCADImage = xref.FCADImage;
                name = xref.name;
                FPath = xref.FPath;
            }
        }

		/// <summary>
		/// EntType
		/// </summary>
		public override  EntityType EntType
		{
			get{return EntityType.XRef;}
		}
		/// <summary>
		/// Draw rect of entity
		/// </summary>
		public override DRect Box
		{
			get
			{
				return FExtents;
			}
		}
		/// <summary>
		/// Check path of file of loaded CADImage
		/// </summary>
		public string Path {get{return FPath;}}
		/// <summary>
		/// Check name of file
		/// </summary>
		public string Name{get{return name;}}

		/// <summary>
		/// Check CADImage representing in XRef
		/// </summary>
		public CADImage CADImage
		{
			get{return FCADImage;}
		}
		/// <summary>
		/// Loaded
		/// </summary>
		/// <param name="AConverter">CADConvertor</param>
		public override void Loaded(CADConverter AConverter)
		{
			base.Loaded(AConverter);
			Converter=AConverter;
			// The extents stay BadRect until a referenced image with a model layout is present.
			FExtents = DRect.BadRect;
			if (FCADImage!=null)
			{
				CADConverter sub_converter = FCADImage.Converter;
                if (sub_converter.ModelLayout != null)
					FExtents=sub_converter.ModelLayout.Box;
                // The referenced drawing takes the host's curve resolution so that both are drawn
                // alike.
                sub_converter.NumberOfPartsInSpline = AConverter.NumberOfPartsInSpline;
                sub_converter.NumberOfPartsInCircle = AConverter.NumberOfPartsInCircle;
			}
		}
		/// <summary>
		/// Load CADImage
		/// </summary>
		/// <param name="AFilePath">Path file</param>
        public bool AddCADImage(string AFilePath)
        {
            if (converter != null)
            {
                // Names are matched by file name only, so a drawing already in the list is not
                // loaded again; this stops loops between references.
                if (converter.fileNameList.Contains(System.IO.Path.GetFileName(AFilePath))) return false;
                converter.fileNameList.Add(System.IO.Path.GetFileName(AFilePath));
            }
            if (FCADImage != null)
                FCADImage = null;
            if (CADConst.IsWebPath(AFilePath))
                return LoadFromWeb(AFilePath);
            else
                return LoadFile(AFilePath);
		}

		protected virtual bool LoadFromWeb(string path)
		{
			System.IO.Stream stream = null;
			try
			{
                stream = CADConst.LoadDataFromWeb(path);
				if (stream == null)
				{
                    // If the URL fails, it is tried again relative to the folder of the last
                    // loaded file.
                    path = string.Format("{0}/{1}", CADImage.LastLoadedFilePath, path);
                    stream = CADConst.LoadDataFromWeb(path);
					if (stream == null)
					{
						return false;
					}
				}
			}
			catch
			{
				CADConst.DisposeObject(stream);
				stream = null;
				return false;
			}
			try
			{
                // The image type comes from ".DWG" appearing anywhere in the path, in any case;
                // every other path is treated as DXF.
                if (path.ToUpper().IndexOf(".DWG") != -1)
					FCADImage = new DWG.DWGImage();
				else
					FCADImage = new CADImage();
				// Only lower-case extensions are removed from the name.
				name = path.Replace(".dxf",string.Empty).Replace(".dwg",string.Empty);
				FCADImage.LoadFromStream(stream);
				FCADImage.CurrentLayout = FCADImage.Converter.ModelLayout;
			}
			catch (System.Exception)
			{
				CADConst.DisposeObject(FCADImage);
				FCADImage = null;
				return false;
			}
			return true;
		}

		protected virtual bool LoadFile(string path)
		{
			// Path keeps the path as it was given, before it is resolved.
			FPath=path;
			if (CADImage.LastLoadedFilePath != null && CADImage.LastLoadedFilePath != string.Empty)
			if (!CADConst.IsWebPath(CADImage.LastLoadedFilePath)) // Local Drive
			{
				if (!System.IO.File.Exists(path)) // if file does not exist
				{
					// A missing file is looked for next to the last loaded file, and then next to
					// this converter's source.
					path = CADConst.ccv(CADImage.LastLoadedFilePath, path);
					if (converter != null && !System.IO.File.Exists(path))
					{
						path = CADConst.ccv(System.IO.Path.GetDirectoryName(converter.Source),
							System.IO.Path.GetFileName(path));
					}
				}
			}
			else // May be web
			{
				if (!System.IO.File.Exists(path)) // if file does not exist
				{
					// A missing file is fetched by file name from the web base of the last load.
					return LoadFromWeb(CADImage.LastLoadedFilePath + System.IO.Path.GetFileName(path));
				}
			}
			System.IO.FileInfo FileInfo = null;
			bool rez = false;
			try
			{
				if (System.IO.File.Exists(path))
				{
					FileInfo = new System.IO.FileInfo(path);
				}
				else
				{
					// The host can resolve the file through OnResolveXRef. When that succeeds
					// FileInfo is created below once the file exists.
					converter.OnResolveXRef(this, path, ref rez);
					if (!rez)
						return false;
				}
			}
			catch (System.Exception)
			{
				return false;
			}
			if (!System.IO.File.Exists(path))
			{
				if (FileInfo == null)
					return false;
				path = FileInfo.Name;
				if (!System.IO.File.Exists(path))
					return false;
			}
			if (FileInfo == null)
				FileInfo = new System.IO.FileInfo(path);
			try
			{
				// Only .DXF and .DWG extensions produce an image; any other extension gives false.
				if (FileInfo.Extension.ToUpper() == ".DXF")
					FCADImage = new CADImage();
				if (FileInfo.Extension.ToUpper() == ".DWG")
					FCADImage = new CADImport.DWG.DWGImage();
			}
			catch (System.Exception)
			{
				CADConst.DisposeObject(FCADImage);
				FCADImage = null;
			}
			if (FCADImage == null)
				return false;
			FCADImage.IsWithoutMargins = true;
			try
			{
                if (converter != null)
				{
                    // The child shares the host's list of file names, with the host source added,
                    // so that references back to it are refused. The source is removed again after
                    // the load.
                    FCADImage.Converter.isProcessing = true;
                    FCADImage.Converter.fileNameList = converter.fileNameList;
					FCADImage.Converter.fileNameList.Add(System.IO.Path.GetFileName(converter.Source));
                    FCADImage.Converter.Params.convertor = converter;
				}
				FCADImage.LoadFromFile(path);
                if (converter != null)
                    FCADImage.Converter.fileNameList.Remove(System.IO.Path.GetFileName(converter.Source));
				FCADImage.CurrentLayout = FCADImage.Converter.ModelLayout;
			}
			catch (System.Exception)
			{
				CADConst.DisposeObject(FCADImage);
				FCADImage = null;
				return false;
			}
			name = FileInfo.Name.Replace(".dxf", string.Empty).Replace(".dwg", string.Empty);
			return true;
		}
		/// <summary>
		/// Iterate entities of the referenced drawing
		/// </summary>
		/// <param name="Convertor">Convertor</param>
		/// <param name="Proc">Procedure to use for every entity</param>
		/// <param name="exProc">Procedure called for the reference after its entities</param>		
		internal override void Traverse(CADConverter Convertor, CADEntityProc Proc, CADEntityProc exProc)
		{
			// Returning while the converter is busy stops the referenced drawing from being walked
			// again in the same pass.
			if (Convertor.isBusy)
				return;
			base.Traverse (Convertor, Proc, exProc);
			if (FCADImage != null)
			{
				CADIterate saveParams =(CADIterate)Convertor.Params.Clone();
				bool oldPaperSpace;
				bool oldViewPortCut;
				bool oldAutoInsert;
				oldPaperSpace=FCADImage.Converter.PaperSpace;
				DRect temp=FCADImage.Converter.emptyBox;
				oldViewPortCut=FCADImage.Converter.ViewPortCut;
				oldAutoInsert=FCADImage.Converter.AutoInsert;
				FCADImage.Converter.PaperSpace=false;
				FCADImage.Converter.emptyBox=Convertor.emptyBox;
				FCADImage.Converter.viewPortCutFlag=Convertor.ViewPortCut;
				FCADImage.Converter.AutoInsert=Convertor.AutoInsert;

				FCADImage.Converter.ModelLayout.PaperSpaceBlock.Iterate(Convertor,
					Proc, exProc);

				// Saved parameters and image state are restored even after the child's iteration
				// has changed them.
				CADConst.ccv( Convertor, saveParams );
				FCADImage.Converter.PaperSpace=oldPaperSpace;
				FCADImage.Converter.emptyBox=temp;
				FCADImage.Converter.viewPortCutFlag=oldViewPortCut;
				FCADImage.Converter.AutoInsert=oldAutoInsert;
                if (exProc != null) exProc(this);
			}
		}

		/// <summary>
		/// Dispose items
		/// </summary>
		public override void Dispose()
		{
            CADConst.DisposeObject(FCADImage);
			FCADImage = null;
			name = null;
			FPath = null;
		}
    }

    /// <summary>
    /// Summary description for CADViewPort.
    /// </summary>
    [System.Serializable]
	public class CADViewPort : CADPenEntity
	{
		private    float   FBackClipPlane;
		internal    DRect   boxRect = DRect.BadRect;
		private    CADEntity   FClippingBoundary;
		private    UInt64 FClippingBoundaryHandle;
		private    int    FFlags;
		private    float   FFrontClipPlane;
		private    CADCollection<UInt64>   FFrozenLayers = new CADCollection<UInt64>();
		private    CADMatrix FMatrix;
		private    DPoint FMSpaceCenter;
		private    double   FMSpaceHeight;
		internal   int    orderIndex = -1;
		internal   CADBlock  blockRef;
		private    DPoint FPSpaceCenter;
		private    double   FPSpaceHeight;
		private    double   FPSpaceWidth;
		private    DRect   FRect;
		internal   DPoint  scaleFactor;
		internal   int    statusValue = 1;
		internal   int    idValue = 1;
		private DPoint FViewDirection = new CADImport.DPoint(0,0,1);
		private DPoint FViewTarget;
		private float FViewTwistAngle;
		private bool FViewVisibleBoundary = true;
		internal string softwareTag = "BradeDor";

        /// <summary>
        /// Dispose items
        /// </summary>
        public override void Dispose()
        {
            FClippingBoundary = null;
            CADConst.DisposeObject(FFrozenLayers);
            FFrozenLayers = null;
            FMatrix = null;
            blockRef = null;
            softwareTag = null;
            base.Dispose();
        }

		/// <summary>
		/// Get or set EntType value
		/// </summary>
		public override EntityType EntType
		{
			get{return EntityType.Viewport;}
		}
		/// <summary>
		/// Get or set FrozenLayers value
		/// </summary>
		public CADCollection<UInt64> FrozenLayers
		{
			get{return FFrozenLayers;}
			set{FFrozenLayers=value;}
		}
		/// <summary>
		/// Get or set ClippingBoundaryHandle value
		/// </summary>
		internal UInt64 ClippingBoundaryHandle
		{
			get{return FClippingBoundaryHandle;}
			set{FClippingBoundaryHandle=value;}
		}
		/// <summary>
		/// Get or set ViewDirection value
		/// </summary>
		public DPoint ViewDirection
		{
			get{return FViewDirection;}
			set{FViewDirection=value;}
		}
		/// <summary>
		/// Get or set ViewTarget value
		/// </summary>
		public DPoint ViewTarget
		{
			get{return FViewTarget;}
			set{FViewTarget=value;}
		}
		/// <summary>
		/// Get or set ViewTwistAngle value
		/// </summary>
		public float ViewTwistAngle
		{
			get{return FViewTwistAngle;}
			set{FViewTwistAngle=value;}
		}
		/// <summary>
		/// Get or set VisibleBoundary value
		/// </summary>
		public bool VisibleBoundary
		{
			get{return FViewVisibleBoundary;}
			set{FViewVisibleBoundary=value;}
		}
		internal float BackClipPlane
		{
			get{return FBackClipPlane;}
			set{FBackClipPlane=value;}
		}
		internal float FrontClipPlane
		{
			get{return FFrontClipPlane;}
			set{FFrontClipPlane=value;}
		}
		internal int Flags
		{
			get{return FFlags;}
			set{FFlags=value;}
		}
		public DPoint MSpaceCenter
		{
			get{return FMSpaceCenter;}
			set{FMSpaceCenter=value;}
		}
		public double MSpaceHeight
		{
			get{return FMSpaceHeight;}
			set{FMSpaceHeight=value;}
		}
		public DPoint PSpaceCenter
		{
			get{return FPSpaceCenter;}
			set{FPSpaceCenter=value;}
		}
		public double PSpaceHeight
		{
			get{return FPSpaceHeight;}
			set{FPSpaceHeight=value;}
		}
		public double PSpaceWidth
		{
			get{return FPSpaceWidth;}
			set{FPSpaceWidth=value;}
		}
		internal int OrdIndex
		{
			get{return orderIndex;}
			set{orderIndex=value;}
		}
		internal DRect Rect
		{
			get{return FRect;}
		}
		internal int StatusField
		{
			get{return statusValue;}
		}
		internal int ThisID
		{
			get{return idValue;}
		}

		/// <summary>
		/// Get or set Box value
		/// </summary>
		public override DRect Box
		{
			get
			{
				DRect result = DRect.BadRect;
				// A viewport that is switched off (status 0) still reports its box. A hidden one
				// that is not off reports BadRect.
				if (GetDrawModel() || this.statusValue == 0)
				{
					result = boxRect;
				}
				return result;
			}
		}

		/// <summary>
		/// Check possibility of drawing in view port
		/// </summary>
		public bool GetDrawModel()
		{
			// bit 17 of the flags switches the viewport off
			bool result = (FFlags & 131072) >> 17 == 0;
			// A viewport inside a block must have an order index above 0. In other cases, id 1
			// also needs order index above 0.
			if (blockRef != null)
				result = result && this.orderIndex > 0;
			else
				result = result && this.statusValue > 0
                    && (idValue != 1 || this.orderIndex > 0);
			return result;
		}
		/// <summary>
		/// Create CAD Viewport
		/// </summary>
        public CADViewPort()
            : base()
		{
        }

		/// <summary>
		/// Get current boundary
		/// </summary>
		/// <param name="AConverter">Convertor</param>
		public CADEntity GetBoundary(CADConverter AConverter)
		{
			CADEntity result=FClippingBoundary;
			if (FClippingBoundary!=null) return result;
			if (FClippingBoundaryHandle==0) return result;
			// A handle is resolved by a linear search, either through the drawing's entities or
			// through the owning block. With no match, null is returned.
			int k=AConverter.GetCounts(ConvSection.Entities);
			if (blockRef==null)
			{
				for (int i=0;i<k;i++)
				{
					result = AConverter.Entities[i];
					if (result.Handle == FClippingBoundaryHandle)
						return result;
				}
			}
			else
			{
				for (int i=0;i<blockRef.Count;i++)
				{
					result=blockRef.Entities[i];
					if(result.Handle==FClippingBoundaryHandle) return result;
				}
			}
			return null;
		}

		internal void OffsetMSpaceCenter(DPoint p)
		{
			FMSpaceCenter.X=FMSpaceCenter.X+p.X;
			FMSpaceCenter.Y=FMSpaceCenter.Y+p.Y;
		}

		/// <summary>
		/// Set Clipping boundary
		/// </summary>
		public void SetBoundary(CADEntity ABoundary)
		{
			FClippingBoundary=ABoundary;
		}

		public override void Loaded(CADConverter AConverter)
		{
			DPoint m1;
			DPoint m2;
			m1 = new DPoint();
			m2 = new DPoint();
			converter=AConverter;
			boxRect.left=FPSpaceCenter.X-0.5*FPSpaceWidth;
			boxRect.top=FPSpaceCenter.Y+0.5*FPSpaceHeight;
			boxRect.right=FPSpaceCenter.X+0.5*FPSpaceWidth;
			boxRect.bottom=FPSpaceCenter.Y-0.5*FPSpaceHeight;
			boxRect.ZMin=0;
			boxRect.ZMax=0;
			FRect=boxRect;
			// Scale is paper height divided by model height, and each zero is replaced first.
			// Example: 10 and 50 give 0.2; 10 and 0 give 1.
			scaleFactor.X = FPSpaceHeight;
			scaleFactor.Y = FMSpaceHeight;
			if (scaleFactor.X==0) scaleFactor.X=1;
			if (scaleFactor.Y == 0) scaleFactor.Y = scaleFactor.X;
			scaleFactor.X=scaleFactor.X/scaleFactor.Y;
			scaleFactor.Y=scaleFactor.X;
			scaleFactor.Z=scaleFactor.X;
			if (!CADConst.ccv(FViewDirection))
				FViewDirection = new DPoint(0, 0, 1);
			FMatrix = CADExtrusion.GetViewTwistMatrix( FViewDirection, FViewTwistAngle );
			m1= FMatrix.PtXMat( FViewTarget );
			// The offset puts the scaled view target at the paper-space centre.
			m2.X = FPSpaceCenter.X - ( m1.X + FMSpaceCenter.X ) * scaleFactor.X;
			m2.Y = FPSpaceCenter.Y - ( m1.Y + FMSpaceCenter.Y ) * scaleFactor.Y;
			m2.Z = FPSpaceCenter.Z - m1.Z * scaleFactor.Z;
			FMatrix = CADMatrix.MatXMat ( FMatrix, CADMatrix.StdMat(scaleFactor, m2 ) );
			base.Loaded(AConverter);
		}

		private void SetFrozenLayers(CADConverter Convertor)
		{
			// if list is empty
			if (FFrozenLayers == null || FFrozenLayers.Count == 0)
				return;
			int result;
			result = Convertor.GetCounts(ConvSection.Layers);
			for(int i = 0;i < result; i++)
				// if current layer is found in FrozenLayers
				if (FFrozenLayers.IndexOf(Convertor.Layers[i].Handle)!=-1)
					((CADLayer)Convertor.Layers[i]).IsFrozenByViewPort=true;
		}

		private void UnSetFrozenLayers(CADConverter Convertor)
		{
			// if list is empty
			if (FFrozenLayers == null || FFrozenLayers.Count == 0)
				return;
			int result;
			result = Convertor.GetCounts(ConvSection.Layers);
			for(int i = 0;i < result; i++)
				// if current layer is found in FrozenLayers
				if (FFrozenLayers.IndexOf(Convertor.Layers[i].Handle)!=-1)
					((CADLayer)Convertor.Layers[i]).IsFrozenByViewPort=false;
		}

		internal override void Traverse(CADConverter Convertor, CADEntityProc Proc, CADEntityProc exProc)
		{
			CADIterate r;
			// Viewports inside inserts and nested passes are not drawn.
			if (Convertor.isBusy || Convertor.Params.insert != null)
			{
				return;
			}
			// If view port may be drawn in Paper space
			if (GetDrawModel())
			{
				base.Traverse (Convertor, Proc, exProc);
				Convertor.viewPortCutFlag=true;
                Convertor.emptyBox = boxRect;
				// It is necessary to update boundary for clipping 
				CADMatrix m=Convertor.Params.matrix;
				// The clip box is moved into the current transform and normalised, so that its
				// corners stay ordered.
				Convertor.emptyBox.TopLeft=m.PtXMat(boxRect.TopLeft);
				Convertor.emptyBox.BottomRight=m.PtXMat(boxRect.BottomRight);
				Convertor.emptyBox.Norm();
				// The viewport's frozen layers are marked frozen only for the duration of this
				// pass; the finally block clears the mark again.
				SetFrozenLayers(Convertor);
				try
				{
					try
					{
						r = (CADIterate)Convertor.Params.Clone();
						Convertor.Params.matrix = CADMatrix.MatXMat ( FMatrix, Convertor.Params.matrix );
	                    Convertor.Params.additional = Convert.ToInt32(CADConst.ccv(Convertor.Params.matrix));
						Convertor.Params.insert = null;
						Convertor.Params.xScale=0;
						Convertor.Params.yScale=0;
						Convertor.ModelLayout.Iterate(Convertor,Proc,exProc);
						CADConst.ccv( Convertor, r );
						// Errors during the model pass are swallowed, but the finally block still
						// resets the clip and layer state.
						exProc(this);
					}
					catch (System.Exception)
					{
					}
				}
				finally
				{
                    Convertor.emptyBox = DRect.BadRect;
					Convertor.viewPortCutFlag=false;
					UnSetFrozenLayers(Convertor);
				}
			}
			else if (this.statusValue == 0) // Not active - off screen
			{
				base.Traverse (Convertor, Proc, exProc);
				exProc(this);
			}
		}

        /// <summary>
        /// Assign entity from source
        /// </summary>
        /// <param name="source">source</param>
        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            if (source is CADViewPort)
            {
                CADViewPort vp = source as CADViewPort;
                this.BackClipPlane = vp.BackClipPlane;
                this.FClippingBoundary = vp.FClippingBoundary;
                this.ClippingBoundaryHandle = vp.ClippingBoundaryHandle;
                this.Flags = vp.Flags;
                this.FrontClipPlane = vp.FrontClipPlane;
                // The frozen-layer handles are copied item by item so that the two viewports do
                // not share one list.
                FFrozenLayers.Clear();
                for (int i = 0; i < vp.FFrozenLayers.Count; i++)
                    FFrozenLayers.Add(vp.FFrozenLayers[i]);
                this.FMatrix = vp.FMatrix;
                this.MSpaceCenter = vp.MSpaceCenter;
                this.MSpaceHeight = vp.MSpaceHeight;
                this.OrdIndex = vp.OrdIndex;
                this.blockRef = vp.blockRef;
                this.PSpaceCenter = vp.PSpaceCenter;
                this.PSpaceHeight = vp.PSpaceHeight;
                this.PSpaceWidth = vp.PSpaceWidth;
                this.idValue = vp.idValue;
                this.ViewDirection = vp.ViewDirection;
                this.ViewTarget = vp.ViewTarget;
                this.ViewTwistAngle = vp.ViewTwistAngle;
                this.VisibleBoundary = vp.VisibleBoundary;
            }
        }
    }
}
