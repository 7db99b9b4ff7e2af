/*
 * Holds one polyline vertex: its point, bulge, start and end widths, flags and four polyface
 * vertex indices. AssignEntity copies each of these from another vertex, and Box reports the point
 * as a zero-size rectangle.
 */
#region Using directives

using System;
using System.Drawing;

#endregion

namespace CADImport
{
    [Serializable]
    public class CADVertex : CADEntity
    {
        /// <summary>
        /// Stored and copied only; nothing in this class interprets bulge, widths or flags.
        /// </summary>
        internal double bulge;
        internal float endWidth;
        internal byte flags;
        internal float startWidth;
        /// <summary>
        /// The four polyface indices are plain integers, kept and copied without checks.
        /// </summary>
        private int FPolyFaceVertexIndex1;
        private int FPolyFaceVertexIndex2;
        private int FPolyFaceVertexIndex3;
        private int FPolyFaceVertexIndex4;
        internal DPoint vertexPoint;
        // The name the 002 readers and editors use for vertexPoint.
        internal ref DPoint point { get { return ref vertexPoint; } }



        #region Overrides

        public override void AssignEntity(CADEntity source)
        {
            base.AssignEntity(source);
            // Only a CADVertex source has its vertex fields copied; other entity types get the
            // base copy alone.
            if (source is CADVertex)
            {
                CADVertex CADVertex = source as CADVertex;
                bulge = CADVertex.bulge;
                endWidth = CADVertex.endWidth;
                flags = CADVertex.flags;
                startWidth = CADVertex.startWidth;
                FPolyFaceVertexIndex1 = CADVertex.FPolyFaceVertexIndex1;
                FPolyFaceVertexIndex2 = CADVertex.FPolyFaceVertexIndex2;
                FPolyFaceVertexIndex3 = CADVertex.FPolyFaceVertexIndex3;
                FPolyFaceVertexIndex4 = CADVertex.FPolyFaceVertexIndex4;
                vertexPoint = CADVertex.vertexPoint;
            }
        }
        #endregion
        #region CADVertex method

        /// <summary>
        ///  Return X, Y point
        /// </summary>
        public DPoint Point
        {
            get { return vertexPoint; }
            set { vertexPoint = value; }
        }
        /// <summary>
        /// Return bound rectangle
        /// </summary>
        public override DRect Box
        {
            get
            {
                // A degenerate rectangle with both corners at the vertex point.
                return new DRect(vertexPoint.X, vertexPoint.Y, vertexPoint.Z,
                    vertexPoint.X, vertexPoint.Y, vertexPoint.Z);
            }
        }
        /// <summary>
        /// Return Bulge
        /// </summary>
        public Double Bulge
        {
            get { return bulge; }
            set { bulge = value; }
        }

        /// <summary>
        /// Return EndWidth
        /// </summary>
        public float EndWidth
        {
            get { return endWidth; }
            set { endWidth = value; }
        }

        /// <summary>
        /// Return Flags
        /// </summary>
        public byte Flags
        {
            get { return flags; }
            set { flags = value; }
        }
        /// <summary>
        /// Return StartWidth
        /// </summary>
        public float StartWidth
        {
            get { return startWidth; }
            set { startWidth = value; }
        }

        /// <summary>
        /// Return PolyFaceVertexIndex1
        /// </summary>
        public int PolyFaceVertexIndex1
        {
            get { return FPolyFaceVertexIndex1; }
            set { FPolyFaceVertexIndex1 = value; }
        }
        /// <summary>
        /// Return PolyFaceVertexIndex2
        /// </summary>
        public int PolyFaceVertexIndex2
        {
            get { return FPolyFaceVertexIndex2; }
            set { FPolyFaceVertexIndex2 = value; }
        }
        /// <summary>
        /// Return PolyFaceVertexIndex3
        /// </summary>
        public int PolyFaceVertexIndex3
        {
            get { return FPolyFaceVertexIndex3; }
            set { FPolyFaceVertexIndex3 = value; }
        }
        /// <summary>
        /// Return PolyFaceVertexIndex4
        /// </summary>
        public int PolyFaceVertexIndex4
        {
            get { return FPolyFaceVertexIndex4; }
            set { FPolyFaceVertexIndex4 = value; }
        }

        #endregion

        protected override void SetHandle(ulong handle)
        {
            Handle = handle;
        }
    }
}
