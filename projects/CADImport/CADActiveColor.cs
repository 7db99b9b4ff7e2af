/*
 * Serializable internal enum that chooses between an indexed colour and an RGB colour.
 */
using System;

namespace CADImport
{
	[Serializable()]
	internal enum CADActiveColor 
	{
		acIndexColor = 0, 
		acRGBColor = 1
	}

}
