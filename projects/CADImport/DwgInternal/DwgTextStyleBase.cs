/*
 * DwgGroupBase subclass with a style-based flag; layer, linetype and dimension style types derive
 * from it.
 */
using System;

namespace CADImport.DwgInternal
{
	[Serializable()]
	internal class DwgTextStyleBase : DwgGroupBase
	{
		protected bool isStyleBased;
	}
}
