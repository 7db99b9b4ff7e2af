using System;
using System.Drawing;
using System.Windows.Forms;

namespace CADImport.CADImportForms
{
	/// <summary>
	/// Viewer options dialog: whether the entity panel is shown, whether the background is black
	/// (otherwise white) and whether entities are drawn in their own colours (otherwise in black).
	/// Closing it with OK raises the event of each option that changed, with the new value.
	/// </summary>
	public class OptionsForm : System.Windows.Forms.Form
	{
		private CheckBox cbEntityPanel;
		private CheckBox cbBlackBackground;
		private CheckBox cbDrawingColors;
		private Button btOk;
		private Button btCancel;

		/// <summary>
		/// These defaults match the boxes' Checked = true in InitializeComponent.
		/// </summary>
		private bool entityPanelVisible = true;
		private bool blackBackground = true;
		private bool drawingColors = true;

		private ChangeOptionsEventHandler changeEntityPanelVisible;
		private ChangeOptionsEventHandler changeBackgroundColor;
		private ChangeOptionsEventHandler changeDrawingColors;

		public OptionsForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Raised with true when the entity panel is to be shown, false when hidden.
		/// </summary>
		public event ChangeOptionsEventHandler ChangeEntityPanelVisible
		{
			add { changeEntityPanelVisible += value; }
			remove { changeEntityPanelVisible -= value; }
		}

		/// <summary>
		/// Raised with true for a black background, false for a white one.
		/// </summary>
		public event ChangeOptionsEventHandler ChangeBackgroundColor
		{
			add { changeBackgroundColor += value; }
			remove { changeBackgroundColor -= value; }
		}

		/// <summary>
		/// Raised with true for drawing in the entities' colours, false for drawing in black.
		/// </summary>
		public event ChangeOptionsEventHandler ChangeDrawingColors
		{
			add { changeDrawingColors += value; }
			remove { changeDrawingColors -= value; }
		}

		public bool EntityPanelVisible
		{
			get { return entityPanelVisible; }
			// A value set from code updates the box too and raises no event. Events come only from
			// OK with a changed box.
			set { entityPanelVisible = value; cbEntityPanel.Checked = value; }
		}

		public bool BlackBackground
		{
			get { return blackBackground; }
			set { blackBackground = value; cbBlackBackground.Checked = value; }
		}

		public bool DrawingColors
		{
			get { return drawingColors; }
			set { drawingColors = value; cbDrawingColors.Checked = value; }
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			if (Visible)
			{
				// Reloads the boxes from the stored values on every show, so ticks left from a
				// cancelled visit are dropped.
				cbEntityPanel.Checked = entityPanelVisible;
				cbBlackBackground.Checked = blackBackground;
				cbDrawingColors.Checked = drawingColors;
			}
			base.OnVisibleChanged(e);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Base comes first, so FormClosed handlers run before any change event.
			base.OnFormClosed(e);
			// Cancel or the close box keeps the stored values and raises nothing.
			if (DialogResult != DialogResult.OK)
			{
				return;
			}
			// An event fires only for an option that differs. The field is set first, so a handler
			// reading the property sees the new value.
			if (cbEntityPanel.Checked != entityPanelVisible)
			{
				entityPanelVisible = cbEntityPanel.Checked;
				if (changeEntityPanelVisible != null)
					changeEntityPanelVisible(entityPanelVisible);
			}
			if (cbBlackBackground.Checked != blackBackground)
			{
				blackBackground = cbBlackBackground.Checked;
				if (changeBackgroundColor != null)
					changeBackgroundColor(blackBackground);
			}
			if (cbDrawingColors.Checked != drawingColors)
			{
				drawingColors = cbDrawingColors.Checked;
				if (changeDrawingColors != null)
					changeDrawingColors(drawingColors);
			}
		}

		private void InitializeComponent()
		{
			this.cbEntityPanel = new CheckBox();
			this.cbBlackBackground = new CheckBox();
			this.cbDrawingColors = new CheckBox();
			this.btOk = new Button();
			this.btCancel = new Button();
			this.SuspendLayout();
			// 
			// cbEntityPanel
			// 
			this.cbEntityPanel.Checked = true;
			this.cbEntityPanel.Location = new Point(12, 12);
			this.cbEntityPanel.Name = "cbEntityPanel";
			this.cbEntityPanel.Size = new Size(240, 20);
			this.cbEntityPanel.TabIndex = 0;
			this.cbEntityPanel.Text = "Show entity panel";
			// 
			// cbBlackBackground
			// 
			this.cbBlackBackground.Checked = true;
			this.cbBlackBackground.Location = new Point(12, 38);
			this.cbBlackBackground.Name = "cbBlackBackground";
			this.cbBlackBackground.Size = new Size(240, 20);
			this.cbBlackBackground.TabIndex = 1;
			this.cbBlackBackground.Text = "Black background";
			// 
			// cbDrawingColors
			// 
			this.cbDrawingColors.Checked = true;
			this.cbDrawingColors.Location = new Point(12, 64);
			this.cbDrawingColors.Name = "cbDrawingColors";
			this.cbDrawingColors.Size = new Size(240, 20);
			this.cbDrawingColors.TabIndex = 2;
			this.cbDrawingColors.Text = "Draw in entity colours";
			// 
			// btOk
			// 
			this.btOk.DialogResult = DialogResult.OK;
			this.btOk.Location = new Point(96, 96);
			this.btOk.Name = "btOk";
			this.btOk.Size = new Size(75, 23);
			this.btOk.TabIndex = 3;
			this.btOk.Text = "OK";
			// 
			// btCancel
			// 
			this.btCancel.DialogResult = DialogResult.Cancel;
			this.btCancel.Location = new Point(180, 96);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new Size(75, 23);
			this.btCancel.TabIndex = 4;
			this.btCancel.Text = "Cancel";
			// 
			// OptionsForm
			// 
			this.AcceptButton = this.btOk;
			this.CancelButton = this.btCancel;
			this.ClientSize = new Size(264, 128);
			this.Controls.Add(this.cbEntityPanel);
			this.Controls.Add(this.cbBlackBackground);
			this.Controls.Add(this.cbDrawingColors);
			this.Controls.Add(this.btOk);
			this.Controls.Add(this.btCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OptionsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Options";
			this.ResumeLayout(false);
		}
	}
}
