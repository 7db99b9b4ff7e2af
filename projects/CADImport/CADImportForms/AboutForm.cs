using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using CADImport.FaceModule;

namespace CADImport.CADImportForms
{
	/// <summary>
	/// Borderless dialog, so lbClose and the Escape key are its ways to close.
	/// </summary>
	public class AboutForm : System.Windows.Forms.Form
	{
        private MultipleLanguage multipleLanguage;
		private System.ComponentModel.IContainer components;
        private Label lbUser;
		private System.Windows.Forms.Label lbMail;
        private System.Windows.Forms.LinkLabel lnkSite;
		private System.Windows.Forms.Label lbReg;
		private System.Windows.Forms.Label lbAbout;
		private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label lbClose;
        private Label lbDeveloper;
        private Label lbDevMail;

        public string MultipleLanguagesPath
		{
			get
			{
				return multipleLanguage.Path;
			}
			set
			{	
				multipleLanguage.Path = value;
			}
		}
		/// <summary>
		/// The getter returns the current language, while the setter loads the named language file.
		/// </summary>
		public string LngFileName
		{
			get
			{
                return multipleLanguage.Language;
			}
			set
			{
				multipleLanguage.LoadLNG(value);
			}
		}

		private string trialMode = "Trial mode";
        private string enterpriseLicense = "Enterprise license";
		private string importLicense = "Import license";
		private string exportLicense = "Export license";
        
		public AboutForm()
		{
			// Required for Win Form Designer support
            InitializeComponent();
            multipleLanguage = new MultipleLanguage(this.GetType());
		}
        private void AboutForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
                Close();
        }
        private void AboutForm_Load(object sender, EventArgs e)
        {
            // Runs before the texts below are set, so those assignments are applied last.
            multipleLanguage.RestoreLanguage(Controls, Menu);

            // This text stays when RegistrationState is 0, even though the user labels are shown.
            lbAbout.Text = trialMode;
            // Null or "trial" counts as unregistered: the user and mail labels are hidden and the
            // developer labels blanked.
            if (Protection.RegData == null || Protection.RegData == "trial")
            {
                lbMail.Visible = false;
                lbUser.Visible = false;
                lbDeveloper.Text = "";
                lbDevMail.Text = "";
                return;
            }
            lbMail.Visible = true;
            lbUser.Visible = true;
            string key = Protection.RegData;
            // The first line goes to lbDeveloper and the second to lbDevMail. With a single line,
            // both keep their designer text.
            string[] ss = key.Split('\n');
            if (ss.Length > 1)
            {
                lbDeveloper.Text = ss[0];
                lbDevMail.Text = ss[1];
            }
            if (Protection.RegistrationState == 0)
                return;
            // cbt means enterprise and cbs means export. Any other value falls back to import.
            if (Protection.LicenseTypeText == CADConst.cbt)
            {
                lbAbout.Text = enterpriseLicense;
                return;
            }
            if (Protection.LicenseTypeText == CADConst.cbs)
            {
                lbAbout.Text = exportLicense;
                return;
            }
            lbAbout.Text = importLicense;
        }
        private void lnkSite_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			System.Diagnostics.Process.Start("http://www.vendor.example/");
		}

        private void lbClose_Click(object sender, EventArgs e)
		{
            Close();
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
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
			lbUser = new System.Windows.Forms.Label();
			lbMail = new System.Windows.Forms.Label();
			lnkSite = new System.Windows.Forms.LinkLabel();
			lbReg = new System.Windows.Forms.Label();
			lbAbout = new System.Windows.Forms.Label();
			label1 = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			lbClose = new System.Windows.Forms.Label();
            lbDeveloper = new System.Windows.Forms.Label();
            lbDevMail = new System.Windows.Forms.Label();
            SuspendLayout();
			// 
			// lbUser
			// 
            resources.ApplyResources(lbUser, "lbUser");
            lbUser.BackColor = System.Drawing.Color.Transparent;
            lbUser.ForeColor = System.Drawing.Color.Navy;
			lbUser.Name = "lbUser";
			// 
			// lbMail
			// 
            resources.ApplyResources(lbMail, "lbMail");
            lbMail.BackColor = System.Drawing.Color.Transparent;
            lbMail.ForeColor = System.Drawing.Color.Navy;
			lbMail.Name = "lbMail";
			// 
			// lnkSite
			// 
            lnkSite.BackColor = System.Drawing.Color.Transparent;
            lnkSite.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(lnkSite, "lnkSite");
            lnkSite.ForeColor = System.Drawing.Color.Blue;
			lnkSite.Name = "lnkSite";
			lnkSite.TabStop = true;
            lnkSite.UseCompatibleTextRendering = true;
            lnkSite.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(lnkSite_LinkClicked);
			// 
			// lbReg
			// 
            lbReg.BackColor = System.Drawing.Color.Transparent;
            lbReg.ForeColor = System.Drawing.Color.Navy;
			resources.ApplyResources(lbReg, "lbReg");
			lbReg.Name = "lbReg";
			// 
			// lbAbout
			// 
            lbAbout.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(lbAbout, "lbAbout");
            lbAbout.ForeColor = System.Drawing.Color.FromArgb(0, 0, 192);
			lbAbout.Name = "lbAbout";
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
            label1.BackColor = System.Drawing.Color.Transparent;
            label1.ForeColor = System.Drawing.Color.Navy;
			label1.Name = "label1";
			// 
			// label2
			// 
            label2.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";
			// 
			// lbClose
			// 
            lbClose.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(lbClose, "lbClose");
			lbClose.Name = "lbClose";
            lbClose.Click += new System.EventHandler(lbClose_Click);
            // 
            // lbDeveloper
            // 
            lbDeveloper.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(lbDeveloper, "lbDeveloper");
            lbDeveloper.Name = "lbDeveloper";
            // 
            // lbDevMail
            // 
            lbDevMail.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(lbDevMail, "lbDevMail");
            lbDevMail.Name = "lbDevMail";
            // 
            // AboutForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(lbDevMail);
            this.Controls.Add(lbDeveloper);
            this.Controls.Add(lbClose);
            this.Controls.Add(label2);
            this.Controls.Add(label1);
            this.Controls.Add(lbAbout);
            this.Controls.Add(lbReg);
            this.Controls.Add(lnkSite);
            this.Controls.Add(lbMail);
            this.Controls.Add(lbUser);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.ShowInTaskbar = false;
            Load += new System.EventHandler(AboutForm_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(AboutForm_KeyDown);
            ResumeLayout(false);
            PerformLayout();
			
		}
		#endregion
	}
}
