using System;
using System.Text;
using System.IO;

using System.Runtime.InteropServices;

namespace CADImport.DWG
{
    /// <summary>
    /// A record is 9 bytes: one ID byte, then seeker and size as 4-byte integers in machine byte
    /// order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 9)]
    internal struct SectionLocatorRecord
    {
        private Byte recordID;
        private Int32 seeker;
        private Int32 size;
        private Byte[] arr_ref;
        private int _index;

        public SectionLocatorRecord(Byte id, Int32 seeker, Int32 size)
        {
            recordID = id;
            this.seeker = seeker;
            this.size = size;
            this.arr_ref = null;
            this._index = -1;
        }

        public Byte RecordID
        {
            get { return recordID; }
            // Setters also write into the buffer given to ReadFromBuffer. That call must come
            // first, because arr_ref is null until then.
            set 
            {
                recordID = value;
                Buffer.SetByte(arr_ref, _index, recordID);
            }
        }

        public Int32 Seeker
        {
            get { return seeker; }
            set 
            {
                seeker = value;
                Buffer.BlockCopy(BitConverter.GetBytes(seeker), 0, arr_ref, _index+1,4);
            }
        }

        public Int32 Size
        {
            get { return size; }
            set 
            {
                size = value;
                Buffer.BlockCopy(BitConverter.GetBytes(size), 0, arr_ref, _index+5, 4);
            }
        }

        /// <summary>
        /// Keeps a reference to the caller's buffer, not a copy, so later setter writes change that
        /// array at this index.
        /// </summary>
        public void ReadFromBuffer(byte[] buffer, int index) {
            arr_ref = buffer;
            _index = index;
            recordID = buffer[index++];
            seeker = BitConverter.ToInt32(buffer, index);
            index += 4;
            size = BitConverter.ToInt32(buffer, index);
        }

        public byte[] ToBytes()
        {
            // When bound to a buffer, the 9 bytes are copied from it, so any setter writes are
            // included.
            if (arr_ref != null)
            {
                byte[] result = new byte[9];
                Buffer.BlockCopy(arr_ref, _index, result, 0, result.Length);
                return result;
            }
            
            MemoryStream ms = new MemoryStream(9);
            ms.WriteByte((Byte)recordID);
            ms.Write(BitConverter.GetBytes(seeker),0,4);
            ms.Write(BitConverter.GetBytes(size),0,4);
            return ms.ToArray();
        }
    }
}
