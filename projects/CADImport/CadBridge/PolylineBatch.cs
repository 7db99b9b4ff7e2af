/*
 * Groups polylines, each a collection of points, under one weight and mode byte. Dispose releases
 * the collection through CADConst and nulls the field.
 */
using System;
using CADImport;

namespace CadBridge
{
    internal class PolylineBatch : IDisposable
    {
        public byte Mode;

        public double Weight;


        public CADCollection<CADCollection<DPoint>> Polylines;

        public PolylineBatch(double value)
        {
            Polylines = new CADCollection<CADCollection<DPoint>>();
            Weight = value;
            Mode = 0;
        }


        public void Dispose()
        {
            CADConst.DisposeObject(Polylines);
            // After Dispose, Polylines is null, so any later use of it throws.
            Polylines = null;
        }
    }
}
