namespace Mailslots
{
    using System;
    using System.Text;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Owns a local mailslot opened under \\.\mailslot\ plus the given name. The handle is kept as
    /// an int and is -1 until creation succeeds.
    /// </summary>
    internal class MailslotClient
    {
        #region Data members
        /// <summary>
        /// Win32 access flags: GENERIC_WRITE is bit 30 (0x40000000) and GENERIC_READ is bit 31
        /// (0x80000000).
        /// </summary>
        private const uint genericWrite = 1073741824u;
        private const uint genericRead = 2147483648u;
        /// <summary>
        /// CreateFile creation dispositions and FILE_ATTRIBUTE_NORMAL (0x80).
        /// </summary>
        private const int createNew = 1;
        private const int createAlways = 2;
        private const int openExisting = 3;
        private const int fileAttributeNormal = 128;

        //Mailslot path//
        static readonly string slotPath;
        /// <summary>
        /// Broadcast prefix that addresses every machine in the domain, instead of the local one.
        /// </summary>
        static readonly string slotNet = @"\\*\mailslot\";
        private int hndlSlot;
        private string slotName;
        #endregion // Data members

        #region DLLImports
        /// <summary>
        /// Creates mailslot and registers slotName in system. Not sucessfull if someone register that name earlier
        /// </summary>
        /// <param name="slotName">name of slot to create</param>
        /// <param name="mximmMsSz">set maximum message size, 0 for unlimited message size</param>
        /// <param name="rdtmt">set timeout for waiting read operation</param>
        /// <param name="scrtte">set SecurityAttributes</param>
        /// <returns></returns>
        [DllImport("kernel32.dll", EntryPoint = "CreateMailslot")]
        private static extern int CreateMailslot(string slotName,
                                 int mximmMsSz, //maximum mail slot message size, in bytes
                                 int rdtmt,  //read time-out, in milliseconds
                                 int scrtte);  //Security attributes

        /// <summary>
        /// A readTimeout of 0 returns at once, and -1 waits forever.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetMailslotInfo")]
        private static extern bool SetMailslotInfo(int mailslotHandle,
                                                    int readTimeout); //0-time-out interval, -1 - infinity

        [DllImport("kernel32.dll", EntryPoint = "GetMailslotInfo")]
        private static extern bool GetMailslotInfo(int hSlot, ref int mxxmS, ref int ncSzz, ref int hNm, ref int tmot);

        //Closes mailslot system resources
        [DllImport("kernel32.dll", EntryPoint = "CloseHandle")]
        private static extern bool CloseHandle(int hndl);

        [DllImport("kernel32.dll", EntryPoint = "ReadFile")]
        private static extern bool ReadFile(int hndl, StringBuilder msgBt, int szz, out int rdsz, int ovrp);

        [DllImport("kernel32.dll", EntryPoint = "WriteFile")]
        private static extern bool WriteFile(int hndl, StringBuilder msgBt, int szz, out int wrsz, int ovrp);

        [DllImport("kernel32.dll", EntryPoint = "CreateFile")]
        private static extern int CreateFile(string lpFileName,
                                              UInt32 dAccess,
                                              int sShareMode,
                                              int lpSecurityAttributes,
                                              int dwCreationDisposition,
                                              int dwFlagsAndAttributes,
                                              int tmpclt);

        [DllImport("kernel32.dll", EntryPoint = "GetLastError")]
        private static extern int GetLastError();
        #endregion //DLLImports

        #region Constructors
        static MailslotClient()
        {
            slotPath = @"\\.\mailslot\";
        }

        public MailslotClient(string aName)
        {
            hndlSlot = -1;
            slotName = aName;
            try
            {
                // Passing 0 allows messages of any size, and -1 makes reads block until a message
                // arrives. If the name is already registered, the call returns an invalid handle
                // rather than throwing, so check hndlSlot before using it.
                hndlSlot = CreateMailslot(slotPath + slotName, 0, -1, 0);
            }
            catch (Exception)
            {
            }

        }
        #endregion // Constructors

        #region Send and receive
        /// <summary>
        /// MAILSLOT_NO_MESSAGE: the next-message size GetMailslotInfo reports when none is waiting.
        /// </summary>
        private const int noMessage = -1;
        /// <summary>
        /// FILE_SHARE_READ: the mailslot's owner keeps reading while this side writes.
        /// </summary>
        private const int fileShareRead = 1;

        /// <summary>
        /// Writes the message to the mailslot of the same name on every machine of the domain
        /// (\\*\mailslot\ plus the name) when broadcast is set, or else on the machine named by
        /// receiver. Returns false when the slot cannot be opened or the message is not written
        /// whole.
        /// </summary>
        public bool re(StringBuilder msg, bool broadcast, string receiver)
        {
            if (msg == null)
                return false;
            string path = broadcast ? slotNet + slotName : @"\\" + receiver + @"\mailslot\" + slotName;
            int hndl = -1;
            try
            {
                hndl = CreateFile(path, genericWrite, fileShareRead, 0, openExisting, fileAttributeNormal, 0);
                if (hndl == -1)
                    return false;
                int written;
                return WriteFile(hndl, msg, msg.Length, out written, 0) && written == msg.Length;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (hndl != -1)
                    CloseHandle(hndl);
            }
        }

        /// <summary>
        /// Takes the next waiting message out of this mailslot. It asks GetMailslotInfo first, so it
        /// returns null at once, without blocking on the slot's infinite read timeout, when no
        /// message is waiting or the slot was never created.
        /// </summary>
        public StringBuilder hdg()
        {
            if (hndlSlot == -1)
                return null;
            try
            {
                int maxSize = 0, nextSize = 0, count = 0, timeout = 0;
                if (!GetMailslotInfo(hndlSlot, ref maxSize, ref nextSize, ref count, ref timeout))
                    return null;
                if (nextSize == noMessage || count == 0)
                    return null;
                StringBuilder msg = new StringBuilder(nextSize + 1);
                int read;
                if (!ReadFile(hndlSlot, msg, nextSize, out read, 0))
                    return null;
                if (msg.Length > read)
                    msg.Length = read;
                return msg;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion // Send and receive
    }
}
