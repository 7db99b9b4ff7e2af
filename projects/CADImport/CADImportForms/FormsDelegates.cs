namespace CADImport.CADImportForms
{
    /// <summary>
    /// Handlers receive a string value together with an integer index.
    /// </summary>
    public delegate void ChangeLanguageEventHandler(string val, int index);

    public delegate void ChangeLngPathEventHandler(string val);

    public delegate void ChangeOptionsEventHandler(bool val);
}
