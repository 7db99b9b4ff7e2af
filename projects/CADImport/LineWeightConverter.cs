using System;
using System.ComponentModel;
using System.Globalization;

namespace CADImport
{
	/// <summary>
	/// Part of the property grid for entities: the drop-down of ObjEntity.LineWeight ("ByLayer",
	/// "ByBlock", "Default" and the standard weights in millimetres).
	/// </summary>
	public class LineWeightConverter : StringConverter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			return new StandardValuesCollection(ObjEntity.LineWeightNames);
		}

		/// <summary>
		/// Not exclusive: any weight of 0 or more may be typed.
		/// </summary>
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return false;
		}

		/// <summary>
		/// A name ("ByLayer", "ByBlock", "Default") is matched ignoring case. A number is read in
		/// the grid's culture or else the invariant one, and returned in the invariant form that
		/// ObjEntity.LineWeight parses ("0,25" becomes "0.25"). Negative or non-numeric text is
		/// refused.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string s = value as string;
			if (s == null)
				return base.ConvertFrom(context, culture, value);
			s = s.Trim();
			for (int i = 0; i < 3; i++)
				if (string.Equals(ObjEntity.LineWeightNames[i], s, StringComparison.OrdinalIgnoreCase))
					return ObjEntity.LineWeightNames[i];
			double weight;
			if (!double.TryParse(s, NumberStyles.Float, culture ?? CultureInfo.CurrentCulture, out weight)
				&& !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out weight))
				throw new ArgumentException(string.Format("\"{0}\" is not a line weight.", s));
			if (weight < 0 || double.IsNaN(weight) || double.IsInfinity(weight))
				throw new ArgumentException(string.Format("A line weight cannot be {0}.", s));
			return weight.ToString(CultureInfo.InvariantCulture);
		}
	}
}
