using System;
using System.Drawing;

namespace CADImport
{
	/// <summary>
	/// Represents multiple filled polygon in a CAD document.
	/// </summary>
	[Serializable]
	public class CADMPolygon : CADHatch
	{
		private Color fillColor;

		private CAD2DPoint offset;

		/// <summary>
		/// Initializes new instance of CADMPolygon class.
		/// </summary>
		public CADMPolygon() : base()
		{
			// A multiple polygon is always closed; AssignEntity sets this again after copying.
			this.isClosed = true;
		}

		/// <summary>
		/// Gets or sets the fill color of background for multiple polygon.
		/// </summary>
		public Color FillColor
		{
			get
			{
				return this.fillColor;
			}
			set
			{
				this.fillColor = value;
			}
		}

		/// <summary>
		/// Gets or sets the offset for multiple polygon contours.
		/// </summary>
		public CAD2DPoint Offset
		{
			get
			{
				return this.offset;
			}
			set
			{
				this.offset = value;
			}
		}

		/// <summary>
		/// Returns the CADEntityType.Mpolygon constant.
		/// </summary>
		public override EntityType EntType
		{
			get
			{
				return EntityType.MPolygon;
			}
		}

		/// <summary>
		/// Assigns the properties of CADEntity instance to this instance of CADMPolygon
		/// or does nothing if incompatible type is specified.
		/// </summary>
		/// <param name="source">A CADEntity object to assign properties from.</param>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);

			if (source is CADMPolygon)
			{
				CADMPolygon polygon = source as CADMPolygon;

				this.fillColor = polygon.fillColor;

				this.offset = polygon.offset;

				this.isClosed = true;
			}
		}

		protected override void CopyForward()
		{
			for (int index = 0; index <= this.lastSegmentIndex; index++)
			{
				// Every contour point is moved by the polygon offset as it is copied, in both copy
				// directions.
				this.resultPoints.Add((CAD2DPoint)((DPoint)this.currentCurve.GetPoint(index) + this.offset));
			}
		}

		protected override void CopyBackward()
		{
			for (int index = this.lastSegmentIndex; index >= 0; index--)
			{
				this.resultPoints.Add((CAD2DPoint)((DPoint)this.currentCurve.GetPoint(index) + this.offset));
			}
		}
	}
}
