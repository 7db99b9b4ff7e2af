/*
 * Draws a shape from an SHX shape font as single-character text. Loaded resolves the shape number
 * and font through SHXFont.FindShape and appends the shape number to Text as a character. It then
 * lays out and measures that text with the SHX routines. The measured box is mapped through
 * height, width scale, extrusion, rotation and the start point. Scale reads and writes the
 * inherited WidthScale.
 */
using System;
using System.Drawing;
using CADImport;

namespace CADImport
{
	/// <summary>
	/// Summary description for CADShape.
	/// </summary>
	[Serializable]
	public class CADShape: CADText
	{
		/// <summary>
		/// Passed by reference to FindShape, which may change both the shape number and the name.
		/// </summary>
		private ushort _SHN = 0;
		private string _SHM = System.String.Empty;
  
		/// <summary>
		/// Disposing the entity
		/// </summary>
		public override void Dispose()
		{
			_SHM = null;
			base.Dispose();
		}

		/// <summary>
		/// Gets the shape file name
		/// </summary>
		public string ShapeName
		{
			get
			{
				return _SHM;
			}
			set
			{
				_SHM = value;
			}
		}
  
		/// <summary>
		/// The shape number in shape file
		/// </summary>
		public ushort ShapeNumber
		{
			get
			{
				return _SHN;
			}
			set
			{
				_SHN = value;
			}
		} 

		/// <summary>
		/// Scale factor 
		/// </summary>
		public float Scale
		{
			get
			{
				return WidthScale;
			}
			set
			{
				WidthScale = value;
			}
		} 

		/// <summary>
		/// Returns the entity type
		/// </summary>
		public override EntityType EntType
		{
			get
			{
				return EntityType.Shape;
			}
		}

		/// <summary>
		/// Loads the shape
		/// </summary>
		/// <param name="AConverter"></param>
		public override void Loaded(CADConverter AConverter)
		{
			ChangeHandle(AConverter);
			TextBox = DRect.BadRect;
			shxLoaded = true;
			StartOffsetPoint = Point;
			// The transform is rebuilt from identity on every load.
			transform.IdentityMat();
			if (ObliqueAngle != 0) {
				try {
					// Slant from the oblique angle, divided by Scale to offset the width scaling
					// multiplied in later; if this throws, no slant is applied.
					transform[1,0] = Math.Tan(ObliqueDegrees * 3.141592653589793 / 180.0) / Scale;
				} catch (Exception) {
					transform.IdentityMat();
				}
			}
			if (Style != null) {
				// The primary font name is upper-cased before the lookup.
				shxFontName = Style.PrimaryFont.ToUpper();
			}
			SHXFont.FindShape(AConverter.SHXFonts, ref _SHN, ref _SHM, ref shxFontName);
			// A shape number of zero adds no character.
			if (_SHN != 0) {
				Text = Text + (char)_SHN;
			}
			shxPrimaryText = Text;
			if (shxFontName != System.String.Empty) {
				var lst = new CADCollection<SHXVertex>();
				FontParams orParams;
				orParams = new FontParams();
				try {
					LayoutShxText(shxPrimaryText, String.Empty, lst, ref orParams);
					// The box and transform are set only when layout produced vertices; otherwise
					// TextBox stays BadRect. Exceptions here end loading silently.
					if (lst.Count > 0) {
						MeasureShxText(shxPrimaryText, String.Empty, null, ref orParams);
						ApplyFontMetrics(orParams);
						TextBox = new DRect(orParams.left, orParams.top, orParams.right, orParams.bottom);
						// Order of the transform: height and width scaling, then extrusion with
						// rotation, then translation to StartPoint.
						transform = CADMatrix.MatXMat(transform, CADMatrix.StdMat(new DPoint(Height * WidthScale, Height, 1), DPoint.Empty));
						transform = CADMatrix.MatXMat(transform, CADExtrusion.MatFromExtr(Extrusion, Rotation));
						transform = CADMatrix.MatXMat(transform, CADMatrix.StdMat(new DPoint(1, 1, 1), StartPoint));
						TextBox.TransRectCorners(transform);
					}
				} catch (Exception) {
				} finally {
					lst.Clear();
				}
			}
		}
  
		/// <summary>
		/// AssignEntity values from given entity
		/// </summary>
		/// <param name="source"></param>
		public override void AssignEntity(CADEntity source)
		{
			base.AssignEntity (source);
			if (source is CADShape) {
				// Only the shape name is copied at this level.
				_SHM = (source as CADShape).ShapeName;
			}
		}
	}
}
