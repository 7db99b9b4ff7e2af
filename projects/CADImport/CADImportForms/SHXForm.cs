/*
 * Keeps a trimmed, duplicate-free list of folder paths that the owner reads and writes as one
 * ';'-joined string. Add and Remove edit the list and then rebuild the list box from it, so list
 * box indexes match list indexes. Each showing records the joined string. On close it is compared
 * with the result after OK, or restored otherwise.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CADImport.CADImportForms
{
	/// <summary>
	/// Dialog with the folders searched for SHX fonts. SHXPaths gives them as one list separated
	/// by ';'. NeedReopen is true after the dialog was closed with OK and the list had changed,
	/// so the owner reloads the drawing with the new fonts.
	/// </summary>
	public class SHXForm : System.Windows.Forms.Form
	{
		private ListBox lbPaths;
		private Button btAdd;
		private Button btRemove;
		private Button btOk;
		private Button btCancel;
		private Label lbCaption;

		/// <summary>
		/// Every entry goes in through AddPath. After FillList the list box mirrors this list item
		/// for item.
		/// </summary>
		private readonly List<string> paths = new List<string>();
		private bool needReopen;

		public SHXForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The SHX folders separated by ';', each followed by one; empty when there are none.
		/// Setting it replaces the list.
		/// </summary>
		public string SHXPaths
		{
			get
			{
				string result = string.Empty;
				foreach (string p in paths)
				{
					result += p + ";";
				}
				return result;
			}
			set
			{
				paths.Clear();
				if (value != null)
				{
					// Split gives empty pieces for the trailing ';'. AddPath drops those, so
					// "a;b;" reads back as the same two entries.
					foreach (string p in value.Split(';'))
					{
						AddPath(p);
					}
				}
				FillList();
			}
		}

		/// <summary>
		/// True when the last OK changed the folder list.
		/// </summary>
		public bool NeedReopen
		{
			get { return needReopen; }
		}

		private bool AddPath(string path)
		{
			string p = (path == null) ? string.Empty : path.Trim();
			if (p.Length == 0)
			{
				return false;
			}
			foreach (string existing in paths)
			{
				// The match ignores case after trimming, so " C:\Fonts " and "c:\fonts" are one
				// entry, and the first spelling is kept.
				if (string.Equals(existing, p, StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}
			}
			paths.Add(p);
			return true;
		}

		private void FillList()
		{
			lbPaths.BeginUpdate();
			lbPaths.Items.Clear();
			foreach (string p in paths)
			{
				lbPaths.Items.Add(p);
			}
			lbPaths.EndUpdate();
			btRemove.Enabled = lbPaths.Items.Count > 0;
		}

		private void btAdd_Click(object sender, EventArgs e)
		{
			using (FolderBrowserDialog dlg = new FolderBrowserDialog())
			{
				// A duplicate or blank folder makes AddPath return false, so the list and the
				// selection stay as they were.
				if (dlg.ShowDialog(this) == DialogResult.OK && AddPath(dlg.SelectedPath))
				{
					FillList();
					lbPaths.SelectedIndex = lbPaths.Items.Count - 1;
				}
			}
		}

		private void btRemove_Click(object sender, EventArgs e)
		{
			int index = lbPaths.SelectedIndex;
			if (index < 0 || index >= paths.Count)
			{
				return;
			}
			paths.RemoveAt(index);
			FillList();
			if (lbPaths.Items.Count > 0)
			{
				// Keeps the same position, or moves to the new last item; for example, removing
				// index 2 of 3 selects index 1.
				lbPaths.SelectedIndex = Math.Min(index, lbPaths.Items.Count - 1);
			}
		}

		private string pathsOnShow = string.Empty;

		protected override void OnVisibleChanged(EventArgs e)
		{
			if (Visible)
			{
				// Each showing starts from the current list; Cancel returns to it.
				pathsOnShow = SHXPaths;
				needReopen = false;
				FillList();
			}
			base.OnVisibleChanged(e);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
			{
				// Adding and then removing the same folder gives the same string, so no reopen is
				// asked for.
				needReopen = SHXPaths != pathsOnShow;
			}
			else
			{
				// Cancel puts the list back as it was when the dialog opened.
				SHXPaths = pathsOnShow;
				needReopen = false;
			}
			base.OnFormClosed(e);
		}

		private void InitializeComponent()
		{
			this.lbCaption = new Label();
			this.lbPaths = new ListBox();
			this.btAdd = new Button();
			this.btRemove = new Button();
			this.btOk = new Button();
			this.btCancel = new Button();
			this.SuspendLayout();
			// 
			// lbCaption
			// 
			this.lbCaption.Location = new Point(8, 8);
			this.lbCaption.Size = new Size(300, 16);
			this.lbCaption.Text = "SHX font folders";
			// 
			// lbPaths
			// 
			this.lbPaths.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lbPaths.HorizontalScrollbar = true;
			this.lbPaths.IntegralHeight = false;
			this.lbPaths.Location = new Point(8, 28);
			this.lbPaths.Name = "lbPaths";
			this.lbPaths.Size = new Size(300, 180);
			this.lbPaths.TabIndex = 0;
			// 
			// btAdd
			// 
			this.btAdd.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btAdd.Location = new Point(316, 28);
			this.btAdd.Name = "btAdd";
			this.btAdd.Size = new Size(75, 23);
			this.btAdd.TabIndex = 1;
			this.btAdd.Text = "Add...";
			this.btAdd.Click += new System.EventHandler(this.btAdd_Click);
			// 
			// btRemove
			// 
			this.btRemove.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btRemove.Location = new Point(316, 56);
			this.btRemove.Name = "btRemove";
			this.btRemove.Size = new Size(75, 23);
			this.btRemove.TabIndex = 2;
			this.btRemove.Text = "Remove";
			this.btRemove.Click += new System.EventHandler(this.btRemove_Click);
			// 
			// btOk
			// 
			this.btOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btOk.DialogResult = DialogResult.OK;
			this.btOk.Location = new Point(232, 216);
			this.btOk.Name = "btOk";
			this.btOk.Size = new Size(75, 23);
			this.btOk.TabIndex = 3;
			this.btOk.Text = "OK";
			// 
			// btCancel
			// 
			this.btCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btCancel.DialogResult = DialogResult.Cancel;
			this.btCancel.Location = new Point(316, 216);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new Size(75, 23);
			this.btCancel.TabIndex = 4;
			this.btCancel.Text = "Cancel";
			// 
			// SHXForm
			// 
			this.AcceptButton = this.btOk;
			this.CancelButton = this.btCancel;
			this.ClientSize = new Size(400, 248);
			this.Controls.Add(this.lbCaption);
			this.Controls.Add(this.lbPaths);
			this.Controls.Add(this.btAdd);
			this.Controls.Add(this.btRemove);
			this.Controls.Add(this.btOk);
			this.Controls.Add(this.btCancel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SHXForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "SHX fonts";
			this.ResumeLayout(false);
		}
	}
}
