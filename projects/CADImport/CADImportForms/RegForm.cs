/*
 * Registration dialog: it shows stored name, mail and key, passes edited values to
 * Protection.Register, and can remove stored registration data. On Load the fields come from
 * PrefillValues for floating licenses, or else from Protection.GetDataFromRegistry. The captions
 * are then localized through LngMod. PrefillValues must be assigned after construction and before
 * the form loads.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

namespace CADImport.CADImportForms
{
	public class RegForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button brRemove;
		private System.Windows.Forms.Button btOk;
		private System.Windows.Forms.Button btReg;
		private System.Windows.Forms.Label lbKey;
		private System.Windows.Forms.TextBox tbKey;
		private System.Windows.Forms.TextBox tbMail;
		private System.Windows.Forms.TextBox tbName;
		private System.Windows.Forms.Label lbMail;
		private System.Windows.Forms.Label lbUser;
		

		/// <summary>
		/// Created in the constructor after InitializeComponent; both language properties
		/// dereference it.
		/// </summary>
		FaceModule.MultipleLanguage LngMod = null;

		/// <summary>
		/// Name at index 0 and mail at index 1; FillFields ignores arrays with fewer than two
		/// entries.
		/// </summary>
		internal string[] PrefillValues = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		public string MultipleLanguagesPath
		{
			get
			{
				return LngMod.Path;
			}
			set
			{
				LngMod.Path=value;
			}
		}

		public string LngFileName
		{
			get
			{
				return LngMod.Language;
			}
			set
			{
				LngMod.LoadLNG(value);
			}
		}

		public RegForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			LngMod = new FaceModule.MultipleLanguage(GetType());

			FillFields(PrefillValues);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RegForm));
			this.brRemove = new System.Windows.Forms.Button();
			this.btOk = new System.Windows.Forms.Button();
			this.btReg = new System.Windows.Forms.Button();
			this.lbKey = new System.Windows.Forms.Label();
			this.tbKey = new System.Windows.Forms.TextBox();
			this.tbMail = new System.Windows.Forms.TextBox();
			this.tbName = new System.Windows.Forms.TextBox();
			this.lbMail = new System.Windows.Forms.Label();
			this.lbUser = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// brRemove
			// 
			resources.ApplyResources(this.brRemove, "brRemove");
			this.brRemove.Name = "brRemove";
			this.brRemove.Click += new System.EventHandler(this.brRemove_Click);
			// 
			// btOk
			// 
			resources.ApplyResources(this.btOk, "btOk");
			this.btOk.Name = "btOk";
			this.btOk.Click += new System.EventHandler(this.btOk_Click);
			// 
			// btReg
			// 
			resources.ApplyResources(this.btReg, "btReg");
			this.btReg.Name = "btReg";
			this.btReg.Click += new System.EventHandler(this.btReg_Click);
			// 
			// lbKey
			// 
			resources.ApplyResources(this.lbKey, "lbKey");
			this.lbKey.Name = "lbKey";
			// 
			// tbKey
			// 
			resources.ApplyResources(this.tbKey, "tbKey");
			this.tbKey.Name = "tbKey";
			// 
			// tbMail
			// 
			resources.ApplyResources(this.tbMail, "tbMail");
			this.tbMail.Name = "tbMail";
			// 
			// tbName
			// 
			resources.ApplyResources(this.tbName, "tbName");
			this.tbName.Name = "tbName";
			// 
			// lbMail
			// 
			resources.ApplyResources(this.lbMail, "lbMail");
			this.lbMail.Name = "lbMail";
			// 
			// lbUser
			// 
			resources.ApplyResources(this.lbUser, "lbUser");
			this.lbUser.Name = "lbUser";
			// 
			// RegForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.brRemove);
			this.Controls.Add(this.btOk);
			this.Controls.Add(this.btReg);
			this.Controls.Add(this.lbKey);
			this.Controls.Add(this.tbKey);
			this.Controls.Add(this.tbMail);
			this.Controls.Add(this.tbName);
			this.Controls.Add(this.lbMail);
			this.Controls.Add(this.lbUser);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RegForm";
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.RegForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void btReg_Click(object sender, System.EventArgs e)
		{
			// Name goes first, then mail; the stored list read in RegForm_Load has the key before
			// these two.
			ArrayList regData = new ArrayList();
			regData.Add(tbName.Text.Trim());
			regData.Add(tbMail.Text.Trim());
			// Spaces and line breaks are removed, so a key pasted as "AB CD" on one line and "EF"
			// on the next becomes ABCDEF.
			String key = tbKey.Text.Trim().Replace(" ", "").Replace(""+"\r", "").Replace(""+"\n", "");
			try
			{
				if( Protection.Register(key,regData,true) )
				{
					MessageBox.Show("Registration successful!"+"\r"+"\n"+ Protection.RegData,"CAD .NET registration");
				}
				else
				{
					// A rejected key clears stored data and sets the trial marker without a
					// message; only an exception reaches the warning below.
					Protection.RemoveDataFromRegistry();
					Protection.RegData="trial";
				}
			}
			catch
			{
				MessageBox.Show("Error in the registration key!","CAD .NET",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}

		private void btOk_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void brRemove_Click(object sender, System.EventArgs e)
		{
			Protection.RemoveRegInfo();
			// The captions are reset and localized again, with the English title passed to
			// SetLanguage.
			LngMod.RestoreLanguage(this.Controls, null);
			Text = "CAD .NET Registration Dialog";
			Text = LngMod.SetLanguage(this.Controls, null,this.Text);
		}

		private void RegForm_Load(object sender, System.EventArgs e)
		{
			// Floating licenses skip stored data and clear the key box, returning before the title
			// is localized.
			if(Protection.LicenseType == LicenseType.Floating)
			{
				FillFields( PrefillValues );
				tbKey.Text="";
				return;
			}
			
			ArrayList regData = Protection.GetDataFromRegistry();
			
			if(regData==null)
			{
				LngMod.RestoreLanguage(this.Controls, null);
			}
			else
			{
				LngMod.RestoreLanguage(this.Controls, null);
				// Index 0 holds the key, 1 the name, 2 the mail.
				tbKey.Text = Convert.ToString(regData[0]);
				tbName.Text = Convert.ToString(regData[1]);
				tbMail.Text = Convert.ToString(regData[2]);
			}
			Text = "CAD .NET Registration Dialog";
			Text = LngMod.SetLanguage(this.Controls, null,this.Text);

		}

		internal void FillFields( string[] RegData )
		{
			if( RegData != null && RegData.Length > 1 )
			{
				tbName.Text = RegData[0];
				tbMail.Text = RegData[1];
			}
		}

	}
}
