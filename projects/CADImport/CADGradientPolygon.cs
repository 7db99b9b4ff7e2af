using System;
using System.Drawing;

namespace CADImport
{
	/// <summary> Represents common parts of the gradient filler and gradient
	/// hatch objects
	/// </summary>
	[Serializable()]
	public class CADGradientPolygon : CADPolyPolygon
	{
		private string mGradientName;
		internal double gradientAngle;
		internal bool gradientReversed;

		/// <summary>
		/// Destroy unmanaged resources
		/// </summary>
		public override void Dispose()
		{
			mGradientName = null;
			base.Dispose();
		}
		/// <summary>Copies another entity.</summary>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			if (!(source is CADGradientPolygon)) return;
			CADGradientPolygon grad = source as CADGradientPolygon;

			gradientColor = grad.gradientColor;
			this.mGradientName = grad.mGradientName;
			this.gradientAngle = grad.gradientAngle;
			this.gradientReversed = grad.gradientReversed;
		}
		/// <summary>Gets the entity type of this object </summary>
		public override EntityType EntType { get { return EntityType.GradientPolygon; } }
		/// <summary> Gets or sets the gradients color.</summary>
		public System.Drawing.Color GradientColor { get { return gradientColor; } set { gradientColor = value; } }
		/// <summary>Gets or sets the gradient's name. </summary>
		public string GradientName { get { return mGradientName; } set { mGradientName = value; } }

		/// <summary>
		/// Empty until a gradient color is set; AssignEntity copies it along with the name, angle
		/// and direction.
		/// </summary>
		internal System.Drawing.Color gradientColor = System.Drawing.Color.Empty;

		/// <summary>
		/// Constructor 
		/// </summary>
		public CADGradientPolygon() { }
	}
}
