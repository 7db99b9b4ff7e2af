using System;
using System.Drawing;
using CADImport;

namespace CADImport
{
	[Serializable]
	/// <summary>
	/// CADMInsert API class
	/// </summary>
	public class CADMInsert:CADInsert
	{
		UInt16 _COU;
		UInt16 _ROU;
		double _CSP;
		double _RSP;

		///<summary>overriden for return the Box of entity</summary>
		public override DRect Box
		{
			get
			{
				DPoint dsp;
				dsp = DPoint.Empty;
				// The box is the single-insert extent enlarged by the offset of the last row and
				// column, e.g. 3 columns 10 apart add 20 in X.
				DPoint et = new DPoint(ExtentRect.TopLeft);
				DPoint tl = new DPoint(ExtentRect.BottomRight);
				dsp.X = ColSpacing * (NumCols - 1);
				dsp.Y = RowSpacing * (NumRows - 1);
				et += dsp;
				tl += dsp;
				DRect rt = ExtentRect;
				rt.Expand(et);
				rt.Expand(tl);
				return rt;
			}
		}

		internal override void Traverse(CADConverter a, CADEntityProc b, CADEntityProc e) {
			if (a.isBusy)
				return;
			var dp0 = Point;
			var dp = dp0;
			// Each copy is drawn by moving the insert point and rebuilding the transform; finally
			// restores both even if traversal stops early.
			try {
				for (var j = 0; j <= NumRows - 1; j++) {
				    // Checking the busy flag in both loops lets a cancel stop within a row.
				    if (a.isBusy)
						break;
					dp.X = dp0.X;
					for (var i = 0; i <= NumCols - 1; i++) {
						if (a.isBusy)
							break;
						Point = dp;
						UpdateTransform();
						base.Traverse(a, b, e);
						dp.X = dp.X + ColSpacing;
					}
					dp.Y = dp.Y + RowSpacing;
				}
			} finally {
				Point = dp0;
				UpdateTransform();
			}
		}

		/// <summary>
		/// Number of columns.
		/// </summary>
		public UInt16 NumCols
		{
			get
			{
				return  _COU;
			}
			set
			{
				 _COU = (value);
			}
		}

		/// <summary>
		/// Number of rows.
		/// </summary>
		public UInt16 NumRows
		{
			get
			{
				return _ROU;
			}
			set
			{
				_ROU = value;
			}
		}

		/// <summary>
		/// Distance between columns.
		/// </summary>
		public double ColSpacing
		{
			get
			{
				return  _CSP;
			}
			set
			{
				 _CSP = value;
			}
		}

		/// <summary>
		///Distance between rows.
		/// </summary>
		public double RowSpacing
		{
			get
			{
				return  _RSP;
			}
			set
			{
				 _RSP = value;
			}
		}

		/// <summary>
		/// Create new instance 
		/// </summary>
		public CADMInsert()
			:base()
		{
			// Defaults of one row and one column make it behave as a plain insert.
			_COU = 1;
			_ROU = 1;
		}

		/// <summary>
		/// Assignes the value from given entity
		/// </summary>
		/// <param name="source"></param>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			CADMInsert tags = (source as CADMInsert);
			if (tags != null) {
				NumCols = tags.NumCols;
				NumRows = tags.NumRows;
				ColSpacing = tags.ColSpacing;
				RowSpacing = tags.RowSpacing;
			}
  
		}
	}
}
