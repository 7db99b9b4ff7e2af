namespace Flags
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Net.Sockets;
    using System.Text;
    using BSplines;
    using CADImport;
    using CADImport.CADImportForms;
    using CADImport.Security;
    using CADImport.Security.Exceptions;

    /// <summary>
    /// Client of a floating licence server: it connects to the host and port the user gives,
    /// asks for a seat for an application and holds it while the connection is open (see
    /// FloatingLicenseProtocol). With a seat the server sends the floating licence key, and the
    /// application counts as registered only when that key passes Protection's key check as a
    /// floating key ("f"), is no trial key and has not expired. Losing the seat, or closing,
    /// takes the registration back.
    /// </summary>
    internal class FloatingLicense
    {
        private const int connectTimeout = 5000;
        private const int ioTimeout = 10000;

        /// <summary>
        /// Clients with an open connection, so FloatingLicClear can close them all.
        /// </summary>
        private static readonly ArrayList openClients = new ArrayList();
        /// <summary>
        /// Protection's registration came from a seat, so giving the seat up clears it.
        /// </summary>
        private static bool registeredBySeat;

        private readonly FloatLicForm owner;
        private TcpClient client;
        private StreamReader reader;
        private StreamWriter writer;
        private bool seat;

        /// <summary>
        /// Milliseconds between the sync buffers the server asks for, 0 for none.
        /// </summary>
        internal int fltUpdate;
        /// <summary>
        /// The server's name of the application, or the requested one until the server names it.
        /// </summary>
        internal string sServAppName = string.Empty;

        /// <summary>
        /// Raised when the seat is given or lost.
        /// </summary>
        public event System.EventHandler Changed;

        public FloatingLicense(FloatLicForm owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// This client holds a seat and its key has passed.
        /// </summary>
        internal bool flot
        {
            get { return seat; }
        }

        internal bool Conected
        {
            get { return client != null && client.Connected; }
        }

        /// <summary>
        /// Connects to the server and asks for a seat for app. report gets the server's message
        /// and status: an empty message with status 0 means the seat is given; -1 means the
        /// server could not be reached or answered outside the protocol, or its key did not pass.
        /// </summary>
        internal void FloatingLicRegister(string host, string app, int port, ErrorReportHandler report)
        {
            Disconnect();
            SetSeat(false, null, null);
            sServAppName = app == null ? string.Empty : app;
            fltUpdate = 0;
            string message;
            int status;
            try
            {
                Connect(host, port);
                ArrayList lines = new ArrayList();
                lines.Add(FloatingLicenseProtocol.Line(FloatingLicenseProtocol.App, sServAppName));
                lines.Add(FloatingLicenseProtocol.Line(FloatingLicenseProtocol.Machine, Environment.MachineName));
                lines.Add(FloatingLicenseProtocol.Line(FloatingLicenseProtocol.User, Environment.UserName));
                status = Exchange(FloatingLicenseProtocol.Register, lines, out message);
            }
            catch (Exception e) when (IsConnectionError(e))
            {
                Disconnect();
                SetSeat(false, null, null);
                message = e.Message;
                status = -1;
            }
            if (report != null)
                report(message, status);
        }

        /// <summary>
        /// Sends the sync buffer (its values are "name=value" lines) and takes the server's reply,
        /// which may give or take back the seat. A broken connection gives the seat up.
        /// </summary>
        internal void FloatingLicRegisterBuffer(SortedList buffer)
        {
            if (!Conected)
                return;
            ArrayList lines = new ArrayList();
            foreach (DictionaryEntry entry in buffer)
            {
                string value = Convert.ToString(entry.Value);
                lines.Add(value.IndexOf('=') > 0 ? value : FloatingLicenseProtocol.Line(Convert.ToString(entry.Key), value));
            }
            try
            {
                string message;
                Exchange(FloatingLicenseProtocol.Update, lines, out message);
            }
            catch (Exception e) when (IsConnectionError(e))
            {
                Disconnect();
                SetSeat(false, null, null);
            }
        }

        /// <summary>
        /// Tells the server this client leaves, closes the connection and gives the seat up.
        /// </summary>
        internal void FloatingLicClose()
        {
            if (Conected)
            {
                try
                {
                    FloatingLicenseProtocol.Write(writer, FloatingLicenseProtocol.Close, null);
                }
                catch (Exception e) when (IsConnectionError(e))
                {
                }
            }
            Disconnect();
            SetSeat(false, null, null);
        }

        /// <summary>
        /// Closes every client and takes back a registration that came from a seat; a plain
        /// registration is left alone.
        /// </summary>
        internal static void FloatingLicClear()
        {
            foreach (FloatingLicense c in (ArrayList)openClients.Clone())
                c.FloatingLicClose();
            if (registeredBySeat)
                ClearRegistration();
        }

        private static bool IsConnectionError(Exception e)
        {
            return e is FloatingLicenseException || e is IOException || e is SocketException
                || e is ObjectDisposedException || e is ArgumentException;
        }

        private void Connect(string host, int port)
        {
            if (host == null || host.Trim() == string.Empty)
                throw new FloatingLicenseException("No licence server host is given.");
            host = host.Trim();
            client = new TcpClient();
            IAsyncResult ar = client.BeginConnect(host, port, null, null);
            if (!ar.AsyncWaitHandle.WaitOne(connectTimeout))
            {
                client.Close();
                client = null;
                throw new FloatingLicenseException("The licence server " + host + ":" + port + " does not answer.");
            }
            try
            {
                client.EndConnect(ar);
            }
            catch
            {
                client.Close();
                client = null;
                throw;
            }
            client.ReceiveTimeout = ioTimeout;
            client.SendTimeout = ioTimeout;
            NetworkStream stream = client.GetStream();
            Encoding utf8 = new UTF8Encoding(false);
            reader = new StreamReader(stream, utf8);
            writer = new StreamWriter(stream, utf8);
            openClients.Add(this);
        }

        private void Disconnect()
        {
            openClients.Remove(this);
            if (client == null)
                return;
            try
            {
                client.Close();
            }
            catch (Exception e) when (IsConnectionError(e))
            {
            }
            client = null;
            reader = null;
            writer = null;
        }

        /// <summary>
        /// Sends a command, reads the REPLY and takes its seat, update interval and application
        /// name. Returns the status; message is the server's, or the client's own when it refuses
        /// the key, which also gives the seat back to the server.
        /// </summary>
        private int Exchange(string command, IList lines, out string message)
        {
            FloatingLicenseProtocol.Write(writer, command, lines);
            Hashtable reply = FloatingLicenseProtocol.Read(reader, FloatingLicenseProtocol.Reply);
            if (!reply.ContainsKey(FloatingLicenseProtocol.Status))
                throw new FloatingLicenseException("The licence server's reply has no status.");
            int status = FloatingLicenseProtocol.GetInt(reply, FloatingLicenseProtocol.Status, -1);
            message = FloatingLicenseProtocol.GetString(reply, FloatingLicenseProtocol.Message);
            int update = FloatingLicenseProtocol.GetInt(reply, FloatingLicenseProtocol.UpdateInterval, 0);
            if (update < 0)
                throw new FloatingLicenseException("The licence server's update interval " + update + " is negative.");
            fltUpdate = update;
            string app = FloatingLicenseProtocol.GetString(reply, FloatingLicenseProtocol.App);
            if (app != string.Empty)
                sServAppName = app;

            if (status == 0 && message == string.Empty)
            {
                if (!seat)
                {
                    string user = FloatingLicenseProtocol.GetString(reply, FloatingLicenseProtocol.User);
                    string mail = FloatingLicenseProtocol.GetString(reply, FloatingLicenseProtocol.Mail);
                    string key = FloatingLicenseProtocol.GetString(reply, FloatingLicenseProtocol.Key);
                    if (AcceptKey(user, mail, key))
                    {
                        SetSeat(true, user, mail);
                    }
                    else
                    {
                        FloatingLicClose();
                        message = "The licence server's key is not a valid floating licence key.";
                        status = -1;
                    }
                }
            }
            else
            {
                SetSeat(false, null, null);
            }
            if (fltUpdate > 0 && owner != null && Conected)
                owner.ResumeChecks();
            return status;
        }

        /// <summary>
        /// Runs Protection's key check on the server's key. Register's exit for a floating key
        /// ("f") returns before it stores the registration text and before its trial and expiry
        /// checks, so the key must leave that text empty (a floating key), and the trial and
        /// expiry rules of Register are applied here to what it read: a trial key, or a key on or
        /// after its expiry day, is refused.
        /// </summary>
        private static bool AcceptKey(string user, string mail, string key)
        {
            ArrayList data = new ArrayList();
            data.Add(user);
            data.Add(mail);
            Protection.RegData = string.Empty;
            bool passed;
            try
            {
                passed = Protection.Register(key, data, false);
            }
            catch (Exception)
            {
                // A key the check cannot even read has not passed.
                passed = false;
            }
            bool floatingKey = passed && Protection.RegistrationState > 0 && Protection.RegData == "trial";
            bool expired = Protection.ExpiryDate != new DateTime(0) && DateTime.Now.Date >= Protection.ExpiryDate.Date;
            if (floatingKey && !Protection.TrialMode && !expired)
                return true;
            Protection.RegistrationState = 0;
            Protection.LicenseTypeText = string.Empty;
            Protection.RegData = string.Empty;
            return false;
        }

        private void SetSeat(bool value, string user, string mail)
        {
            if (seat == value)
                return;
            seat = value;
            if (value)
            {
                registeredBySeat = true;
                Protection.RegData = user + '\r' + '\n' + mail;
            }
            else if (registeredBySeat)
            {
                ClearRegistration();
            }
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        private static void ClearRegistration()
        {
            Protection.RegistrationState = 0;
            Protection.LicenseTypeText = string.Empty;
            Protection.RegData = string.Empty;
            registeredBySeat = false;
        }
    }
}
