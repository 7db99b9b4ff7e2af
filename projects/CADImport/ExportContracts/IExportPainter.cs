/*
 * Disposable contract for an export painter, typed by its settings. It exposes a Graphics target,
 * a model flag and the settings, with hooks before and after the whole export and each layout,
 * counting calls for each entity, and figure closing.
 */
using System;

namespace ExportContracts
{
    internal interface IExportPainter<U> : IDisposable where U : CADImport.Export.ExportSettings
    {
        System.Drawing.Graphics DrawTarget { get; }
        bool IsModel { get; }
        U Settings { get; }
        void BeforeLayoutExport(int n);
        void AfterLayoutExport(int n);        
        void BeforeExport(System.IO.Stream stream, CADImport.CADImage image);
        void AfterExport();
        bool IncCount(CADImport.CADEntity ent);
        bool FinishCount(CADImport.CADEntity ent);
        void CloseFigure();
    }
}
