namespace GdiObjects
{
	/// <summary>
	/// Binary raster operations of a SetROP2 record: how the pen colour combines with the
	/// colour already on the surface.
	/// </summary>
	internal enum Rop2Mode
	{
		Black = 1,
		NotMergePen = 2,
		MaskNotPen = 3,
		NotCopyPen = 4,
		MaskPenNot = 5,
		Not = 6,
		XorPen = 7,
		NotMaskPen = 8,
		MaskPen = 9,
		NotXorPen = 10,
		Nop = 11,
		MergeNotPen = 12,
		CopyPen = 13,
		MergePenNot = 14,
		MergePen = 15,
		White = 16
	}
}
