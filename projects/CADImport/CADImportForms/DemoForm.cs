using System;
using System.Drawing;
using System.Windows.Forms;

namespace CADImport.CADImportForms
{
	/// <summary>
	/// Trial-version notice that the demo programs show modally when their main form is first
	/// shown. It only informs: it reads the registration state that Protection.Register left and
	/// changes nothing. With a registered licence ShowDialog returns OK without showing it (and
	/// Load closes it if it is shown some other way); unregistered (no key, a wrong or expired
	/// key, or a trial key) it stays until the user closes it, and the trial limits stay in force
	/// either way.
	/// </summary>
	public class DemoForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label lbTitle;
		private System.Windows.Forms.Label lbNotice;
		private System.Windows.Forms.Label lbTrialKey;
		private System.Windows.Forms.Button btnOK;

		private static readonly string caption = "CADImport - trial version";
		private static readonly string title = "CADImport - trial version";
		private static readonly string notice =
			"This copy is not registered and runs as a trial version." + "\r\n\r\n" +
			"While it is unregistered:" + "\r\n" +
			"  - opening a drawing shows an evaluation notice;" + "\r\n" +
			"  - drawings exported to DXF carry a \"Trial version\" watermark;" + "\r\n" +
			"  - metafiles converted to DXF carry an \"evaluation only\" text." + "\r\n\r\n" +
			"A registered licence key removes these limits.";
		private static readonly string trialKeyText = "The key entered is a trial key.";
		private static readonly string trialKeyExpiryText = "The key entered is a trial key, valid until {0}.";
		private static readonly string trialKeyExpiredText = "The trial key entered expired on {0}.";

		public DemoForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// True when the notice is to be shown, that is while Protection holds no registration.
		/// </summary>
		public static bool IsTrial
		{
			get { return !Protection.Registered; }
		}

		/// <summary>
		/// Shows the notice modally while unregistered; with a registered licence it returns OK
		/// without creating the window (closing it in Load instead would let it flash up).
		/// </summary>
		public new DialogResult ShowDialog()
		{
			if (!IsTrial)
				return DialogResult.OK;
			return base.ShowDialog();
		}

		public new DialogResult ShowDialog(IWin32Window owner)
		{
			if (!IsTrial)
				return DialogResult.OK;
			return base.ShowDialog(owner);
		}

		private void DemoForm_Load(object sender, System.EventArgs e)
		{
			// Reached with a registered licence only through a Form reference or Show().
			if (!IsTrial)
			{
				DialogResult = DialogResult.OK;
				Close();
				return;
			}
			this.Text = caption;
			lbTitle.Text = title;
			lbNotice.Text = notice;
			// A trial key passes the key checks but leaves Protection unregistered; the user is
			// told so, with its date when the key has one.
			if (Protection.TrialMode)
			{
				// Protection counts a key as expired from its expiry day on.
				if (Protection.ExpiryDate != new DateTime(0) && DateTime.Now.Date >= Protection.ExpiryDate.Date)
					lbTrialKey.Text = String.Format(trialKeyExpiredText, Protection.ExpiryDate.ToShortDateString());
				else if (Protection.ExpiryDate != new DateTime(0))
					lbTrialKey.Text = String.Format(trialKeyExpiryText, Protection.ExpiryDate.ToShortDateString());
				else
					lbTrialKey.Text = trialKeyText;
				lbTrialKey.Visible = true;
			}
			else
				lbTrialKey.Visible = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lbTitle = new System.Windows.Forms.Label();
			this.lbNotice = new System.Windows.Forms.Label();
			this.lbTrialKey = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lbTitle
			// 
			this.lbTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold);
			this.lbTitle.ForeColor = System.Drawing.Color.Navy;
			this.lbTitle.Location = new System.Drawing.Point(12, 12);
			this.lbTitle.Name = "lbTitle";
			this.lbTitle.Size = new System.Drawing.Size(446, 24);
			this.lbTitle.TabIndex = 0;
			this.lbTitle.Text = title;
			// 
			// lbNotice
			// 
			this.lbNotice.Location = new System.Drawing.Point(12, 44);
			this.lbNotice.Name = "lbNotice";
			this.lbNotice.Size = new System.Drawing.Size(446, 120);
			this.lbNotice.TabIndex = 1;
			this.lbNotice.Text = notice;
			// 
			// lbTrialKey
			// 
			this.lbTrialKey.ForeColor = System.Drawing.Color.FromArgb(192, 0, 0);
			this.lbTrialKey.Location = new System.Drawing.Point(12, 168);
			this.lbTrialKey.Name = "lbTrialKey";
			this.lbTrialKey.Size = new System.Drawing.Size(446, 20);
			this.lbTrialKey.TabIndex = 2;
			this.lbTrialKey.Visible = false;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(383, 196);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			// 
			// DemoForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(470, 231);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.lbTrialKey);
			this.Controls.Add(this.lbNotice);
			this.Controls.Add(this.lbTitle);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DemoForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = caption;
			this.Load += new System.EventHandler(this.DemoForm_Load);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
