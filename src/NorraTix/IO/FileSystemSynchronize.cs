using System;

namespace NorraTix.IO
{
    /// <summary>
    /// The type of the synchronize change.
    /// </summary>
    public enum SyncChangeType
    {
        /// <summary> A new file is created. </summary>
        Create,
        /// <summary> A file is updated. </summary>
        Update,
        /// <summary> A file is deleted. </summary>
        Delete,
        /// <summary> A file is renamed. </summary>
        Rename,
    }

    /// <summary>
    /// Provides data for the SyncAppliedChange event of the FileSystem.
    /// </summary>
    [Serializable]
    public class SyncAppliedChangeEventArgs : EventArgs
    {
        /// <summary>
        /// All three fields are set only by the internal constructor, so handlers cannot change
        /// them. With [Serializable], the IFileInfo instances held here must also be serializable
        /// for the args to serialize.
        /// </summary>
        private readonly SyncChangeType changeType;
        private readonly IFileInfo newFile;
        private readonly IFileInfo oldFile;

        internal SyncAppliedChangeEventArgs( SyncChangeType changeType, IFileInfo newFile, IFileInfo oldFile )
        {
            this.changeType = changeType;
            this.newFile = newFile;
            this.oldFile = oldFile;
        }

        /// <summary>
        /// Gets the type of change applied.
        /// </summary>
        public SyncChangeType ChangeType
        {
            get { return this.changeType; }
        }

        /// <summary>
        /// Gets the new file which is created.
        /// </summary>
        public IFileInfo NewFile
        {
            get { return this.newFile; }
        }

        /// <summary>
        /// Gets the original file version.
        /// </summary>
        public IFileInfo OldFile
        {
            get { return this.oldFile; }
        }
    }

    /// <exclude/>
    public delegate void SyncAppliedChangeEventHandler ( object sender, SyncAppliedChangeEventArgs e );

    /// <summary>
    /// Provides data for the SyncApplyingChange event of the FileSystem.
    /// </summary>
    [Serializable]
    public class SyncApplyingChangeEventArgs : EventArgs
    {
        private readonly SyncChangeType changeType;
        private readonly IFileInfo newFile;
        private readonly IFileInfo oldFile;
        /// <summary>
        /// Not set by the constructor, so it starts as false; a handler sets it to true to mark the
        /// change as skipped.
        /// </summary>
        private bool skipChange;

        internal SyncApplyingChangeEventArgs( SyncChangeType changeType, IFileInfo newFile, IFileInfo oldFile )
        {
            this.changeType = changeType;
            this.newFile = newFile;
            this.oldFile = oldFile;
        }

        /// <summary>
        /// Gets the type of change applied.
        /// </summary>
        public SyncChangeType ChangeType
        {
            get { return this.changeType; }
        }

        /// <summary>
        /// Gets the new file which is created.
        /// </summary>
        public IFileInfo NewFile
        {
            get { return this.newFile; }
        }

        /// <summary>
        /// Gets the current file version.
        /// </summary>
        public IFileInfo CurrentFile
        {
            // Exposes the same oldFile field that SyncAppliedChangeEventArgs exposes as OldFile.
            get { return this.oldFile; }
        }

        /// <summary>
        /// Get or set whether to skip this change.
        /// </summary>
        public bool SkipChange
        {
            get { return this.skipChange; }
            set { this.skipChange = value; }
        }
    }

    /// <exclude/>
    public delegate void SyncApplyingChangeEventHandler( object sender, SyncApplyingChangeEventArgs e );

    /// <exclude/>
    public delegate void SyncSkippedChangeEventHandler ( object sender, SyncSkippedChangeEventArgs e );

    /// <summary>
    /// Provides data for the SyncSkippedChange event of the FileSystem: the change a handler
    /// vetoed, with the same values as an applied change.
    /// </summary>
    [Serializable]
    public class SyncSkippedChangeEventArgs : SyncAppliedChangeEventArgs
    {
        internal SyncSkippedChangeEventArgs( SyncChangeType changeType, IFileInfo newFile, IFileInfo oldFile )
            : base( changeType, newFile, oldFile )
        {
        }
    }

    /// <summary>
    /// Options of the Synchronize method.
    /// </summary>
    public class SyncOptions
    {
        private SearchCondition searchConditions;
        private bool recursive;
        private FileComparer comparer;
        /// <summary>
        /// Synchronize clears it when setting a file time fails, so the rest of the run sets none.
        /// </summary>
        internal bool setDateTime;

        /// <summary> Gets or sets the condition the synchronized items must match; null matches every item. </summary>
        public SearchCondition SearchConditions
        {
            get { return this.searchConditions; }
            set { this.searchConditions = value; }
        }

        /// <summary> Gets or sets whether subdirectories are synchronized too. </summary>
        public bool Recursive
        {
            get { return this.recursive; }
            set { this.recursive = value; }
        }

        /// <summary> Gets or sets the comparer that tells whether a file present on both sides is to be updated; it returns true for equal files. </summary>
        public FileComparer Comparer
        {
            get { return this.comparer; }
            set { this.comparer = value; }
        }

        /// <summary> Gets or sets whether a copied file gets the last write time of its source. </summary>
        public bool SyncFileDateTime
        {
            get { return this.setDateTime; }
            set { this.setDateTime = value; }
        }
    }
}
