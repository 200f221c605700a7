using System;

namespace NorraTix.IO
{
    /// <summary>
    /// Represents a name-based search condition: the item's name is matched against one or more
    /// wildcard masks separated by ';', ignoring case.
    /// </summary>
    public class NameSearchCondition : SearchCondition
    {
        private readonly string[] masks;

        /// <summary>
        /// Initializes a new instance of the NameSearchCondition class.
        /// </summary>
        /// <param name="fileMasks">Masks such as "*.txt;*.doc", with '*' and '?' wildcards.</param>
        public NameSearchCondition( string fileMasks )
            : base( SearchConditionFileTypes.Any )
        {
            if( fileMasks == null )
                throw new ArgumentNullException( "fileMasks" );

            if( fileMasks.Trim().Length == 0 )
                throw new ArgumentException( ErrorMessages.FileMasksEmptyMessage, "fileMasks" );

            if( fileMasks.IndexOfAny( FileSystemPath.SeparatorCharacters ) >= 0 )
                throw new ArgumentException( ErrorMessages.FileMasksContainsPathMessage, "fileMasks" );

            this.masks = fileMasks.Split( new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries );
        }

        /// <summary> Specifies whether the name of the specified file matches one of the masks. </summary>
        /// <param name="file">The file.</param>
        /// <returns>true if the name matches a mask; otherwise false.</returns>
        public override bool Matches( IFileInfo file )
        {
            if( file == null )
                throw new ArgumentNullException( "file" );

            foreach( string mask in this.masks )
            {
                if( WildcardMatcher.Matches( mask.Trim(), file.Name, true ) )
                    return true;
            }
            return false;
        }
    }
}
