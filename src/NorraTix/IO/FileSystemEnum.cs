using System;

namespace NorraTix.IO
{
    /// <summary>
    /// Specifies the resolve action when a destination file already exists.
    /// </summary>
    public enum FileExistsResolveAction
    {
        /// <summary> Ask user confirmation.</summary>
        Confirm,
        /// <summary> Skip all existing files. </summary>
        SkipAll,
        /// <summary> Overwrite all existing files. </summary>
        OverwriteAll,
        /// <summary> Overwrite if the destination file is older. </summary>
        OverwriteOlderFiles,
        /// <summary> Overwrite if the file sizes are different. </summary>
        OverwriteFilesWithDifferentSizes,
        /// <summary> Use custom compare. </summary>
        CustomCompare
    }

    /// <summary>
    /// Specifies the resolve action when a item is a symbolic link.
    /// </summary>
    public enum SymlinksResolveAction
    {
        /// <summary> Automatically follow the symbolic link.</summary>
        Follow,
        /// <summary> Skip the symbolic link.</summary>
        Skip,
        /// <summary> Ask user confirmation.</summary>
        Confirm,
    }
    /// <summary>
    /// Flags that determine the current possible actions that can be taken when the TransferConfirm is raised.
    /// </summary>
    [Flags]
    public enum TransferConfirmNextActions
    {
        /// <summary> The follow link action is possible. </summary>
        FollowLink = 0x00000001,
        /// <summary> The overwrite action is possible. </summary>
        Overwrite = 0x00000002,
        /// <summary> The check and overwrite actions, if the destination item is different, is possible. </summary>
        CheckAndOverwriteFilesWithDifferentSizes = 0x00000004,
        /// <summary> The check and overwrite actions, if the destination item is older, is possible. </summary>
        CheckAndOverwriteOlderFiles = 0x00000008,
        /// <summary> The rename action is possible. </summary>
        Rename = 0x00000010,
        /// <summary> The retry action is possible. </summary>
        Retry = 0x00000020,
        /// <summary> The skip action is possible. </summary>
        Skip = 0x00000040,
        /// <summary> The cancel action is possible. </summary>
        Cancel = 0x00000080,
    }

    /// <summary> 
    /// Specifies the status of a file operation exception. 
    /// </summary>
    public enum FileOperationExceptionStatus
    {
        /// <summary> For default message. </summary>
        UnknownError = 0,
        /// <summary> The operation was cancelled. </summary>
        OperationCancelled = 1,
        /// <summary> Indicated both SourceFileSystem and DestinationFileSystem do not support data transfer. </summary>
        BothSourceAndDestinationDoNotSupportDataTransfer = 2,
        /// <summary> The invalid operation message. </summary>
        InvalidOperation = 3,
        /// <summary> The asynchronous call error message. </summary>
        AsyncCallError = 4,
        /// <summary> File already exists in the specified directory. </summary>
        FileAlreadyExists = 5,
        /// <summary> Link not found. </summary>
        LinkNotFound = 6,
        /// <summary> Unable to create directory. </summary>
        CannotCreateDirectory = 7,
        /// <summary> Operation failed. </summary>
        OperationFailed = 8,
        /// <summary> A symbolic link was detected. </summary>
        LinkDetected = 9,
        /// <summary> A recursive or duplciate item was detected. </summary>
        RecursiveLinkDetected = 10,
        /// <summary> File transfer failed. </summary>
        TransferFailed = 11,
        /// <summary> File or directory not found. </summary>
        FileOrDirectoryNotFound = 12
    }

    /// <summary>
    /// The exception thrown when a file operation fails or is cancelled; Status tells which.
    /// </summary>
    public class FileOperationException : Exception
    {
        private readonly FileOperationExceptionStatus status;

        /// <summary> Initializes a new instance with a message and a status. </summary>
        public FileOperationException( string message, FileOperationExceptionStatus status )
            : base( message )
        {
            this.status = status;
        }

        /// <summary> Initializes a new instance with a message, the exception that caused it and a status. </summary>
        public FileOperationException( string message, Exception innerException, FileOperationExceptionStatus status )
            : base( message, innerException )
        {
            this.status = status;
        }

        /// <summary> Gets the status of the failed operation. </summary>
        public FileOperationExceptionStatus Status
        {
            get { return this.status; }
        }
    }
}
