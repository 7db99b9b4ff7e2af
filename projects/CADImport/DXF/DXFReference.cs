using System;

namespace CADImport.DXF
{
	/// <summary>
	/// Item type of CADDXFReferenceCollection, the list of references the DXF reader collects
	/// while reading a file. The collection only stores, finds and removes items, so the type
	/// carries no members of its own.
	/// </summary>
	[Serializable]
	public class DXFReference
	{
	}
}
