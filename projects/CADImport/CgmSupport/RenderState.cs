/*
 * Groups private drawing-state fields (origin, offset, size, line end points, scale, bounds,
 * color, bitmap) that keep their default values, as the constructor sets none.
 */
using System;
using System.Drawing;

using CADImport;

namespace CgmSupport
{
    class RenderState
    {
        private DPoint origin;
        private Point offset;
        private Int32 width;
        private Int32 height;
        private Point startPoint;
        private Point endPoint;
        private DPoint scale;
        private Point minPoint;
        private Point maxPoint;
        private Int32 color;
        private Bitmap bitmap;

        public RenderState()
        {
        }
    }
}
