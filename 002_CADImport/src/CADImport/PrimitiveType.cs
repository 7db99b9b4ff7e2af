using SlimDX;
using SlimDX.Direct3D9;
using SlimDX.Windows;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Shapes;
using Size = System.Windows.Size;
using Rectangle = System.Drawing.Rectangle;

namespace CADImport
{
	/// <summary>
	/// Stored as a byte: line list, line strip or polygon.
	/// </summary>
	internal enum PrimitiveType : byte
	{
		Lines, 
		LineStrip, 
		Polygon
	}
}
