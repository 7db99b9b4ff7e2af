using System;
using System.Drawing;
using System.Windows.Forms;

namespace CADImport.CADImportForms
{
	/// <summary>
	/// Asks for the address of a drawing on the web. OK is accepted only for an absolute http,
	/// https or ftp address; Path then holds it, trimmed.
	/// </summary>
	public class OpenFileFromWebForm : System.Windows.Forms.Form
	{
		private Label lbPath;
		private TextBox tbPath;
		private Button btOk;
		private Button btCancel;

		public OpenFileFromWebForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The address entered.
		/// </summary>
		public string Path
		{
			get { return tbPath.Text.Trim(); }
			set { tbPath.Text = (value == null) ? string.Empty : value; }
		}

		/// <summary>
		/// True for an absolute http, https or ftp address.
		/// </summary>
		public static bool IsValidPath(string path)
		{
			Uri uri;
			if (path == null || !Uri.TryCreate(path.Trim(), UriKind.Absolute, out uri))
			{
				return false;
			}
			// An absolute address with any other scheme, such as file, is refused.
			return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFtp;
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			if (Visible)
			{
				tbPath.SelectAll();
				tbPath.Focus();
			}
			base.OnVisibleChanged(e);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Only OK is checked; Cancel and the close box always close. Cancelling the close
			// keeps the dialog open so the address can be corrected.
			if (DialogResult == DialogResult.OK && !IsValidPath(Path))
			{
				MessageBox.Show(this, "Enter a full http, https or ftp address.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				e.Cancel = true;
			}
			base.OnFormClosing(e);
		}

		private void InitializeComponent()
		{
			this.lbPath = new Label();
			this.tbPath = new TextBox();
			this.btOk = new Button();
			this.btCancel = new Button();
			this.SuspendLayout();
			// 
			// lbPath
			// 
			this.lbPath.Location = new Point(8, 10);
			this.lbPath.Name = "lbPath";
			this.lbPath.Size = new Size(60, 16);
			this.lbPath.Text = "Address";
			// 
			// tbPath
			// 
			this.tbPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.tbPath.Location = new Point(72, 8);
			this.tbPath.Name = "tbPath";
			this.tbPath.Size = new Size(360, 20);
			this.tbPath.TabIndex = 0;
			this.tbPath.Text = "http://";
			// 
			// btOk
			// 
			this.btOk.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btOk.DialogResult = DialogResult.OK;
			this.btOk.Location = new Point(276, 40);
			this.btOk.Name = "btOk";
			this.btOk.Size = new Size(75, 23);
			this.btOk.TabIndex = 1;
			this.btOk.Text = "Open";
			// 
			// btCancel
			// 
			this.btCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btCancel.DialogResult = DialogResult.Cancel;
			this.btCancel.Location = new Point(357, 40);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new Size(75, 23);
			this.btCancel.TabIndex = 2;
			this.btCancel.Text = "Cancel";
			// 
			// OpenFileFromWebForm
			// 
			this.AcceptButton = this.btOk;
			this.CancelButton = this.btCancel;
			this.ClientSize = new Size(440, 72);
			this.Controls.Add(this.lbPath);
			this.Controls.Add(this.tbPath);
			this.Controls.Add(this.btOk);
			this.Controls.Add(this.btCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OpenFileFromWebForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Open from the web";
			this.ResumeLayout(false);
		}
	}
}
