namespace CADImport
{
	/// <summary>
	/// Copies settings from another object of the same type.
	/// </summary>
	public interface IAssign<T>
	{
		/// <summary>
		/// Переносит с опистеми объекта
		/// </summary>
		/// <param name="entity">Объект,настройки которого будут переноситься</param>
		void Assign(T entity);
	}
}
