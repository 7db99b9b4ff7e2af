using System;
using System.ComponentModel;
using System.Globalization;

namespace CADImport
{
	/// <summary>
	/// Part of the property grid for entities: the drop-down of ObjEntity.ColorType ("ByValue",
	/// "ByLayer", "ByBlock", "Default").
	/// </summary>
	public class ColorTypeConverter : StringConverter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			return new StandardValuesCollection(ObjEntity.ColorTypeNames);
		}

		/// <summary>
		/// Only the listed names are accepted.
		/// </summary>
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}

		/// <summary>
		/// Typed text is matched to a listed name ignoring case and surrounding spaces, and the
		/// name is returned as listed; any other text is refused.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string s = value as string;
			if (s == null)
				return base.ConvertFrom(context, culture, value);
			s = s.Trim();
			foreach (string name in ObjEntity.ColorTypeNames)
				if (string.Equals(name, s, StringComparison.OrdinalIgnoreCase))
					return name;
			throw new ArgumentException(string.Format("\"{0}\" is not a color type; use one of: {1}.", s,
				string.Join(", ", ObjEntity.ColorTypeNames)));
		}
	}
}
