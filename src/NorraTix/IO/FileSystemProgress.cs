using System;

namespace NorraTix.IO
{
    /// <exclude/>
    public delegate void FileSystemProgressEventHandler ( object sender, FileSystemProgressEventArgs e );

    /// <summary>
    /// Provides data for the Progress event of the FileSystem. Every value given to the
    /// constructor can be read back; a handler may set Skip, ComparisonResult and either path.
    /// </summary>
    public class FileSystemProgressEventArgs : EventArgs
    {
        private readonly object userObject;
        private readonly TransferState state;
        private readonly long bytesTransferred;
        private readonly long bytesPerSecond;
        private readonly FileSystem sourceFileSystem;
        private string sourcePath;
        private readonly IFileInfo sourceFileInfo;
        private readonly FileSystem destinationFileSystem;
        private string destinationPath;
        private readonly IFileInfo destinationFileInfo;
        private readonly string message;
        private readonly long totalBytesTransferred;
        private readonly long totalBytes;
        private readonly long length;
        private readonly Exception exception;
        private bool skip;
        private bool sourcePathChanged;
        private bool destinationPathChanged;
        private FileComparisonResult comparisonResult;

        internal FileSystemProgressEventArgs( object userObject, TransferState state, long bytesTransferred, long bytesPerSecond, FileSystem sourceFileSystem, string sourcePath, IFileInfo sourceFileInfo, FileSystem destinationFileSystem, string destinationPath, IFileInfo destinationFileInfo, string message, long totalBytesTransferred, long totalBytes, long length, Exception exception )
        {
            this.userObject = userObject;
            this.state = state;
            this.bytesTransferred = bytesTransferred;
            this.bytesPerSecond = bytesPerSecond;
            this.sourceFileSystem = sourceFileSystem;
            this.sourcePath = sourcePath;
            this.sourceFileInfo = sourceFileInfo;
            this.destinationFileSystem = destinationFileSystem;
            this.destinationPath = destinationPath;
            this.destinationFileInfo = destinationFileInfo;
            this.message = message;
            this.totalBytesTransferred = totalBytesTransferred;
            this.totalBytes = totalBytes;
            this.length = length;
            this.exception = exception;
        }

        /// <summary> Gets the user object of the transfer. </summary>
        public object UserObject
        {
            get { return this.userObject; }
        }

        /// <summary> Gets the state of the operation. </summary>
        public TransferState State
        {
            get { return this.state; }
        }

        /// <summary> Gets the number of bytes of the current file transferred so far. </summary>
        public long BytesTransferred
        {
            get { return this.bytesTransferred; }
        }

        /// <summary> Gets the transfer speed in bytes per second. </summary>
        public long BytesPerSecond
        {
            get { return this.bytesPerSecond; }
        }

        /// <summary> Gets the source file system. </summary>
        public FileSystem SourceFileSystem
        {
            get { return this.sourceFileSystem; }
        }

        /// <summary> Gets or sets the source path; a new value is used by the operation. </summary>
        public string SourcePath
        {
            get { return this.sourcePath; }
            set
            {
                this.sourcePathChanged = true;
                this.sourcePath = value;
            }
        }

        /// <summary> Gets whether a handler has set SourcePath. </summary>
        public bool SourcePathChanged
        {
            get { return this.sourcePathChanged; }
        }

        /// <summary> Gets the source file or directory. </summary>
        public IFileInfo SourceFileInfo
        {
            get { return this.sourceFileInfo; }
        }

        /// <summary> Gets the destination file system. </summary>
        public FileSystem DestinationFileSystem
        {
            get { return this.destinationFileSystem; }
        }

        /// <summary> Gets or sets the destination path; a new value is used by the operation. </summary>
        public string DestinationPath
        {
            get { return this.destinationPath; }
            set
            {
                this.destinationPathChanged = true;
                this.destinationPath = value;
            }
        }

        /// <summary> Gets whether a handler has set DestinationPath. </summary>
        public bool DestinationPathChanged
        {
            get { return this.destinationPathChanged; }
        }

        /// <summary> Gets the destination file or directory. </summary>
        public IFileInfo DestinationFileInfo
        {
            get { return this.destinationFileInfo; }
        }

        /// <summary> Gets the message of the event. </summary>
        public string Message
        {
            get { return this.message; }
        }

        /// <summary> Gets the number of bytes of the whole job transferred so far. </summary>
        public long TotalBytesTransferred
        {
            get { return this.totalBytesTransferred; }
        }

        /// <summary> Gets the number of bytes of the whole job. </summary>
        public long TotalBytes
        {
            get { return this.totalBytes; }
        }

        /// <summary> Gets the length of the current file. </summary>
        public long Length
        {
            get { return this.length; }
        }

        /// <summary> Gets the exception the event reports, if any. </summary>
        public Exception Exception
        {
            get { return this.exception; }
        }

        /// <summary> Gets or sets whether to skip the current item. </summary>
        public bool Skip
        {
            get { return this.skip; }
            set { this.skip = value; }
        }

        /// <summary> Gets or sets the result of comparing the two files; a handler may decide it. </summary>
        public FileComparisonResult ComparisonResult
        {
            get { return this.comparisonResult; }
            set { this.comparisonResult = value; }
        }
    }
}
