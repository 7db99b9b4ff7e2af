/*
 * Groups an index, count, kind byte, scale and offset.
 */
using System;

namespace CADImport.Sorting
{
  [Serializable]
  internal class FormatData
  {
    internal int  Index;
    internal int  Count;
    internal byte Kind;
    internal double Scale;
    internal double Offset;
  }
}
