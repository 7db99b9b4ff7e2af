using System;
using System.Drawing.Design;
using System.Drawing.Imaging;
using CADImport;

namespace CADImport
{
	/// <summary>
	/// Summary description for CADAcadTable.
	/// </summary>
	[Serializable]
	public class CADAcadTable : CADInsert
	{
		/// <summary>
		/// Returns type of the table 
		/// </summary>
		public override EntityType EntType
		{
			get
			{
				// Tables report the table-specific entity type.
				return EntityType.ACADTable;
			}
		}

		/// <summary>
		/// Loads
		/// </summary>
		/// <param name="AConverter"></param>
		public override void Loaded(CADConverter AConverter)
		{
			// Tables are always laid out unscaled in Y and unrotated, overriding any stored values
			// before the base load.
			ScaleFactor2 = DPoint.One;
			RotationAngle = 0;
			base.Loaded(AConverter);
		}

		/// <summary>
		/// Creates new instance 
		/// </summary>
		public CADAcadTable()
			:base()
		{}
	}
}
