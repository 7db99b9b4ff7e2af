/*
 * Groups two indices, a byte kind, a scale and an offset as internal fields.
 */
using System;

namespace BSplines
{
    [Serializable]
    class SizeRecord
    {
        #region ATTRIBUTE
        internal int FirstIndex;
        internal int SecondIndex;
        internal byte Kind;
        internal double Scale;
        internal double Offset;
        #endregion
    }
}
