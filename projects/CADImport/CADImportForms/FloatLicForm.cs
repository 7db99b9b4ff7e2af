/*
 * Lets the user switch a floating license on or off and enter the host, port and application it
 * should use. The checkbox, the FloatingLicEnable setter and the Load handler all go through
 * EnableFloating or DisableFloating. Both of those write the global Protection license type and
 * enable or disable the settings group. On OK with floating on, FloatingLicRegister builds a fresh
 * FloatingLicense and registers it with the entered values. Each syncTimer tick then sends a
 * timestamp and the server application name while the license is connected. The suspended flag
 * keeps ticks from syncing while the license object is being replaced.
 */
namespace CADImport.CADImportForms
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Drawing;
	using System.IO;

	using System.Text;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.ComponentModel;
	using CADImport;
	using CADImport.Extensions.WinApiModule;
	using CADImport.FaceModule;
	using BSplines;
	using Flags;

	public class FloatLicForm : Form
	{
		private Button btCancel;
		private Button btOk;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components;
		private GroupBox grFloating;
		private ComboBox cbApp;
		private NumericUpDown numPort;
		private Button btSelHost;
		private TextBox txtHost;
		private Label label3;
		private Label label2;
		private Label label1;

		#region Dispose

		protected override void Dispose( bool disposing )
		{
			if ( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FloatLicForm));
			this.btCancel = new System.Windows.Forms.Button();
			this.btOk = new System.Windows.Forms.Button();
			this.grFloating = new System.Windows.Forms.GroupBox();
			this.cbApp = new System.Windows.Forms.ComboBox();
			this.numPort = new System.Windows.Forms.NumericUpDown();
			this.btSelHost = new System.Windows.Forms.Button();
			this.txtHost = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.chFloating = new System.Windows.Forms.CheckBox();
			this.syncTimer = new System.Windows.Forms.Timer(this.components);
			this.grFloating.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numPort)).BeginInit();
			this.SuspendLayout();
			// 
			// btCancel
			// 
			resources.ApplyResources(this.btCancel, "btCancel");
			this.btCancel.Name = "btCancel";
			this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
			// 
			// btOk
			// 
			resources.ApplyResources(this.btOk, "btOk");
			this.btOk.Name = "btOk";
			this.btOk.Click += new System.EventHandler(this.btOk_Click);
			// 
			// grFloating
			// 
			this.grFloating.Controls.Add(this.cbApp);
			this.grFloating.Controls.Add(this.numPort);
			this.grFloating.Controls.Add(this.btSelHost);
			this.grFloating.Controls.Add(this.txtHost);
			this.grFloating.Controls.Add(this.label3);
			this.grFloating.Controls.Add(this.label2);
			this.grFloating.Controls.Add(this.label1);
			resources.ApplyResources(this.grFloating, "grFloating");
			this.grFloating.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.grFloating.Name = "grFloating";
			this.grFloating.TabStop = false;
			// 
			// cbApp
			// 
			this.cbApp.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cbApp, "cbApp");
			this.cbApp.Items.AddRange(new object[] {
            resources.GetString("cbApp.Items")});
			this.cbApp.Name = "cbApp";
			this.cbApp.Tag = "-1";
			// 
			// numPort
			// 
			resources.ApplyResources(this.numPort, "numPort");
			this.numPort.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			this.numPort.Name = "numPort";
			this.numPort.Tag = "-1";
			this.numPort.Value = new decimal(new int[] {
            5000,
            0,
            0,
            0});
			// 
			// btSelHost
			// 
			resources.ApplyResources(this.btSelHost, "btSelHost");
			this.btSelHost.Name = "btSelHost";
			this.btSelHost.Click += new System.EventHandler(this.btSelHost_Click);
			// 
			// txtHost
			// 
			resources.ApplyResources(this.txtHost, "txtHost");
			this.txtHost.Name = "txtHost";
			this.txtHost.Tag = "-1";
			// 
			// label3
			// 
			this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// label2
			// 
			this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label1
			// 
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// chFloating
			// 
			resources.ApplyResources(this.chFloating, "chFloating");
			this.chFloating.Name = "chFloating";
			this.chFloating.CheckedChanged += new System.EventHandler(this.chFloating_CheckedChanged);
			// 
			// syncTimer
			// 
			this.syncTimer.Tick += new System.EventHandler(this.syncTimer_Tick);
			// 
			// FloatLicForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOk);
			this.Controls.Add(this.grFloating);
			this.Controls.Add(this.chFloating);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FloatLicForm";
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.FloatLicForm_Load);
			this.grFloating.ResumeLayout(false);
			this.grFloating.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numPort)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region основное

		private CADImport.Extensions.WinApiModule.BrowseFolderDialogExt l_folderDialog;
		private FloatingLicense m_licReg;
		private CADImport.FaceModule.MultipleLanguage m_lgn;
		/// <summary>
		/// Tracks the floating state; the checkbox handler flips it instead of reading Checked, so
		/// it must agree with the checkbox beforehand.
		/// </summary>
		private bool m_enable;
		private CheckBox chFloating;
		private Timer syncTimer;

		public string MultipleLanguagesPath
		{
			get
			{
				return this.m_lgn.Path;
			}
			set
			{
				this.m_lgn.Path = value;
			}
		}

		/// <summary>
		/// The getter returns m_lgn.Language while the setter loads a file through LoadLNG, so the
		/// value read back need not equal the value assigned.
		/// </summary>
		public string LngFileName
		{
			get
			{
				return this.m_lgn.Language;
			}
			set 
			{
                this.m_lgn.LoadLNG(value);
			}
		}
		public event System.EventHandler Change;

		/// <summary>
		/// Change is also raised by FloatingLicense.Changed, which CreateTimer forwards here.
		/// </summary>
		public void OnChange( object sender , EventArgs e )
		{
			if ( Change != null )
			{
				Change ( sender , e );
			}
		}

		public bool FloatingLicEnable
		{
			get
			{ 
				return m_enable; 
			}
			set 
			{
				m_enable = value;            
				if ( value )
				{
					EnableFloating();
				}
				else
				{
					DisableFloating();
				}
			}
		}
		public string Host
		{
			get
			{ 
				return txtHost.Text;
			}
			set 
			{
				txtHost.Text = value;
			}
		}
		/// <summary>
		/// numPort allows 0 to 10000; assigning a value outside that range makes NumericUpDown
		/// throw ArgumentOutOfRangeException.
		/// </summary>
		public int Port
		{
			get
			{				
				return (int)numPort.Value;
			}
			set 
			{
				numPort.Value = value;
			}
		}
		public string App
		{
			get
			{				
				// With nothing selected, the first item is reported.
				int i = cbApp.SelectedIndex;
				if ( i == -1 ) 
				{
					i = 0;
				}
				return cbApp.Items[ i ].ToString();
			}
			set 
			{
				// Only LicenseKeys.m_cadReg selects index 0; every other value selects index 1.
				if ( value == LicenseKeys.m_cadReg ) 
				{					
					cbApp.SelectedIndex = 0;
				}
				else
				{				
					cbApp.SelectedIndex = 1;
				}
			}
		}
		public FloatLicForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			InitializeUser();
		}

		private void InitializeUser()
		{
			this.l_folderDialog = new CADImport.Extensions.WinApiModule.BrowseFolderDialogExt(this);
			
			this.m_lgn = new CADImport.FaceModule.MultipleLanguage( this.GetType() );
			m_lgn.Path = CADConst.lngPathDefault;
		}

		

		#endregion

		private void chFloating_CheckedChanged(object a, System.EventArgs b)
		{
			m_enable = !m_enable;
			if ( m_enable ) 
			{
				EnableFloating();
			}
			else
			{
				DisableFloating();
			}
			OnChange( a , b );
		}

		private void btSelHost_Click(object a, System.EventArgs b)
		{
			this.l_folderDialog.ShowDialog( SpecialFolder.Network , this );
			string s = this.l_folderDialog.SelectFolder;			
			// A cancelled dialog yields null or empty, which leaves the typed host unchanged.
			if ( s != string.Empty && s != null ) 
			{
				txtHost.Text = s;
			}
		}
		
		private void FloatLicForm_Load(object a, System.EventArgs b)
		{
			this.m_lgn.RestoreLanguage( this.Controls , Menu );
			this.Text = "Floating License";
			this.Text = this.m_lgn.SetLanguage( this.Controls , (ToolTip)null , this.Text );

			// Brings the checkbox and group in line with the license type already stored in
			// Protection.
			if ( Protection.LicenseType == LicenseType.Floating )
				this.EnableFloating();
			else 
				this.DisableFloating();
			if ( this.cbApp.SelectedIndex == -1 )
				this.cbApp.SelectedIndex = 0;

		}
		
		private void btOk_Click(object a, System.EventArgs b)
		{
			// Registers only when floating is on; the dialog closes either way.
			if ( m_enable ) 
			{				
				FloatingLicRegister();
			}
			Close();
		}
		public void EnableFloating()
		{
			Protection.LicenseTypeValue = (int)LicenseType.Floating;
			this.chFloating.Checked = true;			
            this.grFloating.Enabled = true;
		}
		
		public void DisableFloating()
		{
			// Clears the floating state first, then falls back to Simple and registers again
			// through Protection.Register.
			FloatingLicense.FloatingLicClear();
			this.chFloating.Checked = false;
			this.grFloating.Enabled = false;
			this.m_licReg = null;
			Protection.LicenseTypeValue = (int)LicenseType.Simple;
			Protection.Register( this );
		}

		private void btCancel_Click(object a, System.EventArgs b)
		{
			Close();
		}

		public void FloatingLicRegister()
		{
			// A second OK replaces the previous license object: the old one is closed and
			// unhooked, and a new one is created. suspended stays true meanwhile, so ticks skip
			// the sync.
			if ( this.m_licReg == null )
			{
				CreateTimer();				
			}
			else 
			{
				suspended = true;
				this.RemoveTimer();
				this.m_licReg = null;
				CreateTimer();	
			}
			m_licReg.FloatingLicRegister( this.Host , this.App , this.Port , new ErrorReportHandler( this.RegistrationTest ) );
			suspended = false;
		}
		
		private void RemoveTimer()
		{
			this.m_licReg.FloatingLicClose();
			// Undoes the forwarding added by CreateTimer.
			this.m_licReg.Changed -= this.Change;
			this.m_licReg = null;
		}
		
		private void CreateTimer()
		{
			this.m_licReg = new FloatingLicense( this );			
			// Adding this.Change combines the handlers subscribed at this moment, so handlers
			// added to Change later are not forwarded.
			this.m_licReg.Changed += this.Change;
		}

		private void RegistrationTest(string folderApp ,int statusReg)
		{
			// Success needs both a zero status and an empty folderApp; anything else shows an
			// error box.
			if ( (statusReg == 0) && folderApp == string.Empty )
			{
				//регистрация прошла успоешно
			}
			else
			{
				MessageBox.Show( "Error registration!" );
			}

		}

		private void syncTimer_Tick(object a, System.EventArgs b)
		{
			if ( m_licReg != null )
			{
				// When the license object reports flot, the form is only switched back to floating
				// and no sync is sent.
				if ( m_licReg.flot ) 
				{
					EnableFloating();
				}
				else
				{
					if ( m_licReg != null && !suspended)
					{
						SortedList sl = new SortedList();						
						// A non-zero fltUpdate keeps the timer running even while not connected,
						// so syncing resumes once Conected turns true.
						if ( this.m_licReg.fltUpdate != 0 )
						{
							if ( this.m_licReg.Conected )
							{								
								if ( !sl.ContainsKey( LicenseKeys.m_fltDtmTicks ) ) 
								{
									sl.Add( LicenseKeys.m_fltDtmTicks , GetStringTicks( DateTime.Now ) );
								}
								else
								{
									sl[LicenseKeys.m_fltDtmTicks] = GetStringTicks( DateTime.Now );				
								}
								if ( !sl.ContainsKey( LicenseKeys.m_fltApps ) ) 
								{
									sl.Add( LicenseKeys.m_fltApps , "apps=" + this.m_licReg.sServAppName );
								}
								else
								{
									sl[LicenseKeys.m_fltApps] = "apps=" + this.m_licReg.sServAppName;				
								}				
								this.m_licReg.FloatingLicRegisterBuffer( sl );
							}
							this.syncTimer.Enabled = true;
						}
					}				
				}			
			}
		}
		private static string GetStringTicks(DateTime dtm)
		{
			string res;
			// The fields are not zero-padded, and milliseconds follow a colon, so minute 5 and
			// millisecond 42 end as ":5:...:42".
			res = "datetime=" + dtm.Month.ToString() + "/" + dtm.Day.ToString() + "/" + dtm.Year.ToString() + " " + dtm.Hour.ToString() + ":" + dtm.Minute.ToString() + ":" + dtm.Second.ToString() + ":" + dtm.Millisecond.ToString();
			return res;
		}

		private bool suspended;

		internal bool Suspended
		{
			get 
			{
				// Reflects only the timer state, not the suspended field set by SuspendChecks.
				return ! this.syncTimer.Enabled;
			}
		}

		internal void SuspendChecks()
		{
			this.suspended = true;
		}
		
		internal void ResumeChecks()
		{
			// Needs m_licReg, so it must be called after FloatingLicRegister; an interval below 1
			// makes the Timer setter throw.
			this.syncTimer.Interval = m_licReg.fltUpdate;
			// Nothing else starts the timer, so the sync ticks begin here.
			this.syncTimer.Enabled = true;
			this.suspended = false;
		}

		

	}
}
