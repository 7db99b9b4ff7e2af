/*
 * Validates a registration key against a user name and e-mail, records the license terms it
 * carries, and keeps them in the current user's registry. Register(string, ArrayList, bool)
 * decrypts the key with two fixed seeds and checks its first two lines against the given name and
 * e-mail. It then reads option lines for a copy count, an expiry date, a demo library code and a
 * floating-license switch. For a counted license it starts a 15-second timer and broadcasts a
 * mailslot message tagged with the key and machine name; each tick reads one incoming message and
 * may lower remainingCopies, closing the application once the count falls below zero.
 * Register(IWin32Window) replays a key stored by AddDataToRegistry, and all of this state lives in
 * static fields shared by every caller.
 */
using System;
using System.Collections;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Text;

namespace CADImport
{
  using global::Crypto;
  using global::Ipc;
  using CADImport.CADImportForms;

  public abstract class Protection
  {
    /// <summary>
    /// Registry path under HKEY_CURRENT_USER that holds the Key, User, EMail and UseFloatLic
    /// values.
    /// </summary>
    static readonly string regKeyName = @"Software\EvleNia\CADImportNet8";
    /// <summary>
    /// KeyToIntA turns both seeds into key arrays; Register passes the down seed first and the up
    /// seed second.
    /// </summary>
    static readonly string boardSeedUp = @"BOARD_SEED_UP_PLACEHOLDER";
    static readonly string boardSeedDn = @"BOARD_SEED_DOWN_PLACEHOLDER";
    /// <summary>
    /// 0 means not registered. Register sets it to 1 once a key passes, and each RegError call, the
    /// copy-limit check and RemoveRegInfo put it back to 0.
    /// </summary>
    internal static int licenseState = 0;
    /// <summary>
    /// Starts at permittedCopies and is lowered for matching copy-check messages; -1 means the
    /// limit is exceeded.
    /// </summary>
    internal static int remainingCopies = 0;
    static MailSlotClient mailSlot = new MailSlotClient(@"CADImportMailSlot");
    static System.Windows.Forms.Timer timer = new Timer();
    static String watchFile = "";
    static String brdWatchFile = "";
    /// <summary>
    /// Reset to 1 for each key that passes; an all-digit option line replaces it, and int.MaxValue
    /// turns copy counting off.
    /// </summary>
    internal static int permittedCopies = 0;
    static string regData = "";
    internal static string licenseCode = "";
    internal readonly static string lineBreak = "" + "\r\n";
    static KeyCipher boardProtect = new KeyCipher();
    /// <summary>
    /// 1 marks a normal key and 2 a floating license. With 2, Register(IWin32Window) returns at
    /// once, and Register(string, ...) with addToReg only stores the key.
    /// </summary>
    internal static int licenseTypeValue = 1;
    /// <summary>
    /// Set by the first matching message in timer_Tick, so later ticks no longer count copies.
    /// </summary>
    static bool messageShown = false;
    static DateTime expirationDate = new DateTime(0);
    static IWin32Window winForm;
    public static FloatLicForm FloatLicForm;
    public static RegForm regForm;

    static Protection()
    {
    }

    public static LicenseType LicenseType
    {
      get { return (LicenseType)licenseTypeValue; }
      set { licenseTypeValue = (int)value; }
    }

    /// <summary>
    /// Both overloads drop licenseState to 0 and return false, so callers can write return
    /// RegError().
    /// </summary>
    static bool RegError()
    {
      licenseState = 0;
      MessageBox.Show("Error in the registration key!", "CADImport Net", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      return false;
    } // RegError()

    static bool RegError(string mes)
    {
      licenseState = 0;
      MessageBox.Show(mes, "CADImport Net", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      return false;
    } // RegError()

    /// <summary>
    /// Converts both caller-supplied seeds to key arrays and passes them with the text to
    /// TEADecrypt.
    /// </summary>
    internal static string DecryptText(string crLabel, string seed1, string seed2)
    {
      uint[] a = boardProtect.KeyToIntA(seed1);
      uint[] a2 = boardProtect.KeyToIntA(seed2);
      string res = boardProtect.TEADecrypt(crLabel, a, a2, true);
      return res;
    } // DecryptText()

    public static bool Register(string val, ArrayList regData, bool addToReg)
    {
      // A floating license only stores the key: with addToReg it is written to the registry and
      // false is returned without checking it.
      if (licenseTypeValue == 2)
      {
        if (addToReg) { if (addToReg) AddDataToRegistry(val, regData); return false; }
      }
      if (regData == null) return RegError();
      if (regData.Count < 2) return RegError();
      uint[] key = new uint[64];
      uint[] key2 = new uint[64];
      key = boardProtect.KeyToIntA(boardSeedDn);
      key2 = boardProtect.KeyToIntA(boardSeedUp);

      string data = null;
      try
      {
        data = boardProtect.Decrypt(val, key, key2, true);
      }
      catch
      {
        return RegError();
      }
      // t is the name, a line break, the e-mail and a line break. The decrypted key must start
      // with the same two lines, compared without regard to case.
      string t = System.Convert.ToString(regData[0]) + lineBreak + System.Convert.ToString(regData[1]) + lineBreak;

      string s = data;
      int pos = s.IndexOf(lineBreak);
      if (pos == -1) return RegError();
      // pos + 2 keeps the two-character line break in s1 so that it lines up with t.
      string s1 = s.Substring(0, pos + 2);
      s = s.Remove(0, pos + 2);

      pos = s.IndexOf(lineBreak);
      if (pos == -1) return RegError();
      string s2 = s.Substring(0, pos + 2);

      string src = s1 + s2;
      if (t.ToLower() != src.ToLower()) return RegError();

      ArrayList strsX = new ArrayList();
      // Each pass drops the line just read and collects the next one without its break. A last
      // line with no trailing break is never collected. Example: E\r\n3\r\np\r\n yields 3 and then
      // p.
      while (s != "")
      {
        s = s.Remove(0, pos + 2);
        pos = s.IndexOf(lineBreak);
        if (pos == -1) break;
        strsX.Add(s.Substring(0, pos));
      }

      // Defaults applied before the options are read: licensed, one copy, no expiry and no library
      // code.
      licenseState = 1;
      permittedCopies = 1;
      expirationDate = new DateTime(0);
      licenseCode = "";
      try
      {
        if (strsX.Count > 0)
        {
          for (int i = 0; i < strsX.Count; i++)
          {
            string s4 = (string)strsX[i];
            if (s4.Trim() == "") continue;
            bool b1 = true;
            // b1 stays true only when every character is a digit, so the line can be read as a
            // copy count.
            for (int j = 0; j < s4.Length; j++)
            {
              if (!Char.IsNumber(s4, j))
              {
                b1 = false;
                break;
              }
            }

            // A line with a slash is parsed as a US-format date. A bad date or a number too large
            // for int throws and lands in the catch below.
            if (s4.IndexOf('/') != -1)
              expirationDate = System.Convert.ToDateTime(s4, new System.Globalization.CultureInfo("en-US"));
            if (b1)
              permittedCopies = System.Convert.ToInt32(s4);

            if (s4 == "p") licenseCode = CADConst.demoLib;
            // The floating option switches the type, flags it in the registry and fills the
            // registration form with the name and e-mail. It then returns at once, so the expiry
            // check, RegData, the registry save and copy counting are all skipped.
            if (s4 == "f")
            {
              licenseTypeValue = 2;
              RegistryKey _RegistryKey = Registry.CurrentUser.CreateSubKey(regKeyName);
              if (_RegistryKey != null)
                _RegistryKey.SetValue("UseFloatLic", 1);

              regForm.defaultValues = new string[] { s1.TrimEnd('\r', '\n'), s2.TrimEnd('\r', '\n') };
              return true;
            }
          }
        }
      }
      catch
      {
        return RegError();
      }

      // The license is refused from the expiration day on: a later year, a later month in the same
      // year, or the same or a later day in the same month. Only the last case shows the expired
      // message; the others show the generic key error.
      if (expirationDate != new DateTime(0))
      {
        // Check current date 
        DateTime cd = DateTime.Now;
        if (cd.Year > expirationDate.Year) return RegError();
        if (cd.Year == expirationDate.Year)
        {
          if (cd.Month > expirationDate.Month) return RegError();
          if (cd.Month == expirationDate.Month)
            if (cd.Day >= expirationDate.Day) return RegError("The license expired!");
        }
      }


      RegData = (string)regData[0] + '\r' + '\n' + (string)regData[1];
      if (addToReg)
        AddDataToRegistry(val, regData);
      // Copy counting runs only for a normal license whose count is not int.MaxValue.
      if (licenseTypeValue == 1 && permittedCopies != int.MaxValue)
      {
        remainingCopies = permittedCopies;
        brdWatchFile = @"CADImportBrd";
        watchFile = @"CADImportRes";
        // Each watch string is t, the key and a line break, then _CADImportBrd_ or _CADImportRes_,
        // then this machine's name. timer_Tick splits them at the last underscore with SepMsg.
        brdWatchFile = t + val + '\r' + '\n' + '_' + brdWatchFile + '_' + Environment.MachineName;
        watchFile = t + val + '\r' + '\n' + '_' + watchFile + '_' + Environment.MachineName;

        timer.Interval = 15000;
        timer.Tick += new EventHandler(timer_Tick);
        timer.Start();

        SendCopyCheckMessage();
      }
      return true;
    } // Register()

    public static string RegData
    {
      get
      {
        // Returns trial while no key has been accepted.
        if (regData == string.Empty || regData == null) return @"trial";
        return regData;
      }
      set
      {
        regData = value;
      }
    }

    public static void CloseApplication()
    {
      timer.Stop();
    } // CloseApplication()

    #region Build
    /// <summary>
    /// Sends the text through the mailslot with the flag true and no target; it does nothing when
    /// the client is null.
    /// </summary>
    internal static void SendBroadcast(string filePath)
    {
      if (mailSlot == null) return;
      StringBuilder wf = new StringBuilder();
      wf.Append(filePath);

      mailSlot.SetData(wf, true, null);
    } // SendBroadcast()

    /// <summary>
    /// Like SendBroadcast, but passes false and the machine name ms as the target.
    /// </summary>
    internal static void SendTo(string filePath, string ms)
    {
      if (mailSlot == null) return;
      StringBuilder wf = new StringBuilder();
      wf.Append(filePath);

      mailSlot.SetData(wf, false, ms);
    } // SendTo()

    internal static void SendCopyCheckMessage()
    {
      SendBroadcast(brdWatchFile);
    } // SendCopyCheckMessage()

    /// <summary>
    /// A message holding another machine's name makes this instance send watchFile back to that
    /// machine; a message holding this machine's own name lowers remainingCopies.
    /// </summary>
    internal static void HandleIncomingMessage(string mes)
    {
      string curPcName = Environment.MachineName;
      if (mes != curPcName)
        SendTo(watchFile, mes);
      else
        remainingCopies--;
    } // HandleIncomingMessage()

    /// <summary>
    /// Returns the text after the last underscore and gives back the text before it in ms. Example:
    /// A_B_pc returns pc and sets ms to A_B. With no underscore, Remove(-1) throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    static string SepMsg(string s, out string ms)
    {
      int i = s.LastIndexOf('_');
      string mss = s.Substring(i + 1, s.Length - (i + 1));
      ms = s.Remove(i);
      return mss;
    } // SepMsg()

    static void timer_Tick(object sender, EventArgs e)
    {
      String rd = null;
      StringBuilder sb = null;
      sb = mailSlot.GetData();
      if (sb != null && sb.Length != 0)
      {
        rd = sb.ToString();
        String tSender;
        String sss = SepMsg(rd, out tSender);
        String tMes;
        String wtch = SepMsg(brdWatchFile, out tMes);
        // tMes is the local broadcast string without the machine name. A message counts only when
        // its sender part contains tMes, which holds when it carries the same name, e-mail, key
        // and Brd tag. Only the first such message counts, because messageShown is then set.
        if (tSender.Contains(tMes) && !messageShown)
        {
          messageShown = true;
          remainingCopies--;
          // -1 is reached only when remainingCopies was already 0, for example after
          // HandleIncomingMessage lowered it or when the key allows 0 copies.
          if (remainingCopies == -1)
          {
            licenseState = 0;
            if (MessageBox.Show(winForm, "The number of permitted application's copies is exceeded!", "CADImport .Net - copies is exceeded",
              MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK)
              Application.Exit();
          }
        }
      }
    } // timer_Tick()
    #endregion //Build

    #region Registry
    /// <summary>
    /// Creates the key if needed and overwrites Key, User and EMail; regData must hold at least two
    /// items.
    /// </summary>
    public static void AddDataToRegistry(string val, ArrayList regData)
    {
      RegistryKey _RegistryKey = Registry.CurrentUser.CreateSubKey(regKeyName);
      _RegistryKey.SetValue("Key", val);
      _RegistryKey.SetValue("User", regData[0]);
      _RegistryKey.SetValue("EMail", regData[1]);

      _RegistryKey.Close();
    } // AddDataToRegistry()

    /// <summary>
    /// Values are appended only when present, so a missing one shifts the rest forward. A missing
    /// key, or fewer than three values found, returns null. UseFloatLic, when set, is the fourth
    /// item.
    /// </summary>
    public static ArrayList GetDataFromRegistry()
    {
      RegistryKey _RegistryKey = Registry.CurrentUser.OpenSubKey(regKeyName);
      if (_RegistryKey == null) return null;

      ArrayList al = new ArrayList();
      // Get key value
      object key;
      key = _RegistryKey.GetValue("Key");
      if (key != null) al.Add(key);

      // Get user name
      object user;
      user = _RegistryKey.GetValue("User");
      if (user != null) al.Add(user);

      // Get EMail
      object email;
      email = _RegistryKey.GetValue("EMail");
      if (email != null) al.Add(email);

      // Get floating flag
      object floatFlag;
      floatFlag = _RegistryKey.GetValue("UseFloatLic");
      if (floatFlag != null) al.Add(floatFlag);

      _RegistryKey.Close();
      if (al.Count < 3) return null;

      return al;
    } // GetDataFromRegistry()

    public static void RemoveRegInfo()
    {
      RemoveDataFromRegistry();
      licenseState = 0;
    } // RemoveRegInfo()

    public static void RemoveDataFromRegistry()
    {
      RegistryKey _RegistryKey = Registry.CurrentUser.OpenSubKey(regKeyName);
      if (_RegistryKey != null)
      {
        _RegistryKey.Close();
        // The key is opened only to test that it exists, and it is closed before DeleteSubKeyTree
        // removes it with all its values.
        Registry.CurrentUser.DeleteSubKeyTree(regKeyName);
      }
    } // RemoveDataFromRegistry()

    /// <summary>
    /// Remembers the owner window for the copy-limit message, then re-checks the stored key. The
    /// first item is the key, and the remaining name and e-mail form the regData list. addToReg is
    /// false because the data came from the registry.
    /// </summary>
    public static void Register(IWin32Window form)
    {
      winForm = form;
      if (licenseTypeValue == 2)
      {
        return;
      }
      ArrayList al = GetDataFromRegistry();
      if (al == null) return;
      string key = System.Convert.ToString(al[0]);
      al.RemoveAt(0);
      Register(key, al, false);
    } // Register()
    #endregion
  }
}
