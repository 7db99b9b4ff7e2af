/*
 * Shows a registration dialog where the user enters a name, an e-mail and a key, and passes them
 * to Protection.Register; it reports success, or on a failed check clears the stored data and sets
 * RegData to "trial". On load, a floating license fills name and e-mail from defaultValues and
 * leaves the key empty. Any other license fills all three boxes from the registry data, when there
 * is any, and re-applies localized captions through locale. The Remove button clears the stored
 * registration and localizes the captions again.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace CADImport.CADImportForms
{
	/// <summary>
	/// Диалог регистрации
	/// </summary>
	public class RegForm : System.Windows.Forms.Form
	{
        private CADImport.FaceModule.MultipleLanguage locale;
		/// <summary>
		/// Name at index 0 and e-mail at index 1, as FillFields reads them; used on load when the
		/// license is floating.
		/// </summary>
		internal string[] defaultValues;
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button brRemove;
		private System.Windows.Forms.Button btOk;
		private System.Windows.Forms.Button btReg;
		private System.Windows.Forms.Label lbKey;
		private System.Windows.Forms.TextBox tbKey;
		private System.Windows.Forms.TextBox tbMail;
		private System.Windows.Forms.TextBox tbName;
		private System.Windows.Forms.Label lbMail;
		private System.Windows.Forms.Label lbUser;
		#region Свойства
		/// <summary>
		/// Путь к каталогу с файлами LNG для определения текущего языка
		/// </summary>
		public string MultipleLanguagesPath
		{
			get{ return locale.Path;}
			set{locale.Path = value;}
		}

		/// <summary>
		/// Текущий lng-файл (например, de)
		/// </summary>
		public string LngFileName
		{
			get {return locale.Language;}
			// Setting loads the named LNG file through locale; the getter reads locale.Language.
			set {locale.LoadLNG(value);}
		}
		#endregion

		public RegForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			locale = new CADImport.FaceModule.MultipleLanguage(this.GetType());
			FillFields(defaultValues);
		}
		/// <summary>
		/// Обработчик события для кнопки "Регистрация"
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btReg_Click(object sender, EventArgs e)
		{
			ArrayList regString=new ArrayList();
			regString.Add(tbName.Text.Trim());
			regString.Add(tbMail.Text.Trim());
			// Strips spaces, CR and LF so a key pasted across lines still matches, e.g. "AB
			// CD\r\nEF" becomes "ABCDEF".
			string sRegKey=tbKey.Text.Trim().Replace(" ","").Replace(""+'\r',"").Replace(""+'\n',"");
			try
			{
				// The list passed holds name then e-mail; a thrown exception lands in the catch
				// below and leaves the stored data untouched.
				if (Protection.Register(sRegKey,regString,true))
				{
					MessageBox.Show("Registration successful!"+'\r'+'\n'+Protection.RegData, "CADImport .Net registration");
				}
				else
				{
					// A rejected key wipes the stored registration and drops the status back to
					// "trial".
					Protection.RemoveDataFromRegistry();
					Protection.RegData="trial";
				}
			}
			catch
			{
				MessageBox.Show("Error in the registration key!" , "CADImport Net", MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Обработчик события "OK", закрытие формы
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btOk_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Обработчик события "Удалить" - удаление данных реестра
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void brRemove_Click(object sender, EventArgs e)
		{
			Protection.RemoveRegInfo();
			locale.RestoreLanguage(this.Controls,null);
			// The English title is restored before SetLanguage, which returns the caption
			// translated for the current language.
			this.Text = "CADImport .NET Registration Dialog";
			this.Text = locale.SetLanguage(this.Controls,null,this.Text);
		}

		/// <summary>
		///  Обработчик события формы при загрузке - загрузка данных из реестра
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void frReg_Load(object sender, EventArgs e)
		{
			// Floating licenses skip the registry and show only the default name and e-mail.
			if(Protection.LicenseType == LicenseType.Floating)
			{
				FillFields(defaultValues);
				tbKey.Text = "";
			}
			else
			{
				ArrayList data=Protection.GetDataFromRegistry();
				if (data==null)
				{
					locale.RestoreLanguage(this.Controls,null);
				}else
				{
					locale.RestoreLanguage(this.Controls,null);
					// Registry data is ordered key, name, e-mail, unlike the name, e-mail list
					// sent to Register.
					tbKey.Text=Convert.ToString(data[0]);
					tbName.Text=Convert.ToString(data[1]);
					tbMail.Text=Convert.ToString(data[2]);
				}
				this.Text = "CADImport .NET Registration Dialog";
				this.Text = locale.SetLanguage(this.Controls,null,this.Text);
			}
		}
		/// <summary>
		/// Устанавливает регистрационную информацию
		/// </summary>
		/// <param name="a"></param>
		internal void FillFields(string[] a)
		{
			// Null input or an array shorter than two leaves the boxes as they are.
			if(a != null)
			if(a.Length > 1)
			{
				tbName.Text = a[0];
				tbMail.Text = a[1];
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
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
			this.Load += new System.EventHandler(this.frReg_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
