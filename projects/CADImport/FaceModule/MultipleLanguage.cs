namespace CADImport.FaceModule
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Language loader of one form type. A language file (.lng) is plain text: a line
    /// "[FormTypeName]" starts the section of that form, and in it each "Name=Text" line gives the
    /// text of the control or menu item with that Name, "Name.ToolTip=Text" its tool tip, and
    /// "$this=Text" the form's caption. "\n" in a text stands for a line break; empty lines and
    /// lines starting with ';' or '#' are skipped. Until a file is loaded, or when the named file
    /// is not there, there are no texts and the forms keep their own.
    /// </summary>
    public class MultipleLanguage
    {
        private const string captionKey = "$this";
        private const string toolTipSuffix = ".ToolTip";

        private readonly string section;
        private string path = string.Empty;
        private string language = string.Empty;
        private Hashtable texts = new Hashtable(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Text each control and menu item had before a language changed it, so the change can be
        /// taken back.
        /// </summary>
        private Hashtable originalTexts = new Hashtable();

        public MultipleLanguage(Type formType)
        {
            section = formType.Name;
        }

        /// <summary>
        /// Folder of the language files. A file name that is not a full path is looked up in it.
        /// </summary>
        public string Path
        {
            get { return path; }
            set { path = value == null ? string.Empty : value; }
        }

        /// <summary>
        /// Name of the language file last given to LoadLNG, empty before any.
        /// </summary>
        public string Language
        {
            get { return language; }
        }

        /// <summary>
        /// Reads this form's section of the language file. A null or empty name, or a file that
        /// is not there, leaves no texts, so the forms show their own again.
        /// </summary>
        public void LoadLNG(string fileName)
        {
            language = fileName == null ? string.Empty : fileName;
            texts = new Hashtable(StringComparer.OrdinalIgnoreCase);
            if (language.Trim() == string.Empty)
                return;
            string file = language;
            if (!System.IO.Path.IsPathRooted(file) && path != string.Empty)
                file = System.IO.Path.Combine(path, file);
            if (!File.Exists(file))
                return;

            bool inSection = false;
            foreach (string rawLine in File.ReadAllLines(file, Encoding.UTF8))
            {
                string line = rawLine.Trim();
                if (line == string.Empty || line[0] == ';' || line[0] == '#')
                    continue;
                if (line[0] == '[' && line[line.Length - 1] == ']')
                {
                    inSection = string.Compare(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase) == 0;
                    continue;
                }
                if (!inSection)
                    continue;
                int i = line.IndexOf('=');
                if (i <= 0)
                    continue;
                texts[line.Substring(0, i).Trim()] = line.Substring(i + 1).Replace("\\n", Environment.NewLine);
            }
        }

        /// <summary>
        /// Gives every control (with the ones inside it) and every item of the menu that a language
        /// changed its own text back, then the text the loaded language has for it.
        /// </summary>
        public void RestoreLanguage(Control.ControlCollection controls, Menu menu)
        {
            if (controls != null)
            {
                foreach (Control c in controls)
                    RestoreControl(c);
            }
            if (menu != null)
            {
                foreach (MenuItem item in menu.MenuItems)
                    RestoreMenuItem(item);
            }
        }

        /// <summary>
        /// Sets the texts and tool tips the loaded language has for the controls, and returns its
        /// caption for the form, or the given caption when it has none.
        /// </summary>
        public string SetLanguage(Control.ControlCollection controls, ToolTip toolTip, string caption)
        {
            if (controls != null)
            {
                foreach (Control c in controls)
                    SetControl(c, toolTip);
            }
            string s = (string)texts[captionKey];
            return s == null ? caption : s;
        }

        private void RestoreControl(Control c)
        {
            Restore(c);
            Apply(c);
            foreach (Control child in c.Controls)
                RestoreControl(child);
        }

        private void RestoreMenuItem(MenuItem item)
        {
            if (originalTexts.ContainsKey(item))
            {
                item.Text = (string)originalTexts[item];
                originalTexts.Remove(item);
            }
            string s = Find(item.Name);
            if (s != null)
            {
                originalTexts[item] = item.Text;
                item.Text = s;
            }
            foreach (MenuItem child in item.MenuItems)
                RestoreMenuItem(child);
        }

        private void SetControl(Control c, ToolTip toolTip)
        {
            Apply(c);
            if (toolTip != null)
            {
                string s = Find(c.Name + toolTipSuffix);
                if (s != null)
                    toolTip.SetToolTip(c, s);
            }
            foreach (Control child in c.Controls)
                SetControl(child, toolTip);
        }

        /// <summary>
        /// Only controls whose text a language changed are put back, so the values of boxes
        /// the language has no text for are never touched.
        /// </summary>
        private void Restore(Control c)
        {
            if (originalTexts.ContainsKey(c))
            {
                c.Text = (string)originalTexts[c];
                originalTexts.Remove(c);
            }
        }

        private void Apply(Control c)
        {
            string s = Find(c.Name);
            if (s == null)
                return;
            if (!originalTexts.ContainsKey(c))
                originalTexts[c] = c.Text;
            c.Text = s;
        }

        private string Find(string name)
        {
            if (string.IsNullOrEmpty(name) || name == toolTipSuffix)
                return null;
            return (string)texts[name];
        }
    }
}
