/*
 * Reads poly-polygon records into one flat list of points plus a point count for each polygon.
 * Every count is clipped to what the record's bytes can hold, so later loops never index past the
 * data. Enhanced records have their Y values stored negated, and the drawing code reverses that.
 * Each read replaces all the arrays that subclasses draw from.
 */
using System;

namespace GdiObjects
{
    /// <summary>
    /// 
    /// </summary>
    internal abstract class PolyPolygonRecordReader : RecordReader
    {
        /// <summary>
        /// 
        /// </summary>
        private const byte EmfPolygonCountOffset = 16;
        /// <summary>
        /// In enhanced records the polygon count sits at 16 and the total point count at 20, after
        /// the 16-byte bounds, with the per-polygon counts from 24. In the 16-bit layout the
        /// polygon count is at 0 and the counts start at 2.
        /// </summary>
        private const byte EmfPointCountOffset = 20;
        private const byte EmfCountsStart = 24;
        private const byte WmfPolygonCountOffset = 0;
        private const byte WmfCountsStart = 2;
        /// <summary>
        /// 
        /// </summary>
        internal int polygonCount;
        /// <summary>
        /// 
        /// </summary>
        internal int pointCount;
        /// <summary>
        /// 
        /// </summary>
        internal int[] polygonPointCounts;
        /// <summary>
        /// 
        /// </summary>
        internal int[] xCoords;
        /// <summary>
        /// 
        /// </summary>
        internal int[] yCoords;
        /// <summary>
        /// 
        /// </summary>
        internal bool is16Bit = true;
        public PolyPolygonRecordReader(bool b16Bit)
        {
            // This chooses 2-byte or 4-byte coordinates for enhanced records only; the 16-bit
            // reader always reads 2-byte values.
            is16Bit = b16Bit;
        }

        private static int FitCount(int count, int start, int length, int itemSize)
        {
            // A zero or negative count, or a start outside the data, gives 0.
            if (count <= 0 || start < 0 || start >= length)
                return 0;
            // The count is capped at the whole items left: count 5, start 24, length 40 and item
            // size 4 give min(5, 16 / 4) = 4.
            return Math.Min(count, (length - start) / itemSize);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="arr"></param>
        public override void ReadWMFRecord(byte[] arr)
        {
            polygonCount = FitCount(MetafileConstants.ReadInt16(arr, WmfPolygonCountOffset), WmfCountsStart, arr.Length, 2);
            // Get counts of points for all polygons
            polygonPointCounts = new int[polygonCount];
            pointCount = 0;
            for (int i = 0; i < polygonCount; i++)
            {
                polygonPointCounts[i] = MetafileConstants.ReadInt16(arr, /* POLYGONS_COUNT*/ 2 + i * 2);
                // The total is the plain sum of the stored counts, clipped below once the position
                // of the points is known.
                pointCount += polygonPointCounts[i];
            }
            // Get all points
            int start = /*POLYGONS_COUNT*/ 2 + polygonCount * 2;
            // The per-polygon counts themselves are left as read, so their sum can exceed
            // pointCount; the drawing loop stops at pointCount.
            pointCount = FitCount(pointCount, start, arr.Length, 4);
            xCoords = new int[pointCount];
            yCoords = new int[pointCount];
            for (int i = 0; i < pointCount; i++)
            {
                xCoords[i] = MetafileConstants.ReadInt16(arr, start);
                yCoords[i] = MetafileConstants.ReadInt16(arr, start + 2);
                start += 4;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="arr"></param>
        public override void ReadEMFRecord(byte[] arr)
        {

            polygonCount = FitCount(MetafileConstants.ReadInt32(arr, EmfPolygonCountOffset), EmfCountsStart, arr.Length, 4);
            // Unlike the 16-bit form, the total comes from the header field, not from the sum of
            // the per-polygon counts.
            pointCount = MetafileConstants.ReadInt32(arr, EmfPointCountOffset);

            polygonPointCounts = new int[polygonCount];

            for (int i = 0; i < polygonCount; i++)
            {
                polygonPointCounts[i] = MetafileConstants.ReadInt32(arr, EmfCountsStart + i * 4);
            }
            int start = EmfCountsStart + polygonCount * 4;
            pointCount = FitCount(pointCount, start, arr.Length, is16Bit ? 4 : 8);
            xCoords = new int[pointCount];
            yCoords = new int[pointCount];
            for (int i = 0; i < pointCount; i++)
            {
                if (is16Bit)
                {
                    xCoords[i] = MetafileConstants.ReadInt16(arr, start);
                    // Y is negated on read, and DrawPolyPolyline multiplies enhanced Y values by
                    // -1 again before mapping them to device space.
                    yCoords[i] = -MetafileConstants.ReadInt16(arr, start + 2);
                    start += 4;
                }
                else
                {
                    xCoords[i] = MetafileConstants.ReadInt32(arr, start);
                    yCoords[i] = -MetafileConstants.ReadInt32(arr, start + 4);
                    start += 8;
                }
            }
        }
    }
}
