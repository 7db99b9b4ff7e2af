using System.Runtime.InteropServices;

namespace CadImport.Core
{
    /// <summary>
    /// Size 104 sets only the marshalled layout size. The arrays are separate heap objects.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 104)]
       internal class CompressionContext
    {
       internal int BitBuffer = 0;
       internal int BitCount = 0;
       internal int Position = 0;
       internal byte[] LiteralBuffer = new byte[25];
       internal char[] CharBuffer = new char[59]; 	
       internal int OutputLength;
       internal int Checksum;
    }
}
