using System;
using CADImport.FaceModule;

namespace CADImport.DWG
{
    public class DWGConverter : CADConverter
    {
        #region Constructor

        public DWGConverter() { }

        #endregion Constructor

        public override void Initialize()
        {
            // Names are picked by the ConvSection value, so this order must match the enum order.
            string[] sar = new string[]
                {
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

            // The Tables section must already exist here, because every table below is created
            // inside it.
            SetSection(ConvSection.LTypes, (CADGroup)Create(GetSection(ConvSection.Tables), typeof(CADTable)));
            SetSection(ConvSection.Layers, (CADGroup)Create(GetSection(ConvSection.Tables), typeof(CADTable)));
            SetSection(ConvSection.Styles, (CADGroup)Create(GetSection(ConvSection.Tables), typeof(CADTable)));
            SetSection(ConvSection.DimStyles, (CADGroup)Create(GetSection(ConvSection.Tables), typeof(CADTable)));
            SetSection(ConvSection.BlockRecords, (CADGroup)Create(GetSection(ConvSection.Tables), typeof(CADTable)));
            SetSection(ConvSection.VPorts, (CADGroup)Create(GetSection(ConvSection.Tables), typeof(CADTable)));

            Main.AddEntity(GetSection(ConvSection.Tables));
            Main.AddEntity(GetSection(ConvSection.Blocks));
            Main.AddEntity(GetSection(ConvSection.Entities));

            // Entities is skipped, so only the other sections in the range are cast to CADTable
            // and named.
            for(ConvSection cs=ConvSection.Tables; cs!=ConvSection.VPorts; cs++)
                if(cs!=ConvSection.Entities)
                {
                    CADTable tbl = (CADTable)GetSection(cs);
                    tbl.TableName = sar[(int)cs];
                }
        }

        CADEntity Create(CADEntity parent, Type type)
        {
            Object obj = Activator.CreateInstance(type);

            if (obj is CADEntity)
            {
                // Returns null when the parent refuses the child. The cast at the call site then
                // gives null, and that null becomes the section.
                if (!parent.AddEntity((CADEntity)obj)) return null;
                return (CADEntity)obj;
            }

            return null;
        }

        internal void ResetState2()
        {
        }
    }
}
