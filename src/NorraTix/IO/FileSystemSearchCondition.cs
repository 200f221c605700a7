using System;
using System.IO;

namespace NorraTix.IO
{
    /// <summary> Owner for specifying file types in the FileSearchCondition class. </summary>
    [Flags]
    public enum SearchConditionFileTypes
    {
        /// <summary>
        /// None is 0, so (value &amp; None) != 0 is always false; compare with == instead. Any
        /// (0xFF) includes File, Directory and Symlink plus bits with no named member.
        /// </summary>
        None = 0x00000000,

        /// <summary>Any kind of a file.</summary>
        Any = 0x000000FF,

        /// <summary>A file.</summary>
        File = 0x00000001,

        /// <summary>A directory.</summary>
        Directory = 0x00000002,

        /// <summary>A file or directory.</summary>
        FileOrDirectory = 0x00000003,

        /// <summary>A symbolic link.</summary>
        Symlink = 0x00000004
    }

    /// <summary> Owner for specifying file times in the FileSearchCondition class. </summary>
    [Flags]
    public enum SearchConditionFileTimeTypes
    {
        /// <summary>
        /// All is Creation | LastAccess | LastWrite (1 | 2 | 4 = 7).
        /// </summary>
        All = 0x00000007,

        /// <summary>CreationTime.</summary>
        Creation = 0x00000001,

        /// <summary>LastAccessTime.</summary>
        LastAccess = 0x00000002,

        /// <summary>LastWriteTime.</summary>
        LastWrite = 0x00000004,
    }

    /// <summary> An enumeration used by SearchCondition.Matches() to report the result of matching a condition. </summary>
    public enum SearchConditionResult
    {
        /// <summary>
        /// Yes is the zero value, so an unset result reads as Yes.
        /// </summary>
        Yes,
        No,
        OutOfScope,
    }
}
