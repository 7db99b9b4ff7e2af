using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CADImport.CADImportControls;
using CADImport.CADImportForms;
using Xunit;

namespace CADImport.Tests
{
    // The registration, floating-licence, about and trial dialogs driven through their own
    // handlers under Xvfb. No key passes here (the key material in the code is a placeholder), so
    // every path ends unregistered. Message boxes and other modal dialogs are closed by a timer
    // that records them ("caption: text").
    public class LicenceTests
    {
        // Runs action with a WinForms timer that closes every modal window it finds open but keep,
        // returning what each was.
        static List<string> Dialogs(Action action, params Form[] keep)
        {
            List<string> shown = new List<string>();
            using (System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer())
            {
                closer.Interval = 100;
                closer.Tick += delegate
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        if (!f.Visible || !f.Modal || keep.Contains(f))
                            continue;
                        FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        shown.Add(f.Text + ": " + (text != null ? (string)text.GetValue(f) : f.GetType().Name));
                        f.Close();
                    }
                };
                closer.Start();
                action();
            }
            return shown;
        }

        // The texts of the dialogs that Dialogs recorded, without their captions.
        static string[] Texts(List<string> shown)
        {
            return shown.Select(s => s.Substring(s.IndexOf(": ") + 2)).ToArray();
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        static void Unregistered()
        {
            Protection.LicenseType = LicenseType.Register;
            Protection.RemoveRegInfo();
            Protection.RegData = "";
            Assert.True(DemoForm.IsTrial);
        }

        [Fact]
        public void RegistrationDialogRefusesAMadeUpKeyWithOrWithoutAName()
        {
            Unregistered();
            using (CADViewerControl viewer = new CADViewerControl())
            {
                // The dialog the control offers its host.
                RegForm form = viewer.RegistrationForm;
                form.Show();
                Find<TextBox>(form, "tbMail").Text = "someone@example.com";
                Find<TextBox>(form, "tbKey").Text = "0123456789ABCDEF 0123456789ABCDEF";
                Button register = Find<Button>(form, "btReg");

                // The code has no name check of its own: an empty name fails the key check.
                Assert.Equal(new[] { "Error in the registration key!" }, Texts(Dialogs(register.PerformClick, form)));

                Find<TextBox>(form, "tbName").Text = "Someone";
                Assert.Equal(new[] { "Error in the registration key!" }, Texts(Dialogs(register.PerformClick, form)));
                Assert.True(DemoForm.IsTrial);
                Assert.Equal("trial", Protection.RegData);
                Assert.Null(Protection.GetDataFromRegistry());
                Find<Button>(form, "btOk").PerformClick();
            }
        }

        [Fact]
        public void StoredKeyIsRefusedAtStart()
        {
            Unregistered();
            Protection.AddDataToRegistry("0123456789ABCDEF", new System.Collections.ArrayList { "Someone", "someone@example.com" });
            try
            {
                // The viewer control's Load reads the stored key and puts it through the key check.
                using (Form host = new Form())
                {
                    host.Controls.Add(new CADViewerControl { Dock = DockStyle.Fill });
                    Assert.Equal(new[] { "Error in the registration key!" }, Texts(Dialogs(host.Show, host)));
                    Assert.True(DemoForm.IsTrial);
                }
            }
            finally
            {
                Protection.RemoveDataFromRegistry();
            }
        }

        [Fact]
        public void FloatingLicenceDialogIsRefusedByTheStandInServerAndReleasedOnClose()
        {
            Unregistered();
            int port = FreePort();
            List<string> heard = new List<string>();
            ManualResetEvent listening = new ManualResetEvent(false);
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FloatingLicenseServer.exe") + "\" " + port + " 60");
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process server = Process.Start(psi))
            {
                server.OutputDataReceived += (s, e) =>
                {
                    if (e.Data == null) return;
                    lock (heard) heard.Add(e.Data);
                    if (e.Data.StartsWith("listening")) listening.Set();
                };
                server.BeginOutputReadLine();
                try
                {
                    Assert.True(listening.WaitOne(20000), "the stand-in server did not start");
                    using (FloatLicForm form = new FloatLicForm())
                    {
                        // As the user does it: tick "floating licence", type the host and port, OK.
                        form.Shown += delegate
                        {
                            Find<CheckBox>(form, "chFloating").Checked = true;
                            form.Host = "127.0.0.1";
                            form.Port = port;
                            Find<Button>(form, "btOk").PerformClick();
                        };
                        Assert.Equal(new[] { ": Error registration!" }, Dialogs(() => form.ShowDialog(), form));
                        Assert.True(DemoForm.IsTrial);
                        Assert.Equal(LicenseType.Floating, Protection.LicenseType);

                        // The viewer's closing with a floating licence, then the protection's close.
                        form.DisableFloating();
                        Protection.CloseApplication();
                        Assert.Equal(LicenseType.Simple, Protection.LicenseType);
                        Assert.True(DemoForm.IsTrial);
                    }
                    for (int i = 0; i < 100 && !heard.Contains("CLOSE"); i++)
                        Thread.Sleep(50);
                    lock (heard)
                    {
                        Assert.Equal(new[] { "REGISTER app=CADImport machine=" + Environment.MachineName + " user=" + Environment.UserName, "CLOSE" },
                            heard.Skip(1).Take(2));
                    }
                }
                finally
                {
                    if (!server.HasExited)
                        server.Kill();
                }
            }
        }

        // A loopback port the dialog takes (its port box goes up to 10000) and nobody listens on.
        static int FreePort()
        {
            Random random = new Random();
            for (int i = 0; i < 50; i++)
            {
                int port = random.Next(6000, 10000);
                TcpListener probe = new TcpListener(IPAddress.Loopback, port);
                try
                {
                    probe.Start();
                    probe.Stop();
                    return port;
                }
                catch (SocketException)
                {
                }
            }
            throw new InvalidOperationException("no free loopback port");
        }

        [Fact]
        public void AboutBoxAndTrialNoticeShowTheTrialMode()
        {
            Unregistered();
            using (AboutForm about = new AboutForm())
            {
                about.Show();
                Assert.Equal("Trial mode", Find<Label>(about, "lbAbout").Text);
                Assert.False(Find<Label>(about, "lbUser").Visible);
                Assert.False(Find<Label>(about, "lbMail").Visible);
            }

            // The viewer shows it modally when its main form is first shown.
            using (DemoForm notice = new DemoForm())
                Assert.Equal(new[] { "CADImport - trial version: DemoForm" }, Dialogs(() => notice.ShowDialog()));
        }
    }
}
