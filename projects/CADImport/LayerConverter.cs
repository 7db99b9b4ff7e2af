using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace CADImport
{
	/// <summary>
	/// Part of the property grid for entities: the drop-down of ObjEntity.Layer, listing the
	/// layers of the drawing.
	/// </summary>
	public class LayerConverter : StringConverter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			return new StandardValuesCollection(Names());
		}

		/// <summary>
		/// Only existing layers may be chosen: the drawing would create a layer for any new name.
		/// </summary>
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}

		/// <summary>
		/// Typed text is matched to a layer name ignoring case (as the drawing looks layers up)
		/// and the name is returned as the layer spells it; an unknown name is refused.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string s = value as string;
			if (s == null)
				return base.ConvertFrom(context, culture, value);
			s = s.Trim();
			foreach (string name in Names())
				if (string.Equals(name, s, StringComparison.OrdinalIgnoreCase))
					return name;
			throw new ArgumentException(string.Format("The drawing has no layer named \"{0}\".", s));
		}

		/// <summary>
		/// The list set through ObjEntity.LayersList when there is one (the grid shows only those
		/// names), otherwise the layers of ObjEntity.cadImage, sorted with the default comparer
		/// as ObjEntity.Layer expects.
		/// </summary>
		private static string[] Names()
		{
			if (ObjEntity.LayerNames != null && ObjEntity.LayerNames.Length > 0)
				return ObjEntity.LayerNames;
			List<string> names = new List<string>();
			if (ObjEntity.cadImage != null && ObjEntity.cadImage.Converter != null && ObjEntity.cadImage.Converter.Layers != null)
			{
				foreach (CADEntity entity in ObjEntity.cadImage.Converter.Layers)
				{
					CADLayer layer = entity as CADLayer;
					if (layer != null && layer.Name != null && !names.Contains(layer.Name))
						names.Add(layer.Name);
				}
			}
			names.Sort();
			return names.ToArray();
		}
	}
}
