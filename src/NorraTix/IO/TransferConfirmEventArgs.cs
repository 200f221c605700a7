using System;

namespace NorraTix.IO
{
    /// <summary> Provides data for the TransferConfirm event of the FileSystem. </summary>
    [Serializable]
    public class TransferConfirmEventArgs : EventArgs
    {
        /// <summary>
        /// nextAction and newName are the only fields a handler can change; every other field is
        /// fixed at construction.
        /// </summary>
        private TransferConfirmNextActions nextAction;
        private readonly Exception exception;
        private readonly TransferConfirmReason confirmReason;
        private readonly TransferConfirmNextActions allowedActions;
        private string newName;
        private readonly string message;
        private readonly FileSystem sourceFileSystem;
        private readonly IFileInfo sourceFileInfo;
        private readonly FileSystem destinationFileSystem;
        private readonly IFileInfo destinationFileInfo;

        /// <summary>
        /// The constructor stores nextAction without checking it against allowedActions. Only the
        /// NextAction setter enforces that check.
        /// </summary>
        internal TransferConfirmEventArgs( string message, FileSystem sourceFileSystem, IFileInfo sourceItemInfo, FileSystem destinationFileSystem, IFileInfo destinationItemInfo, TransferConfirmNextActions nextAction, TransferConfirmNextActions allowedActions, Exception exception, TransferConfirmReason confirmReason )
        {
            this.message = message;
            this.exception = exception;
            this.nextAction = nextAction;
            this.allowedActions = allowedActions;
            this.sourceFileSystem = sourceFileSystem;
            this.sourceFileInfo = sourceItemInfo;
            this.destinationFileSystem = destinationFileSystem;
            this.destinationFileInfo = destinationItemInfo;
            this.confirmReason = confirmReason;
        }

        /// <summary> Determine whether a specific action is possible for the current list of possible actions. </summary>
        /// <param name="action">The action to check.</param>
        /// <returns>true if the specific action is possible, false otherwise.</returns>
        public bool CanPerform( TransferConfirmNextActions action )
        {
            // Any overlapping bit counts. With allowed = Skip (0x40), asking about Overwrite |
            // Skip (0x42) returns true, while asking about 0 always returns false.
            return ( ( action & this.allowedActions ) != 0 );
        }

        /// <summary> Gets the Exception object that represents an exception in the remote file system. </summary>
        public Exception Exception
        {
            get { return this.exception; }
        }

        /// <summary> Gets or sets the name resolved as the new name. </summary>
        /// <exception cref="ArgumentNullException">The path parameter is null.</exception>
        /// <exception cref="ArgumentException">
        ///		<para>The path is empty.</para>
        ///		<para>The path contains one or more invalid characters. The InvalidPathChars property gets a list of invalid path characters.</para>
        ///		<para>The path contains one or more directory separators. The DirectorySeparators property gets a list of directory separator characters.</para>
        /// </exception>
        public string NewName
        {
            get { return this.newName; }
            set
            {
                if( value == null )
                    throw new ArgumentNullException( "value", ErrorMessages.PathNullMessage );

                if( value.Length == 0 )
                    throw new ArgumentException( ErrorMessages.PathEmptyMessage, "value" );

                // Checks against the destination file system's characters. If the args were built
                // with a null destination file system, this throws NullReferenceException.
                if( value.IndexOfAny( this.destinationFileSystem.InvalidPathChars ) >= 0 )
                    throw new ArgumentException( string.Format(
                        "NewName '{0}' contains one or more invalid characters. File name cannot be change to the specified name.", value ), "value" );

                // NewName must be a bare name, not a path, so "sub/x.txt" is rejected. Only Length
                // is tested above, so a whitespace-only name passes.
                if( value.IndexOfAny( this.destinationFileSystem.DirectorySeparators ) >= 0 )
                    throw new ArgumentException( string.Format(
                        "NewName '{0}' contains one or more directory separators which are not allowed.", value ), "value" );

                this.newName = value;
            }
        }

        /// <summary>
        /// Contains the same bits that CanPerform tests and the NextAction setter checks against.
        /// </summary>
        public TransferConfirmNextActions PossibleNextActions
        {
            get { return this.allowedActions; }
        }

        /// <summary>Gets the next recommended action you should take.</summary>
        /// <exception cref="ArgumentException">
        /// Indicates that the specified action cannot be selected in the current state. Use Actions property or CanPerform method to determine whether an action is possible.
        /// </exception>
        public TransferConfirmNextActions NextAction
        {
            get { return this.nextAction; }
            set
            {
                // Because CanPerform accepts any overlapping bit, a combined value passes if one
                // of its bits is allowed, and it is stored as given.
                if( !this.CanPerform( value ) )
                    throw new ArgumentException( string.Format(
                         "The specified action ({0}) cannot be selected in the current state. Use Actions property or CanPerform method to determine whether an action is possible.",
                         value ), "value" );

                this.nextAction = value;
            }
        }

        /// <summary>Gets the message that the event handler should display to the user.</summary>
        public string Message
        {
            get { return this.message; }
        }

        /// <summary>Gets the reason of the confirmation.</summary>
        public TransferConfirmReason ConfirmReason
        {
            get { return this.confirmReason; }
        }

        #region SourceFileSystem

        /// <summary>Gets the file system owning the source file or directory.</summary>
        public FileSystem SourceFileSystem
        {
            get { return this.sourceFileSystem; }
        }

        /// <summary>Gets an IFileInfo object that contains the information about the source file or directory.</summary>
        public IFileInfo SourceFileInfo
        {
            get { return this.sourceFileInfo; }
        }

        #endregion SourceFileSystem

        #region DestinationFileSystem

        /// <summary>Gets the file system owning the destination file or directory.</summary>
        public FileSystem DestinationFileSystem
        {
            get { return this.destinationFileSystem; }
        }

        /// <summary>Gets an IFileInfo object that contains the information about the destination file or directory.</summary>
        public IFileInfo DestinationFileInfo
        {
            get { return this.destinationFileInfo; }
        }

        #endregion DestinationFileSystem
    }
}
