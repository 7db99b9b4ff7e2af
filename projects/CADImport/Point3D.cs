using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace CADImport
{
	/// <summary>
	/// Editable copy of an entity's DPoint for the property grid (the Obj* views). The grid shows
	/// it as "X; Y; Z" and expands it into X, Y and Z; an edit there makes a new Point3D that the
	/// grid passes to the owning property's setter, which writes it back to the entity.
	/// </summary>
	[TypeConverter(typeof(Point3D.Point3DConverter))]
	public class Point3D
	{
		private double x;
		private double y;
		private double z;
		private int indexInCADObject;

		/// <summary>
		/// Raised by the owner (a Vertex3D) when this point replaces its old one; the handlers
		/// and IndexInCADObject travel with the copies the grid makes.
		/// </summary>
		public event PointValueChange ChangeValue;

		public Point3D()
		{
		}

		public Point3D(DPoint point)
			: this(point.X, point.Y, point.Z)
		{
		}

		public Point3D(double x, double y, double z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		[Description("Gets or sets the X coordinate.")]
		public double X
		{
			get { return x; }
			set { x = value; }
		}

		[Description("Gets or sets the Y coordinate.")]
		public double Y
		{
			get { return y; }
			set { y = value; }
		}

		[Description("Gets or sets the Z coordinate.")]
		public double Z
		{
			get { return z; }
			set { z = value; }
		}

		/// <summary>
		/// Position of the point in the entity it came from (e.g. the vertex number in a
		/// polyline); 0 by default.
		/// </summary>
		[Browsable(false)]
		public int IndexInCADObject
		{
			get { return indexInCADObject; }
			set { indexInCADObject = value; }
		}

		/// <summary>
		/// Calls the ChangeValue handlers with this point.
		/// </summary>
		internal void OnChangeValue()
		{
			PointValueChange handler = ChangeValue;
			if (handler != null)
				handler(this);
		}

		/// <summary>
		/// A copy of the same class with new coordinates, keeping IndexInCADObject and the
		/// ChangeValue handlers.
		/// </summary>
		internal Point3D CopyWith(double x, double y, double z)
		{
			Point3D p = (Point3D)MemberwiseClone();
			p.x = x;
			p.y = y;
			p.z = z;
			return p;
		}

		public override string ToString()
		{
			return ToString(CultureInfo.CurrentCulture);
		}

		internal string ToString(CultureInfo culture)
		{
			string sep = "; ";
			return x.ToString(culture) + sep + y.ToString(culture) + sep + z.ToString(culture);
		}

		/// <summary>
		/// Reads "X; Y; Z" (Z may be left out), from the grid's text box.
		/// </summary>
		internal static bool TryParse(string s, CultureInfo culture, out double x, out double y, out double z)
		{
			x = y = z = 0;
			string[] parts = s.Split(';');
			if (parts.Length < 2 || parts.Length > 3)
				return false;
			double[] v = new double[3];
			for (int i = 0; i < parts.Length; i++)
				if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, culture, out v[i]))
					return false;
			x = v[0];
			y = v[1];
			z = v[2];
			return true;
		}

		/// <summary>
		/// Shows a Point3D as text and as its X, Y, Z rows, and builds the new value from either.
		/// </summary>
		internal class Point3DConverter : ExpandableObjectConverter
		{
			public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
			{
				return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
			}

			public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
			{
				return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
			}

			public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
			{
				string s = value as string;
				if (s == null)
					return base.ConvertFrom(context, culture, value);
				double px, py, pz;
				if (!TryParse(s, culture ?? CultureInfo.CurrentCulture, out px, out py, out pz))
					throw new FormatException(string.Format("\"{0}\" is not a point: X; Y; Z expected.", s));
				return Make(context, px, py, pz);
			}

			public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
			{
				Point3D p = value as Point3D;
				if (p != null && destinationType == typeof(string))
					return p.ToString(culture ?? CultureInfo.CurrentCulture);
				return base.ConvertTo(context, culture, value, destinationType);
			}

			public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
			{
				return true;
			}

			public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
			{
				if (propertyValues == null)
					throw new ArgumentNullException("propertyValues");
				return Make(context, Convert.ToDouble(propertyValues["X"]), Convert.ToDouble(propertyValues["Y"]),
					Convert.ToDouble(propertyValues["Z"]));
			}

			public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
			{
				return TypeDescriptor.GetProperties(value, attributes).Sort(new string[] { "X", "Y", "Z" });
			}

			/// <summary>
			/// The new value is a copy of the one being edited (same class, index and handlers)
			/// when the grid tells which that is.
			/// </summary>
			private static Point3D Make(ITypeDescriptorContext context, double x, double y, double z)
			{
				Point3D old = null;
				if (context != null && context.PropertyDescriptor != null && context.Instance != null)
					old = context.PropertyDescriptor.GetValue(context.Instance) as Point3D;
				return old != null ? old.CopyWith(x, y, z) : new Point3D(x, y, z);
			}
		}
	}
}
