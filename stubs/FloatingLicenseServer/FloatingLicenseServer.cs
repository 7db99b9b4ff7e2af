// Stand-in for the floating licence server (the product's licence server, which hands out seats
// of a floating licence to the FloatLicForm / Flags.FloatingLicense clients), a program that can't
// be had here. It listens on 127.0.0.1 only, at the port given on its command line, speaks the
// protocol of 002 Security/FloatingLicenseProtocol.cs and ALWAYS refuses: every REGISTER and
// UPDATE gets a REPLY with a non-zero status and a message, and never a key. It prints one line
// per message it gets, so a caller can see what the client sent.
//
//   FloatingLicenseServer PORT [SECONDS]
//
// PORT is 1..65535; SECONDS (default 0: no limit) ends the server after that time. It prints
// "listening on 127.0.0.1:PORT" once it accepts connections, and exits with 2 on bad arguments
// or when the port can't be had.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FloatingLicenseServerStub
{
    static class FloatingLicenseServer
    {
        const string Refusal = "This licence server is a stand-in: it has no floating licence to give.";
        static readonly object consoleLock = new object();

        static int Main(string[] args)
        {
            int port, seconds = 0;
            if (args.Length < 1 || args.Length > 2 || !int.TryParse(args[0], out port) || port < 1 || port > 65535
                || (args.Length == 2 && (!int.TryParse(args[1], out seconds) || seconds < 0)))
            {
                Console.Error.WriteLine("usage: FloatingLicenseServer PORT [SECONDS]");
                return 2;
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (SocketException e)
            {
                Console.Error.WriteLine("cannot listen on 127.0.0.1:" + port + ": " + e.Message);
                return 2;
            }
            if (seconds > 0)
            {
                Thread limit = new Thread(() => { Thread.Sleep(seconds * 1000); Environment.Exit(0); });
                limit.IsBackground = true;
                limit.Start();
            }
            Print("listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread t = new Thread(() => Serve(client));
                t.IsBackground = true;
                t.Start();
            }
        }

        static void Print(string line)
        {
            lock (consoleLock)
            {
                Console.WriteLine(line);
                Console.Out.Flush();
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    client.ReceiveTimeout = 60000;
                    NetworkStream stream = client.GetStream();
                    Encoding utf8 = new UTF8Encoding(false);
                    StreamReader reader = new StreamReader(stream, utf8);
                    StreamWriter writer = new StreamWriter(stream, utf8);
                    while (true)
                    {
                        string command = reader.ReadLine();
                        if (command == null)
                        {
                            Print("closed");
                            return;
                        }
                        // A message is its command line, "name=value" lines and an empty line.
                        Dictionary<string, string> values = new Dictionary<string, string>();
                        List<string> lines = new List<string>();
                        string line;
                        while ((line = reader.ReadLine()) != null && line != string.Empty)
                        {
                            lines.Add(line);
                            int i = line.IndexOf('=');
                            if (i > 0)
                                values[line.Substring(0, i)] = line.Substring(i + 1);
                        }
                        command = command.Trim();
                        Print(command + (lines.Count > 0 ? " " + string.Join(" ", lines.ToArray()) : string.Empty));
                        if (command == "CLOSE")
                            return;
                        if (command != "REGISTER" && command != "UPDATE")
                            return;
                        string app;
                        values.TryGetValue("app", out app);
                        // The refusal: status 1, the reason, no sync buffers asked for, the app
                        // as it was asked for, and no user, mail or key.
                        writer.Write("REPLY\r\n");
                        writer.Write("status=1\r\n");
                        writer.Write("message=" + Refusal + "\r\n");
                        writer.Write("update=0\r\n");
                        if (!string.IsNullOrEmpty(app))
                            writer.Write("app=" + app + "\r\n");
                        writer.Write("\r\n");
                        writer.Flush();
                        if (line == null)
                            return;
                    }
                }
                catch (IOException e)
                {
                    Print("error " + e.Message);
                }
                catch (SocketException e)
                {
                    Print("error " + e.Message);
                }
            }
        }
    }
}
