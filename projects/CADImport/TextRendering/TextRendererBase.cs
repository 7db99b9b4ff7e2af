using System;
using System.Drawing;
using CADImport;

namespace TextRendering
{
    /// <summary>
    /// Draws a string of a TrueType font through a painter.
    /// </summary>
    internal abstract class TextRendererBase : IDisposable
    {
        /// <summary>
        /// Draws text in font; matrix maps font units (baseline at Y = 0) to device coordinates.
        /// </summary>
        public abstract void Draw(string text, FontHandle font, FontStyle style, CADMatrix matrix);

        public virtual void Dispose()
        {
        }
    }
}
