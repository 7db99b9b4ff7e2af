using System;
using System.ComponentModel;
using System.Globalization;

namespace CADImport
{
	/// <summary>
	/// Editable copy of a polyline vertex for the property grid: its point, bulge and widths.
	/// Editing the point raises the point's ChangeValue; editing the bulge or a width raises
	/// this vertex's ChangeValue. The owner (ObjPolyline) writes the values back to the CADVertex.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class Vertex3D
	{
		private Point3DExt point;
		private double bulge;
		private float startWidth;
		private float endWidth;
		private int indexInCADObject;

		public event VertexValueChange ChangeValue;

		public Vertex3D(CADVertex vertex)
		{
			if (vertex == null)
				throw new ArgumentNullException("vertex");
			point = new Point3DExt(vertex.Point);
			bulge = vertex.Bulge;
			startWidth = vertex.StartWidth;
			endWidth = vertex.EndWidth;
		}

		/// <summary>
		/// Setting another point object (as the grid does after an edit) raises that point's
		/// ChangeValue; setting the point already held does nothing more.
		/// </summary>
		[Description("Gets or sets the point of the vertex.")]
		public Point3DExt Point
		{
			get { return point; }
			set
			{
				if (value == null || ReferenceEquals(value, point))
					return;
				point = value;
				point.OnChangeValue();
			}
		}

		[Description("Gets or sets the bulge: the tangent of a quarter of the arc angle to the next vertex (0 for a straight segment).")]
		public double Bulge
		{
			get { return bulge; }
			set
			{
				bulge = value;
				OnChangeValue();
			}
		}

		[Description("Gets or sets the width of the segment at this vertex.")]
		public float StartWidth
		{
			get { return startWidth; }
			set
			{
				startWidth = value;
				OnChangeValue();
			}
		}

		[Description("Gets or sets the width of the segment at the next vertex.")]
		public float EndWidth
		{
			get { return endWidth; }
			set
			{
				endWidth = value;
				OnChangeValue();
			}
		}

		/// <summary>
		/// Position of the vertex in its polyline.
		/// </summary>
		[Browsable(false)]
		public int IndexInCADObject
		{
			get { return indexInCADObject; }
			set { indexInCADObject = value; }
		}

		private void OnChangeValue()
		{
			VertexValueChange handler = ChangeValue;
			if (handler != null)
				handler(this);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.CurrentCulture, "{0} ({1})", point, bulge);
		}
	}
}
