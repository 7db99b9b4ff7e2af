/*
 * Gives byte-level access to 32-bit and 16-bit integers by placing the integer and its bytes at
 * the same memory offsets, so writing one view changes the other. Byte b0 sits at the lowest
 * address, so which end of the number it holds follows the machine's byte order; on little-endian
 * hardware b0 is the least significant byte.
 */
using System;
using System.Runtime.InteropServices;

namespace CADImport
{
  [StructLayout(LayoutKind.Explicit)]
  internal struct Int32Bytes
  {
    [FieldOffset(0)]
    public int i32;
    [FieldOffset(0)]
    public byte b0;
    [FieldOffset(1)]
    public byte b1;
    [FieldOffset(2)]
    public byte b2;
    [FieldOffset(3)]
    public byte b3;

    public Int32Bytes(int value)
    {
      // A struct constructor must assign every field before it returns; the bytes are zeroed
      // first, and the later write of i32 then fills all four of them.
      b0 = b1 = b2 = b3 = 0;
      i32 = value;
    }

    public Int32Bytes(byte byte0, byte byte1, byte byte2, byte byte3)
    {
      // i32 is zeroed before the bytes because writing it afterwards would overwrite the four
      // bytes just set.
      i32 = 0;
      b0 = byte0;
      b1 = byte1;
      b2 = byte2;
      b3 = byte3;
    }

    public Int32Bytes(byte[] bytes)
    {
      i32 = 0;
      b0 = bytes[0];
      b1 = bytes[1];
      b2 = bytes[2];
      b3 = bytes[3];
    }

    public Int32Bytes(byte[] bytes, int index)
    {
      i32 = 0;
      // Reads four consecutive bytes starting at index, so index + 3 must lie within the array.
      b0 = bytes[index];
      b1 = bytes[index + 1];
      b2 = bytes[index + 2];
      b3 = bytes[index + 3];
    }

    public Int32Bytes(System.Collections.ArrayList bytes)
    {
      i32 = 0;
      // Each element must be a boxed byte; the cast unboxes it and throws InvalidCastException for
      // any other boxed type, such as an int.
      b0 = (byte)bytes[0];
      b1 = (byte)bytes[1];
      b2 = (byte)bytes[2];
      b3 = (byte)bytes[3];
    }

    public Int32Bytes(System.Collections.ArrayList bytes, int index)
    {
      i32 = 0;
      b0 = (byte)bytes[index];
      b1 = (byte)bytes[index + 1];
      b2 = (byte)bytes[index + 2];
      b3 = (byte)bytes[index + 3];
    }

    public byte this[int index]
    {
      get //where index = 0, 1, 2, 3
      {
        // Indexes outside 0 to 3 read as zero, and writes to them are ignored.
        switch(index)
        {
          case 0 : return b0;
          case 1 : return b1;
          case 2 : return b2;
          case 3 : return b3;
          default: return 0;
        }
      }
      set
      {
        switch(index)
        {
          case 0 : b0 = value; break;
          case 1 : b1 = value; break;
          case 2 : b2 = value; break;
          case 3 : b3 = value; break;
          default: break;
        }
      }
    }
  }

  /// <summary>
  /// Same overlay for a 16-bit unsigned value and its two bytes.
  /// </summary>
  [StructLayout(LayoutKind.Explicit)]
  internal struct UShortBytes
  {
    [FieldOffset(0)]
    public UInt16 uInt16;
    [FieldOffset(0)]
    public byte b0;
    [FieldOffset(1)]
    public byte b1;
    
    public UShortBytes(ushort value)
    {
      b0 = b1 = 0;
      uInt16 = value;
    }

    public UShortBytes(byte byte0, byte byte1)
    {
      uInt16 = 0;
      b0 = byte0;
      b1 = byte1;
    }

    public UShortBytes(byte[] bytes)
    {
      uInt16 = 0;
      b0 = bytes[0];
      b1 = bytes[1];
    }

    public UShortBytes(byte[] bytes, int index)
    {
      uInt16 = 0;
      this.b0 = bytes[index];
      this.b1 = bytes[index + 1];
    }

    public UShortBytes(System.Collections.ArrayList bytes)
    {
      uInt16 = 0;
      b0 = (byte)bytes[0];
      b1 = (byte)bytes[1];
    }

    public UShortBytes(System.Collections.ArrayList bytes, int index)
    {
      uInt16 = 0;
      b0 = (byte)bytes[index];
      b1 = (byte)bytes[index + 1];
    }

    public byte this[int index]
    {
      get //where index = 0, 1
      {
        switch (index)
        {
          case 0: return b0;
          case 1: return b1;
          default: return 0;
        }
      }
      set
      {
        switch (index)
        {
          case 0: b0 = value; break;
          case 1: b1 = value; break;
          default: break;
        }
      }
    }
  }
}
