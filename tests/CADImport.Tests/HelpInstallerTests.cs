using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace CADImport.Tests
{
    // Runs the built help installer under Mono against the help viewer stand-in, laid out under a
    // temporary ProgramFiles folder, and reads the argument lines that the stand-in recorded.
    public class HelpInstallerTests
    {
        static string[] RunInstaller(string managerPath, string args, out string programFiles)
        {
            programFiles = Path.Combine(Path.GetTempPath(), "helpinst-" + Guid.NewGuid().ToString("N"));
            string manager = Path.Combine(programFiles, managerPath);
            Directory.CreateDirectory(Path.GetDirectoryName(manager));
            string here = AppDomain.CurrentDomain.BaseDirectory;
            File.Copy(Path.Combine(here, "HlpCtntMgr.exe"), manager);

            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(here, "HelpLibManager.exe") + "\" " + args);
            psi.UseShellExecute = false;
            psi.WorkingDirectory = programFiles;
            psi.EnvironmentVariables["ProgramFiles"] = programFiles;
            // Removing ProgramFiles(x86) leaves the temporary folder as the only program-files
            // root the environment names.
            psi.EnvironmentVariables.Remove("ProgramFiles(x86)");
            // Makes Mono match paths case-insensitively and accept backslashes, as on Windows.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(psi))
            {
                // A hung installer fails after 60 seconds instead of blocking the run.
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(0, p.ExitCode);
            }
            return File.ReadAllLines(Path.Combine(Path.GetDirectoryName(manager), "args.log"));
        }

        [Fact]
        public void InstallRunsTheManagerForTheLocaleThenWithout()
        {
            string programFiles;
            string[] lines = RunInstaller("Microsoft Help Viewer/v2.2/HlpCtntMgr.exe",
                "/version 220 /operation install /locale en-us /source docs", out programFiles);
            // The relative source "docs" is expected back as an absolute path under the working
            // directory.
            string source = Path.Combine(programFiles, "docs");
            Assert.Equal(new[] {
                "/operation install /catalogname VisualStudio14 /locale en-us /silent /sourceuri " + source,
                "/operation install /catalogname VisualStudio14 /silent /sourceuri " + source }, lines);
        }

        [Fact]
        public void UninstallPassesTheFixedProductArguments()
        {
            string programFiles;
            string[] lines = RunInstaller("Microsoft Help Viewer/v2.0/HlpCtntMgr.exe",
                "/version 200 /operation uninstall /locale en-us /source docs", out programFiles);
            // The installer's own fixed uninstall arguments, as the manager receives them.
            string product = (string)Type.GetType("HelpLibManager.Program, HelpLibManager")
                .GetField("uninstall2", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            // Lines are compared as argument lists, so differences in quoting do not fail the
            // test.
            Assert.Equal(new[] {
                Args("/operation uninstall /catalogname VisualStudio11 /locale en-us " + product),
                Args("/operation uninstall /catalogname VisualStudio11 " + product) }, lines.Select(Args));
        }

        // The arguments of a command line, quoted or not.
        static string[] Args(string line)
        {
            // A quoted run counts as one argument even with spaces, and its quotes are dropped: a
            // "b c" gives a and b c.
            return Regex.Matches(line, "\"[^\"]*\"|\\S+").Cast<Match>().Select(m => m.Value.Trim('"')).ToArray();
        }
    }
}
