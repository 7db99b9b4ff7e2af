/*
 * Holds one element of a line type pattern: dash length, scale, rotation, offsets, optional text
 * and a style reference, which can be copied with Clone and released with Dispose.
 */
using System;
using CADImport;

namespace CADImport
{
	[Serializable]
	public class LTypeElementStruct : IDisposable, ICloneable
	{
		public CADStyle Style;

		public ulong StyleHandle;

		public byte ComplexType;

		public double Dash;

		public double Scale;

		public double Rotation;

		public double XOffset;

		public double YOffset;

		public string Text;

		internal ushort Attributes;

		public LTypeElementStruct(double scale)
		{
			ComplexType = 0;
			Dash = 0.0;
			Scale = 1.0;
			// A zero or negative scale leaves the default of 1.0, so passing -2.0 yields Scale
			// 1.0.
			if (0.0 < scale)
			{
				Scale = scale;
			}
			Rotation = 0.0;
			XOffset = 0.0;
			YOffset = 0.0;
			Text = string.Empty;
			Attributes = 0;
			Style = null;
		}

		public object Clone()
		{
			LTypeElementStruct lTypeElementStruct = new LTypeElementStruct(1.0);
			lTypeElementStruct.ComplexType = ComplexType;
			lTypeElementStruct.Dash = Dash;
			lTypeElementStruct.Scale = Scale;
			lTypeElementStruct.Rotation = Rotation;
			lTypeElementStruct.XOffset = XOffset;
			lTypeElementStruct.YOffset = YOffset;
			lTypeElementStruct.Text = Text;
			lTypeElementStruct.Attributes = Attributes;
			// Only the reference is copied, so the clone and the source share one style object.
			lTypeElementStruct.Style = Style;
			return lTypeElementStruct;
		}

		public void Dispose()
		{
			// Dispose only drops the style reference and does not dispose the style itself.
			Style = null;
		}
	}
}
