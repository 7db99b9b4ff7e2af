/*
 * Arithmetic, equality and DPoint conversion for a generic point type T.
 */
using CADImport;

namespace DrawingAbstractions
{
    internal interface IPointMath<T>
    {
        T Add_T(T p1, T p2);

        T Sub_T(T p1, T p2);

        bool IsEqual_T(T p1, T p2);

        T ConvertTo_T(DPoint point);
    }
}
