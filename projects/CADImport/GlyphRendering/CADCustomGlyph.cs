namespace GlyphRendering
{
    /// <summary>
    /// Wraps one font glyph for a GlyphTextPainter; the cache creates one per symbol and hands it
    /// the glyph through SetGlyph. Subclasses keep extra per-glyph data (e.g. triangles).
    /// </summary>
    internal class CADCustomGlyph
    {
        private Glyph glyph;

        /// <summary>
        /// The wrapped glyph (outline and box in font units).
        /// </summary>
        public Glyph Glyph
        {
            get { return glyph; }
        }

        public virtual void SetGlyph(Glyph glyph)
        {
            this.glyph = glyph;
        }
    }
}
