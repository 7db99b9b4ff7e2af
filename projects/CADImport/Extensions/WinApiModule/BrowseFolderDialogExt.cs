namespace CADImport.Extensions.WinApiModule
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Folder picker started at one of the shell's special folders, shown with WinForms'
    /// FolderBrowserDialog. When it starts at the network folder it picks a machine: SelectFolder
    /// is then the server part of the chosen \\server\share path.
    /// </summary>
    public class BrowseFolderDialogExt
    {
        private readonly IWin32Window owner;
        private string selectFolder = string.Empty;

        public BrowseFolderDialogExt(IWin32Window owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// What the last ShowDialog picked, or an empty string when it was cancelled.
        /// </summary>
        public string SelectFolder
        {
            get { return selectFolder; }
        }

        public DialogResult ShowDialog(SpecialFolder root, IWin32Window owner)
        {
            selectFolder = string.Empty;
            bool network = root == SpecialFolder.Network || root == SpecialFolder.Nethood;
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.ShowNewFolderButton = false;
                // SpecialFolder holds the shell's folder numbers (CSIDL), as Environment.SpecialFolder
                // does; the network and other virtual folders it lacks start at the desktop, from
                // which they are reached.
                if (network)
                    dlg.RootFolder = Environment.SpecialFolder.Desktop;
                else if (Enum.IsDefined(typeof(Environment.SpecialFolder), (int)root))
                    dlg.RootFolder = (Environment.SpecialFolder)(int)root;
                else
                    dlg.RootFolder = Environment.SpecialFolder.Desktop;
                if (network)
                    dlg.Description = "Select a computer of the network.";
                DialogResult res = dlg.ShowDialog(owner != null ? owner : this.owner);
                if (res == DialogResult.OK && dlg.SelectedPath != null)
                    selectFolder = network ? ServerName(dlg.SelectedPath) : dlg.SelectedPath;
                return res;
            }
        }

        /// <summary>
        /// "\\server\share\..." gives "server"; a path that is not a network path gives an empty
        /// string, as it names no machine.
        /// </summary>
        private static string ServerName(string path)
        {
            if (!path.StartsWith(@"\\") && !path.StartsWith("//"))
                return string.Empty;
            string s = path.Substring(2);
            int i = s.IndexOfAny(new char[] { '\\', '/' });
            return i == -1 ? s : s.Substring(0, i);
        }
    }
}
