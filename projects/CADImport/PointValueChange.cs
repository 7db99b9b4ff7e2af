/*
 * Callback that takes one Point3D and returns nothing.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Forms;

namespace CADImport
{
	public delegate void PointValueChange(Point3D val);
}
