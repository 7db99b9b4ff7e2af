namespace CADImport.Export.SimpleCADtoDXF
{
    /// <summary>
    /// A layer of the exported drawing. Setting it as DXFExport.CurrentLayer adds it to the
    /// LAYER table (once per name) and puts the entities added afterwards on it.
    /// </summary>
    public class DXFLayer
    {
        /// <summary>Name written to the LAYER table and to group 8 of the entities.</summary>
        public string Name;

        public DXFLayer(string name)
        {
            Name = name;
        }
    }
}
