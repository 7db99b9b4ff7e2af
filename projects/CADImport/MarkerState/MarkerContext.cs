using System.Collections;
using System.Collections.Generic;

using CADImport;
using CADImport.Professional;

namespace CADImport.MarkerState
{
	/// <summary>
	/// содержит различные данные о изменении объектов
	/// </summary>
	internal class MarkerContext
	{
		/// <summary>
		/// Объект, в состояние которого вносятся изменения
		/// </summary>
		internal CADImage cadImage;
		/// <summary>
		/// словарь. Пара состоит из handle объекта, коллекции точек объекта
		/// </summary>
		internal Dictionary<ulong, CADCollection<Marker>> markersByHandle;
		/// <summary>
		/// Текущая точка
		/// </summary>
		internal Marker currentMarker;
		/// <summary>
		/// Redo and undo lists for marker changes; both start empty.
		/// </summary>
		private ArrayList redoList;
		private ArrayList undoList;
		internal bool enabled;
		/// <summary>
		/// конструктор
		/// </summary>
		/// <param name="image">Объект, в состояние которого вносятся изменения</param>
		public MarkerContext(CADImage image)
		{
			this.cadImage = image;
			this.markersByHandle = new Dictionary<ulong, CADCollection<Marker>>();
			this.redoList = new ArrayList();
			this.undoList = new ArrayList();
			// A new context starts enabled.
			this.enabled=true;
		}
	}
}
