/*
 * Drives an external help content manager executable from this program's own command line. Main
 * parses "/key value" pairs into the shared cmd dictionary and locates the manager for /version
 * under a program files folder. It then builds install or removal arguments and runs the manager
 * twice, waiting for each run to finish. Nothing runs if fewer than two pairs were parsed, if the
 * version is not one of the four known strings, or if no executable exists at the built path.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace HelpLibManager
{
	class Program
	{        
        /// <summary>
        /// Each path starts with a backslash because it is appended directly to a program files
        /// folder read from the environment.
        /// </summary>
        static readonly string helpLibManager100 = "\\Microsoft Help Viewer\\v1.0\\HelpLibManager.exe";
        static readonly string helpLibManager200 = "\\Microsoft Help Viewer\\v2.0\\HlpCtntMgr.exe";
        static readonly string helpLibManager210 = "\\Microsoft Help Viewer\\v2.1\\HlpCtntMgr.exe";
        static readonly string helpLibManager220 = "\\Microsoft Help Viewer\\v2.2\\HlpCtntMgr.exe";

        static readonly string uninstall1 = "/uninstall /silent /vendor \"BradeDor\" /mediaBookList \"CAD .NET 10.2\" /productName \"CAD .NET\"";
        static readonly string uninstall2 = "/silent /vendor \"BradeDor\" /productname \"CAD .NET\" /booklist \"CAD .NET 10.2\"";

        /// <summary>
        /// Filled only by ParseCommandLine and read by Main. Keys keep their leading slash and are
        /// matched case-sensitively by the default string comparer.
        /// </summary>
        static Dictionary<string, string> cmd = new Dictionary<string, string>();

		static void Main(string[] args)
		{
		    ParseCommandLine(args);
            // Two pairs is the only check, but the indexers below still need /version, /operation
            // and /locale, plus /source for install, or they throw KeyNotFoundException.
            if(cmd.Count > 1)
            {
                string hlpCtntMgr   = FindLibManager(cmd["/version"]);

                if (!String.IsNullOrEmpty(hlpCtntMgr))
                {
                    string operation    = cmd["/operation"];        // (install, uninstall, verify, updatecheck, and repair)
                    string locale       = cmd["/locale"];           // (en-us)
                    string command1;
                    string command2     = String.Empty;

                    // Any operation other than "install" gets the fixed removal arguments.
                    if (operation == "install")
                    {
                        // GetFullPath resolves a relative /source against the current directory.
                        command1 = string.Format("/silent /sourceMedia \"{0}\"", System.IO.Path.GetFullPath(cmd["/source"]));
                        command2 = string.Format("/silent /sourceuri \"{0}\"",   System.IO.Path.GetFullPath(cmd["/source"]));
                    }
                    else
                    {
                        command1 = uninstall1;
                        command2 = uninstall2;
                    }

                    string quotedOperation = QuoteArgument(operation);
                    string quotedLocale    = QuoteArgument(locale);

                    // Each case runs the manager first with the locale and then without it, and
                    // WaitForExit makes the second run start only after the first ends. Version
                    // "100" passes no /operation: there the operation only chooses between the
                    // install arguments and uninstall1, which carries its own /uninstall switch.
                    switch(cmd["/version"])
                    {
                        case "100":
                            System.Diagnostics.Process.Start(hlpCtntMgr, String.Format("/product VS /version 100 /locale {0} {1}", quotedLocale, command1)).WaitForExit();
                            System.Diagnostics.Process.Start(hlpCtntMgr, String.Format("/product VS /version 100 {0}", command1)).WaitForExit();
                            break;
                        case "200":
                            System.Diagnostics.Process.Start(hlpCtntMgr, String.Format("/operation {0} /catalogname VisualStudio11 /locale {1} {2}", quotedOperation, quotedLocale, command2)).WaitForExit();
                            System.Diagnostics.Process.Start(hlpCtntMgr, String.Format("/operation {0} /catalogname VisualStudio11 {1}", quotedOperation, command2)).WaitForExit();
                            break;
                        case "210":
                            System.Diagnostics.Process.Start(hlpCtntMgr, String.Format("/operation {0} /catalogname VisualStudio12 /locale {1} {2}", quotedOperation, quotedLocale, command2)).WaitForExit();
                            System.Diagnostics.Process.Start(hlpCtntMgr, String.Format("/operation {0} /catalogname VisualStudio12 {1}", quotedOperation, command2)).WaitForExit();
                            break;
                        case "220":
                            System.Diagnostics.Process.Start(hlpCtntMgr, String.Format("/operation {0} /catalogname VisualStudio14 /locale {1} {2}", quotedOperation, quotedLocale, command2)).WaitForExit();
                            System.Diagnostics.Process.Start(hlpCtntMgr, String.Format("/operation {0} /catalogname VisualStudio14 {1}", quotedOperation, command2)).WaitForExit();
                            break;
                    }
                }
            }
		}

        /// <summary>
        /// A pair whose first item lacks the leading slash is skipped together with its value, and
        /// an odd trailing item is ignored. For example, ["/version","200","x","y","/locale"]
        /// yields only /version=200. A repeated key makes Dictionary.Add throw ArgumentException.
        /// </summary>
        static void ParseCommandLine(string[] args)
        {
            for(int i = 0; i < args.Length-1; i+=2)
            {
                if(args[i].StartsWith("/"))
                    cmd.Add(args[i], args[i+1]);
            }
        }

        /// <summary>
        /// Quotes a value so Windows argument parsing hands it back unchanged. Backslashes are
        /// counted and doubled only when a quote or the closing quote follows them. For example,
        /// a\"b becomes "a\\\"b" and C:\dir\ becomes "C:\dir\\".
        /// </summary>
        static string QuoteArgument(string value)
        {
            if (value == null)
                return "\"\"";

            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (ch == '"')
                    sb.Append('\\', backslashes * 2 + 1);
                else
                    sb.Append('\\', backslashes);
                sb.Append(ch);
                backslashes = 0;
            }
            // Doubled so that trailing backslashes don't escape the closing quote.
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Tries the ProgramFiles(x86) folder first. If that variable is unset or the file isn't
        /// there, it falls back to ProgramFiles, and it returns null if neither folder holds the
        /// executable.
        /// </summary>
        static string FindLibManager(string ver)
        {
            string path = FindLibManagerPath(ver, System.Environment.GetEnvironmentVariable("ProgramFiles(x86)"));
            if (path == null)
                path = FindLibManagerPath(ver, System.Environment.GetEnvironmentVariable("ProgramFiles"));
            
            return path;
        }

        static string FindLibManagerPath(string ver, string path)
        {
            if (path != null)
            {
                path = CompletePathByVersion(ver, path);
                if (path != null && System.IO.File.Exists(path))
                    return path;
            }
            return null;
        }

        /// <summary>
        /// Returns null for any version other than the four listed, which FindLibManagerPath treats
        /// as not found.
        /// </summary>
        static string CompletePathByVersion(string ver, string path)
        {
            switch (ver)
            {
                case "100":
                    path += helpLibManager100;
                    break;
                case "200":
                    path += helpLibManager200;
                    break;
                case "210":
                    path += helpLibManager210;
                    break;
                case "220":
                    path += helpLibManager220;
                    break;
                default:
                    return null;
            }
            return path;
        }
    }
}
