/*
 * Loads a drawing from a stream through a DwgReader bound to this image's converter, then sorts
 * entities, reattaches the converter, computes extents and builds the cache.
 */
#region Using directives

using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;

using CADImport;
using CADImport.DwgInternal;

#endregion

namespace CADImport.DWG
{
	/// <summary>
	/// The image cad based on DWG knowledge base
	/// </summary>
	[XmlRoot("ICADImage")]
	public class DWGImage : CADImage
	{
		public DWGImage()
		{
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		protected override CADConverter CreateConverter()
		{
			return(new DWGConverter());
		}

		public override void LoadFromStream(Stream str)
		{
			DwgReader dwg_conv = null;
			try
			{
				dwg_conv = new DwgReader(this.Converter);
				// The flag is set on the converter before reading begins.
				this.Converter.afterReadDone=true;
				dwg_conv.HandleObjectsHashtable.Clear();
				dwg_conv.InitializeMemory(str);
				dwg_conv.Converter.SortEntities();
				this.SetConverter(this.Converter);
				GetExtents();
				this.CreateCache();
			}
			catch(Exception)
			{
				throw;
			}
			finally
			{
				// The reader is disposed whether loading succeeds or throws; the catch block only
				// rethrows.
				CADConst.DisposeObject(dwg_conv);
				dwg_conv = null;
			}
		}
	}
}
