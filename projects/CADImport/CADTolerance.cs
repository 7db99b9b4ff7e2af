using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Imaging;
using CADImport;

namespace CADImport
{
	/// <summary>
	/// Summary description for CADTolerance.
	/// </summary>
	[Serializable]
	public class CADTolerance : CADMText
	{
		private System.Drawing.Color _DLC;
		private float _DSO;
		private CADDimensionStyle _DS;
		private double _GAP;

		/// <summary>
		/// Disposes the object
		/// </summary>
		public override void Dispose()
		{
			_DS = null;
			base.Dispose ();
		}

		/// <summary>
		/// Creates new instance
		/// </summary>
		public CADTolerance()
			:base()
		{
			_DSO = 1;
			_DLC = CADConst.clByLayer;
		}

		/// <summary>
		/// Color of symbol and frame
		/// </summary>
		public System.Drawing.Color DimlineColor
		{
			get
			{
				return _DLC;
			}
			set
			{
				_DLC = value;
			}
		}

		/// <summary>
		/// Overall scale factor
		/// </summary>
		public float DimScaleOverall
		{
			get
			{
				return _DSO;
			}
			set
			{
				_DSO = value;
			}
		}

		/// <summary>
		/// Gets or sets the dimension style entity
		/// </summary>
		public CADDimensionStyle DimStyle
		{
			get
			{
				return _DS;
			}
			set
			{
				_DS = value;
			}
		}



		/// <summary>
		/// Gets or sets gap between text and tolerance frame
		/// </summary>
		public double GAP
		{
			get
			{
				// Zero means unset, so the gap falls back to the dimension style's text offset, or
				// 0 without a style.
				if (_GAP == 0) {
					if (_DS != null) {
						return _DS.TextOffset;
					}
					return 0;
				}
				return _GAP;
			}
			set
			{
				// Values within 1e-6 of zero are stored as 0 and so also mean "use the style
				// offset".
				if (System.Math.Abs(value) > 0.000001) {
					_GAP = value;
				} else {
					_GAP = 0;
				}
			}
		}


		/// <summary>
		/// Assings properties from given entity
		/// </summary>
		/// <param name="source"></param>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity (source);
			if (source is CADTolerance) {
				var aSour = (source as CADTolerance);
				if (aSour != null) {
					_DLC = aSour.DimlineColor;
					_DSO = aSour.DimScaleOverall;
					_DS = aSour.DimStyle;
					_GAP = aSour.GAP;
				}
			}
		}

		/// <summary>
		/// Loads entity
		/// </summary>
		/// <param name="AConverter"></param>
		public override void Loaded(CADConverter AConverter)
		{
			// Without a style the default dimension style is used; the later lines assume it was
			// found.
			if (_DS == null) {
				_DS = AConverter.DimensionStyleByName(CADConst.DefaultStyleName);
			}
			if (TextStyle == null) {
				TextStyle = _DS.TextStyle;
			}
			if (TextStyle == null) {
				TextStyle = AConverter.StyleByName(CADConst.DefaultStyleName);
			}
			if (TextHeight == 0) {
				TextHeight = _DS.TextHeight;
			}
			// Height and position are scaled and raised only for the base load, then restored even
			// on failure so repeated loads do not compound them.
			var old = TextHeight;
			var ptt = VertexPoint;
			try {
				TextHeight *= DimScaleOverall;
				// The text is shifted up by one scaled text height, e.g. height 2.5 and scale 2
				// lift it by 5.
				VertexPoint.Y = VertexPoint.Y + TextHeight;
				base.Loaded(AConverter);
			} catch (Exception) {
			} finally {
				TextHeight = old;
				VertexPoint = ptt;
			}
		}

		/// <summary>
		/// Parsing the value in order to draw tolerance using %%X symbols
		/// </summary>
		/// <param name="AConverter"></param>
		/// <param name="aList"></param>
		/// <param name="aColor"></param>
		/// <returns></returns>
		protected override bool Parsing(CADConverter aConverter, ref ArrayList aList, Color aColor)
		{
			byte aVers = 0;
			var result = false;
			// Only runs when no list is supplied; parsed entities go into the block definition and
			// the list is emptied afterwards.
			if (aList == null) {
				aVers = aConverter.headerVars.Version;
				// Version 5 is treated as 6 while parsing %% codes, and the real version is always
				// restored.
				try {
					if (aConverter.headerVars.Version == 5) {
						aConverter.headerVars.Version = 6;
					}
					result = base.Parsing (aConverter, ref aList, DimlineColor);
					if (aList != null) {
						for (var i = 0; i <= (aList.Count - 1); i++) {
							BlockDefinition.AddEntity(aList[i] as CADEntity);
						}
					}
				} finally {
					aConverter.headerVars.Version = aVers;
					if (aList != null) {
						aList.Clear();
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Gets entity type 
		/// </summary>
		public override EntityType EntType
		{
			get
			{
				return EntityType.Tolerance;
			}
		}
	}
}
