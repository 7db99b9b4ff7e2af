namespace CADImport.Sorting
{
    /// <summary>
    /// Text entity that belongs to a pattern.
    /// </summary>
    [System.Serializable]
    internal class PatternText : CADImport.CADText
    {
        /// <summary>
        /// Entity type.
        /// </summary>
        public override CADImport.EntityType EntType
        {
            // Reports the pattern type so that the text is handled as part of a pattern, not as
            // plain text.
            get
            {
                return CADImport.EntityType.Pattern;
            }
        }

        public PatternText()
        {
        }
    }
}
