using System.Drawing;
using CADImport;

namespace CADImport
{
	/// <summary>
	/// Base class for all camera.
	/// </summary>
	public abstract class CADCameraBase
	{
		/// <summary>
		/// Prepare data for draw.
		/// </summary>
		/// <param name="image">Current image data.</param>
		/// <param name="Rect">Get current rectangle of PictireBox.</param>
		public abstract void SetParameters(CADImage image, RectangleF Rect);
		
		/// <summary>
		/// Performs some actions before draw.
		/// </summary>
		public abstract void BeginDraw();

		/// <summary>
		/// Performs some actions after the draw has be finished.
		/// </summary>
		public abstract void EndDraw();
	}
}
