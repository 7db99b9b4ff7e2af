/*
 * Builds a SharpZipLib ITaggedData from a tag and a slice of a byte array.
 */
using ICSharpCode.SharpZipLib.Zip;

namespace ZipTagging
{
    internal interface ITaggedDataFactory
    {
        ITaggedData Create(short tag, byte[] data, int offset, int count);
    }
}
