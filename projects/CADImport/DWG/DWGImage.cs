using System;
using System.IO;

using System.Xml.Serialization;

namespace CADImport.DWG 
{
    /// <summary>
    /// DWG CAD image 
    /// </summary>
    /// <remarks>
    /// It's dwg implementation of CADImage class.
    /// </remarks>
    [XmlRoot(ElementName = "ICADImage")]
    public class DWGImage : CADImage
    {
        #region Constructor
        public DWGImage()
        {
        }
        #endregion

        #region Public methods
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion

        #region Protected
        protected override CADConverter CreateConverter()
        {
            return new DWGConverter();
        }
        #endregion

        #region Loaders

        public override void LoadFromStream(Stream str)
        {
            CadImport.Core.DwgReader Reader = null;
            try
            {
                Reader = new CadImport.Core.DwgReader(this.converter);

                if(CADImage.IsEnterpriseLicense())
                    this.isEnterpriseRequired = true;

                // The flag is set before the stream is parsed, so it is already true while reading
                // runs.
                converter.readCompleted = true;
                Reader.Entities.Clear();
                Reader.ReadDrawing(str);
                // Sorting runs after parsing and before viewports and extents are worked out, so
                // both see the final entity order.
                Reader.Converter.SortEntities();
                LoadViewPort(Converter);
                GetExtents();
                ShowLicenseNotice();
            }
            catch(Exception)
            {
                throw;
            }
            finally
            {
                // Runs on every path, including when reading throws, so the reader's streams and
                // collections are always released.
                CADConst.DisposeObject(Reader);
                Reader = null;
            }
        }
        #endregion
    }
}
