using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using CADImport.FaceModule;
using ListControl = CADImport.FaceModule.ListControl;

namespace CADImport.CADImportForms
{
	/// <summary>
	/// Layers dialog. Its LayerList is filled by the owner with four cells per layer (name,
	/// visible, freeze, colour); clicks on a cell reach the owner through
	/// LayerList.SelectItemEvent. The list's images use index 7/8 for visible/hidden and 3/4 for
	/// frozen/thawed. DetInvalidate tells whether each layer change clears the drawing's buffer at
	/// once, so the picture is redrawn with the change.
	/// </summary>
	public class LayerForm : System.Windows.Forms.Form
	{
		private const int ImageSize = 16;

		private ListControl layerList;
		private CheckBox cbDetInvalidate;
		private Button btClose;
		private Panel pnlBottom;
		private ImageList imgLayers;

		public LayerForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The list of layer cells.
		/// </summary>
		public ListControl LayerList
		{
			get { return layerList; }
		}

		/// <summary>
		/// True when every layer change redraws the picture at once.
		/// </summary>
		public bool DetInvalidate
		{
			get { return cbDetInvalidate.Checked; }
			set { cbDetInvalidate.Checked = value; }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && imgLayers != null)
			{
				imgLayers.Dispose();
				imgLayers = null;
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.layerList = new ListControl();
			this.cbDetInvalidate = new CheckBox();
			this.btClose = new Button();
			this.pnlBottom = new Panel();
			this.imgLayers = CreateImages();
			this.pnlBottom.SuspendLayout();
			this.SuspendLayout();
			// 
			// layerList
			// 
			this.layerList.Dock = DockStyle.Fill;
			this.layerList.ImageList = this.imgLayers;
			// The list is sized before the form is first laid out: Mono's scrollbars throw when
			// the owner refills a list that is still 0 x 0.
			this.layerList.Location = new Point(0, 0);
			this.layerList.Name = "layerList";
			this.layerList.Size = new Size(316, 264);
			this.layerList.TabIndex = 0;
			// 
			// cbDetInvalidate
			// 
			this.cbDetInvalidate.Checked = true;
			this.cbDetInvalidate.Location = new Point(8, 8);
			this.cbDetInvalidate.Name = "cbDetInvalidate";
			this.cbDetInvalidate.Size = new Size(200, 20);
			this.cbDetInvalidate.TabIndex = 1;
			this.cbDetInvalidate.Text = "Redraw at once";
			// 
			// btClose
			// 
			this.btClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btClose.DialogResult = DialogResult.OK;
			this.btClose.Location = new Point(232, 6);
			this.btClose.Name = "btClose";
			this.btClose.Size = new Size(75, 23);
			this.btClose.TabIndex = 2;
			this.btClose.Text = "OK";
			// 
			// pnlBottom
			// 
			// Sized before the button is added, so its right anchor keeps it inside the panel.
			this.pnlBottom.Size = new Size(316, 36);
			this.pnlBottom.Controls.Add(this.cbDetInvalidate);
			this.pnlBottom.Controls.Add(this.btClose);
			this.pnlBottom.Dock = DockStyle.Bottom;
			this.pnlBottom.Name = "pnlBottom";
			// 
			// LayerForm
			// 
			this.AcceptButton = this.btClose;
			this.CancelButton = this.btClose;
			this.ClientSize = new Size(316, 300);
			this.Controls.Add(this.layerList);
			this.Controls.Add(this.pnlBottom);
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.Name = "LayerForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Layers";
			this.pnlBottom.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Draws the state images: 3 frozen (a blue snowflake), 4 thawed (a yellow sun), 7 visible
		/// (a lit bulb) and 8 hidden (a grey bulb). The other indices are left blank.
		/// </summary>
		private static ImageList CreateImages()
		{
			ImageList list = new ImageList();
			list.ImageSize = new Size(ImageSize, ImageSize);
			list.ColorDepth = ColorDepth.Depth32Bit;
			for (int i = 0; i < 9; i++)
			{
				Bitmap bmp = new Bitmap(ImageSize, ImageSize);
				using (Graphics g = Graphics.FromImage(bmp))
				{
					g.SmoothingMode = SmoothingMode.AntiAlias;
					g.Clear(Color.Transparent);
					switch (i)
					{
						case 3:
							DrawSnowflake(g, Color.RoyalBlue);
							break;
						case 4:
							DrawSun(g, Color.Orange);
							break;
						case 7:
							DrawBulb(g, Color.Gold);
							break;
						case 8:
							DrawBulb(g, Color.DimGray);
							break;
					}
				}
				list.Images.Add(bmp);
			}
			return list;
		}

		private static void DrawSnowflake(Graphics g, Color color)
		{
			using (Pen pen = new Pen(color, 1.5f))
			{
				PointF c = new PointF(ImageSize / 2f, ImageSize / 2f);
				for (int k = 0; k < 3; k++)
				{
					double a = k * Math.PI / 3;
					float dx = (float)(Math.Cos(a) * 6.5);
					float dy = (float)(Math.Sin(a) * 6.5);
					g.DrawLine(pen, c.X - dx, c.Y - dy, c.X + dx, c.Y + dy);
				}
			}
		}

		private static void DrawSun(Graphics g, Color color)
		{
			using (Brush b = new SolidBrush(color))
			using (Pen pen = new Pen(color, 1.5f))
			{
				g.FillEllipse(b, 4.5f, 4.5f, 7, 7);
				PointF c = new PointF(ImageSize / 2f, ImageSize / 2f);
				for (int k = 0; k < 8; k++)
				{
					double a = k * Math.PI / 4;
					g.DrawLine(pen, c.X + (float)(Math.Cos(a) * 5), c.Y + (float)(Math.Sin(a) * 5),
						c.X + (float)(Math.Cos(a) * 7.5), c.Y + (float)(Math.Sin(a) * 7.5));
				}
			}
		}

		private static void DrawBulb(Graphics g, Color color)
		{
			using (Brush b = new SolidBrush(color))
			{
				g.FillEllipse(b, 3, 1, 10, 10);
				g.FillRectangle(b, 6, 10, 4, 3);
			}
			g.DrawEllipse(Pens.Black, 3, 1, 10, 10);
			g.FillRectangle(Brushes.Gray, 6, 13, 4, 2);
		}
	}
}
