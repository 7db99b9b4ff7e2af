/*
 * Adds a handle and a counter to the serializable entity object reader base.
 */
using System;

namespace CadImport.Core
{
    [Serializable]
    internal class ReaderState : EntityObjectReader
    {
        protected ulong Handle;
        protected int Count;
    }
}
