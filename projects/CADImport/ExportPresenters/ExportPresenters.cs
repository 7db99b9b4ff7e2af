using System;
using System.IO;
using System.Drawing;
using CADImport;
using CADImport.Export;
namespace ExportPresenters;

/// <summary>
/// Gets whole-export and per-layout hooks; ExportSimple counts entities through IncCount and
/// FinishCount before any layout is drawn.
/// </summary>
internal interface IExportPresenter<U> : IDisposable where U : ExportSettings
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

internal abstract class PresenterBase<T, U> : CADGraphics2D<T>, IExportPresenter<U>, IDisposable where T : new() where U : ExportSettings
{
	protected Stream OutputStream;

	protected ulong EntityCount;

	protected int LayoutIndex;

	public PresenterBase()
	{
	}

	/// <summary>
	/// Only this constructor turns on fast point drawing; img is not used here.
	/// </summary>
	public PresenterBase(CADImage img)
	{
		fastDrawPointEnabled = true;
	}

	/// <summary>
	/// The stream is closed and set to null before base disposal, so a repeated Dispose does not
	/// touch it again.
	/// </summary>
	public override void Dispose()
	{
		if (OutputStream != null)
		{
			OutputStream.Close();
			OutputStream.Dispose();
			OutputStream = null;
		}
		base.Dispose();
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

	public U Settings => presenterSettings as U;

	/// <summary>
	/// Layout index 0 counts as the model layout.
	/// </summary>
	public bool IsModel => LayoutIndex == 0;

	public virtual Graphics DrawTarget => null;

	public virtual void AfterLayoutExport(int n)
	{
	}

	public virtual void BeforeLayoutExport(int n)
	{
		LayoutIndex = n;
	}

	/// <summary>
	/// The entity count is reset on every export. Settings is null unless presenterSettings is a U.
	/// </summary>
	public virtual void BeforeExport(Stream stream, CADImage image)
	{
		OutputStream = stream;
		EntityCount = 0uL;
		currentImage = image;
		ExportSettings settings = Settings;
		settings.Extents = image.Extents;
	}

	/// <summary>
	/// Disposing here also closes the stream given to BeforeExport.
	/// </summary>
	public virtual void AfterExport()
	{
		Dispose();
	}

	public virtual void CloseFigure()
	{
	}
}
