namespace CADImport.Extensions.WinApiModule.OleApi
{
    using System;
    using System.Drawing;

    /// <summary>
    /// Bytes of an OLE compound file (see Interop.OleNative.CreateILockBytesOnHGlobal).
    /// </summary>
    internal interface ILockBytes
    {
        /// <summary>
        /// Number of bytes.
        /// </summary>
        long Size { get; }

        /// <summary>
        /// Copies up to count bytes from offset into buffer at index and returns how many were
        /// copied (fewer at the end of the bytes).
        /// </summary>
        int ReadAt(long offset, byte[] buffer, int index, int count);
    }

    /// <summary>
    /// The root storage of a compound file: its streams by name (see
    /// Interop.OleNative.StgOpenStorageOnILockBytes).
    /// </summary>
    internal interface IStorage
    {
        /// <summary>
        /// Names of the streams directly in this storage.
        /// </summary>
        string[] StreamNames { get; }

        /// <summary>
        /// The whole stream with the given name, or null when the storage has none.
        /// </summary>
        byte[] ReadStream(string name);
    }

    /// <summary>
    /// The site an OLE object reports to; OleLoad accepts none (null).
    /// </summary>
    internal interface IOleClientSite
    {
    }

    /// <summary>
    /// An embedded object loaded from its storage (see Interop.OleNative.OleLoad): what it shows is
    /// the picture its server cached in the storage for each aspect.
    /// </summary>
    internal interface IOleObject
    {
        /// <summary>
        /// The cached picture for the aspect (1 content, 2 thumbnail, 4 icon, 8 print); when
        /// none was cached for it, the first cached picture; null when nothing was cached.
        /// </summary>
        Image GetPresentation(int aspect);
    }
}
