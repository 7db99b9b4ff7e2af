/*
 * Serializable enum of two product kinds: Viewer and Editor.
 */
using System;

namespace CADImport
{
	[Serializable()]
	internal enum ProductType 
	{
		Viewer, 
			
			Editor
	}
}
