using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace NorraTix.IO
{
    /// <summary>
    /// Yes is 0, so default(CanGetStreamResult) reads as Yes.
    /// </summary>
    public enum CanGetStreamResult
    {
        Yes = 0,
        No = 1,
        TargetFirst = 2,
    }

    /// <summary>
    /// Kept separate from IFileSystem, so only implementations that opt in expose attribute
    /// setting, by IFileInfo or by path.
    /// </summary>
    public interface IDiskCompatibleFileSystem
    {
        void SetFileAttributes( IFileInfo info, FileAttributes attributes );
        void SetFileAttributes( string file, FileAttributes attributes );

    }

    /// <summary>
    /// Provides flags that represent the supported features in the file system.
    /// </summary>
    [Flags]
    public enum FileSystemFeatures
    {
        /// <summary> File system will reconnect after cancelling. </summary>
        ReconnectAfterCancel = 0x00000004,
        /// <summary> List directory. </summary>
        ListDirectory = 0x00000008,
        /// <summary> All options are supported.</summary>
        All = 0xFFFF,

        /// <summary> Copy a local file to a FTP server. Apply to FileSystemRemoteFtp only.</summary>
        CopyFileFromOtherSystem = 0x00000010,
        /// <summary> Copy a file on a FTP server to a local drive. Apply to FileSystemRemoteFtp only.</summary>
        CopyFileToOtherSystem = 0x00000020,

        /// <summary> Server will resolve symlinks. Apply to FileSystemRemoteFtp only. </summary>
        ResolveSymlink = 0x00000040,

        /// <summary>ResumeCopyFrom. </summary>
        ResumeCopyFrom = 0x00000080,

        /// <summary>ResumeCopyTo. </summary>
        ResumeCopyTo = 0x00000100,

        /// <summary>Store the additional file attributes in the collected files. </summary>
        StoreFileAttributes = 0x00000200,
    }

    /// <summary>
    /// Default is the zero value, so an unset result reads as Default rather than Equal or
    /// NotEqual.
    /// </summary>
    public enum FileComparisonResult
    {
        Default,
        Equal,
        NotEqual
    }
}
