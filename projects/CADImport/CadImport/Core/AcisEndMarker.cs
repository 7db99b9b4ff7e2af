/*
 * Base reader for ACIS data that holds two end-of-data marker strings, one for binary ACIS data
 * and one for text. The three variant subclasses add no members of their own.
 */
using System;

namespace CadImport.Core
{
    [Serializable]
    internal class AcisEndMarker : ComplexObjectReader
    {
        private string binaryEndMarker = "End\u000E\u0002of\u000E\u0004ACIS\r\u0004data";
        /// <summary>
        /// The plain-text form of the marker, used for text ACIS data.
        /// </summary>
        private string textEndMarker = "End-of-ACIS-data";
    }

    [Serializable]
    internal class AcisEndMarkerVariantA : AcisEndMarker
    {
    }

    [Serializable]
    internal class AcisEndMarkerVariantB : AcisEndMarker
    {
    }

    [Serializable]
    internal class AcisEndMarkerVariantC : AcisEndMarker
    {
    }
}
