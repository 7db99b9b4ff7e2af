/*
 * Byte-backed enum of primitive kinds: Lines, LineStrip and Polygon.
 */
using System.Drawing;
using System.Windows.Forms;
using Rectangle = System.Drawing.Rectangle;

namespace CADImport
{
	internal enum PrimitiveType : byte
	{
		Lines, 
		LineStrip, 
		Polygon
	}
}
