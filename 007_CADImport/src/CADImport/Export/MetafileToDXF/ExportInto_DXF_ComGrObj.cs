using System.Drawing;


namespace CADImport.Export.MetafileToDXF
{
	/// <summary>
	/// The types record for this class.
	/// </summary>
	internal enum ObjTypeRecord
	{
		/// <summary>
		/// Explicit values fix each record kind to a number, so the order may change without
		/// changing the values.
		/// </summary>
		objCloseLine = 0x00,
		objCloseBezier = 0x01,
		objBezier = 0x02,
		objLine = 0x03,
		objPath = 0x04
	}

	/// <summary>
	/// These obejct present the types of drawable enity exporting to DXF.
	/// </summary>
	internal enum TypeObject
	{
		/// <summary>
		/// Each drawable type has a fixed number; Base is last at 8.
		/// </summary>
		Brush = 0x00,
		Pen = 0x01,
		Path = 0x02,
		Region = 0x03,
		Image = 0x04,
		Font = 0x05,
		StringFormat = 0x06,
		ImageAttributes = 0x07,
		Base = 0x08
	}
}
