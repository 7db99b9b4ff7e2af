using System.Drawing;

namespace CADImport.KernelObject
{
	/// <summary>
	/// One pen of the plotter: its colour and its width in plotter units (1/40 mm). The HPGL reader
	/// keeps 256 of them (HpglReader.penTable), one for each pen number the file can select;
	/// NP/PC change the colours and PW the widths.
	/// </summary>
	internal class HpglPen
	{
		/// <summary>
		/// Width of a pen that no PW instruction has set: 0.35 mm in plotter units.
		/// </summary>
		internal const double DefaultWidth = 0.35 * 40.0;

		private Color color;
		private double width;
		/// <summary>
		/// Layer the entities drawn with this pen go on; made by the reader on first use.
		/// </summary>
		internal CADLayer Layer;

		public HpglPen()
		{
			this.color = CADConst.clNone;
			this.width = DefaultWidth;
		}

		public Color Color
		{
			get { return this.color; }
			set { this.color = value; }
		}

		/// <summary>
		/// Width in plotter units; a negative value is taken as zero.
		/// </summary>
		public double Width
		{
			get { return this.width; }
			set { this.width = value < 0 ? 0 : value; }
		}
	}
}
