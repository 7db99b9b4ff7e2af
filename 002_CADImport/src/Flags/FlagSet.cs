namespace Flags
{
   using System;

    /// <summary>
    /// A block flag value lies between these two bounds.
    /// </summary>
    internal class FlagSet
    {
        public const uint MaxBlockFlag = 0x200;
        public const uint MinBlockFlag = 0x40;

        public bool Enabled;

    }
	
}
