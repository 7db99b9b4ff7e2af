/*
 * Forwards the core Stream members to an inner stream and tracks whether it owns that stream.
 * Close closes only a stream this class opened from a path. A stream passed in is left open for
 * its caller.
 */
using System.IO;

namespace ZipTagFactories
{
    class StreamWrapper : Stream
    {
        #region ATTRIBUTE
        bool ownsStream;
        Stream baseStream;
        #endregion
        #region CONSTRUCTORS & ETC
        public StreamWrapper(string name)
        {
            // Opens an existing file for reading and writing; FileMode.Open throws if the file is
            // absent.
            baseStream = new FileStream(name, FileMode.Open, FileAccess.ReadWrite);

            ownsStream = true;
        }

        /// <summary>
        /// ownsStream stays false here, so Close detaches this stream but does not close the
        /// caller's stream.
        /// </summary>
        public StreamWrapper(Stream stream)
        {
            baseStream = stream;
        }
        #endregion
        #region PROPERTIES
        public override bool CanRead
        {
            get { return baseStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return baseStream.CanSeek; }
        }

        public override bool CanTimeout
        {
            get { return baseStream.CanTimeout; }
        }

        public override long Length
        {
            get { return baseStream.Length; }
        }

        public override long Position
        {
            get { return baseStream.Position; }
            set { baseStream.Position = value; }
        }

        public override bool CanWrite
        {
            get { return baseStream.CanWrite; }
        }
        #endregion
        #region METHODS
        public override void Flush()
        {
            baseStream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return baseStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            baseStream.SetLength(value);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return baseStream.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            baseStream.Write(buffer, offset, count);
        }

        public override void Close()
        {
            // The field is cleared before closing, so a repeated Close finds null and does
            // nothing. After Close, the forwarding members reach a null stream and throw.
            Stream temp = baseStream;
            baseStream = null;

            if (ownsStream && temp != null)
            {
                ownsStream = false;
                temp.Close();
            }
        }
        #endregion
    }
}
