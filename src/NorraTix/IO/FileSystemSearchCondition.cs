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

    /// <summary>
    /// Base class of the conditions that listings, deletions, sizes and transfers filter items by.
    /// </summary>
    public abstract class SearchCondition
    {
        private readonly SearchConditionFileTypes fileTypes;

        /// <summary>
        /// Initializes a new instance of the SearchCondition class.
        /// </summary>
        /// <param name="fileTypes">The types of file the condition applies to.</param>
        protected SearchCondition( SearchConditionFileTypes fileTypes )
        {
            this.fileTypes = fileTypes;
        }

        /// <summary> Specifies whether the specified file matches the search condition or not. </summary>
        /// <param name="file">The file.</param>
        /// <returns>true if the specified file matches the search condition; otherwise false.</returns>
        public abstract bool Matches( IFileInfo file );

        /// <summary>
        /// Reports OutOfScope for an item whose kind is not among the condition's file types,
        /// otherwise Yes or No as Matches tells.
        /// </summary>
        internal SearchConditionResult Evaluate( IFileInfo file )
        {
            SearchConditionFileTypes kind = file.IsSymlink ? SearchConditionFileTypes.Symlink
                : file.IsDirectory ? SearchConditionFileTypes.Directory : SearchConditionFileTypes.File;
            if( ( this.fileTypes & kind ) == 0 )
                return SearchConditionResult.OutOfScope;

            return this.Matches( file ) ? SearchConditionResult.Yes : SearchConditionResult.No;
        }
    }

    /// <summary>
    /// Matches an item that every one of its conditions matches.
    /// </summary>
    public class AndSearchCondition : SearchCondition
    {
        private readonly SearchCondition[] conditions;

        /// <summary>
        /// Initializes a new instance of the AndSearchCondition class.
        /// </summary>
        /// <param name="conditions">Two or more conditions.</param>
        public AndSearchCondition( params SearchCondition[] conditions )
            : base( SearchConditionFileTypes.Any )
        {
            if( conditions == null || conditions.Length < 2 )
                throw new ArgumentException( ErrorMessages.AndSearchConditionMessage, "conditions" );

            this.conditions = conditions;
        }

        /// <summary> Specifies whether the specified file matches every condition. </summary>
        public override bool Matches( IFileInfo file )
        {
            foreach( SearchCondition condition in this.conditions )
                if( condition.Evaluate( file ) != SearchConditionResult.Yes )
                    return false;
            return true;
        }
    }

    /// <summary>
    /// Matches an item that at least one of its conditions matches.
    /// </summary>
    public class OrSearchCondition : SearchCondition
    {
        private readonly SearchCondition[] conditions;

        /// <summary>
        /// Initializes a new instance of the OrSearchCondition class.
        /// </summary>
        /// <param name="conditions">The conditions.</param>
        public OrSearchCondition( params SearchCondition[] conditions )
            : base( SearchConditionFileTypes.Any )
        {
            this.conditions = conditions;
        }

        /// <summary> Specifies whether the specified file matches any of the conditions. </summary>
        public override bool Matches( IFileInfo file )
        {
            foreach( SearchCondition condition in this.conditions )
                if( condition.Evaluate( file ) == SearchConditionResult.Yes )
                    return true;
            return false;
        }
    }
}
