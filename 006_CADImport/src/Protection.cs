using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Text;
using System.Security.Cryptography;

using CADImport;

namespace CADImport
{
    public abstract class Protection
    {
        private static readonly string RegistryPath, KeySeed, KeyData;

        internal static int czc = 0, czd = 0;
        private static h.ak mailSlot = new h.ak("CADImportMailSlot");
        private static Timer copyCheckTimer = new Timer();
        private static string broadcastMessage, responseMessage;
        internal static int czi = 0;
        private static string registrationText = "";
        internal static string czk = "";
        private static aa.co cipher = new aa.co();
        internal static int czm = (int)LicenseType.mdSingleUser;
        private static bool copyExceededHandled = false;
        internal static DateTime czo = new DateTime(0);
        private static System.Windows.Forms.IWin32Window ownerWindow = null;

        public static CADImportForms.FloatLicForm FloatLicForm;
        public static CADImportForms.RegForm regForm;

        /// <summary>
        /// Every pos + 2 in Register relies on this being exactly two characters.
        /// </summary>
        internal static readonly string czq = "" + '\r' + '\n';

        internal static bool czr = false;

        static Protection()
        {
            RegistryPath = "Software\\EvleNia\\CADImportNet10";
            KeySeed = "F7FF";
            KeyData = "<LICENSE_KEY_HEX>";
        }

        public static LicenseType LicenseType
        {
            get { return (LicenseType)Protection.czm; }
            set { Protection.czm = (int)value; }
        }

        internal static bool Registered
        {
            get { return (Protection.czc > 0); }
        }

        /// <summary>
        /// Any failure clears czc, so Registered is false afterwards.
        /// </summary>
        private static bool KeyError()
        {
            Protection.czc = 0;
            MessageBox.Show("Error in the registration key!", "CAD .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        private static bool LicenseError(string message)
        {
            Protection.czc = 0;
            MessageBox.Show(message, "CAD .NET", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        internal static string czs(string text, string key, string seed)
        {
            uint[] keyData = Protection.cipher.bqb(key);
            uint[] seedData = Protection.cipher.bqb(seed);

            return Protection.cipher.bqc(text, keyData, seedData, true);
        }

        public static bool Register(string name, string mail, string key, bool addToReg)
        {
            ArrayList regData = new ArrayList();
            regData.Add((object)name);
            regData.Add((object)mail);
            return Register(key, regData, addToReg);
        }

        public static bool Register(string val, ArrayList regData, bool addToReg)
        {
            // In floating mode, saving to the registry stores the data without checking the key
            // and returns false.
            if (Protection.czm == (int)LicenseType.mdFloatLicPrint)
            {
                if (addToReg)
                {
                    Protection.AddDataToRegistry(val, regData);
                    return false;
                }
            }

            if (regData == null) return KeyError();
            if (regData.Count < 2) return KeyError();

            uint[] key = new uint[64], seed = new uint[64];

            key = Protection.cipher.bqb(Protection.KeyData);
            seed = Protection.cipher.bqb(Protection.KeySeed);

            string decoded;
            try
            {
                decoded = Protection.cipher.bqb(val, key, seed, true);
            }
            catch
            {
                return Protection.KeyError();
            }

            string field = Convert.ToString(regData[0]) + Protection.czq +
                            Convert.ToString(regData[1]) + Protection.czq;


            string userLines, rest = decoded;
            int pos = rest.IndexOf(Protection.czq);
            if (pos == -1) return Protection.KeyError();

            // The pos + 2 skips the two-character czq, so nameLine and mailLine keep their CRLF
            // and can be compared with field as they stand.
            string nameLine = rest.Substring(0, pos + 2);
            rest = rest.Remove(0, pos + 2);

            pos = rest.IndexOf(Protection.czq);
            if (pos == -1) return Protection.KeyError();

            string mailLine = rest.Substring(0, pos + 2);

            userLines = nameLine + mailLine;

            // Name and e-mail match without regard to case.
            if (field.ToLower() != userLines.ToLower()) return Protection.KeyError();

            ArrayList options = new ArrayList();
            // On the first pass pos still points at the end of the mail line. A trailing fragment
            // with no CRLF is dropped.
            while (rest != "")
            {
                rest = rest.Remove(0, pos + 2);

                pos = rest.IndexOf(Protection.czq);
                if (pos == -1) break;

                options.Add(rest.Substring(0, pos));
            }

            Protection.czc = 1;
            Protection.czd = 1;
            Protection.czo = new DateTime(0);
            Protection.czk = "";

            try
            {
                if (options.Count > 0)
                {
                    for (int idx = 0; idx < options.Count; idx++)
                    {
                        string fld = (string)options[idx];
                        if (fld.Trim() == "") continue;

                        // Once any option contains "trial", czr stays true for the rest of the
                        // process.
                        if (!Protection.czr)
                            Protection.czr = fld.Contains("trial");

                        // An option of digits only sets czd, the permitted copy count.
                        // Convert.ToInt32 throws on a value too large for an int, and the catch
                        // below turns that into a key error.
                        bool ok = true;
                        for (int c = 0; c < fld.Length; c++)
                            if (!Char.IsNumber(fld, c))
                            {
                                ok = false;
                                break;
                            }
                        // An option with '/' is read as an en-US date, such as "12/31/2030", and
                        // becomes the expiry date. A date that cannot be parsed also ends in a key
                        // error.
                        if (fld.IndexOf('/') != -1)
                            Protection.czo = Convert.ToDateTime(fld, new CultureInfo("en-US"));

                        if (ok)
                            Protection.czd = Convert.ToInt32(fld);

                        if (fld == "l")
                            Protection.czk = CADConst.bvf;
                        if (fld == "p")
                            Protection.czk = CADConst.bvg;
                        // The floating option returns at once. Later options, the trial reset, the
                        // expiry check and the stored registration text are all skipped.
                        if (fld == "f")
                        {
                            Protection.czm = (int)LicenseType.mdFloatLicPrint;
                            RegistryKey floatKey = Registry.CurrentUser.CreateSubKey(Protection.RegistryPath);
                            if (floatKey != null) floatKey.SetValue("UseFloatLic", 1);
                            string[] regVal = new string[2];
                            regVal[0] = nameLine.TrimEnd('\r', '\n');
                            regVal[1] = mailLine.TrimEnd('\r', '\n');
                            regForm.cnb = regVal;
                            return true;
                        }
                    }

                    // A trial key still returns true, but with czc at 0 Registered is false.
                    if (Protection.czr)
                    {
                        Protection.czk = "";
                        Protection.czc = 0;
                    }
                }
            }
            catch
            {
                return Protection.KeyError();
            }
            // Registration fails from the expiry day itself. With an expiry of 15 March 2030, any
            // date on or after 15 March 2030 fails. A later month or year gives the generic key
            // error, and the same month gets the expiry message.
            if (Protection.czo != new DateTime(0))
            {
                DateTime now = DateTime.Now;
                if (now.Year > Protection.czo.Year)
                    return Protection.KeyError();
                if (now.Year == Protection.czo.Year)
                {
                    if (now.Month > Protection.czo.Month)
                        return Protection.KeyError();
                    if (now.Month == Protection.czo.Month)
                        if (now.Day >= Protection.czo.Day)
                            return Protection.LicenseError("The license expired!");
                }
            }

            Protection.registrationText = (string)regData[0] + '\r' + '\n' + (string)regData[1];
            if (addToReg)
            {
                Protection.AddDataToRegistry(val, regData);
            }

            // Copy counting runs only for single-user licences. czd is 1 unless an option sets it,
            // so a key with no count allows one copy.
            if (Protection.czm == (int)LicenseType.mdSingleUser)
                if (Protection.czd != int.MaxValue)
                {
                    Protection.czi = Protection.czd;
                    Protection.broadcastMessage = "CADImportBrd";
                    Protection.responseMessage = "CADImportRes";
                    // A message is the user lines, the key, CRLF, "_", the tag, "_" and the
                    // machine name. SplitMachineName cuts at the last '_' to separate the machine
                    // name from the rest.
                    Protection.broadcastMessage = field + val + czq + "_" + Protection.broadcastMessage + '_' + Environment.MachineName;
                    Protection.responseMessage = field + val + czq + "_" + Protection.responseMessage + '_' + Environment.MachineName;

                    // Messages from other instances are polled every 15 seconds.
                    Protection.copyCheckTimer.Interval = 15000;
                    Protection.copyCheckTimer.Tick += new EventHandler(OnTimerTick);
                    Protection.copyCheckTimer.Start();
                    Protection.czv();
                }

            return true;
        }

        public static string RegData
        {
            get
            {
                // With no stored registration text, "trial" is reported.
                if (Protection.registrationText == string.Empty || Protection.registrationText == null)
                    return "trial";

                return Protection.registrationText;
            }
            set
            {
                Protection.registrationText = value;
            }
        }

        public static void CloseApplication()
        {
            Protection.copyCheckTimer.Stop();
        }

        internal static void czs(string message)
        {
            if (Protection.mailSlot == null)
                return;

            StringBuilder builder = new StringBuilder();
            builder.Append(message);
            Protection.mailSlot.oy(builder, true, null);
        }

        internal static void czs(string message, string target)
        {
            if (Protection.mailSlot == null)
                return;

            StringBuilder builder = new StringBuilder();
            builder.Append(message);
            Protection.mailSlot.oy(builder, false, target);
        }

        internal static void czv()
        {
            czs(Protection.broadcastMessage);
        }

        internal static void czt(string machineName)
        {
            string localName = Environment.MachineName;
            // A request from another machine gets a direct reply. One from this machine lowers the
            // local count instead.
            if (machineName != localName)
                czs(responseMessage, machineName);
            else
                Protection.czi--;
        }

        private static string SplitMachineName(string message, out string body)
        {
            int pos = message.LastIndexOf('_');
            string machineName = message.Substring(pos + 1, message.Length - pos - 1);
            body = message.Remove(pos);
            return machineName;
        }

        private static void OnTimerTick(object sender, EventArgs e)
        {
                StringBuilder message = null;
                message = Protection.mailSlot.fqe();

                if (message != null)
                    if (message.Length != 0)
                    {
                        string param1 = message.ToString();
                        string value = "";
                        Protection.SplitMachineName(param1, out value);
                        string param2 = "";
                        Protection.SplitMachineName(Protection.broadcastMessage, out param2);
                        // Only a message whose body contains this instance's own broadcast body
                        // counts, meaning one from a copy with the same user lines and key.
                        if (value.Contains(param2))
                            if (!Protection.copyExceededHandled)
                            {
                                Protection.copyExceededHandled = true;
                                Protection.czi--;
                                // czi starts at czd, so with the default of 1 it reaches -1 on the
                                // second decrement, after which registration is cleared and the
                                // application exits on OK.
                                if (Protection.czi == -1)
                                {
                                    Protection.czc = 0;

                                    if (MessageBox.Show(ownerWindow, "The number of permitted application's copies is exceeded!", "CAD .NET - copies is exceeded", MessageBoxButtons.OK, MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.OK)
                                        Application.Exit();
                                }
                            }
                    }
        }

        public static void AddDataToRegistry(string val, ArrayList regData)
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(Protection.RegistryPath);
            key.SetValue("Key", val);
            key.SetValue("User", regData[0]);
            key.SetValue("EMail", regData[1]);
            key.Close();
        }

        public static ArrayList GetDataFromRegistry()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPath);
            if (key == null) return null;

            ArrayList regData = new ArrayList();
            Object dt = key.GetValue("Key");
            if (dt != null) regData.Add(dt);
            dt = key.GetValue("User");
            if (dt != null) regData.Add(dt);
            dt = key.GetValue("EMail");
            if (dt != null) regData.Add(dt);
            dt = key.GetValue("UseFloatLic");
            if (dt != null) regData.Add(dt);
            key.Close();

            // Key, User and EMail are needed. UseFloatLic is optional and comes last when present.
            if (regData.Count < 3)
                return null;

            return regData;
        }

        public static void RemoveRegInfo()
        {
            RemoveDataFromRegistry();
            Protection.czc = 0;
        }

        public static void RemoveDataFromRegistry()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPath);
            if (key != null)
            {
                key.Close();
                // The whole subkey is deleted, UseFloatLic included.
                Registry.CurrentUser.DeleteSubKeyTree(RegistryPath);
            }
        }

        public static void Register(System.Windows.Forms.IWin32Window form)
        {
            Protection.ownerWindow = form;

            // In floating mode the registry is not read at start-up.
            if (Protection.czm == (int)LicenseType.mdFloatLicPrint) return;

            ArrayList regData = Protection.GetDataFromRegistry();
            if (regData == null) return;
            // The first entry is the key. Removing it leaves name and e-mail at indexes 0 and 1,
            // as Register expects.
            string val = Convert.ToString(regData[0]);
            regData.RemoveAt(0);
            Protection.Register(val, regData, false);
        }
    }
}
