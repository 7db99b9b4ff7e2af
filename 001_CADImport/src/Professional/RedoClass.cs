namespace CADImport.Professional
{
	/// <summary>
	/// класс позволяет сохранить состояние объектов после окончания операции
	/// </summary>
	public class RedoClass
	{
		/// <summary>
		/// коллекция измененных объектов
		/// </summary>
		public CADEntityCollection entityCollection;
		/// <summary>
		/// операция
		/// </summary>
		public Operation operation;
		/// <summary>
		/// возвращает коллекцию объектов
		/// </summary>
		public CADEntityCollection EntityCollection
		{
			// Creates an empty collection on first access, so callers never get null here.
			get
			{
				if(entityCollection==null)
				{
					entityCollection=new CADEntityCollection();
				}
				return entityCollection;
			}
			set
			{
				entityCollection=value;
			}
		}
		/// <summary>
		/// возвращает объект
		/// </summary>
		public CADEntity Entity
		{
			// The first entity of the collection, or null when there is none.
			get 
			{
				if(entityCollection!=null && entityCollection.Count>0)
				{
					return entityCollection[0];
				}
				return null;
			}
			set 
			{
				// Does nothing when the collection is null or empty.
				if(entityCollection!=null && entityCollection.Count>0)
				{
					entityCollection[0]=value;
				}
			}
		}

		/// <summary>
		/// добавить элемент в коллекцию
		/// </summary>
		/// <param name="ent">добавляемый элемент</param>
		public void AddEntityToCollect(CADEntity ent)
		{
			// Replaces any entity with the same handle, so each handle appears at most once and
			// the latest state is kept.
			if(EntityCollection[ent.Handle]!=null)
			{
				EntityCollection.Remove(ent.Handle);
			}
			entityCollection.Add(ent);
		}
	}
}
