/*
 * Sets up a converter for DWG data. Initialize runs the base setup, then creates six CADTable
 * objects under the Tables section and registers them as the line type, layer, style, dimension
 * style, block record and viewport sections. It adds the Tables, Blocks and Entities sections to
 * Main and names the table sections from a fixed list.
 */
using System;

using CADImport;
using CADImport.FaceModule;

namespace CADImport.DWG
{
	public class DWGConverter : CADConverter
	{
		public DWGConverter()
		{
		}

		#region Overrides
		public override void Initialize()
		{
			string[] tableNames=new string[]{
				"TABLES",
				"BLOCKS",
				"ENTITIES",
				"LTYPE",
				"LAYERS",
				"STYLE",
				"DIMSTYLE",
				"BLOCK_RECORD",
				"VPORTS",
				"MLINESTYLES"
			};

			base.Initialize();
			// CreateType both adds the new table under the Tables section and returns it, so each
			// SetSection call here also gives Tables one more child.
			this.SetSection(ConvSection.LTypes, (CADGroup)CreateType(this.GetSection(ConvSection.Tables),typeof(CADTable)));
			this.SetSection(ConvSection.Layers, (CADGroup)CreateType(this.GetSection(ConvSection.Tables),typeof(CADTable)));
			this.SetSection(ConvSection.Styles, (CADGroup)CreateType(this.GetSection(ConvSection.Tables),typeof(CADTable)));
			this.SetSection(ConvSection.DimStyles, (CADGroup)CreateType(this.GetSection(ConvSection.Tables),typeof(CADTable)));
			this.SetSection(ConvSection.BlockRecords, (CADGroup)CreateType(this.GetSection(ConvSection.Tables),typeof(CADTable)));
			this.SetSection(ConvSection.VPorts, (CADGroup)CreateType(this.GetSection(ConvSection.Tables),typeof(CADTable)));

			this.Main.AddEntity(GetSection(CADImport.FaceModule.ConvSection.Tables));
			this.Main.AddEntity(GetSection(CADImport.FaceModule.ConvSection.Blocks));
			this.Main.AddEntity(GetSection(CADImport.FaceModule.ConvSection.Entities));

			// tableNames is indexed by the numeric ConvSection value. The loop stops before
			// VPorts, so VPorts is not named, and it skips Entities, which is not a CADTable.
			for(ConvSection i=CADImport.FaceModule.ConvSection.Tables;i!=CADImport.FaceModule.ConvSection.VPorts;++i)
			{
				if(i!=CADImport.FaceModule.ConvSection.Entities)
				{
					CADTable x=(CADTable)GetSection(i);
					x.Name=tableNames[(int)i];
				}
			}
		}
		/// <summary>
		/// Returns null when the instance is not a CADEntity or parent.AddEntity refuses it; the
		/// cast in Initialize then passes null to SetSection.
		/// </summary>
		private CADEntity CreateType(CADEntity parent,System.Type type)
		{
			object o = Activator.CreateInstance(type);
			if (o is CADEntity)
			{
				if (parent.AddEntity((CADEntity)o))
				{
					return (CADEntity)o;
				}
			}
			return null;
		}
		#endregion

		internal void ResetState()
		{

		}
	}
}
