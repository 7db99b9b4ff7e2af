namespace CADImport.FaceModule
{
    using CADImport;

    public delegate void CADImportEventHandler();

    /// <summary>
    /// Members are implicit ordinals 0 to 11, so reordering changes their values.
    /// </summary>
    public enum ConvSection
    {
        Tables,
        Blocks,
        Entities,
        LTypes,
        Layers,
        Styles,
        DimStyles,
        BlockRecords,
        VPorts,
        MLine,
        ImageDefs,
        Layouts
    }
}
