using System;
using System.Windows.Forms;
using CADImport.CADImportControls;

namespace ViewerHost
{
	/// <summary>
	/// A form that docks one CADViewerControl and opens the drawing named on the command line:
	/// ViewerHost.exe [drawing]
	/// </summary>
	public class HostForm : Form
	{
		private readonly CADViewerControl viewer;
		private readonly string fileName;

		public HostForm(string fileName)
		{
			this.fileName = fileName;
			Text = "CAD viewer control";
			ClientSize = new System.Drawing.Size(1000, 700);
			viewer = new CADViewerControl();
			viewer.Dock = DockStyle.Fill;
			Controls.Add(viewer);
		}

		public CADViewerControl Viewer
		{
			get { return viewer; }
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			if (!string.IsNullOrEmpty(fileName))
			{
				// The open dialog's name is the file ReOpen reloads (the SHX/TTF switch).
				viewer.InFileName = fileName;
				viewer.LoadFile(fileName);
			}
		}

		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.Run(new HostForm(args.Length > 0 ? args[0] : null));
		}
	}
}
