using System;
using System.IO;

using CADImport;
using CadImport.Core;

namespace CADImport.DwgInternal
{
	/// <summary>
	/// Proxy graphics of the DwgInternal objects. The data is the same as the 002 object readers
	/// parse, so the work is handed to the same parser.
	/// </summary>
	internal static class DwgProxyHelper
	{
		/// <summary>
		/// Parses the proxy graphics at bit position pos of data into proxy, moving pos past them.
		/// </summary>
		internal static void ReadGraphicData(CADProxy proxy, MemoryStream data, ref long pos, CADConverter converter)
		{
			ObjectTypeRegistry.ParseProxyGraphics(proxy, data, ref pos, converter);
		}
	}
}
