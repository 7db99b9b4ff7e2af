/*
 * Gathers read-only signature and profile strings with numeric limits, a mask, a default point
 * size, reference dimensions and a fixed-point scale; being abstract with only static members, it
 * is used through its type name and not instantiated directly.
 */
using System;

namespace CgmSupport
{
    abstract class CgmConstants
    {
        public static readonly string Mil28003Signature = "MIL-D-28003";
        public static readonly string Ug180Signature = "UG180";
        public static readonly string WebCgmSignature = "WEBCGM";
        public static readonly string IsoDrawSignature = "ISODRAW";
        public static readonly string Mil28003BasicProfile = "MIL-D-28003A/BASIC-1.2";
        public static readonly string ProfileIdPrefix = "PROFILEID:";
        public const double DefaultPointSize = 30.0;
        public const Int32 MaxPositiveInt16 = 32704;
        public const Int32 HighBitsMask = 49152;
        public const double ReferenceWidth = 105.0;
        public const double ReferenceHeight = 297.0;
        public const double FixedPointScale = 6.103515625E-05;
    }
}
