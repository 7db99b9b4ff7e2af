// Stand-in for the help viewer's content manager (HlpCtntMgr.exe / HelpLibManager.exe), a host
// program that can't be had here. It records the arguments it was started with: it appends them
// as one line to args.log beside itself and prints them.
using System;
using System.IO;

namespace HelpViewerStub
{
    static class HlpCtntMgr
    {
        static void Main(string[] args)
        {
            string[] shown = new string[args.Length];
            for (int i = 0; i < args.Length; i++)
                shown[i] = args[i].IndexOf(' ') >= 0 || args[i].Length == 0 ? "\"" + args[i] + "\"" : args[i];
            string line = string.Join(" ", shown);
            string dir = Path.GetDirectoryName(typeof(HlpCtntMgr).Assembly.Location);
            File.AppendAllText(Path.Combine(dir, "args.log"), line + Environment.NewLine);
            Console.WriteLine(line);
        }
    }
}
