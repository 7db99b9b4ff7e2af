/*
 * ObjectTable holds table bounds, counters, a name and an untyped item list that starts empty.
 * Crc32Table holds CRC parameters and two 256-entry uint lookup arrays.
 */
using System;
using System.Collections;

namespace CadImport.Core
{
    [Serializable]
    internal class ObjectTable
    {
        private int start;
        private int end;
        private int count;
        private int size;
        private int flags;
        private string name;
        private int maxId;
        public ArrayList Items;

        public ObjectTable()
        {
            Items = new ArrayList();
        }
    }

    internal class Crc32Table
    {
        private uint polynomial;
        private uint initialValue;
        private uint finalXor;
        private uint[] table = new uint[256];
        private uint[] reflectedTable = new uint[256];
    }
}
