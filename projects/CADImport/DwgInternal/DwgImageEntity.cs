/*
 * DwgEntity subclass with protected fields for image width and height, an image handle and a clip
 * type.
 */
using System;

using CADImport;

namespace CADImport.DwgInternal
{
	/// <summary>
	/// графический объект
	/// </summary>
	[Serializable()]
	internal class DwgImageEntity : DwgEntity
	{
		protected int sizeX;
		protected int sizeY;
		protected ulong imageHandle;
		protected int clipType;
	}
}
