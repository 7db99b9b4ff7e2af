/*
 * Keeps the application's registration state in static fields. A key is run through FlagSet
 * routines with stored key material, and the text that comes back is split on CRLF. Its first two
 * lines must match the given name and e-mail, and the lines after them set the seat count, expiry
 * date, trial flag and license kind. Register(IWin32Window) reads stored values from a per-user
 * registry key and feeds them into the same check, while the other Register overloads take values
 * from the caller and can write them back. For NetFloating licenses a Windows Forms timer polls a
 * mailslot and closes the application once the copy count falls below zero.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.Threading;
using System.Runtime.InteropServices;
using System.Globalization;
using Microsoft.Win32;

using CADImport.CADImportForms;
using CADImport;

using Mailslots;
using Flags;

namespace CADImport
{
    public abstract class Protection
    {
        /// <summary>
        /// Backing int for the LicenseType property; Register compares it with Float and
        /// NetFloating, and an "f" option line switches it to Float.
        /// </summary>
        internal static int LicenseTypeValue = 1;
        private static string regInfo = "";

        private static IWin32Window ownerWindow;
        /// <summary>
        /// Subkey under HKEY_CURRENT_USER holding Key, User, EMail and UseFloatLic;
        /// RemoveDataFromRegistry deletes this whole tree.
        /// </summary>
        private static readonly string registryPath = "Software\\EvleNia\\CADImportNet10";
        /// <summary>
        /// Both strings go through flagSet.cho in Register, and any exception there is reported as
        /// a key error.
        /// </summary>
        private static readonly string keyExponent = "F7FF";
        private static readonly string keyModulus = "LICENSE_KEY_MODULUS_PLACEHOLDER";

        public static FloatLicForm FloatLicForm;
        /// <summary>
        /// Must be set before Register meets an "f" option line, because that branch writes
        /// regForm.PrefillValues.
        /// </summary>
        public static RegForm regForm;

        /// <summary>
        /// RegistrationState is 0 when unregistered and 1 after a passed check. LicenseSeats is
        /// reset to 1 on each check and is replaced by an all-digit option line.
        /// </summary>
        internal static int RegistrationState = 0, LicenseSeats = 0;
        /// <summary>
        /// CRLF, used both to split the text returned for a key and to join name and e-mail before
        /// comparing them.
        /// </summary>
        internal static readonly string LineSeparator = "" + '\r' + '\n';

        /// <summary>
        /// Built only in Register for NetFloating licenses; both messages end in "_" plus the
        /// machine name so SplitMachineName can cut it off at the last underscore.
        /// </summary>
        private static string broadcastMessage, responseMessage;
        private static FlagSet flagSet = new FlagSet();
        internal static string LicenseTypeText = "";

        /// <summary>Gets the type of the license.</summary>
        public static LicenseType LicenseType
        {
            get
            {
                return (LicenseType)LicenseTypeValue;
            }

            set
            {
                LicenseTypeValue = (int)value;
            }
        }

        internal static bool Registered
        {
            // True only when RegistrationState is above zero, so every path that sets it to 0
            // clears registration.
            get { return RegistrationState > 0; }
        }

        ///<Summary>
        ///Show error in user's name or/and key or/and email
        /// </Summary>
        private static bool ShowKeyError()
        {
            // Failure helpers reset the state and return false, so callers can write "return
            // ShowKeyError()" in one step.
            RegistrationState = 0;
            MessageBox.Show("Error in the registration key!", "CAD .NET",
                 MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        private static bool ShowError(string e)
        {
            RegistrationState = 0;
            MessageBox.Show(e, "CAD .NET",
                 MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        internal static string DecryptText(string rwz, string c, string d)
        {
            // Turns c and d into arrays with flagSet.cho and hands them with rwz to flagSet.chp,
            // the same pattern Register uses with the key material.
            uint[] s = flagSet.cho(c);
            uint[] a = flagSet.cho(d);
            return flagSet.chp(rwz, s, a, true);
        }

        ///<Summary>
        ///Register application
        /// </Summary>
        public static bool Register(string name, string mail, string key, bool addToReg)
        {
            ArrayList rt = new ArrayList();
            rt.Add(name);
            rt.Add(mail);
            return Register(key, rt, addToReg);
        }
        public static bool Register(string val, ArrayList regData, bool addToReg)
        {
            // For a Float license with addToReg set, the values are only stored and false is
            // returned without any check; without addToReg the normal check runs.
            if (LicenseTypeValue == (int)LicenseType.Float)
            {
                if (addToReg)
                {
                    if (addToReg)
                        AddDataToRegistry(val, regData);
                    return false;
                }
            }

            if (regData == null)
                return ShowKeyError();
            // At least a name and an e-mail are needed; extra entries are ignored.
            if (regData.Count < 2)
                return ShowKeyError();

            uint[] reg1 = new uint[64];
            uint[] reg2 = new uint[64];
            string encstr;
            try
            {
                // Key material that does not read as a number (the placeholder here) is a key
                // error too, so a stored key refuses at start instead of throwing.
                reg1 = flagSet.cho(keyModulus);
                reg2 = flagSet.cho(keyExponent);
                // The result is expected as CRLF-separated lines: name, e-mail, then option lines.
                // A throw anywhere in this block counts as a bad key.
                encstr = flagSet.cho(val, reg1, reg2, true);
            }
            catch
            {
                return ShowKeyError();
            }

            // Ends with CRLF so it can equal usrName + usrMail, which keep their CRLF through
            // Substring(0, i + 2).
            string reg = Convert.ToString(regData[0]) + LineSeparator + Convert.ToString(regData[1]) + LineSeparator;

            string s = encstr;
            int i = s.IndexOf(LineSeparator);
            if (i == -1)
                return ShowKeyError();


            string usrName = s.Substring(0, i + 2);
            s = s.Remove(0, i + 2);
            i = s.IndexOf(LineSeparator);
            if (i == -1)
                return ShowKeyError();

            string usrMail = s.Substring(0, i + 2);
            string cret = usrName + usrMail;
            // Case-insensitive, so a key made for "ANN" accepts the name "Ann".
            if (reg.ToLower() != cret.ToLower())
                return ShowKeyError();

            ArrayList fab = new ArrayList();
            // On entry s still starts with the e-mail line and i points at its CRLF, so the first
            // Remove drops the e-mail. Example: "E\r\n5\r\nl\r\n" yields options "5" and "l"; a
            // last line without CRLF is dropped.
            while (s != "")
            {
                s = s.Remove(0, i + 2);
                i = s.IndexOf(LineSeparator);
                if (i == -1)
                    break;
                fab.Add(s.Substring(0, i));
            }


            // Defaults are reset before each parse so values from an earlier call do not carry
            // over.
            RegistrationState = 1; LicenseSeats = 1;
            ExpiryDate = new DateTime(0);
            LicenseTypeText = "";
            try
            {
                if (fab.Count > 0)
                {
                    for (int q = 0; q < fab.Count; q++)
                    {
                        string w = (string)fab[q];
                        if (w.Trim() == "")
                            continue;

                        // Only ever set, never cleared here, so a "trial" key keeps TrialMode true
                        // for later calls.
                        if (!TrialMode)
                            TrialMode = w.Contains("trial");

                        // Char.IsNumber checks every character; an all-digit line too large for
                        // Int32 makes Convert.ToInt32 throw, which the catch reports as a key
                        // error.
                        bool isNumber = true;
                        for (int j = 0; j < w.Length; j++)
                        {
                            if (!Char.IsNumber(w, j))
                            {
                                isNumber = false;
                                break;
                            }
                        }
                        // Any line containing '/' is read as an en-US date (month/day/year); text
                        // that does not parse throws and becomes a key error.
                        if (w.IndexOf('/') != -1)
                            ExpiryDate = Convert.ToDateTime(w, new System.Globalization.CultureInfo("en-US", true));
                        if (isNumber)
                            LicenseSeats = Convert.ToInt32(w);
                        if (w == "l")
                            LicenseTypeText = CADConst.cbs;
                        if (w == "p")
                            LicenseTypeText = CADConst.cbt;
                        // An "f" line switches to Float, records UseFloatLic = 1 and prefills the
                        // form, then returns true at once. Later option lines, the expiry check,
                        // regInfo and the registry write are all skipped.
                        if (w == "f")
                        {
                            LicenseTypeValue = (int)LicenseType.Float;
                            RegistryKey k = Registry.CurrentUser.CreateSubKey(registryPath);
                            if (k != null)
                                k.SetValue("UseFloatLic", 1);
                            regForm.PrefillValues = new string[2];

                            char[] trim_sym = { '\r', '\n' };
                            regForm.PrefillValues[0] = usrName.TrimEnd(trim_sym);
                            regForm.PrefillValues[1] = usrMail.TrimEnd(trim_sym);


                            return true;
                        }

                    }
                    // A trial key clears registration but still goes on to the expiry check and
                    // the registry write, and Register returns true.
                    if (TrialMode)
                    {
                        LicenseTypeText = "";
                        RegistrationState = 0;
                    }
                }
            }
            catch
            {
                return ShowKeyError();
            }

            // A zero DateTime means no date line was present. On the expiry day itself the
            // "expired" message shows; a later month or year gives the general key error instead.
            if (ExpiryDate != new DateTime(0))
            {
                DateTime cdt = System.DateTime.Now;

                if (cdt.Year > ExpiryDate.Year)
                    return ShowKeyError();
                else if (cdt.Year == ExpiryDate.Year)
                {
                    if (cdt.Month > ExpiryDate.Month)
                        return ShowKeyError();
                    else if (cdt.Month == ExpiryDate.Month)
                    {
                        if (cdt.Day >= ExpiryDate.Day)
                            return ShowError("The license expired!");
                    }
                }

            }


            // Stored for the RegData property; set only after every check passed.
            regInfo = (string)regData[0] + '\r' + '\n' + (string)regData[1];


            if (addToReg)
                AddDataToRegistry(val, regData);

            // Seat counting over the network applies only to NetFloating; Int32.MaxValue seats
            // skip it entirely.
            if (LicenseTypeValue == (int)LicenseType.NetFloating)
            {
                if (LicenseSeats != Int32.MaxValue)
                {
                    RemainingCopies = LicenseSeats;
                    broadcastMessage = "CADImportBrd";
                    responseMessage = "CADImportRes";
                    // With name N, e-mail E, key K and machine PC1 this becomes
                    // "N\r\nE\r\nK\r\n_CADImportBrd_PC1".
                    broadcastMessage = reg + val + LineSeparator + "_" + broadcastMessage + '_' + System.Environment.MachineName;
                    responseMessage = reg + val + LineSeparator + "_" + responseMessage + '_' + System.Environment.MachineName;

                    // Polls every 15 seconds; the first broadcast goes out right away instead of
                    // waiting for a tick.
                    copyTimer.Interval = 15000;
                    copyTimer.Tick += new System.EventHandler(CopyTimer_Tick);
                    copyTimer.Start();
                    SendBroadcast();
                }

            }

            return true;
        }

        internal static int RemainingCopies = 0;

        public static string RegData
        {
            get
            {
                // Returns "trial" whenever no registration text has been stored; the setter
                // bypasses every check.
                if (regInfo == string.Empty || regInfo == null)
                    return "trial";
                return regInfo;
            }
            set { regInfo = value; }
        }

        static System.Windows.Forms.Timer copyTimer = new System.Windows.Forms.Timer();

        public static void CloseApplication()
        {
            // Stops only the polling timer; mailslot and registration state are left unchanged.
            copyTimer.Stop();
        }

        static MailslotClient mailslot = new MailslotClient("CADImportMailSlot");
        internal static void SendMessage(string s)
        {
            if (mailslot == null)
                return;
            StringBuilder buffer = new StringBuilder();
            buffer.Append(s);
            // The buffer is passed with true and no receiver, whereas SendMessageTo passes false
            // and a receiver name.
            mailslot.re(buffer, true, null);
        }

        internal static void SendMessageTo(string s, string receiver)
        {
            if (mailslot == null)
                return;
            StringBuilder buffer = new StringBuilder();
            buffer.Append(s);
            mailslot.re(buffer, false, receiver);
        }

        internal static void SendBroadcast()
        {
            SendMessage(broadcastMessage);
        }

        internal static void HandleCopyMessage(string m)
        {
            string s = System.Environment.MachineName;
            // A name other than this machine's gets the response message sent directly back to it;
            // this machine's own name lowers RemainingCopies instead.
            if (m != s)
            {
                SendMessageTo(responseMessage, m);
                return;
            }
            RemainingCopies--;
        }

        private static string SplitMachineName(string ret, out string machine_name)
        {
            // Returns the text after the last underscore and puts everything before it in
            // machine_name, so the out value is the prefix, not the machine.
            int q = ret.LastIndexOf('_');
            string rez = ret.Substring(q + 1, ret.Length - q - 1);
            machine_name = ret.Remove(q);
            return rez;
        }

        /// <summary>
        /// Set on the first matching message, so the timer decrements RemainingCopies at most once
        /// per process.
        /// </summary>
        private static bool copyLimitHandled = false;


        static void CopyTimer_Tick(object sender, EventArgs e)
        {
            StringBuilder ret = null;
            // A null or empty result means nothing arrived this tick.
            ret = mailslot.hdg();
            if (ret != null && ret.Length != 0)
            {
                string buffer = ret.ToString();
                string machine_name = "";
                SplitMachineName(buffer, out machine_name);
                string m = "";
                SplitMachineName(broadcastMessage, out m);
                // Only the prefixes before the last underscore are compared: the received one must
                // contain this instance's broadcast prefix, that is, the same name, e-mail, key
                // and "_CADImportBrd" tag.
                if (machine_name.Contains(m) && !copyLimitHandled)
                {
                    copyLimitHandled = true;
                    RemainingCopies--;
                    // Because the timer decrements only once, -1 is reached only if
                    // RemainingCopies was already 0, either from a "0" seat line or from
                    // HandleCopyMessage calls.
                    if (RemainingCopies == -1)
                    {
                        RegistrationState = 0;
                        // Uses the window saved by Register(IWin32Window) as owner; the
                        // application exits after the user presses OK.
                        if (MessageBox.Show(ownerWindow, "The number of permitted application's copies is exceeded!",
                            "CAD .NET - copies is exceeded", MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK)
                        {
                            Application.Exit();
                        }
                    }
                }
            }
        }




        /// <Summary>
        /// Sets registration data of DXF export to windows registry
        /// </Summary>
        public static void AddDataToRegistry(string val, ArrayList regData)
        {
            RegistryKey c = Registry.CurrentUser.CreateSubKey(registryPath);
            c.SetValue("Key", val);
            // regData needs at least two entries, taken as user and e-mail in that order.
            c.SetValue("User", regData[0]);
            c.SetValue("EMail", regData[1]);
            c.Close();
        }

        /// <Summary>
        /// Retrieves registration data from windows registry
        /// </Summary>
        public static ArrayList GetDataFromRegistry()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(registryPath);

            if (key == null)
                return null;
            object o;
            ArrayList ret = new ArrayList();
            // Values are added only when present, so their positions in the list shift if an
            // earlier value is missing.
            o = key.GetValue("Key");
            if (o != null)
                ret.Add(o);
            o = key.GetValue("User");
            if (o != null)
                ret.Add(o);
            o = key.GetValue("EMail");
            if (o != null)
                ret.Add(o);
            o = key.GetValue("UseFloatLic");
            if (o != null)
                ret.Add(o);

            key.Close();
            // Fewer than three values counts as no stored registration.
            if (ret.Count < 3)
                return null;
            return ret;
        }

        /// <summary>
        /// Removes registration info from windows registry
        /// </summary>
        public static void RemoveRegInfo()
        {
            RemoveDataFromRegistry();
            RegistrationState = 0;
        }

        /// <summary>
        /// Removes registration data of DXF export from windows registry
        /// </summary>
        public static void RemoveDataFromRegistry()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(registryPath);
            if (key != null)
            {
                // The key is opened only to test that it exists, and is closed before the tree is
                // deleted.
                key.Close();
                Registry.CurrentUser.DeleteSubKeyTree(registryPath);
            }
        }

        ///<Summary>
        ///Check user registration data is valid and register application
        /// </Summary>
        public static void Register(IWin32Window form)
        {
            ownerWindow = form;
            // Float licenses skip reading the registry here; ownerWindow is still saved first.
            if (LicenseTypeValue == (int)LicenseType.Float)
                return;

            ArrayList regData = GetDataFromRegistry();
            if (regData == null)
                return;

            string key = Convert.ToString(regData[0]);
            // After the key is removed, the user and e-mail sit at indexes 0 and 1; a UseFloatLic
            // value, if stored, follows them and is not read.
            regData.RemoveAt(0);
            Register(key, regData, false);

        }

        /// <summary>
        /// A zero DateTime means the key carried no expiry date.
        /// </summary>
        internal static DateTime ExpiryDate = new DateTime(0);
        internal static bool TrialMode = false;
    }
}
