using System;
using System.Collections.Generic;
using System.Drawing;

namespace TextRendering
{
    /// <summary>
    /// Shared fonts by name and style, so each font is loaded once. FontCache.Shared[name, style]
    /// gives the font for drawing; Metrics is the same cache, used for measuring.
    /// </summary>
    internal class FontCache
    {
        internal static readonly FontCache Shared = new FontCache();

        internal static FontCache Metrics
        {
            get { return Shared; }
        }

        private readonly Dictionary<string, FontHandle> fonts = new Dictionary<string, FontHandle>(StringComparer.OrdinalIgnoreCase);

        public FontHandle this[string fontName, FontStyle style]
        {
            get
            {
                string key = (fontName ?? string.Empty) + "|" + ((int)style).ToString();
                lock (this.fonts)
                {
                    FontHandle font;
                    if (!this.fonts.TryGetValue(key, out font))
                    {
                        font = new FontHandle(fontName, style);
                        this.fonts[key] = font;
                    }
                    return font;
                }
            }
        }

        /// <summary>
        /// Drops the font of a name and style from the cache, so the next request loads it again.
        /// The dropped font is not disposed: a painter may still be drawing with it.
        /// </summary>
        internal void Remove(string fontName, FontStyle style)
        {
            string key = (fontName ?? string.Empty) + "|" + ((int)style).ToString();
            lock (this.fonts)
            {
                this.fonts.Remove(key);
            }
        }

        /// <summary>
        /// Frees every cached font.
        /// </summary>
        internal void Clear()
        {
            lock (this.fonts)
            {
                foreach (FontHandle font in this.fonts.Values)
                    font.Dispose();
                this.fonts.Clear();
            }
        }
    }
}
