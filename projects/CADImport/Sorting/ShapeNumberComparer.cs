/*
 * Orders SHX records by ascending shape number and places null records after all non-null ones;
 * two nulls compare equal.
 */
using System;
using System.Collections.Generic;
using CADImport;

namespace CADImport.Sorting
{
	[Serializable()]
	internal class ShapeNumberComparer : IComparer<SHXRecord>
	{
		#region IComparer<SHXRecord> Members

		public int Compare(SHXRecord x, SHXRecord y)
		{
			if (x==null && y==null)
			{
				return 0;
			}
			else if (x == null && y!=null)
			{
				return 1;
			}
			else if (x != null && y==null)
			{
				return -1;
			}
			// Shape numbers 5 and 3 give 1 here, so the record numbered 3 sorts first.
			if(x.shapeNumber>y.shapeNumber)
			{
				return 1;
			}
			else if(x.shapeNumber==y.shapeNumber)
			{
				return 0;
			}

			return -1;

		}

		#endregion
	}
}
