namespace CADImport.CADImportForms;

/// <summary>
/// Passes the chosen language both as text and as its list index.
/// </summary>
public delegate void ChangeLanguageEventHandler(string val, int index);

public delegate void ChangeLngPathEventHandler(string val);

public delegate void ChangeOptionsEventHandler(bool val);
