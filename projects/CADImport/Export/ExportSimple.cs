using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ExportPresenters;
namespace CADImport.Export;

/// <summary>
/// Base for exports that draw each layout through a presenter, which stands in as the image painter
/// during SaveToStream.
/// </summary>
public abstract class ExportSimple<U> : CADExport where U : ExportSettings
{
	internal CADBlock TrialBlock;

	protected internal U ExportOptions;

	internal IExportPresenter<U> Presenter;

	internal delegate void LayoutCallback(int ind, CADLayout Ent);

	/// <summary>
	/// A presenter exists only when there is an image. The watermark block is built only while
	/// Protection.RegistrationState is zero or below.
	/// </summary>
	public ExportSimple(CADImage img)
		: base(img)
	{
		if (cadImage != null)
		{
			CreatePresenter();
			if (Protection.RegistrationState <= 0)
			{
				TrialBlock = new CADBlock();
				TrialBlock.Name = "defender";
				TrialBlock.LineWeight = 0.0;
				CADMText text = new CADMText();
				// Block units: each insert scales the block by a third of the layout box, so this
				// width is half a cell.
				text.RectWidth = 0.5f;
				text.LineSpacingFactor = 1f;
				text.LineWeight = 0.0;
				text.Height = 0.05;
				text.Color = Color.Black;
				text.Text = "Trial version CADImport.Net - www.vendor.example";
				TrialBlock.AddEntity(text);
			}
		}
	}

	public U Settings => ExportOptions;

	protected abstract void CreatePresenter();

	/// <summary>
	/// All mode adds the watermark inserts for each callback and removes them afterwards. Current
	/// passes index -1 and adds no inserts.
	/// </summary>
	internal void ForEachLayout(LayoutCallback callback)
	{
		switch (ExportOptions.LayoutsExportMode)
		{
			case LayoutsExportOption.All:
				for (int i = 0; i < cadImage.LayoutsCount; i++)
				{
					CADLayout layout = cadImage.Layouts[i];
					List<CADInsert> inserts = CreateTrialInserts(layout);
					AddTrialInserts(layout, inserts);
					callback(i, layout);
					RemoveTrialInserts(layout, inserts);
				}
				break;
			case LayoutsExportOption.Current:
				callback(-1, cadImage.CurrentLayout);
				break;
		}
	}

	protected override void Dispose(bool dispose)
	{
		base.Dispose(dispose);
		if (Presenter != null)
		{
			Presenter.Dispose();
		}
		if (TrialBlock != null)
		{
			TrialBlock.Dispose();
		}
		TrialBlock = null;
	}

	private void AddTrialInserts(CADLayout layout, List<CADInsert> inserts)
	{
		if (inserts != null)
		{
			for (int i = 0; i < inserts.Count; i++)
			{
				layout.PaperSpaceBlock.List.Add(inserts[i]);
			}
		}
	}

	private void RemoveTrialInserts(CADLayout layout, List<CADInsert> inserts)
	{
		if (inserts != null)
		{
			for (int i = 0; i < inserts.Count; i++)
			{
				layout.PaperSpaceBlock.List.Remove(inserts[i]);
			}
		}
	}

	/// <summary>
	/// Splits the layout box into a 3 by 3 grid with one insert per cell. Example: a box 300 wide
	/// and 150 high gives steps of 100 and 50, with inserts at left plus 0, 100 and 200 and at top
	/// minus 0, 50 and 100.
	/// </summary>
	private List<CADInsert> CreateTrialInserts(CADLayout layout)
	{
		if (TrialBlock == null)
		{
			return null;
		}
		List<CADInsert> inserts = new List<CADInsert>();
		DRect box = layout.Box;
		int cells = 3;
		DPoint step = new DPoint((box.right - box.left) / cells, (box.top - box.bottom) / cells, (box.z2 - box.z1) / cells);
		for (int column = 0; column < cells; column++)
		{
			for (int row = 0; row < cells; row++)
			{
				CADInsert insert = new CADInsert();
				insert.Block = TrialBlock;
				insert.LineWeight = 0.0;
				insert.Scale = new DPoint(step.X, step.Y, 1.0);
				// Rows run downward from the top edge. Z sits at the middle of the box depth.
				insert.Point = new DPoint(box.left + column * step.X, box.top - row * step.Y, (box.z1 + box.z2) / 2.0);
				insert.Loaded(cadImage.Converter);
				inserts.Add(insert);
			}
		}
		return inserts;
	}

	/// <summary>
	/// Entities load with the converter's crossover flag forced on. The drawing's own flag value is
	/// restored afterwards.
	/// </summary>
	private void LoadTrialBlock()
	{
		if (TrialBlock != null)
		{
			bool crossover = cadImage.Converter.IsCrossoverMatrix;
			cadImage.Converter.IsCrossoverMatrix = true;
			for (int i = 0; i < TrialBlock.Count; i++)
			{
				TrialBlock.Entities[i].Loaded(cadImage.Converter);
			}
			TrialBlock.Loaded(cadImage.Converter);
			cadImage.Converter.IsCrossoverMatrix = crossover;
		}
	}

	private void CountLayoutEntities(int index, CADLayout layout)
	{
		layout.Iterate(cadImage.Converter, new CADEntityProc(Presenter.IncCount), new CADEntityProc(Presenter.FinishCount));
	}

	/// <summary>
	/// Adds the watermark block's own entities to the presenter's count.
	/// </summary>
	private void CountTrialBlockEntities()
	{
		if (TrialBlock != null)
		{
			TrialBlock.Iterate(cadImage.Converter, new CADEntityProc(Presenter.IncCount), new CADEntityProc(Presenter.FinishCount));
		}
	}

	private void DrawLayout(int index, CADLayout layout)
	{
		// Current mode passes -1, so the index is looked up. IndexOf yields -1 for a layout that
		// is not in the list.
		if (index < 0)
		{
			index = cadImage.Layouts.Entities.IndexOf(layout);
		}
		cadImage.CurrentLayout = layout;
		Presenter.BeforeLayoutExport(index);
		Graphics target = Presenter.DrawTarget;
		U settings = Presenter.Settings;
		cadImage.Draw(target, (RectangleF)settings.ImageRectangle, (Control)null);
		Presenter.AfterLayoutExport(index);
	}

	/// <summary>
	/// Order: count all layouts, count the block, load the block, then draw. The finally block
	/// always ends the export and restores the caller's painter and current layout.
	/// </summary>
	public override void SaveToStream(Stream stream)
	{
		CADPresenter painter = cadImage.Painter;
		CADLayout layout = cadImage.currentLayout;
		try
		{
			try
			{
				Presenter.BeforeExport(stream, cadImage);
				// If the presenter is not a CADPresenter, Painter becomes null and nothing is
				// counted or drawn.
				cadImage.Painter = Presenter as CADPresenter;
				if (cadImage.Painter != null)
				{
					cadImage.Painter.Settings.Assign(ExportOptions);
					ForEachLayout(CountLayoutEntities);
					CountTrialBlockEntities();
					LoadTrialBlock();
					ForEachLayout(DrawLayout);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}
		finally
		{
			Presenter.AfterExport();
			// The painter goes back first, so the layout's extents are rebuilt with its margins.
			cadImage.Painter = painter;
			cadImage.CurrentLayout = layout;
		}
	}
}
