namespace CADImport.Security
{
    using System;
    using System.Collections;
    using System.IO;
    using CADImport.Security.Exceptions;

    /// <summary>
    /// Messages between a floating licence client and its server over TCP, as UTF-8 text with
    /// CR LF line ends. A message is a command line, then "name=value" lines, then an empty line.
    /// The client sends REGISTER (app, machine, user), UPDATE (the lines of its sync buffer, such
    /// as datetime and apps) and, before it leaves, CLOSE. The server answers REGISTER and UPDATE
    /// with REPLY: status (0 when a seat is given to this client), message (why not, empty when
    /// given), update (milliseconds between the client's UPDATEs, 0 for none), app (the server's
    /// name of the application) and, with a seat, user, mail and key: the floating licence key
    /// and its owner, which the client checks like any key.
    /// </summary>
    internal static class FloatingLicenseProtocol
    {
        public const string Register = "REGISTER";
        public const string Update = "UPDATE";
        public const string Close = "CLOSE";
        public const string Reply = "REPLY";

        public const string App = "app";
        public const string Machine = "machine";
        public const string User = "user";
        public const string Status = "status";
        public const string Message = "message";
        public const string UpdateInterval = "update";
        public const string Mail = "mail";
        public const string Key = "key";

        /// <summary>
        /// Writes a message. Each line is "name=value"; a line break inside it would end the line
        /// early, so line breaks are sent as spaces.
        /// </summary>
        public static void Write(TextWriter writer, string command, IList lines)
        {
            writer.Write(command + "\r\n");
            if (lines != null)
            {
                foreach (object line in lines)
                    writer.Write(Convert.ToString(line).Replace('\r', ' ').Replace('\n', ' ') + "\r\n");
            }
            writer.Write("\r\n");
            writer.Flush();
        }

        public static string Line(string name, string value)
        {
            return name + "=" + (value == null ? string.Empty : value);
        }

        /// <summary>
        /// Reads one message that must start with the given command and returns its values by
        /// name. A connection that ends before the empty line, another command or a line without
        /// '=' throws FloatingLicenseException.
        /// </summary>
        public static Hashtable Read(TextReader reader, string command)
        {
            string line = reader.ReadLine();
            if (line == null)
                throw new FloatingLicenseException("The licence server closed the connection.");
            if (line.Trim() != command)
                throw new FloatingLicenseException("The licence server sent \"" + line + "\" instead of " + command + ".");
            Hashtable values = new Hashtable();
            while (true)
            {
                line = reader.ReadLine();
                if (line == null)
                    throw new FloatingLicenseException("The licence server closed the connection.");
                if (line == string.Empty)
                    return values;
                int i = line.IndexOf('=');
                if (i <= 0)
                    throw new FloatingLicenseException("The licence server sent the line \"" + line + "\", which has no name=value.");
                values[line.Substring(0, i)] = line.Substring(i + 1);
            }
        }

        /// <summary>
        /// The whole number held by the named value, or defaultValue when it is not there. A value
        /// that is not a whole number throws FloatingLicenseException.
        /// </summary>
        public static int GetInt(Hashtable values, string name, int defaultValue)
        {
            string s = (string)values[name];
            if (s == null)
                return defaultValue;
            int res;
            if (!int.TryParse(s.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out res))
                throw new FloatingLicenseException("The licence server's " + name + " \"" + s + "\" is not a whole number.");
            return res;
        }

        public static string GetString(Hashtable values, string name)
        {
            string s = (string)values[name];
            return s == null ? string.Empty : s;
        }
    }
}
