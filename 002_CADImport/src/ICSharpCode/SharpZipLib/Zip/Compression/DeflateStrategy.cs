namespace ICSharpCode.SharpZipLib.Zip.Compression
{
    /// <summary>
    /// Values 0 to 2 match zlib's default, filtered and Huffman-only strategy numbers.
    /// </summary>
    public enum DeflateStrategy
    {
        Default,
        Filtered,
        HuffmanOnly
    }
}
