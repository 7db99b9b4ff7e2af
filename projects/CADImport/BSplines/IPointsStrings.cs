/*
 * Declares a generic delegate that writes a DPoint for an input of type T, through a by-reference
 * parameter.
 */
namespace BSplines
{
	internal delegate void PointTransformHandler<T>(T input, ref CADImport.DPoint output);
}
