using System;
using System.Windows.Forms;
using System.Drawing;


namespace CADImport
{
    /// <summary>
    /// Base of all drawing entities; most members are no-op virtuals that subclasses override when
    /// they hold the data.
    /// </summary>
    [Serializable]
    public class CADEntity : IDisposable
    {
        internal bool ComplexFlag;
        /// <summary>
        /// select iternal property
        /// </summary>
        protected bool selected;
        /// <summary>
        /// handle inner property
        /// </summary>
        internal ulong HandleValue;
        /// <summary>
        /// colorIndex
        /// </summary>
        internal int colorIndex;
		
        [NonSerialized]
        public EventHandler DrawEvent;

        /// <summary>
        /// Gets true if the CADEntity instance is an object insert model
        /// </summary>
        internal virtual bool IsInsert
        {
            get { return false; }
        }

        #region Constructor
        /// <summary>
        /// конструктор
        /// </summary>
        public CADEntity()
        {
            // The global count goes up here and down in the finalizer, so it tracks live instances
            // including ones not yet collected.
            CADConst.entityCount += 1;
        }

        ~CADEntity()
        {
            CADConst.entityCount -= 1;
        }
        #endregion

        #region Selection methods section
        /// <summary>
        /// Selects / deselects the item
        /// </summary>
        public virtual bool Selected
        {
            get { return selected; }
            set { selected = value; }
        }

        #endregion

        /// <summary>
        /// тип обьекта 
        /// </summary>
        public virtual EntityType EntType
        {
            get { return EntityType.Entity; }
        }

        /// <summary>
        /// толщина линий(возможна установка из других классов)
        /// </summary>
        public virtual double LineWeight
         {
            get { return -1; }
            set { }
        }

        internal bool Complex
        {
            get { return ComplexFlag; }
            set { ComplexFlag = value; }
        }

        /// <summary>
        /// размеры обьекта
        /// </summary>
        public virtual DRect Box
        {
            get
            {
                // BadRect means no extent; GetBoxPoints and callers skip such entities.
                return DRect.BadRect;
            }
            set { }
        }

        /// <summary>
        /// количество элементов в коллекции
        /// </summary>
        public virtual Int32 Count
        {
            get { return 0; }
        }

        /// <summary>
        /// цвет
        /// </summary>
        public virtual Color Color
        {
            get { return CADConst.clNone; }
            set { }
        }

        /// <summary>
        /// коллекция элементов обьекта
        /// </summary>
        public virtual CADEntityCollection Entities
        {
            get { return null; }
        }

        /// <summary>
        /// толиина в WCS
        /// </summary>
        internal virtual double Thickness
        {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// название обекта
        /// </summary>
        public virtual string EntName
        {
            get
            {
                string a = GetType().ToString();
                // The type name minus the namespace and CAD prefix, e.g. CADImport.CADLine gives
                // Line.
                a = a.Replace("CADImport.CAD", String.Empty);
                return a;
            }
        }

        /// <summary>
        /// принадлежность слою
        /// </summary>
        public virtual CADLayer Layer
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// в пространстве бумаги
        /// </summary>
        internal virtual int PaperSpace
        {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// скрыт/показан
        /// </summary>
        public virtual bool Visibility
        {
            get { return true; }
            set { }
        }

        /// <summary>
        /// внутренний уникальный идентификатор(ID) объекта
        /// </summary>
        public virtual ulong Handle
        {
            get { return HandleValue; }

            internal set {HandleValue = value;}

        }

        internal virtual string SrcEnd
        {
            get { return string.Empty; }
            set { }
        }

        internal virtual string SrcStart
        {
            get { return string.Empty; }
            set { }
        }

        /// <summary>
        /// метод-событие орисовани€ образа
        /// </summary>
        public virtual void OnDraw(object Sender)
        {
            if (DrawEvent != null)
            {
                // Exceptions from handlers are swallowed so one failing subscriber does not stop
                // processing.
                try
                {
                    DrawEvent(Sender);
                }
                catch
                {
                    
                }
            }
        }

        /// <summary>
        /// установка типа линии дл€ объекта
        /// </summary>
        public virtual void SetLType(CADEntity Value)
        {
        }

        /// <summary>
        ///  опирует параметры 'source' CADEntity параметрам текущего объекта
        /// </summary>
        /// <param name="source">источник параметров копировани€</param>
        public virtual void AssignEntity(CADEntity source)
        {
            // The setters are virtual, so on the base class these copies do nothing; subclasses
            // store them.
            LineWeight = source.LineWeight;
            LineTypeScale = source.LineTypeScale;
        }

        /// <summary>
        /// ÷иклл по точкам boundbox
        /// </summary>
        /// <param name="Proc">точки</param>
        /// <param name="Full">полный бокс</param>
        public virtual bool GetBoxPoints(FPointProc Proc, bool Full)
        {
            DRect R = Box;
            bool result = false;
            // An entity with no extent feeds no points at all.
            if (DRect.IsBadRect(R))
            {
                return result;
            }

            // Two corners describe the 2D box; with Full, more corners are added for the 3D
            // extent.
            Proc.Invoke(R.TopLeft);
            Proc.Invoke(R.BottomRight);
            //двумерный BBox
            if (!Full)
            {
                return result;
            }
            Proc.Invoke(new DPoint(R.left, R.top, R.ZMax));
            Proc.Invoke(new DPoint(R.left, R.bottom, R.ZMin));
            Proc.Invoke(new DPoint(R.left, R.bottom, R.ZMax));
    	
            Proc.Invoke(new DPoint(R.right, R.top, R.ZMin));
            Proc.Invoke(new DPoint(R.right, R.top, R.ZMax));
            Proc.Invoke(new DPoint(R.right, R.bottom, R.ZMin));
            return result;
        }    	

        /// <summary>
        /// (в случае CADInsert) добавление CADEntity в коллекцию обьекта
        /// </summary>
        /// <param name="E">добавл€емый элемент в коллекцию</param>
        /// <returns>Success / Fail</returns>
        public virtual bool AddEntity(CADEntity E)
        {
            return false;
        }

        /// <summary>
        /// Passes the entity to the procedure when it is visible in the converter and the converter is not busy
        /// </summary>
        /// <param name="converter">конвертер</param>
        /// <param name="visibleProc">procedure for the visible entity</param>
        /// <param name="hiddenProc">procedure for the hidden entity</param>
        internal virtual void Traverse(CADConverter converter, CADEntityProc visibleProc, CADEntityProc hiddenProc)
        {
            // Hidden entities are not passed to hiddenProc here; only visible ones are reported,
            // and only when the converter is not busy.
            if (IsVisibleIn(converter) && !converter.isBusy)
            {
                visibleProc(this);
            }
        }

        internal virtual bool LoadFromPoints(DPoint[] points, CADConverter converter)
        {
            return false;
        }

        /// <summary>
        /// —мещение использ. дл€ интерактивного перемещени€ объектов, в данном случае всего лишь обозначены границы перемещени€
        /// </summary>
        public virtual bool ChangeEntity(double dx, double dy, double dz, CADConverter conv)
        {
            return false;
        }

        /// <summary>
        /// ÷иклл подсветки (кроме TABLE)
        /// </summary>
        /// <param name="dx">смещение по x</param>
        /// <param name="dy">смещение по y</param>
        /// <param name="img">чертеж содержаший обьект</param>
        /// <param name="control">панель отображени€ чертежа</param>
        public virtual void DrawEntityTrace(int dx, int dy, CADImage img, Control control)
        {
            Point P1 = img.GDIPainter.GetPoint(this.Box.TopLeft);
            Point P2 = img.GDIPainter.GetPoint(this.Box.BottomRight);
            P1.X += dx;
            P1.Y += dy;
            P2.X += dx;
            P2.Y += dy;
            FaceModule.PenXorDrawing.DrawXORRectangle (P1.X, P1.Y, P2.X, P2.Y, false, true, control, false);
        }

        internal virtual void AddMarkers(CADCollection<CADImport.Professional.Marker> markers)
        {
        }

        public virtual void Loaded(CADConverter AConverter)
        {
            ChangeHandle(AConverter);
        }

        internal virtual bool IsVisibleIn(CADConverter converter)
        {
            int intersection;
            bool result = true;
            if (converter.ViewPortCut)
            {
                // Intersect returns -1 outside, 0 for partly inside and 1 for inside; partial
                // overlap is kept only when printing.
                intersection = Box.Intersect(converter.emptyBox, converter.Params.matrix);
                if ((intersection == -1) || ((intersection != 1) && ((converter.ImportMode != ImportMode.Print) || (intersection != 0))))
                    result = false;
            }
            return result;
        }

        /// <summary>
        /// копирование 'ent' в текущий CADEntity
        /// </summary>
        /// <param name="ent">копируемый CADEntity</param>
        public void Clone(CADEntity ent)
        {
            AssignEntity(ent);
            // The handle is copied too, so the clone and its source share the same identifier.
            this.HandleValue = ent.Handle;
        }

        /// <summary>
        /// установка хендла объекту в 'conv'
        /// </summary>
        /// <param name="conv">конвертор</param>
        protected virtual void ChangeHandle(CADConverter conv)
        {
            // The converter assigns the handle, which lets it keep handles unique within one
            // drawing.
            conv.SetHandle(this);
        }

        protected virtual void SetHandle(ulong handle)
        {

        }

        public virtual CADLineType LineType
        {
            get { return null; }
            set { }
        }

        public virtual float LineTypeScale
        {
            get { return 1; }
            set { }
        }

       public virtual void Dispose()
		{
		}

      
    }

    [Serializable]
    public class CADObjectEntity : CADEntity
    {
        /// <summary>
        /// хранит указатель на объект CADConverter в котором происходит обработка данных
        /// </summary>
        [NonSerialized]
        protected CADConverter converter;

        /// <summary>
        /// финиш метод дл€ обьекта
        /// </summary>
        public override void Dispose()
        {
            converter = null;
            base.Dispose();
        }

        protected override void ChangeHandle(CADConverter conv)
		{
			// The converter is stored before the handle is assigned, so SetHandle sees it.
			converter = conv;
			base.ChangeHandle(conv);
		}

		public CADConverter Converter
		{
			get { return converter; }
            set { converter = value; }
		}

		public CADObjectEntity()
		{
			HandleValue = 0;
		}

        /// <summary>
        ///  опирует параметры 'source' CADEntity параметрам текущего объекта
        /// </summary>
        /// <param name="source">источник параметров копировани€</param>
        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            if (source is CADObjectEntity)
            {
                // Copies the reference only, so both entities then use the same converter.
                converter = (source as CADObjectEntity).converter;	
            }
        }

        protected override void SetHandle(ulong handle)
        {
            Handle = handle;
        }
    }

    [Serializable]
	public class CADPlotEntity : CADObjectEntity
    {
        /// <summary>
        /// слой
        /// </summary>
        protected CADLayer layer;
        /// <summary>
        /// внутреннее св-во видимости
        /// </summary>
        protected bool visibility;
        /// <summary>
        /// масштаб принятый по умолчанию
        /// </summary>
        internal float LineTypeScaleFactor;

        /// <summary>
        /// финиш дл€ обьекта
        /// </summary>
		public override void Dispose()
		{
		    layer = null;
		    base.Dispose();
		}

		public override float LineTypeScale
		{
		    get { return LineTypeScaleFactor; }
		    set { LineTypeScaleFactor = value; }
		}

        /// <summary>
        /// слой(ыключен + заморожен / виден)
        /// </summary>
        public override CADLayer Layer
        {
            get { return layer; }

            set { layer = value; }
        }

        /// <summary>
        /// видимое свойство объекта - чтение
        /// </summary>
        public virtual bool Visible
        {
            get
            {
               return VisibilityCheck();
            }
            set { }
        }

        /// <summary>
        /// видимое свойство объекта(ыключен + заморожен / виден) и(ыключен / виден)
        /// </summary>
        public override bool Visibility
        {
            get { return visibility; }
            set { visibility = value; }
        }

        /// <summary>
        /// конструктор по умолчанию
        /// </summary>
        public CADPlotEntity()
        {
            this.visibility = true;
            this.LineTypeScaleFactor = 1;
        }

        /// <summary>
        /// объект видим, если этот объект не скрыт и он активен
        /// </summary>
        /// <returns>видимость</returns>
        private bool VisibilityCheck()
        {
            // A null layer counts as visible; otherwise the layer must be thawed and visible and
            // the entity itself shown.
            return (((layer == null) || (!layer.Frozen && layer.Visible)) && this.visibility);
        }

        /// <summary>
        ///  опирует параметры 'source' CADEntity параметрам текущего объекта
        /// </summary>
        /// <param name="source">источник параметров копировани€</param>
        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            Layer = source.Layer;

            // The draw event fires with the source during the copy, before the visibility and
            // scale fields are copied.
            OnDraw(source);

            if (source is CADPlotEntity)
            {
                CADPlotEntity AEnt = source as CADPlotEntity;
                this.visibility = AEnt.visibility;
                this.LineTypeScaleFactor = AEnt.LineTypeScaleFactor;
            }
        }
    }

    [Serializable]
    public class CADPenEntity : CADPlotEntity
    {
        /// <summary>
        /// цвет
        /// </summary>
        protected Color color;

        /// <summary>
        /// толщина линий
        /// </summary>
        private float width;

        /// <summary>
        /// тип линии - прерывистость(прерывесты)
        /// </summary>
        private System.Drawing.Drawing2D.DashStyle dashStyle;

        /// <summary>
        /// толщина линий
        /// </summary>
        public float Width
        {
            get { return width; }
            set { width = value; }
        }

        /// <summary>
        /// тип линии - прерывистость/сплошна€
        /// </summary>
        public System.Drawing.Drawing2D.DashStyle DashStyle
        {
            get { return dashStyle; }
            set { dashStyle = value; }
        }

        /// <summary>
        /// цвет
        /// </summary>
        public override Color Color
        {
            get { return color; }
            set { color = value; }
        }

        /// <summary>
        /// конструктор 
        /// </summary>
        public CADPenEntity()
        {
            // New pens take the color from the header defaults, not from the layer.
            color = HeadVarStruct.DefaultValue.color;

        }

        /// <summary>
        ///  опирует параметры 'source' CADEntity параметрам текущего объекта
        /// </summary>
        /// <param name="source">источник параметров копировани€</param>
        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            CADPenEntity AEnt = source as CADPenEntity;
            if (AEnt != null)
            {
                color = AEnt.color;
                width = AEnt.width;
                dashStyle = AEnt.dashStyle;
            }
        }
    }

    /// <summary>
    /// CADPenLine группирует модели цилиндров, линий
    /// </summary>
    [Serializable]    
    public class CADPenLine : CADPenEntity
    {

        ///<summary>
        /// extrusion direction
        ///</summary>
        internal DPoint ExtrusionVector;

        ///<summary>
        /// start point
        ///</summary>
        internal DPoint StartPoint;

        /// <summary>
		/// толщина
		/// </summary>
        private float zThick;

        /// <summary>
		/// толщина линий
		/// </summary>
        internal double Weight;

        /// <summary>
        /// форма линии
        /// </summary>
        internal CADLineType LineStyle;

        /// <summary>
        /// финиш метод. очищает тип линии
        /// </summary>
        public override void Dispose()
        {
            LineStyle = null;
            base.Dispose();
        }

        /// <summary>
        /// тип линии
        /// </summary>
        public override CADLineType LineType
        {
            get { return LineStyle; }
            set { LineStyle = value; }
        }

        /// <summary>
        /// им€ типа линии
        /// </summary>
        public String LineTypeName
        {
            get
            {
                if (LineType != null)
                    return LineType.Name;
                else return string.Empty;
            }
        }

        /// <summary>
        ///  опирует параметры 'source' CADEntity параметрам текущего объекта
        /// </summary>
        /// <param name="source">источник параметров копировани€</param>
        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            if (source is CADPenLine)
            {
                CADPenLine AEnt = source as CADPenLine;
                this.ExtrusionVector = AEnt.ExtrusionVector;
                StartPoint = AEnt.StartPoint;
                Weight = AEnt.Weight;
                zThick = AEnt.zThick;
                LineType = AEnt.LineType;
            }
        }

        /// <summary>
        /// нормаль объекта отображени€ (лини€ или кружок)
        /// </summary>
        public DPoint Extrusion
        {
            get { return this.ExtrusionVector; }
            set { ExtrusionVector = value;}
        }

        /// <summary>
        /// возвращает типы ломанных тиро отображени€ линии
        /// могут делитьс€ на прерывистую и непрерывистую('---.', '---.---.', ' __ __ __ ')
        /// </summary>
        public SGLines Lines
        {
            // Lookup order: own line type, then the layer's pattern, then the default solid line,
            // so the result is never null.
            get
            {
                SGLines dstLines = null;
                if (LineType != null)
                {
                    dstLines = LineType.Lines;
                }
                else if (layer != null)
                {
                    dstLines = layer.Lines;
                }

                if (dstLines == null)
                {
                    dstLines = CADConst.SGDefLine;
                }
                return dstLines;
            }
        }
        public DPoint Point
        {
            get { return StartPoint; }
            set { StartPoint = value; }
        }
        /// <summary>
        /// толщина линий
        /// </summary>
        internal override double Thickness
        {
            get { return Weight; }
        }
        public float ZThick
        {
            get { return this.zThick; }
            set { zThick = value; }
        }

        public override double LineWeight
        {
            get { return Weight; }
            set { Weight = value; }
        }

        /// <summary>
        /// конструктор для 2D линий по умолчанию
        /// </summary>
        public CADPenLine()
        {
            // The default normal is +Z, meaning there is no extrusion for flat 2D lines.
            ExtrusionVector = new DPoint(0d, 0d, 1d);
        }

        /// <summary>
        /// присоедин€ет толщину линии ко всем сторонам пр€моуг. bbox
        /// </summary>
        /// <param name="R">сделан так, что не создаетс€ нового bbox, модификаци€ старого</param>
        public void AddThick(ref DRect R)
        {
            // A zero or negative weight leaves the box as it is.
            if (this.Weight <= 0)
            {
                return;
            }
            // Half the weight goes on each side, e.g. weight 2 grows a box from x 0..10 to -1..11.
            double A = this.Weight / 2;
            R.left -= A;
            R.top += A;
            R.right += A;
            R.bottom -= A;
        }

        /// <summary>
        /// Bbox
        /// </summary>
        public override DRect Box
        {
            get
            {
                return new DRect(StartPoint.X, StartPoint.Y, StartPoint.Z, StartPoint.X, StartPoint.Y, StartPoint.Z);
            }
        }

        /// <summary>
        /// высчитывает выдавлевание
        /// </summary>
        /// <param name="AConverter"></param>
        public override void Loaded(CADConverter AConverter)
        {
            if (DPoint.Extruded(this.ExtrusionVector))
            {
                // The point is converted from object coordinates to world coordinates only when
                // the normal is not +Z.
                CADExtrusion.DoExtrusion(ref this.StartPoint, ExtrusionVector);
            }
        }

        public override void SetLType(CADEntity Value)
        {
            this.LineType = Value as CADLineType;
        }

        internal override void Traverse(CADConverter converter, CADEntityProc visibleProc, CADEntityProc hiddenProc)
        {
            base.Traverse(converter, visibleProc, hiddenProc);
        }
    }

    /// <summary>
    /// CADLine - section
    /// </summary>
    [Serializable]
    public class CADLine : CADPenLine
    {
        [NonSerialized]
        private CADCollection<DPoint> dottedSingPts;

        /// <summary>
        /// второй
        /// </summary>
        internal DPoint EndPoint;

        /// <summary>
        /// финишный метод
        /// </summary>
        public override void Dispose()
        {
            if (dottedSingPts != null)
            {
                dottedSingPts.Clear();
            }
            dottedSingPts = null;
            base.Dispose();
        }

        /// <summary>
        ///  опирует параметры 'source' CADEntity параметрам текущего объекта
        /// </summary>
        /// <param name="source">источник параметров копировани€</param>
        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            CADLine AEnt = source as CADLine;
            if (AEnt != null)
            {
                this.EndPoint = AEnt.EndPoint;
            }
        }

        /// <summary>
        /// The array must hold at least two points; only the first two are used.
        /// </summary>
        internal override bool LoadFromPoints(DPoint[] points, CADConverter converter)
        {
            Point = points[0];
            Point1 = points[1];
            converter.Loads(this);			
            return true;
            
        }

        /// <summary>
        /// moves both points of the line
        /// </summary>
        public override bool ChangeEntity(double dx, double dy, double dz, CADConverter conv)
        {
            Point = new DPoint(Point.X + dx, Point.Y + dy, Point.Z + dz);
            Point1 = new DPoint(Point1.X + dx, Point1.Y + dy, Point1.Z + dz);
            conv.Loads(this);
            return true;
        }

        /// <summary>
        /// draws the trace of the moved line
        /// </summary>
        public override void DrawEntityTrace(int dx, int dy, CADImage img, Control control)
        {
            Point P1 = img.GDIPainter.GetPoint(Point); 
            Point P2 = img.GDIPainter.GetPoint(Point1);
            // Snapping applies only to a CADPictureBox with ortho on; otherwise the move is free.
            bool ortho = control is FaceModule.CADPictureBox;
            ortho = ortho ? (control as FaceModule.CADPictureBox).Ortho : false;
            if (ortho)
            {
                double result = CADConst.FindAngle(dx, dy);
                // Within 45° of vertical the x move is cleared, otherwise the y move, so the trace
                // stays on one axis.
                if ((result > 45 && result < 135) || (result > 225 && result < 315))
                {
                    dx = 0;
                }
                else
                {
                    dy = 0;
                }
            }
            FaceModule.PenXorDrawing.DrawXORLine (P1.X + dx, P1.Y + dy, P2.X + dx, P2.Y + dy, control, !ortho);
        }

        internal override void AddMarkers(CADCollection<CADImport.Professional.Marker> markers)
        {
			if (CADImage.MarkersDisabled())
            {
                return;
            }
            // Marker indices 0 and 1 are the start and end point, for grip editing.
            markers.Add(new CADImport.Professional.Marker(this, 10, 0, Point));
            markers.Add(new CADImport.Professional.Marker(this, 10, 1, Point1));
        }
        #region Properties

        /// <summary>
        /// конечна€ точка(1D/2D мировой координаты)
        /// </summary>
        public DPoint Point1
        {
            get { return EndPoint; }
            set{EndPoint = value;}
        }

        /// <summary>
        /// получить объинение ломаных (дериват. от Lines) от первой до последней точки
        /// </summary>
        public CADCollection<DPoint> DottedSingPts
        {
            get { return dottedSingPts; }
        }

        /// <summary>
        /// перегрузка EntType
        /// </summary>
        public override EntityType EntType
        {
            get { return EntityType.Line; }
        }

        /// <summary>
        /// bounding box
        /// </summary>
        public override DRect Box
        {
            get
            {
                // The base box holds only the start point; the end point and the thickness then
                // widen it.
                DRect R = base.Box;
                R.Expand(EndPoint);
                ExpandByZThick(ref R);
                return R;
            }
        }

        #endregion

        /// <summary>
        /// ќбычный конструктор
        /// </summary>
        public CADLine()
        {
            dottedSingPts = new CADCollection<DPoint>();
        }

        /// <summary>
        /// expands the box by the points raised by ZThick
        /// </summary>
        /// <param name="box">the box to expand</param>
        private void ExpandByZThick(ref DRect box)
        {
            // A flat line needs no raised copies of its end points.
            if (ZThick == 0)
            {
                return;
            }
            box.Expand(new DPoint(StartPoint.X, StartPoint.Y, StartPoint.Z + ZThick));
            box.Expand(new DPoint(EndPoint.X, EndPoint.Y, EndPoint.Z + ZThick));
        }

        internal override void Traverse(CADConverter converter, CADEntityProc visibleProc, CADEntityProc hiddenProc)
        {
            base.Traverse(converter, visibleProc, hiddenProc);
        }

        public override bool GetBoxPoints(FPointProc Proc, bool Full)
        {
            if (ZThick == 0)
            {
                // A flat line has exactly its two end points as its bounds, so no full box is
                // built.
                Proc.Invoke(StartPoint);
                Proc.Invoke(EndPoint);
                return true;
            }
            return base.GetBoxPoints(Proc, Full);
        }

        /// <summary>
        /// пересчет вспомагательных точек
        /// </summary>
        /// <param name="AConverter">конвертор</param>
        public override void Loaded(CADConverter AConverter)
        {
            this.ChangeHandle(AConverter);

            //присваеваем слою 0
            if (this.Layer == null)
                this.Layer = AConverter.LayerByName("0");

            //пересчет точек
            double zoomScale = this.Lines.Scale;
            // The pattern scale is changed only while the dashes are built, then restored, because
            // the pattern object can be shared by other entities.
            this.Lines.Scale = AConverter.LScale * LineTypeScale;
            BuildDottedPoints(DPoint.Empty);
            this.Lines.Scale = zoomScale;
        }

        /// <summary>
        /// вычисление пр€мо€, проход€щего через точки P1 и P2 объекта, дл€ получени€ пунктирной линии
        /// </summary>
        /// <param name="offset">смещение</param>
        internal void BuildDottedPoints(DPoint offset)
        {
            
            // A solid line keeps only its two end points; any other pattern is cut into dash
            // segments.
            if (Lines.IsSolid())
            {
                DPoint[] points = new DPoint[2];
                points[0] = StartPoint;
                points[1] = EndPoint;
                CADConst.CopyPoints(points, dottedSingPts);
                return;
            }
            
            // Cleared before dashing because DashLine appends to the collection.
            dottedSingPts.Clear();
            Lines.DashLine(StartPoint, EndPoint, dottedSingPts, offset);
        }

        /// <summary>
        /// Checks if the entity is visible in the view of the converter.
        /// Returns true if the entity must be shown, otherwise, returns false.
        /// </summary>
        internal override bool IsVisibleIn(CADConverter converter)
        {
            bool result = base.IsVisibleIn(converter);
            if ((converter.ImportMode == ImportMode.Import) && !result)
            {
                /* Not visible in the current viewport, use a trick */
                if (Box.Intersect(converter.emptyBox, converter.Params.matrix) == 0)
                {
                    DPoint tP2 = Point;
                    DPoint tP1 = Point1;

                    // ClipLine may change the points; they are restored when no part lies in the
                    // view.
                    if (!CADConst.ClipLine(Point, Point1, converter.emptyBox, converter.Params.matrix))
                    {
                        Point = tP2;
                        Point1 = tP1;
                        return result;
                    }
                    result = true;
                }
            }
            return result;
        }
    }

}

namespace GerberImport 
{
    /// <summary>
    /// Line of a Gerber drawing that keeps a label
    /// </summary>
    [Serializable]
    class GerberLine : CADImport.CADLine
    {
        /// <summary>
        /// Label of the line
        /// </summary>
        public String Label;



        public GerberLine()
        {
            this.Label = string.Empty;
        }


        /// <summary>
        /// clone method
        /// </summary>
        /// <param name="source">исходный</param>
        public override void AssignEntity(CADImport.CADEntity source)
        {
            base.AssignEntity(source);
            if (source is GerberLine)
            {
                GerberLine src = source as GerberLine;
                this.Label = src.Label;
                // The end points are copied again here, matching what CADLine.AssignEntity already
                // copied.
                this.Point = src.Point;
                this.Point1 = src.Point1;
            }
        }
    }
}

namespace CADImport
{
    [Serializable]
    public class CADCustomVertex : CADPlotEntity
    {
        /// <summary>
        /// clone method
        /// </summary>
        /// <param name="source">источник</param>
        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            if (source is CADCustomVertex)
            {
                CADCustomVertex ver = source as CADCustomVertex;
                this.VertexPoint = ver.VertexPoint;
            }
        }

        /// <summary>
        /// точка в мировой системе координат
        /// </summary>
        internal DPoint VertexPoint;
        
        /// <summary>
        /// возвращает точку
        /// </summary>
        public virtual DPoint Point
        {
            get { return VertexPoint; }
            set { VertexPoint = value; }
        }

        /// <summary>
        /// перегрузка bbox
        /// </summary>
        public override DRect Box
        {
            get
            {
                // A vertex box has zero size, with both corners at the vertex point.
                return new DRect(){TopLeft = VertexPoint, BottomRight = VertexPoint};
            }
        }
       
    }	

}
