/*
 * Callback that takes a RectangleF and a Graphics and returns nothing.
 */
using System.Drawing;
namespace CADImport
{
	public delegate void EndDraw(RectangleF rect, Graphics graph);
}
