using System;

namespace CADImport.Export
{
    /// <summary>
    /// The Export Settings class
    /// </summary>
    public class ExportSettings : CADPresenterSettings
    {
        /// <summary>
        /// 
        /// </summary>
        protected double XScaleValue = 1;
        /// <summary>
        /// 
        /// </summary>
        protected int XSizeValue = 0;
        /// <summary>
        /// 
        /// </summary>
        protected DRect ExtentsRect = DRect.BadRect;
        /// <summary>
        /// 
        /// </summary>
        protected DRect ImageRect = DRect.BadRect;

        /// <summary>
        /// Extents of the file
        /// </summary>
        internal DRect Extents
        {
            get
            {
                return ExtentsRect;
            }
            set
            {
                ExtentsRect = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        protected LayoutsExportOption LayoutsExportModeValue = LayoutsExportOption.All;
        /// <summary>
        /// Export only current layout or all
        /// </summary>
        public LayoutsExportOption LayoutsExportMode
        {
            get
            {
                return LayoutsExportModeValue;
            }
            set
            {
                LayoutsExportModeValue = value;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual DRect GetExportRect()
        {
            // With no extents set this reads DRect.BadRect, so the size is derived from those
            // values.
            DRect tmpRect = ExtentsRect;
            DRect res = new DRect();
            res.TopLeft = DPoint.Empty;
            double modelDx = tmpRect.right - tmpRect.left;
            double modelDy = Math.Abs(tmpRect.top - tmpRect.bottom);
            // Scaling by the larger side keeps the aspect ratio; for example, 200 by 100 with
            // XSize 1000 gives a scale of 5 and a 1000 by 500 result.
            double maxModelSize = (modelDx < modelDy) ? modelDy : modelDx;
            double scValue;
            if (XSizeValue > 0)
                scValue = XSizeValue / maxModelSize;
            else
                scValue = 1;
            // XScale is applied on top of the XSize fit, or on its own when XSize is 0 or less.
            scValue *= XScaleValue;
            res.right = scValue * modelDx;
            res.bottom = scValue * modelDy;
            return res;
        }
        /// <summary>
        /// This parameter is used only for export dxf to emf
        /// </summary>
        public virtual DRect ImageRectangle
        {
            get
            {
                // The rectangle is recomputed on each read until an explicit image rectangle is
                // present; the setter stores nothing.
                if (ImageRect == DRect.BadRect) return GetExportRect();
                return ImageRect;
            }
            set
            { }
        }

        /// <summary>
        /// 
        /// </summary>
        public double XScale
        {
            get 
            { 
                return XScaleValue; 
            }
            set 
            { 
                XScaleValue = value; 
            }
        }

        /// <summary>
        /// Gets/Sets zoom size
        /// </summary>
        /// <remarks>
        /// If value is zero then it equal to value to maximum side of picture
        /// </remarks>
        public int XSize
        {
            get
            {
                return XSizeValue;
            }
            set
            {
                XSizeValue = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="entity"></param>
        public override void Assign(CADPresenterSettings entity)
        {
            base.Assign(entity);
            // Inherited from CADPresenterSettings
            if (entity is ExportSettings)
            {
                ExportSettings settings = entity as ExportSettings;
                // The backing fields are set directly, so these copies do not mark the settings
                // modified.
                XSizeValue = settings.XSize;
                XScaleValue = settings.XScale;
                LayoutsExportModeValue = settings.LayoutsExportMode;
                
            }
        }
    }
    /// <summary>
    /// 
    /// </summary>
    public class HPGLExportSettings : ExportSettings
    {
        /// <summary>
        /// 
        /// </summary>
          public HPGLExportSettings() : base()
        {
            // Plotter output uses a scale of 40 by default instead of 1.
            XScale = 40;
        }
    }
}
