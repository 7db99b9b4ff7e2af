using System;
using CADImport;

namespace TextRendering
{
    /// <summary>
    /// Holds the measured metrics of a text (filled by FontHandle.Rectangle or from SHX font data).
    /// </summary>
    internal class GlyphMetricsHolder : IDisposable
    {
        internal FontParams minMax;

        public void Dispose()
        {
            this.minMax = new FontParams();
        }
    }
}
