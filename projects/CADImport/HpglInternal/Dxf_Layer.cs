/*
 * Stores a color and a numeric width as two private fields.
 */
namespace HpglInternal
{
	using System.Drawing;

	internal class Dxf_Layer
	{
		private Color color;
		private double width;
	}
}
