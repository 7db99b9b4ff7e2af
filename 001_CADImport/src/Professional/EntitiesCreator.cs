using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using CADImport.CADImportForms;
using CADImport.FaceModule;

namespace CADImport.Professional
{
	/// <summary>
	/// Помошник добавления в CADImage новых примитивов.
	/// Для использования нужно создать класс EntitiesCreator передав ему контрол на который будут подписаны события. Присвоить переменной CADImage.
	/// Вызвать EnableCreator c одним из CreatorType. В результате чего начнется добавление новых примитивов на CADImage до момента Disable или EndEntity.
	/// </summary>
	public class EntitiesCreator
	{
		private Control parent;	
		private bool drawing;
		/// <summary>
		/// points and realPoints run in parallel, but realPoints gets entries only while snap is
		/// on, so it can be shorter than points; DrawEntitty then converts screen points instead.
		/// </summary>
		private ArrayList points; //ArrayList of Point
		private ArrayList realPoints; //ArrayList of DPoint
		private bool enabled;	
		private CreatorType creatorType;
 		private MouseEventHandler mouseDownHandler;
 		private MouseEventHandler mouseUpHandler;
 		private MouseEventHandler mouseMoveHandler;
		private EventHandler lostFocusHandler;
		private bool endPoly;
		private CADImage image;
		private EditorOptions options;
		private bool showOptionsForm;
		/// <summary>
		/// Вызывается когда новый экземпляр CADImage  необходимо создать.
		/// </summary>
		public event CreateNewObjectEventHandler CreateNewCADImageEvent;
		/// <summary>
		/// Вызывается всегда когда закончен EntiteisCreator.
		/// </summary>
		public event ChangeOptionsEventHandler EndEntityDraw;
		/// <summary>
		/// Событие нужное для определеня настоящей точки для CADImage
		/// </summary>
		public event GetRealPointEvent GetRealPointEvent;
		/// <summary>
		/// Событие нужное для определеня настоящей точки для CADImage
		/// </summary>	
		public DPoint OnGetRealPoint(int x,int y)
		{
			// Without a handler every screen point maps to DPoint.Empty.
			if (GetRealPointEvent!=null) return GetRealPointEvent(x,y);
			return DPoint.Empty;
		}
		/// <summary>
		/// Семейство методов вызова событий
		/// </summary>
		public void OnCreateNewCADImage()
		{
			if (CreateNewCADImageEvent!=null)CreateNewCADImageEvent();
		}
		/// <summary>
		/// Параметр указывающий является ли рисуемый hatch сплошным
		/// </summary>
		public bool SolidHatch {get{return options.SolidHatch;} set{options.SolidHatch=value;}}
		/// <summary>
		/// Параметр задающий имя hatch
		/// </summary>
		public string HatchName {get{return options.HatchName;} set{options.HatchName=value;}}
		/// <summary>
		/// Параметр указывающий цвет рисуемых объектов
		/// </summary>
		public Color ColorEntity {get{return options.ColorEntity;}set{options.ColorEntity=value;}}
		/// <summary>
		/// Параметр указывающий размер рисуемого текста
		/// </summary>
		public float TextHeight {get{return options.TextHeight;}set{options.TextHeight=value;}}
		/// <summary>
		/// Параметр указывающий угол поворота рисуемого текста
		/// </summary>
		public float TextRotation {get{return options.TextRotation;}set{options.TextRotation=value;}}
		/// <summary>
		/// Параметр указывающий показывать диалоговое окно об опциях рисуемых объектов.
		/// </summary>
		public bool ShowOptionsForm {get{return showOptionsForm;}set{showOptionsForm=value;}}
		/// <summary>
		/// Семейство методов вызова событий
		/// </summary>		
		public void OnEndEntityDraw(bool val)
		{
			if (EndEntityDraw!=null)EndEntityDraw(val);
		}
		/// <summary>
		/// Параметры опций об этом классе.
		/// </summary>		
		public EditorOptions OptionsForm {get{return options;}set{options=value;}}
		/// <summary>
		/// Добавление точки измерения
		/// </summary>
		private void AddPoint(int x,int y)
		{
			if (points==null) 
			{
				points=new ArrayList();
				realPoints=new ArrayList();
			}
			// With snap on, the mouse coordinates are ignored and the snapped screen and drawing
			// points are stored together.
			if (image!=null && image.EnableSnap)
			{
				points.Add(image.SnapScreenPoint);
				realPoints.Add(image.SnapRealPoint);
			}
			else
			{
				points.Add(new System.Drawing.Point(x,y));
			}
		}
		/// <summary>
		/// Переопределение точки измерения
		/// </summary>
		private void SetPoint(int n,int x, int y)
		{
			if (image!=null && image.EnableSnap)
			{
				points[n]=image.SnapScreenPoint;
				if (n<realPoints.Count) realPoints[n]=image.SnapRealPoint;
			}
			else
			{
				points[n]=new System.Drawing.Point(x,y);
			}
		}
		/// <summary>
		/// Добавление точки измерения
		/// </summary>
		private void InsertPoint(int n,int x,int y)
		{			
			if (image!=null && image.EnableSnap) 
			{
				points.Insert(n,image.SnapScreenPoint);
				realPoints.Insert(n,image.SnapRealPoint);
			}
			else
			{
				points.Insert(n,new System.Drawing.Point(x,y));
			}	
		}
		private void AddPoint(System.Drawing.Point p)
		{
			AddPoint(p.X,p.Y);
		}
		/// <summary>
		/// Параметр указывающий CADImage для которого будет рисоваться объект.
		/// </summary>
		public CADImage Image {get{return image;}set{image=value;}}
		/// <summary>
		/// Параметр указывающий является ли рисуемый Polyline закрытым или нет.
		/// </summary>
		public bool EndPoly{get{return endPoly;}set{endPoly=value;}}
		/// <summary>
		/// ArrayList точек экранных координат для рисуемого примитива.
		/// </summary>
		public ArrayList Points{get{return points;}set{points=value;}}
		/// <summary>
		/// ArrayList точек вещественных координат для рисуемого примитива.
		/// </summary>
		public ArrayList RealPoints{get{return realPoints;}set{realPoints=value;}}
		/// <summary>
		/// Параметра указывающий тип рисуемого примитива в EntitiesCreator.
		/// </summary>
		public CreatorType Type{get{return creatorType;}set{creatorType=value;}}
		/// <summary>
		/// Параметр указывающий доступен ли EntitiesCreator для использования.
		/// </summary>
		public bool Enabled {get{return enabled;}}
		/// <summary>
		/// Создает экземпляр EntitiesCreator.
		/// </summary>
		public EntitiesCreator(Control aParent,Color aColor)
		{
			showOptionsForm=true;
			options=new CADImport.CADImportForms.EditorOptions();
			this.parent = aParent;
			enabled=false;
 			mouseDownHandler = new MouseEventHandler(DOWN);
 			mouseUpHandler = new MouseEventHandler(UP);
 			mouseMoveHandler = new MouseEventHandler(MOVE);
			lostFocusHandler = new EventHandler(ParentLostFocus);
			// The parent keeps these handlers, and through them this instance, until Dispose
			// detaches them.
			parent.MouseDown+=this.mouseDownHandler;
			parent.MouseUp+=this.mouseUpHandler;
			parent.MouseMove+=this.mouseMoveHandler;
			parent.LostFocus+=this.lostFocusHandler;
			endPoly=true;
		}
		/// <summary>
		/// Разрешить создание новых примитивов тип CreatorType.
		/// </summary>
		/// <param name="entityType"></param>
		public void EnableCreator (CreatorType entityType)
		{
			// Does nothing while protection is blocked or when there is no parent control.
			if (CADImage.IsProtectionBlocked()) return;
			if (parent==null) return;
			creatorType=entityType;		
			enabled=true;
			drawing=false;
		}
		/// <summary>
		/// сделать перерисовку FCanvas.
		/// </summary>
		private void InvalidateCanvas()
		{
			parent.Invalidate();
		}
		/// <summary>
		/// обработчик DrawNewEntity события FCanvas.
		/// </summary>
		public void DrawNewEntityCreator()
		{			
			// Previews use only the first two points. They are drawn in XOR mode, so drawing the
			// same shape a second time erases it.
			if (points==null) return;
			if (!enabled) return;
			if (points.Count<2) return;

			System.Drawing.Point p1=(System.Drawing.Point)points[0];
			System.Drawing.Point p2=(System.Drawing.Point)points[1];

			switch(creatorType)
			{
				case CreatorType.Line: 
				case CreatorType.Solid: 
					PenXorDrawing.DrawXORLine(p1.X,p1.Y,p2.X,p2.Y,this.parent);
					break;
				// The ellipse preview is its bounding rectangle.
				case CreatorType.Ellipse: 
				{
					Rectangle r=CADConst.SetNewRect(p1,p2);
					PenXorDrawing.DrawXORRectangle(r.Left,r.Top,r.Right,r.Bottom,false,true,this.parent,false);
					break;
				}
				case CreatorType.Rectangle:  
				case CreatorType.Image:  
				{
					Rectangle r=CADConst.SetNewRect(p1,p2);
					PenXorDrawing.DrawXORRectangle(r.Left,r.Top,r.Right,r.Bottom,false,true,this.parent,false);
					break;
				}
				case CreatorType.Polyline : 
				case CreatorType.Pen :
				case CreatorType.Cloud :
				{
					PenXorDrawing.DrawXORLine(p1.X,p1.Y,p2.X,p2.Y,this.parent);
					break;
				}
				case CreatorType.Text : 
				case CreatorType.MText : 
				case CreatorType.Arc : 
				case CreatorType.Insert : 
				case CreatorType.Point : 
				default:break;
			}
		}

		/// <summary>
		/// Losing focus cancels the entity in progress and repaints to clear any XOR preview.
		/// </summary>
		private void ParentLostFocus(object a,EventArgs e)
		{
			Disable();InvalidateCanvas();
		}
		/// <summary>
		/// Запретить создание новых примитивов.
		/// </summary>
		public void Disable ()
		{
			if (parent==null) return;
			// This guard makes EndEntityDraw fire once per enabled session.
			if (!enabled) return;
			this.drawing = false;
			this.enabled = false;	
			OnEndEntityDraw(false);
			if (points!=null)
			{
				points.Clear();realPoints.Clear();				
			}
			points=null;realPoints=null;
			drawing=false;
		}
		/// <summary>
		/// Only this method removes the subscriptions made in the constructor.
		/// </summary>
		public virtual void Dispose()
		{
			this.parent.MouseDown-= this.mouseDownHandler;
			this.parent.MouseUp-= this.mouseUpHandler;
			this.parent.MouseMove-= this.mouseMoveHandler;
			this.parent.LostFocus-=this.lostFocusHandler;
		}
		private void MOVE (object a,MouseEventArgs e)
		{
			if (!this.drawing || !this.enabled) return;
			// Freehand and cloud append a point on every move and draw only the newest segment.
			if (creatorType==CreatorType.Pen || creatorType == CreatorType.Cloud) 
			{
				AddPoint(e.X,e.Y);
				DrawPolyline(points.Count);
				return;
			}
			Move (e.X, e.Y);
		}

		/// <summary>
		/// The first call erases the previous rubber-band preview. Point 1 then follows the cursor,
		/// and the second call draws the new preview.
		/// </summary>
		private void Move (int x, int y)
		{
			DrawNewEntityCreator ();
			SetPoint(1,x,y);
			this.DrawNewEntityCreator();
		}

		/// <summary>
		/// i is a point count and must be at least 2. Draws the segment between points i-2 and i-1.
		/// </summary>
		private void DrawPolyline (int i)
		{
			System.Drawing.Point p=(System.Drawing.Point)points[i-2];
			System.Drawing.Point p1=(System.Drawing.Point)points[i-1];
			PenXorDrawing.DrawXORLine(p.X,p.Y,p1.X,p1.Y,this.parent);
		}


		private void Invalidate (System.Drawing.Point p1,System.Drawing.Point p2)
		{
			int x=0;
			int y=0;
			int x2;
			int y2;
			
			if (p2.X>p1.X)
			{
				x=p1.X;
				x2=p2.X;
			}
			else
			{
				x=p2.X;
				x2=p1.X;
			}
			if (p2.Y>p1.Y)
			{
				y=p1.Y;
				y2=p2.Y;
			}
			else
			{
				y=p2.Y;
				y2=p1.Y;
			}
			this.parent.Invalidate(new Rectangle(x,y,x2,y2));
		}


		private void DOWN (object a, MouseEventArgs e)
		{
			if (!this.enabled) return;
			BeginEntity(e.Button, e.X,e.Y);
		}

		/// <summary>
		/// Началать добавление примитива.
		/// </summary>
		public void BeginEntity(MouseButtons bt,int x, int y)
		{
			// Only the left button starts or advances an entity. Text, MText, Point and Hatch
			// finish within this click, and Polyline adds a vertex.
			if(bt== MouseButtons.Left)
			{
				switch(creatorType)
				{
					case CreatorType.Text:BeginText(x,y);return;
					case CreatorType.MText:AddPoint(x,y);BeginMText(x,y);return;
					case CreatorType.Point:AddPoint(x,y);BeginPoint();return;
					case CreatorType.Hatch:BeginHatch();return;
					case CreatorType.Polyline:AddPolyLine(x,y);return;
					case CreatorType.Image:
					case CreatorType.Solid:
					case CreatorType.Line:
					case CreatorType.Rectangle:
					case CreatorType.Ellipse:
						// Two-click shapes: the first click finds no points and falls through to
						// StartPoints; the second creates the entity and stops. A second click on
						// the first point restarts at that point.
						if (this.CheckLineParam() ) return;
						break;
				}
				StartPoints(new System.Drawing.Point(x,y));
				drawing = true;
			}
			else
			{
				return;
			}
		}
		private void AddPolyLine	(int x,int y)
		{
			System.Drawing.Point p=new System.Drawing.Point(x,y);
			// The first click seeds the list through StartPoints. Each click then inserts at index
			// 0, so the list runs newest-first while Move keeps moving whatever sits at index 1.
			if (points==null)
			{
				endPoly=false;
				StartPoints(p);
			}
			InsertPoint(0,x,y);
			if (points.Count>3)
			{				
				System.Drawing.Point p2=(System.Drawing.Point)points[2];
				System.Drawing.Point p3=(System.Drawing.Point)points[3];
				PenXorDrawing.DrawXORLine(p2.X,p2.Y,p3.X,p3.Y,this.parent);
			}
			drawing = true;
		}

		/// <summary>
		/// Returns true once the entity is created and the creator disabled. Identical first two
		/// points leave it unfinished.
		/// </summary>
		private bool CheckLineParam ()
		{
			if (points!=null)
			{
				if (points.Count>1)
				{
					System.Drawing.Point pt1 =(System.Drawing.Point)points[0];
					System.Drawing.Point pt2 = (System.Drawing.Point)points[1];
					if (pt1!=pt2)
					{
						switch(creatorType)
						{
							case CreatorType.Line:BeginLine();break;
							case CreatorType.Solid:BeginSolid();break;
							case CreatorType.Ellipse:BeginEllipse();break;
							case CreatorType.Rectangle:BeginRectangle();break;
							case CreatorType.Image:BeginImage();break;
						}
						drawing = false;
						ClearAll();
						Disable();
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The start point is stored twice: index 0 stays as the anchor and index 1 follows the
		/// cursor.
		/// </summary>
		private void StartPoints(System.Drawing.Point p)
		{
			points=new ArrayList();
			realPoints=new ArrayList();
			AddPoint(p);
			AddPoint(p);			
		}
		
		private void UP (object sender, MouseEventArgs ea)
		{
			if (!this.enabled) return;
			// A polyline ends only on right-button release. Left releases are ignored so that
			// clicks keep adding vertices.
			if ( creatorType== CreatorType.Polyline && ea.Button != MouseButtons.Right) return;
			EndEntity();
		}		

		/// <summary>
		/// Закончить рисование.
		/// </summary>
		public void EndEntity ()
		{
			// Only point-stream types finish on mouse-up; two-click shapes finish in
			// CheckLineParam.
			switch(creatorType)
			{
				case CreatorType.Polyline:
				case CreatorType.Pen:
				case CreatorType.Cloud:EndDrawPolyline();break;
			}
		}
		/// <summary>
		/// Закончить рисование Polyline
		/// </summary>
		public void EndDrawPolyline()
		{
			// Starting at index 2 skips the first two entries; for Pen and Cloud these are the
			// start point stored twice.
			DrawPolylineInSelected(false,2);
			ClearAll();		Disable();
		}
		private void ClearAll()
		{
			drawing = false;
			if (points==null) return;
			points.Clear();realPoints.Clear();
			points=null;realPoints=null;
		}
		private void BeginLine()
		{
			// The CreateNewCADImage handler must assign Image, because the code below uses image
			// and its Converter directly.
			if (image==null || image.Converter==null)
			{
				OnCreateNewCADImage();
			}
			DPoint[] p=DrawEntitty(2);
			CADLine line=new CADLine();
			line.Color=this.ColorEntity;
			line.Point=p[0];
			line.Point1=p[1];			
			line.LineWeight=0.1;
			image.Converter.Loads(line);
			DrawEntityInSelected(line);
		}

		/// <summary>
		/// Adds the entity to the current layout, replaces the selection with it and records it for
		/// undo.
		/// </summary>
		private void DrawEntityInSelected(CADEntity ent)
		{
			image.CurrentLayout.Entities.Add(ent);			
			image.Converter.OnCreate(ent);
			image.Selector.UndoSelect();
			image.Selector.Markers.Clear();
			image.Selector.AddEntityToSelectCollection(ent);	
			CADImportFace.SelectObject(ent);
			image.Selector.DoSelectEntity(ent);
			image.AddToUndoList(ent);
		}

		private void BeginPoint()
		{
			if (image==null || image.Converter==null)
			{
				OnCreateNewCADImage();
			}
			DPoint[] p=DrawEntitty(1);
			CADPoint point=new CADPoint();
			point.Color=this.ColorEntity;
			point.Point=new DPoint(p[0].X,p[0].Y,0);
			point.LineWeight=0.1;
			image.Converter.Loads(point);
			DrawEntityInSelected(point);
			Disable();
		}
		/// <summary>
		/// Uses stored drawing points only when realPoints holds at least aLength entries.
		/// Otherwise it converts the first aLength screen points through GetRealPointEvent, so
		/// points must have that many.
		/// </summary>
		private DPoint[] DrawEntitty(int aLength)
		{
			DPoint[] p=new DPoint[aLength];
			if (realPoints==null || realPoints.Count<aLength)
			{
				System.Drawing.Point sp;
				for(int i=0;i<aLength;i++)
				{
					sp=(System.Drawing.Point)points[i];
					p[i]=OnGetRealPoint(sp.X,sp.Y);
				}
			}
			else
			{
				for(int i=0;i<aLength;i++)
				{
					p[i]=(DPoint)realPoints[i];
				}
			}
			return p;
		}
		private void BeginSolid()
		{
			if (points==null) return;
			if (points.Count<2) return;
			if (image==null || image.Converter==null)
			{
				OnCreateNewCADImage();
			}
			// A leader with an arrowhead runs from the first point to the second.
			CADLeader leader=new CADLeader();
			leader.ArrowSize=2.5f;
			leader.Arrowhead=true;
			leader.ArrowScale=1f;
			DPoint[] p=DrawEntitty(2);
			leader.Controls.Add(p[0]);leader.Controls.Add(p[1]);
			leader.Color=this.ColorEntity;
			leader.LineWeight=0.1;
			image.Converter.Loads(leader);			
		    DrawEntityInSelected(leader);
		}
		
		

		private void BeginEllipse()
		{
			if (points==null) return;
			if (points.Count<2) return;
			if (image==null || image.Converter==null)
			{
				OnCreateNewCADImage();
			}	
			DPoint[] p=DrawEntitty(2);
			// The center is the midpoint of the drag rectangle and Ratio is its shorter half-side over the longer.
			// Corners (0,0) and (10,4) give dX 5, dY 2, center (5,2) and Ratio 0.4.
			double dX=(p[1].X-p[0].X)/2;
			double dY=(p[1].Y-p[0].Y)/2;
			CADEllipse ell=new  CADEllipse();
			ell.Point = new DPoint (p[0].X+dX, p[0].Y+dY, 0);
			if (Math.Abs(dX)>=Math.Abs(dY))
			{
				ell.RadPt = new DPoint (dX, 0, 0);
				ell.Ratio = Math.Abs(dY/dX);
			}
			else
			{
				ell.RadPt = new DPoint (0, dY, 0);
				ell.Ratio = Math.Abs(dX/dY);
			}
			ell.LineWeight=0.1;
			ell.StartAngle=360;
			ell.EndAngle=0;	
			ell.Color=this.ColorEntity;
			image.Converter.Loads(ell);			
			DrawEntityInSelected(ell);
		}
		/// <summary>
		/// Рисую Polyline по накопленным точкам
		/// </summary>
		/// <param name="aIsClosed">Закрытая ли фигура</param>
		/// <param name="aStart">начало рисования от какой вершины Polyline</param>
		private void DrawPolylineInSelected(bool aIsClosed,int aStart)
		{
			if (points==null) return;
			if (image==null || image.Converter==null)
			{
				OnCreateNewCADImage();
			}
			CADPolyLine pol=new CADPolyLine();
			pol.Color=this.ColorEntity;
			CADVertex ver;
			DPoint[] p=DrawEntitty(points.Count);
			// Pen keeps every second point and Cloud every eighth, with bulge -0.3 on each kept
			// vertex. With 20 points from index 2, Pen keeps 2, 4, ..., 18 and Cloud keeps 8 and
			// 16.
			for(int i=aStart;i<points.Count;i++)
			{
				ver=new CADVertex();
				switch(creatorType)
				{
					case CreatorType.Pen:	
						if (i%2!=0) continue;
						break;					
					case CreatorType.Cloud:	
						ver.Bulge=-.3;
						if (i%8!=0) continue;
						break;					
				}
				ver.Point=p[i];
				pol.Entities.Add(ver);
			}			
			pol.LineWeight=0.1;
			// A cloud is always closed, whatever aIsClosed says.
			if (creatorType==CreatorType.Cloud)
			{
				pol.Closed=true;
			}
			else
			{
				pol.Closed = aIsClosed;
			}
			image.Converter.Loads(pol);
			DrawEntityInSelected(pol);
			image.Selector.InvalidateSelectEntity(this.parent,1);
			// Clears points but does not null them; callers follow with ClearAll.
			points.Clear();endPoly=true;
		}
		private void BeginText(int x,int y)
		{
			options.SelectTextTab();
			// The dialog is shown here regardless of ShowOptionsForm. Cancel or blank text leaves
			// the creator enabled with nothing added.
			if (options.ShowDialog()!=DialogResult.OK) return;
			string ss=options.TextEntText;
			if (ss.Trim()==string.Empty) return;
			bool f=false;
			if (image==null || image.Converter==null)
			{
				f=true;
				// The point is stored before the image exists but is converted only after the
				// handler has set it up.
				AddPoint(x,y);
				OnCreateNewCADImage();
			}
			else
			{
				AddPoint(x,y);
			}
			DPoint[] p=DrawEntitty(1);
			CADText text=new CADText();
			text.FontName="Txt";
			text.Color=this.ColorEntity;
			// Subtracts 0.2 × height from X and height / 1.2 from Y; a height of 12 moves the
			// point by 2.4 and 10.
			text.Point=new DPoint(p[0].X-this.TextHeight*.2f,p[0].Y-this.TextHeight/1.2f,p[0].Z);
			text.Height=this.TextHeight;
			text.Rotation=this.TextRotation;
			text.Text=ss.Replace(string.Format("{0}",'\n'),string.Empty);
			text.LineWeight=0.1;
			text.Layer = image.Converter.Layers[0]  as CADLayer;
			image.Converter.Loads(text);			
			DrawEntityInSelected(text);
			ClearAll();
			// Repaints only when drawing into an existing image.
			if (!f) parent.Invalidate();
		}

		private void BeginMText(int x,int y)
		{
			options.SelectMTextTab();
			// Unlike text, the dialog is skipped when ShowOptionsForm is false, and the current
			// MText pages are used as they are.
			if (showOptionsForm && options.ShowDialog()!=DialogResult.OK) return;
			string ss=string.Empty;
			CADImportForms.MTextProp mp;
			for (int i=0;i<options.MTexts.Count;i++)
			{
				mp=options.MTexts[i];
				ss+=EditorOptions.AddNewMTextString(options.MTextPages[i],mp.fontName,mp.font,mp.intColor);
			}
			// With no pages the string is empty and nothing is added. Otherwise the pages are
			// joined and wrapped in braces.
			if (ss==string.Empty) return;
			ss="{"+ss+"}";
			bool f=false;
			if (image==null || image.Converter==null)
			{
				f=true;
				AddPoint (x,y);
				OnCreateNewCADImage();
			}
			else
			{
				AddPoint(x,y);
			}

			DPoint[] p=DrawEntitty(1);
			CADMText text=new CADMText();
			text.Point=p[0];
			text.Text=ss.Replace(string.Format("{0}",'\n'),string.Empty);
			text.LineWeight=0.1;
			text.Angle = options.MTextRotation;
			text.Color=this.ColorEntity;
			image.Converter.Loads(text);
			DrawEntityInSelected(text);
			ClearAll();
			if (!f) parent.Invalidate();
		}

		private void BeginRectangle()
		{
			if (image==null || image.Converter==null)
			{
				OnCreateNewCADImage();
			}			
			// Rebuilds the list as p1, p1 and the four corners in order; aStart 1 drops the
			// duplicate, leaving a closed four-vertex polyline. realPoints holds at most two
			// entries here, so the corners are converted from screen points even with snap on.
			Point p1 =(Point)points[0];
			Point p2 =(Point)points[1];
			points.Clear();
			points.Add(p1);
			points.Add(p1);
			points.Add(new Point(p2.X,p1.Y));
			points.Add(p2);
			points.Add(new Point(p1.X,p2.Y));
			DrawPolylineInSelected(true,1);
		}

		private void BeginImage()
		{
			if (image==null || image.Converter==null)
			{
				OnCreateNewCADImage();
			}
			// The corners are converted through GetRealPointEvent, not taken from realPoints.
			System.Drawing.Rectangle d=CADConst.SetNewRect((Point)points[0],(Point)points[1]);
			DPoint p=OnGetRealPoint(d.X,d.Y);
			DPoint p1=OnGetRealPoint(d.Right,d.Bottom);
			DRect r=new DRect(p.X,p.Y,p1.X,p1.Y);
			CADImageEnt ce=new CADImageEnt();
			string s=options.FileName;
			System.IO.Stream st;
			// The bitmap is built only to prove that the file loads. A missing or unreadable file
			// adds nothing, and CheckLineParam still disables the creator afterwards.
			try
			{
				if (CADConst.IsWebPath(s))
				{
					st=CADConst.LoadDataFromWeb(s);
					new Bitmap(st);
					st.Close();
				}
				else if (System.IO.File.Exists(s)==false)  return;
				else new Bitmap(s);
			}
			catch
			{
				return;
			}
			CADImageDef id=new CADImageDef();
			id.FileName=s;
			image.Converter.Loads(id);
			ce.ImageDef=id;
			ce.Color=this.ColorEntity;
			ce.Point=new DPoint(p.X,p.Y-r.Height,0);
			ce.Size=new DPoint(r.Width,r.Height,0);
			image.Converter.Loads(ce);
			image.Converter.ImageDefs.Add(ce.ImageDef);
			DrawEntityInSelected(ce);
		}

		private void BeginHatch()	
		{
			if (image==null) 
			{
				OnCreateNewCADImage();
			}			
			CADCurvePolygon cp;
			
			if(SolidHatch)
				cp=new CADCurvePolygon();
			else
				cp=new CADHatch();
			
			CAD2DBoundaryList ls=null;
			// Boundaries come from the selected entities. Every non-line entity opens its own
			// boundary list, while a line joins the current list and opens one only if none exists
			// yet, so consecutive lines form one boundary.
			for (int i=0;i<image.Selector.ecy.Count;i++)
			{
				CADEntity ent=image.Selector.ecy[i];

				if (!(ent is CADLine))
				{
					ls=new CAD2DBoundaryList();
					cp.BoundaryData.Add(ls);
				}
				
				switch (ent.EntType)
				{
					case EntityType.Polyline:
					case EntityType.LWPolyline:AddCADPolyline(ent as CADPolyLine,ls);break;
					case EntityType.Line:if (ls==null){ls=new CAD2DBoundaryList();cp.BoundaryData.Add(ls);} AddCADLine(ent as CADLine,ls);break;
					case EntityType.Arc:AddCADArc(ent as CADArc,ls);break;
					case EntityType.Circle:AddCADCircle(ent as CADCircle,ls);break;
					case EntityType.Ellipse:AddCADEllipse(ent as CADEllipse,ls);break;
					case EntityType.Spline:AddCADSpline(ent as CADSpline,ls);break;
					// An unsupported entity disables the creator, but the loop and the hatch
					// creation still run.
					default:Disable();
						break;
				}
			}
			cp.Color=this.ColorEntity;
			if(!SolidHatch)
			{
				(cp as CADHatch).HatchName="USER";
				HatchPatternData pat=new HatchPatternData();
				pat.baseP=new DPoint();
				pat.offset=new DPoint(1,1,0);
				pat.lineAngle=10;
				pat.isDash=false;
				pat.lines=null;
				pat.dashNum=1;
				(cp as CADHatch).HatchPatternData.Add(pat);
			}
			image.Converter.Loads(cp);		
			DrawEntityInSelected(cp);
			Disable();
		}

		private void AddCADPolyline(CADPolyLine pl,CAD2DBoundaryList ls)
		{
			CAD2DPolyline cpl=new CAD2DPolyline();
			ls.BoundaryType=7;
			int count=pl.Count;
			CADVertex v;
			CAD2DPoint p2; 
			p2=new CAD2DPoint();
			cpl.Bulges=new CADCollection<float>();
			for(int i=0;i<count;i++)
			{
				v=pl.Entities[i] as CADVertex;
				p2.X=v.Point.X;
				p2.Y=v.Point.Y;
				if (i>0)
				{
					// Consecutive repeated vertices are dropped.
					if (p2==cpl.EndPoint)continue;
				}
				cpl.AddVertex(p2);
			}
			// Closed is set only when the first and last vertex differ.
			cpl.Closed = !(cpl.StartPoint==cpl.EndPoint);
			ls.Add(cpl);
		}
		private void AddCADLine(CADLine pl,CAD2DBoundaryList ls)
		{
			CAD2DLine l2d=new CAD2DLine();
			ls.BoundaryType=1;
			l2d.StartPoint=new CAD2DPoint(pl.Point.X,pl.Point.Y);
			l2d.EndPoint=new CAD2DPoint(pl.Point1.X,pl.Point1.Y);
			ls.Add(l2d);
		}

		private void AddCADArc(CADArc pl,CAD2DBoundaryList ls)
		{
			ls.BoundaryType=1;
			CAD2DArc arc=new CAD2DArc();
			arc.CenterPoint=new CAD2DPoint(pl.Point.X,pl.Point.Y);
			arc.Radius=pl.Radius;
			arc.StartParam=pl.StartAngle;
			arc.EndParam=pl.EndAngle;
			arc.CounterClockWise=true;
			ls.Add(arc);
		}
		private void AddCADCircle(CADCircle pl,CAD2DBoundaryList ls)
		{
			ls.BoundaryType=1;
			CAD2DArc arc=new CAD2DArc();
			arc.CenterPoint=new CAD2DPoint(pl.Point.X,pl.Point.Y);
			arc.Radius=pl.Radius;
			// A circle becomes a full counter-clockwise arc from 0 to 360.
			arc.StartParam=0;
			arc.EndParam=360;
			arc.CounterClockWise=true;
			ls.Add(arc);
		}
		private void AddCADEllipse(CADEllipse pl,CAD2DBoundaryList ls)
		{
			ls.BoundaryType=1;			
			CAD2DEllipse ell2d=new CAD2DEllipse();
			ell2d.CenterPoint=new CAD2DPoint(pl.Point.X,pl.Point.Y);
			ell2d.MajorPoint=new CAD2DPoint(pl.RadPt.X,pl.RadPt.Y);
			// Radius carries the ellipse's Ratio.
			ell2d.Radius=pl.Ratio;
			ell2d.StartParam=pl.StartAngle;
			ell2d.EndParam=pl.EndAngle;
			ell2d.IsAngleInParam=false;
			ell2d.CounterClockWise=true;
			ls.Add(ell2d);
		}

		private void AddCADSpline(CADSpline pl,CAD2DBoundaryList ls)
		{
			ls.BoundaryType=1;
			CAD2DSpline sp=new CAD2DSpline();
			int cnt=pl.Controls.Count;
			DPoint dp;
			for (int i=0;i<cnt;i++)
			{
				dp=pl.Controls[i];
				sp.AddControl(new CAD2DPoint(dp.X,dp.Y));
			}
			cnt=pl.Knots.Count;
			for (int i=0;i<cnt;i++)
			{
				sp.AddKnot((float)pl.Knots[i]);
			}
			ls.Add(sp);			
		}

	}
}
