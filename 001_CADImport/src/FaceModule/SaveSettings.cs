using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Collections;

namespace CADImport.FaceModule
{
    public class SaveSettings
    {
        private string fileName;
        private readonly string header = "#CADImport .Net file of settings";

        public SaveSettings(string aName)
        {
            this.fileName = aName;
        }

        /// <summary>
        /// Overwrites the file with the header line, a blank line, then one key=value line per
        /// entry in the list's sorted key order. Uses the system ANSI code page, as LoadOptions
        /// does.
        /// </summary>
        public void SaveOptions(SortedList sr1)
        {
            StreamWriter sw = new StreamWriter(this.fileName, false, Encoding.Default);
            sw.WriteLine(this.header);
            sw.WriteLine();
            for (int i = 0; i < sr1.Count; i++)
            {
                sw.Write(sr1.GetKeyList()[i] + "=");
                sw.Write(sr1.GetValueList()[i]);
                sw.WriteLine();
            }
            sw.Close();
        }

        /// <summary>
        /// Returns null if the file is missing or its first line is not exactly the header. Each
        /// line is split at its first '=', so a value may contain '=' but a key cannot. Lines
        /// without '=' are skipped, including the blank line after the header.
        /// </summary>
        public SortedList LoadOptions()
        {
            if (System.IO.File.Exists(fileName) == false)
            {
                return null;
            }
            StreamReader sr = new StreamReader(fileName, Encoding.Default);
            string s = sr.ReadLine();
            if (s != header)
            {
                MessageBox.Show("Error in to file settings");
                sr.Close();
                return null;
            }
            int a;
            SortedList sr1 = new SortedList();
            while (true)
            {
                s = sr.ReadLine();
                if (s == null)
                {
                    break;
                }
                a = s.IndexOf("=");
                if (a != -1)
                {
                    string s1 = s.Substring(0, a);
                    string s2 = s.Substring(a + 1, s.Length - a - 1);
                    // A repeated key keeps its first value and shows a message.
                    if (sr1.ContainsKey(s1) == true)
                    {
                        MessageBox.Show("Error in lng file:" + fileName + " [" + s1 + "]");
                    }
                    else
                    {
                        sr1.Add(s1, s2);
                    }
                }
            }
            sr.Close();
            return sr1;
        }

    }
}
