using System.Windows.Media.Media3D;
using SlimDX;
using DXMatrix = SlimDX.Matrix;
using SlimDX.Direct3D9;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Forms;

namespace CADImport
{
	/// <summary>
	/// Passes the new 3D point value.
	/// </summary>
	public delegate void PointValueChange(Point3D val);
}
