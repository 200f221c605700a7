namespace NorraTix.IO
{
    /// <summary>
    /// Options of the TransferFiles method.
    /// </summary>
    public class TransferOptions
    {
        private bool buildDirectoryTreeBeforeTransfer;
        private bool createEmptyDirectory;
        private bool recursive;
        private SearchCondition searchCondition;
        private FileExistsResolveAction fileExistsResolveAction;
        private SymlinksResolveAction symlinksResolveAction;
        private bool setFileDateTime;
        private bool moveFiles;
        private bool failedOnSetFileDateTimeError;
        private bool searchConditionCombinedWithMasksInSourcePath;
        private FileComparer comparer;
        private object[] srcConnectionParameters;
        private object[] destConnectionParameters;
        private object[] srcAuthenticationParameters;
        private object[] destAuthenticationParameters;
        /// <summary>
        /// Set by Synchronize, so each transferred file raises the Sync events.
        /// </summary>
        internal bool synchronizeMode;

        /// <summary>
        /// Initializes a new instance of the TransferOptions class.
        /// </summary>
        /// <param name="buildDirectoryTreeBeforeTransfer">Whether to list the whole source tree before transferring.</param>
        /// <param name="createEmptyDirectory">Whether to create directories that hold nothing to transfer.</param>
        /// <param name="recursive">Whether to transfer subdirectories.</param>
        /// <param name="searchCondition">The condition the transferred items must match, or null.</param>
        /// <param name="fileExistsResolveAction">What to do when a destination file exists.</param>
        /// <param name="symlinksResolveAction">What to do with a symbolic link.</param>
        /// <param name="setFileDateTime">Whether a transferred file gets the last write time of its source.</param>
        public TransferOptions( bool buildDirectoryTreeBeforeTransfer, bool createEmptyDirectory, bool recursive, SearchCondition searchCondition, FileExistsResolveAction fileExistsResolveAction, SymlinksResolveAction symlinksResolveAction, bool setFileDateTime )
        {
            this.buildDirectoryTreeBeforeTransfer = buildDirectoryTreeBeforeTransfer;
            this.createEmptyDirectory = createEmptyDirectory;
            this.recursive = recursive;
            this.searchCondition = searchCondition;
            this.fileExistsResolveAction = fileExistsResolveAction;
            this.symlinksResolveAction = symlinksResolveAction;
            this.setFileDateTime = setFileDateTime;
        }

        /// <summary> Gets or sets whether to list the whole source tree before transferring. </summary>
        public bool BuildDirectoryTreeBeforeTransfer
        {
            get { return this.buildDirectoryTreeBeforeTransfer; }
            set { this.buildDirectoryTreeBeforeTransfer = value; }
        }

        /// <summary> Gets or sets whether to create directories that hold nothing to transfer. </summary>
        public bool CreateEmptyDirectory
        {
            get { return this.createEmptyDirectory; }
            set { this.createEmptyDirectory = value; }
        }

        /// <summary> Gets or sets whether to transfer subdirectories. </summary>
        public bool Recursive
        {
            get { return this.recursive; }
            set { this.recursive = value; }
        }

        /// <summary> Gets or sets the condition the transferred items must match; null matches every item. </summary>
        public SearchCondition SearchCondition
        {
            get { return this.searchCondition; }
            set { this.searchCondition = value; }
        }

        /// <summary> Gets or sets what to do when a destination file exists. </summary>
        public FileExistsResolveAction FileExistsResolveAction
        {
            get { return this.fileExistsResolveAction; }
            set { this.fileExistsResolveAction = value; }
        }

        /// <summary> Gets or sets what to do with a symbolic link. </summary>
        public SymlinksResolveAction SymlinksResolveAction
        {
            get { return this.symlinksResolveAction; }
            set { this.symlinksResolveAction = value; }
        }

        /// <summary> Gets or sets whether a transferred file gets the last write time of its source. </summary>
        public bool SetFileDateTime
        {
            get { return this.setFileDateTime; }
            set { this.setFileDateTime = value; }
        }

        /// <summary> Gets or sets whether to delete each source file once it is transferred. </summary>
        public bool MoveFiles
        {
            get { return this.moveFiles; }
            set { this.moveFiles = value; }
        }

        /// <summary> Gets or sets whether a failure to set a file time fails the transfer. </summary>
        public bool FailedOnSetFileDateTimeError
        {
            get { return this.failedOnSetFileDateTimeError; }
            set { this.failedOnSetFileDateTimeError = value; }
        }

        /// <summary> Gets or sets whether masks in the source path are combined with SearchCondition by AND (true) or by OR (false). </summary>
        public bool SearchConditionCombinedWithMasksInSourcePath
        {
            get { return this.searchConditionCombinedWithMasksInSourcePath; }
            set { this.searchConditionCombinedWithMasksInSourcePath = value; }
        }

        /// <summary> Gets or sets the comparer of the CustomCompare action; it returns true for equal files. </summary>
        public FileComparer Comparer
        {
            get { return this.comparer; }
            set { this.comparer = value; }
        }

        /// <summary> Gets or sets the parameters used to connect the source file system, when it is remote. </summary>
        public object[] SrcConnectionParameters
        {
            get { return this.srcConnectionParameters; }
            set { this.srcConnectionParameters = value; }
        }

        /// <summary> Gets or sets the parameters used to connect the destination file system, when it is remote. </summary>
        public object[] DestConnectionParameters
        {
            get { return this.destConnectionParameters; }
            set { this.destConnectionParameters = value; }
        }

        /// <summary> Gets or sets the parameters used to authenticate on the source file system, when it is remote. </summary>
        public object[] SrcAuthenticationParameters
        {
            get { return this.srcAuthenticationParameters; }
            set { this.srcAuthenticationParameters = value; }
        }

        /// <summary> Gets or sets the parameters used to authenticate on the destination file system, when it is remote. </summary>
        public object[] DestAuthenticationParameters
        {
            get { return this.destAuthenticationParameters; }
            set { this.destAuthenticationParameters = value; }
        }
    }
}
