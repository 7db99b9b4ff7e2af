/*
 * Contract that builds a SharpZipLib ITaggedData from a tag and a range of bytes, given as offset
 * and count.
 */
using ICSharpCode.SharpZipLib.Zip;

namespace ZipTagFactories
{
	internal interface ITaggedDataFactory
	{
		ITaggedData Create(short tag, byte[] data, int offset, int count);		
	}
}
