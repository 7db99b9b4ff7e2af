using System;
using System.IO;
using CADImport;
using CADImport.Export;
using ExportPresenters;

namespace ExportContracts
{
    /// <summary>
    /// Painter base of the stream exporters (XamlExporter): the drawing is painted through the
    /// CADGraphics2D chain into the stream given to BeforeExport. The export settings are the
    /// painter's own settings, so what a caller sets there also steers the drawing.
    /// </summary>
    internal abstract class ExportBase<T, U> : CADGraphics2D<T>, IExportTarget<U>, IExportPresenter<U> where T : new() where U : ExportSettings
    {
        /// <summary>
        /// The stream given to BeforeExport; closed on Dispose.
        /// </summary>
        protected Stream OutputStream;

        protected ulong EntityCount;

        protected int LayoutIndex;

        /// <summary>
        /// The settings of this export, kept as the painter's settings. Null while the painter
        /// settings are not of type U.
        /// </summary>
        protected U settings
        {
            get { return presenterSettings as U; }
            set { presenterSettings = value; }
        }

        public new U Settings
        {
            get { return settings; }
        }

        /// <summary>
        /// Layout index 0 counts as the model layout.
        /// </summary>
        public bool IsModel
        {
            get { return LayoutIndex == 0; }
        }

        public bool IncCount(CADEntity ent)
        {
            EntityCount++;
            return true;
        }

        public virtual bool FinishCount(CADEntity ent)
        {
            return true;
        }

        public virtual void BeforeLayoutExport(int n)
        {
            LayoutIndex = n;
        }

        public virtual void AfterLayoutExport(int n)
        {
        }

        /// <summary>
        /// Starts an export into the stream: the entity count is reset and the image becomes the
        /// painted one; its extents go to the settings.
        /// </summary>
        public virtual void BeforeExport(Stream stream, CADImage image)
        {
            OutputStream = stream;
            EntityCount = 0;
            currentImage = image;
            if (settings != null && image != null)
            {
                settings.Extents = image.Extents;
            }
        }

        /// <summary>
        /// Ends the export: disposing lets a subclass flush its writer before the stream is
        /// closed.
        /// </summary>
        public virtual void AfterExport()
        {
            Dispose();
        }

        public virtual void CloseFigure()
        {
        }

        /// <summary>
        /// The stream is closed and set to null before base disposal, so a repeated Dispose does
        /// not touch it again.
        /// </summary>
        public override void Dispose()
        {
            if (OutputStream != null)
            {
                OutputStream.Close();
                OutputStream = null;
            }
            base.Dispose();
        }
    }
}
