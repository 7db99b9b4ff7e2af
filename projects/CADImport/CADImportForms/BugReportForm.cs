using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

namespace CADImport.CADImportForms
{
	/// <summary>
	/// Error dialog for unhandled exceptions of the UI thread (the programs route
	/// Application.ThreadException to ShowErrorDialog). It shows the message and a report with
	/// the program, system and exception details, which the user can copy or save to a text file.
	/// Continue closes the dialog and the program goes on; Quit ends the program. Nothing is sent
	/// anywhere.
	/// </summary>
	public class BugReportForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label lbInfo;
		private System.Windows.Forms.TextBox tbMessage;
		private System.Windows.Forms.Label lbDetails;
		private System.Windows.Forms.TextBox tbDetails;
		private System.Windows.Forms.Button btnCopy;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Button btnContinue;
		private System.Windows.Forms.Button btnQuit;
		private System.Windows.Forms.SaveFileDialog dlgSave;

		private static readonly string caption = "Error";
		private static readonly string info = "An unexpected error has occurred. You can go on working (Continue) or close the program (Quit).";
		private static readonly string saveFilter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
		private static readonly string reportFileName = "BugReport.txt";
		private static readonly string separator = "----------------------------------------";

		private string report = "";

		public BugReportForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The text of the last report, as shown and as copied or saved.
		/// </summary>
		public string Report
		{
			get { return report; }
		}

		/// <summary>
		/// Shows the error modally. When the dialog is already open (an error raised while it is
		/// shown), the new report is added below the one on screen instead. Quit exits the
		/// application.
		/// </summary>
		public void ShowErrorDialog(Exception exception)
		{
			string text = BuildReport(exception);
			// ShowDialog on a form that is already shown throws. An error raised while the dialog
			// is open therefore only adds its report to the text on screen.
			if (Visible)
			{
				report = report + "\r\n" + separator + "\r\n" + text;
				tbDetails.Text = report;
				return;
			}
			report = text;
			tbMessage.Text = exception != null ? exception.Message : "";
			tbDetails.Text = report;
			// Puts the caret at the start so the report is not shown selected.
			tbDetails.SelectionStart = 0;
			tbDetails.SelectionLength = 0;
			// Only Quit returns Abort. Continue, Enter, Esc (both mapped to Continue) and the
			// window's close box all let the program go on.
			if (ShowDialog() == DialogResult.Abort)
				Application.Exit();
		}

		/// <summary>
		/// The report: time, program, system and the full exception text (type, message, stack
		/// trace and inner exceptions).
		/// </summary>
		public static string BuildReport(Exception exception)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Date (UTC): ").Append(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")).Append("\r\n");
			// These are read through SafeValue. If reading fails, the report shows "?" instead of
			// raising a new exception inside the error handler.
			sb.Append("Application: ").Append(SafeValue(delegate { return Application.ProductName + " " + Application.ProductVersion; })).Append("\r\n");
			sb.Append("Executable: ").Append(SafeValue(delegate { return Application.ExecutablePath; })).Append("\r\n");
			sb.Append("Library: ").Append(typeof(BugReportForm).Assembly.GetName().Name).Append(" ")
				.Append(typeof(BugReportForm).Assembly.GetName().Version).Append("\r\n");
			sb.Append("OS: ").Append(Environment.OSVersion).Append("\r\n");
			sb.Append("CLR: ").Append(Environment.Version).Append("\r\n");
			sb.Append(separator).Append("\r\n");
			// The TextBox breaks lines only at CRLF. Going through LF first turns mixed endings
			// into CRLF without doubling: "a\r\nb\nc" becomes "a\nb\nc", then "a\r\nb\r\nc".
			if (exception == null)
				sb.Append("(no exception information)");
			else
				sb.Append(exception.ToString().Replace("\r\n", "\n").Replace("\n", "\r\n"));
			sb.Append("\r\n");
			return sb.ToString();
		}

		private delegate string ValueGetter();

		private static string SafeValue(ValueGetter getter)
		{
			try
			{
				return getter();
			}
			catch (Exception)
			{
				return "?";
			}
		}

		private void btnCopy_Click(object sender, System.EventArgs e)
		{
			try
			{
				// True keeps the text on the clipboard after the program exits, so Copy followed
				// by Quit still works. The clipboard may be held by another process; that failure
				// is only reported.
				Clipboard.SetDataObject(report, true);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		private void btnSave_Click(object sender, System.EventArgs e)
		{
			// Offers the default name each time rather than the last path chosen.
			dlgSave.FileName = reportFileName;
			if (dlgSave.ShowDialog(this) != DialogResult.OK)
				return;
			try
			{
				File.WriteAllText(dlgSave.FileName, report, Encoding.UTF8);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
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
			this.lbInfo = new System.Windows.Forms.Label();
			this.tbMessage = new System.Windows.Forms.TextBox();
			this.lbDetails = new System.Windows.Forms.Label();
			this.tbDetails = new System.Windows.Forms.TextBox();
			this.btnCopy = new System.Windows.Forms.Button();
			this.btnSave = new System.Windows.Forms.Button();
			this.btnContinue = new System.Windows.Forms.Button();
			this.btnQuit = new System.Windows.Forms.Button();
			this.dlgSave = new System.Windows.Forms.SaveFileDialog();
			this.SuspendLayout();
			// 
			// lbInfo
			// 
			this.lbInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lbInfo.Location = new System.Drawing.Point(12, 9);
			this.lbInfo.Name = "lbInfo";
			this.lbInfo.Size = new System.Drawing.Size(496, 32);
			this.lbInfo.TabIndex = 0;
			this.lbInfo.Text = info;
			// 
			// tbMessage
			// 
			this.tbMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.tbMessage.Location = new System.Drawing.Point(12, 44);
			this.tbMessage.Multiline = true;
			this.tbMessage.Name = "tbMessage";
			this.tbMessage.ReadOnly = true;
			this.tbMessage.Size = new System.Drawing.Size(496, 40);
			this.tbMessage.TabIndex = 1;
			// 
			// lbDetails
			// 
			this.lbDetails.Location = new System.Drawing.Point(12, 92);
			this.lbDetails.Name = "lbDetails";
			this.lbDetails.Size = new System.Drawing.Size(200, 16);
			this.lbDetails.TabIndex = 2;
			this.lbDetails.Text = "Report:";
			// 
			// tbDetails
			// 
			this.tbDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbDetails.Font = new System.Drawing.Font("Courier New", 8.25F);
			this.tbDetails.Location = new System.Drawing.Point(12, 110);
			this.tbDetails.Multiline = true;
			this.tbDetails.Name = "tbDetails";
			this.tbDetails.ReadOnly = true;
			this.tbDetails.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.tbDetails.Size = new System.Drawing.Size(496, 200);
			this.tbDetails.TabIndex = 3;
			this.tbDetails.WordWrap = false;
			// 
			// btnCopy
			// 
			this.btnCopy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnCopy.Location = new System.Drawing.Point(12, 320);
			this.btnCopy.Name = "btnCopy";
			this.btnCopy.Size = new System.Drawing.Size(110, 23);
			this.btnCopy.TabIndex = 4;
			this.btnCopy.Text = "Copy to clipboard";
			this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
			// 
			// btnSave
			// 
			this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnSave.Location = new System.Drawing.Point(128, 320);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(90, 23);
			this.btnSave.TabIndex = 5;
			this.btnSave.Text = "Save...";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// btnContinue
			// 
			this.btnContinue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnContinue.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnContinue.Location = new System.Drawing.Point(352, 320);
			this.btnContinue.Name = "btnContinue";
			this.btnContinue.Size = new System.Drawing.Size(75, 23);
			this.btnContinue.TabIndex = 6;
			this.btnContinue.Text = "Continue";
			// 
			// btnQuit
			// 
			this.btnQuit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnQuit.DialogResult = System.Windows.Forms.DialogResult.Abort;
			this.btnQuit.Location = new System.Drawing.Point(433, 320);
			this.btnQuit.Name = "btnQuit";
			this.btnQuit.Size = new System.Drawing.Size(75, 23);
			this.btnQuit.TabIndex = 7;
			this.btnQuit.Text = "Quit";
			// 
			// dlgSave
			// 
			this.dlgSave.DefaultExt = "txt";
			this.dlgSave.Filter = saveFilter;
			// 
			// BugReportForm
			// 
			this.AcceptButton = this.btnContinue;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnContinue;
			this.ClientSize = new System.Drawing.Size(520, 355);
			this.Controls.Add(this.btnQuit);
			this.Controls.Add(this.btnContinue);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.btnCopy);
			this.Controls.Add(this.tbDetails);
			this.Controls.Add(this.lbDetails);
			this.Controls.Add(this.tbMessage);
			this.Controls.Add(this.lbInfo);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(400, 300);
			this.Name = "BugReportForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = caption;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
