namespace CADImport.Export.MetafileToDXF;

internal enum ObjTypeRecord
{
	objCloseLine = 0,
	objCloseBezier = 1,
	objBezier = 2,
	objLine = 3,
	objPath = 4
}

/// <summary>
/// Kinds of objects a record can hold, numbered from zero.
/// </summary>
internal enum TypeObject
{
	Brush = 0,
	Pen = 1,
	Path = 2,
	Region = 3,
	Image = 4,
	Font = 5,
	StringFormat = 6,
	ImageAttributes = 7,
	Base = 8
}
