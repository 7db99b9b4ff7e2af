/*
 * Indexed read access to a sequence of points: a count, plus one DPoint for each index.
 */
namespace CADImport
{
	public interface IArrayPoints 
	{
		int PointsCount();
		
		DPoint GetPoint(int index);
	}
}
