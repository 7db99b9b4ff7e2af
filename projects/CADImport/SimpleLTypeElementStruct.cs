/*
 * Holds one line-pattern element: a numeric value, a type byte starting at 0, and a collection of
 * point lists, which Dispose releases.
 */
using System;
using System.Xml.Serialization;
using CADImport;

namespace CADImport
{
	/// <summary>
	/// Summary description for SimpleLTypeElementStruct.
	/// </summary>
	public class SimpleLTypeElementStruct : IDisposable
	{
		public byte ComplexType;

		public double Value;

		public CADCollection<CADCollection<DPoint>> Points;

		public SimpleLTypeElementStruct(double value)
		{
			this.Points = new CADCollection<CADCollection<DPoint>>();
			this.Value = value;
			this.ComplexType=0;
		}

		#region IDisposable Members

		public void Dispose()
		{
			CADConst.DisposeObject(Points);
			Points = null;
		}

		#endregion
	}
}
