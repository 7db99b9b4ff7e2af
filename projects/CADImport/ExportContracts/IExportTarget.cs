/*
 * Contract for an export target: a Graphics to draw on, a model flag, settings of type U, hooks
 * before and after the whole export and each numbered layout, per-entity counting and figure
 * closing.
 */
using System;
using System.Drawing;
using System.IO;
using CADImport;
using CADImport.Export;

namespace ExportContracts
{
    internal interface IExportTarget<U> : IDisposable where U : ExportSettings
    {
        Graphics DrawTarget { get; }

        bool IsModel { get; }

        U Settings { get; }

        void BeforeLayoutExport(int n);

        void AfterLayoutExport(int n);

        void BeforeExport(Stream stream, CADImage image);

        void AfterExport();

        bool IncCount(CADEntity ent);

        bool FinishCount(CADEntity ent);

        void CloseFigure();
    }
}
