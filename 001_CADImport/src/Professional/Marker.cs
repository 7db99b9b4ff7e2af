using System;
using CADImport;
using System.Drawing;

namespace CADImport.Professional
{
	/// <summary>
	/// специальный класс необходимый для выделения и работы с точками на элементе  
	/// </summary>
	public class Marker
	{
		/// <summary>
		/// Элемент, на котором отмечены точки
		/// </summary>
		internal CADEntity ownerEntity;
		/// <summary>
		/// Координаты точки
		/// </summary>
		internal DPoint location;
		/// <summary>
		/// Индекс точки
		/// </summary>
		internal int markerIndex;
        /// <summary>
        /// Point type passed as typePt to the constructor.
        /// </summary>
        internal byte markerKind;
        /// <summary>
        /// Состояние точки. True- выделена, false иначе
        /// </summary>
        internal bool isSelected;

        public CADEntity Entity
        {
            get
            {
                return ownerEntity;
            }
        }

        public int Index
        {
            get
            {
                return markerIndex;
            }
        }

        public DPoint Point
        {
            get
            {
                return location;
            }
            set
            {
                location = value;
            }
        }

        public bool Selected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
            }
        }

		/// <summary>
		/// конструктор
		/// </summary>
		/// <param name="ent">Элемент, на котором отмечены точки</param>
		/// <param name="typePt">тип точки</param>
		/// <param name="index">Индекс точки</param>
		/// <param name="pt">Координаты точки</param>
		public Marker(CADEntity ent, Byte typePt, int index, DPoint pt)
		{
			this.ownerEntity=ent;
			this.markerIndex=index;
			this.location=pt;
            this.markerKind = typePt;
		}
        /// <summary>
        /// Отрисовка точки
        /// </summary>
        /// <param name="gr">Графический объект для отрисовки</param>
        /// <param name="img">Отрисовываемое изображение</param>
		public void Paint(Graphics gr,CADImage img)
		{
			// When drawing goes to a bitmap, the previous XOR image of this point is erased before
			// painting.
			if(img.Painter.IsDrawOnBitMap)
			{
				img.Painter.EraseXor(this);
			}
			System.Drawing.Point pt=img.GDIPainter.GetPoint(location);
			// Offset by 4 so the square is centred, for example a point at (100, 50) gives a
			// square from (96, 46) to (104, 54).
			Rectangle rect=new Rectangle(pt.X-4,pt.Y-4,8,8);
			if(isSelected)
			{
				gr.FillRectangle(Brushes.Tomato,rect);
			}
			else
			{
				gr.FillRectangle(Brushes.Yellow,rect);
			}
			gr.DrawRectangle(Pens.Blue,rect);
			if(img.Painter.IsDrawOnBitMap)
			{
				// Also fills the same square in the selector's memory graphics.
				img.Selector.mem_gr.Graph.FillRectangle(img.Selector.mem_gr.Brush,rect);
			}
			// Called again after drawing, whatever the bitmap mode.
			img.Painter.EraseXor(this);
		}
	}
}
