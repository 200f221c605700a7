using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Threading;
using NorraTix.Diagnostics;

namespace NorraTix.IO
{
    /// <summary>
    /// Abstract base class used to work with files and directories.
    /// </summary>
    [ToolboxItem(false)]
    public abstract class FileSystem: Component, IFileSystem
    {
        /// <summary>
        /// Initializes a new instance of the FileSystem class.
        /// </summary>
        protected FileSystem() { }

        /// <summary>
        /// Default file date/time.
        /// </summary>
        public static DateTime DefaultFileDateTime = new DateTime(1970, 1, 1);

        /// <summary>
        /// File size comparer.
        /// </summary>
        public static FileComparer FileSizeComparer = new FileSizeComparer();

        /// <summary>
        /// File content comparer.
        /// </summary>
        public static FileComparer FileContentComparer = new FileContentComparer();

        /// <summary>
        /// File attributes comparer.
        /// </summary>
        public static FileComparer FileAttributesComparer = new FileAttributesComparer();

        /// <summary>
        /// File name comparer.
        /// </summary>
        public static FileComparer FileNameComparer = new FileNameComparer();

        /// <summary>
        /// File name comparer (case sensitive).
        /// </summary>
        public static FileComparer FileNameComparerCaseSensitive = new FileNameComparer(false);

        /// <summary>
        /// File last write time comparer.
        /// </summary>
        public static FileComparer FileLastWriteTimeComparer = new FileLastWriteTimeComparer();

        /// <summary>
        /// Default refresh period for the bytes-per-second figure; the unit is not fixed by this
        /// class, but it is set beside Environment.TickCount values, which are milliseconds.
        /// </summary>
        const int DefaultBytesPerSecondUpdateInterval = 400;
        /// <summary>
        /// Static, so a change through BytesPerSecondUpdateInterval applies to every instance in
        /// the process, clones and worker threads included.
        /// </summary>
        static int bytesPerSecondUpdateInterval = DefaultBytesPerSecondUpdateInterval;

        /// <summary>
        /// Set only through the internal UniqueId setter; this class never assigns it itself.
        /// </summary>
        int uniqueId;
        /// <summary>
        /// Cancellation flag for the current operation. Cancel moves it from Running to Cancelling,
        /// and only EndLoop resets it to Idle, once the outermost loop ends.
        /// </summary>
        LoopState loopState;
        /// <summary>
        /// Nesting depth of BeginLoop/EndLoop pairs. Statistics are reset only when it goes from 0
        /// to 1, so nested operations add to the outer operation's totals.
        /// </summary>
        int loopCount;
        /// <summary>
        /// Stays 0 for an instance made by the constructor; TransferFiles sets it to the worker
        /// index on each clone it creates.
        /// </summary>
        int threadId;
        /// <summary>
        /// startTicks, lastTicks and lastLength hold one transfer's speed state per instance.
        /// SetProgressState ignores its handle argument, so concurrent transfers on one instance
        /// would overwrite each other's values.
        /// </summary>
        int startTicks;
        long lastTicks;
        long lastLength;
        /// <summary>
        /// When set, every *Completed event is posted with BeginInvoke rather than raised on the
        /// worker thread. The Progress, TransferConfirm and Sync* events are always raised
        /// directly.
        /// </summary>
        ISynchronizeInvoke synchronizingObject;
        /// <summary>
        /// Pause/stop state polled by TransferWorker.Run. Workers on a clone read the clone's own
        /// field, while Finished is only checked on the two original file systems.
        /// </summary>
        WorkerState workerState;

        #region Internal implementation

        /// <summary>
        /// Process exception occurred by any method invocation.
        /// </summary>
        /// <param name="x">Exception that occurred.</param>
        /// <returns>Exception to throw back to the caller.</returns>
        protected abstract Exception ProcessException(Exception x);

        /// <summary>
        /// Whether to change directory before listing directory.
        /// </summary>
        public abstract bool ChangeDirectoryBeforeListing { get; set; }

        /// <summary>
        /// Whether to change directory before performing file operations.
        /// </summary>
        public abstract bool ChangeDirectoryBeforeFileOperation { get; set; }

        /// <summary>
        /// Directory separator characters.
        /// </summary>
        public abstract char[] DirectorySeparators { get; }

        /// <summary>
        /// Characters that are invalid in file path.
        /// </summary>
        public abstract char[] InvalidPathChars { get; }

        /// <summary>
        /// Gets the current directory.
        /// </summary>
        /// <returns>Path of the current directory.</returns>
        public abstract string GetCurrentDirectory();

        /// <summary>
        /// Sets the current directory to the specified path.
        /// </summary>
        /// <param name="path">Path of the directory.</param>
        public abstract void SetCurrentDirectory(string path);

        /// <summary>
        /// Normalize a file path.
        /// </summary>
        /// <param name="path">Path of a file or directory.</param>
        /// <returns>The normalized path.</returns>
        public abstract string NormalizePath(string path);

        /// <summary>
        /// Whether the file system allows to get a seekable data stream for writing to a file.
        /// </summary>
        public abstract CanGetStreamResult CanGetStreamForWriting { get; }

        /// <summary>
        /// Whether the file system allows to get a seekable data stream for reading from a file.
        /// </summary>
        public abstract CanGetStreamResult CanGetStreamForReading { get; }

        /// <summary>
        /// Creates a FileInfo instance.
        /// </summary>
        /// <param name="path">Path of the file or directory.</param>
        /// <param name="attrs">File attributes.</param>
        /// <param name="size">File size.</param>
        /// <param name="lastWriteTime">File last write time.</param>
        /// <returns>A FileInfo instance with the specified parameters.</returns>
        public abstract IFileInfo CreateFileInfo(string path, FileAttributes attrs, long size, DateTime lastWriteTime);

        /// <summary>
        /// Creates a directory at specified path.
        /// </summary>
        /// <param name="path">The directory path to be created.</param>
        public abstract void CreateDirectory(string path);

        ///<summary>
        /// Deletes a directory under current directory. Deleting read-only/hidden/system directories are not supported, you must remove these attributes before requesting the deletion.
        ///</summary>
        ///<param name="path">Name of the directory to be deleted.</param>
        ///<remarks>If an exception occurred in the middle of the directory deletion, all files and sub-directories deleted before the exception will remain deleted.</remarks>
        public abstract void DeleteDirectory(string path);

        /// <summary>
        /// Lists files and directories under the current directory.
        /// </summary>
        /// <returns>An array of file or directory in the form of the FileSystemInfo[] with matching file names.</returns>
        public abstract IFileInfoCollection ListDirectory();

        /// <summary>
        /// Lists files and directories under the current directory.
        /// </summary>
        /// <param name="searchCondition">The search condition.</param>
        /// <returns>An array of file or directory in the form of the FileSystemInfo[] with matching file names.</returns>
        public abstract IFileInfoCollection ListDirectory(SearchCondition searchCondition);

        /// <summary>
        /// Lists files and directories under the current directory.
        /// </summary>
        /// <param name="searchCondition">The search condition.</param>
        /// <param name="alwaysIncludeDirectories">Whether to include directories when listing file without regard if the search condition is matched.</param>
        /// <returns>An array of file or directory in the form of the FileSystemInfo[] with matching file names.</returns>
        public abstract IFileInfoCollection ListDirectory(SearchCondition searchCondition, bool alwaysIncludeDirectories);

        /// <summary>
        /// Lists files and directories under the specified directory.
        /// </summary>
        /// <param name="path">Path of a directory.</param>
        /// <returns>An array of file or directory in the form of the FileSystemInfo[] with matching file names.</returns>
        public abstract IFileInfoCollection ListDirectory(string path);

        /// <summary>
        /// Lists files and directories under the specified directory.
        /// </summary>
        /// <param name="path">Path of a directory.</param>
        /// <param name="searchCondition">The search condition.</param>
        /// <returns>An array of file or directory in the form of the FileSystemInfo[] with matching file names.</returns>
        public abstract IFileInfoCollection ListDirectory(string path, SearchCondition searchCondition);

        /// <summary>
        /// Lists files and directories under the specified directory.
        /// </summary>
        /// <param name="path">Path of a directory.</param>
        /// <param name="searchCondition">The search condition.</param>
        /// <param name="alwaysIncludeDirectories">Whether to include directories when listing file without regard if the search condition is matched.</param>
        /// <returns>An array of file or directory in the form of the FileSystemInfo[] with matching file names.</returns>
        public abstract IFileInfoCollection ListDirectory(string path, SearchCondition searchCondition, bool alwaysIncludeDirectories);

        /// <summary>
        /// Lists names of files and directories under the current directory.
        /// </summary>
        /// <returns>Names of the files and directories.</returns>
        public abstract string[] ListName();

        /// <summary>
        /// Lists names of files and directories under the specified directory.
        /// </summary>
        /// <param name="path">File or direcotry path.</param>
        /// <returns>Names of the files and directories.</returns>
        public abstract string[] ListName(string path);

        /// <summary>
        /// Lists names of files and directories under the current directory in raw format. The result is similar to ListDirectory method except it does not include any detailed information (such as readonly flag).
        /// </summary>
        /// <returns>Raw names of the files and directories.</returns>
        public abstract string[] ListRawName();

        /// <summary>
        /// Lists names of files and directories under the current directory in raw format. The result is similar to ListDirectory method except it does not include any detailed information (such as readonly flag).
        /// </summary>
        /// <param name="path">File or direcotry path.</param>
        /// <returns>Raw names of the files and directories.</returns>
        public abstract string[] ListRawName(string path);

        /// <summary>
        /// Determines whether the specified directory exists.
        /// </summary>
        /// <param name="directoryPath">Directory path.</param>
        /// <returns>true if directory exists, otherwise false.</returns>
        public abstract bool DirectoryExists(string directoryPath);
        
        /// <summary>
        /// Validate a file path.
        /// </summary>
        /// <param name="path">File path to validate.</param>
        /// <param name="paramName">Name of the parameter that path is assigned to.</param>
        public abstract void ValidatePath(string path, string paramName);

        /// <summary>
        /// Validate a file path which can be empty.
        /// </summary>
        /// <param name="path">File path to validate.</param>
        /// <param name="paramName">Name of the parameter that path is assigned to.</param>
        public abstract void ValidatePathCanBeEmpty(string path, string paramName);

        /// <summary>
        /// Combine two path parts.
        /// </summary>
        /// <param name="path1">First path part.</param>
        /// <param name="path2">Second path part.</param>
        /// <returns>A simple combine of path1 and path2.</returns>
        public abstract string CombinePath(string path1, string path2);

        /// <summary>
        /// Gets the directory component of a path.
        /// <param name="path">File path.</param>
        /// </summary>
        public abstract string GetDirectoryName(string path);

        /// <summary>
        /// Gets the file name component of a path.
        /// <param name="path">File path.</param>
        /// </summary>
        public abstract string GetFileName(string path);

        /// <summary>
        /// Whether the specified path is a rooted path.
        /// <param name="path">File path.</param>
        /// </summary>
        public abstract bool IsPathRooted(string path);
        
        /// <summary>
        /// Determines whether the specified file exists.
        /// </summary>
        /// <param name="filePath">The file to check.</param>
        /// <returns>true if the file exists, otherwise false.</returns>
        public abstract bool FileExists(string filePath);

        /// <summary>
        /// Renames or moves a file or directory to a new location.
        /// </summary>
        /// <param name="path">The path of the file or directory to rename.</param>
        /// <param name="newPath">The new path of the file or directory.</param>
        public abstract void Rename(string path, string newPath);

        /// <summary>
        /// Changes the last write time of a file or directory.
        /// </summary>
        /// <param name="path">Path of the file or directory.</param>
        /// <param name="lastWriteTime">The date and time that the last write/change was made.</param>
        public abstract void SetLastWriteTime(string path, DateTime lastWriteTime);

        /// <summary>
        /// Gets the last write time of a file or directory.
        /// </summary>
        /// <param name="path">Path of the file or directory.</param>
        /// <returns>The date and time that the last write/change was made.</returns>
        public abstract DateTime GetLastWriteTime(string path);

        /// <summary>
        /// Gets the length of a file.
        /// </summary>
        /// <param name="filePath">Path of the file to get length for.</param>
        /// <returns>The file length.</returns>
        public abstract long GetFileLength(string filePath);

        /// <summary>
        /// Transfers file data from a stream to the current file. Target file will be created if does not exist, otherwise it will be overwritten.
        /// </summary>
        /// <param name="sourceFileSystem">Source file system. Caller don't call close method of sourceFileSystem and source, resouces will be disposed automatically by library methods.</param>
        /// <param name="sourceFile">The source file to transfer data from.</param>
        /// <param name="source">Stream read source data from.</param>
        /// <param name="destinationFile">The destination file to transfer data to.</param>
        /// <param name="sourceOffset">Source file offset to start reading the first data portion.</param>
        /// <param name="destinationOffset">Destination file offset to start writing the first data portion.</param>
        /// <param name="length">The byte length to transfer, if given value larger than the source data length then only the source data length will be transferred.</param>
        /// <returns>The byte length of trasferred data.</returns>
        public abstract long TransferDataFromStreamToFile(IFileSystem sourceFileSystem, IFileInfo sourceFile, Stream source, long sourceOffset, IFileInfo destinationFile, long destinationOffset, long length);

        /// <summary>
        /// Transfers file data from a stream to the current file. Target file will be created if does not exist, otherwise it will be overwritten.
        /// </summary>
        /// <param name="sourceFileSystem">Source file system. Caller don't call close method of sourceFileSystem and source, resouces will be disposed automatically by library methods.</param>
        /// <param name="sourceFile">The source file to transfer data from.</param>
        /// <param name="destinationFile">The destination file to transfer data to.</param>
        /// <param name="source">Stream read source data from.</param>
        /// <returns>The byte length of trasferred data.</returns>
        public abstract long TransferDataFromStreamToFile(IFileSystem sourceFileSystem, IFileInfo sourceFile, Stream source, IFileInfo destinationFile);

        /// <summary>
        /// Transfers file data to a file.
        /// </summary>
        /// <param name="sourceFile">The source file to transfer data from.</param>
        /// <param name="sourceOffset">Source file offset to start reading the first data portion.</param>
        /// <param name="destinationFileSystem">Destination file system. Caller don't call close method of destinationFileSystem and destinationStream, resouces will be disposed automatically by library methods.</param>
        /// <param name="destinationFile">The destination file to transfer data to.</param>
        /// <param name="destinationStream">Stream to transfer data to.</param>
        /// <param name="length">The byte length to transfer, if given value larger than the source data length then only the source data length will be transferred.</param>
        /// <returns>The byte length of transferred data.</returns>
        public abstract long TransferDataFromFileToStream(IFileInfo sourceFile, long sourceOffset, IFileSystem destinationFileSystem, IFileInfo destinationFile, Stream destinationStream, long length);

        /// <summary>
        /// Transfers file data to a file.
        /// </summary>
        /// <param name="sourceFile">The source file to transfer data from.</param>
        /// <param name="destinationFileSystem">Destination file system. Caller don't call close method of destinationFileSystem and destinationStream, resouces will be disposed automatically by library methods.</param>
        /// <param name="destFile">The destination file to transfer data to.</param>
        /// <param name="destinationStream">Stream to transfer data to.</param>
        /// <param name="forComparison">Used for comparing files is true, otherwise false.</param>
        /// <returns>The byte length of transferred data.</returns>
        public abstract long TransferDataFromFileToStream(IFileInfo sourceFile, IFileSystem destinationFileSystem, IFileInfo destFile, Stream destinationStream, bool forComparison);

        /// <summary>
        /// Gets a seekable data stream for writing to a file, a fixed position Stream will be returned if seekable stream is not supported by disk file system.
        /// </summary>
        /// <param name="filePath">File path.</param>
        /// <returns>A stream object.</returns>
        public abstract Stream GetStreamForWriting(string filePath);

        /// <summary>
        /// Gets a seekable data stream for reading from a file, a fixed position Stream will be returned if seekable stream is not supported by disk file system.
        /// </summary>
        /// <param name="filePath">File path.</param>
        /// <returns>A stream object.</returns>
        public abstract Stream GetStreamForReading(string filePath);

        /// <summary>
        /// Gets the file information at the specified path.
        /// </summary>
        /// <param name="path">File path.</param>
        /// <returns>A FileInfo object at the given path, null is returned if the file or directory does not exist.</returns>
        public abstract IFileInfo GetFileInfo(string path);
        
        /// <summary>
        /// Deletes a file under current directory. Deleting read-only/hidden/system files are not supported, you must remove these attributes before requesting the deletion.
        /// </summary>
        /// <param name="path">Name of the file to be deleted.</param>
        public abstract void DeleteFile(string path);

        /// <summary>
        /// File system features, a combination of one or multiple flags in FileSystemFeatures enumeration.
        /// </summary>
        public abstract FileSystemFeatures FileSystemFeatures { get; }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>The copy of current instance.</returns>
        public abstract IFileSystem Clone();

        #region Generic BeginXXX/EndXXX methods initialization and helpers.

        /// <summary>
        /// Statistics information of last transfer.
        /// </summary>
        [Browsable(false)]
        public FileSystemTransferStatistics LastTransferStatistics
        {
            // Worker threads replace this reference on clones with the original's object, so all
            // threads of one transfer share a single statistics instance.
            get { return lastTransferStatistics; }
            internal set { lastTransferStatistics = value; }
        }
        /// <summary>
        /// Replaced with a fresh object whenever an outermost BeginLoop starts, so a caller holding
        /// the old reference keeps the previous run's numbers.
        /// </summary>
        FileSystemTransferStatistics lastTransferStatistics = new FileSystemTransferStatistics();

        virtual internal IAsyncResult BeginInvokeOperation(AsyncCallback callback, object state, MethodInfo methodInfo, params object[] parameters)
        {
            // A null params array can only come from an explicit null argument. It is replaced by
            // a one-element array so AsyncInvocation always gets a non-null argument list.
            if (parameters == null)
                parameters = new object[1];

            // The operation starts as soon as it is constructed and begun; the caller receives the
            // same object back to pass to the matching End method.
            AsyncInvocation asyncResult = new AsyncInvocation(this, methodInfo, callback, state, parameters);
            asyncResult.BeginOperation();
            return asyncResult;
        }

        /// <summary>
        /// Shared by every End* method. It rejects results from other classes, and turns an
        /// exception captured on the worker into a throw on the calling thread.
        /// </summary>
        virtual internal object EndInvokeOperation(IAsyncResult asyncResult, MethodBase methodInfo)
        {
            AsyncInvocation fileSystemAsyncResult = asyncResult as AsyncInvocation;
            // The parameter is typed MethodBase, but AsyncInvocation needs a MethodInfo. A
            // constructor or a foreign IAsyncResult falls through to the ArgumentException below.
            MethodInfo m = methodInfo as MethodInfo;
            if (fileSystemAsyncResult != null && m != null)
            {
                object r = fileSystemAsyncResult.EndOperation(this, m);
                // The async wrapper returns the exception as its result value instead of throwing
                // it, so any Exception-typed result is treated as a failure.
                if (r is Exception)
                {
                    // A FileOperationException is rethrown as is, so its Status (for example
                    // OperationCancelled) survives. Anything else is wrapped with AsyncCallError
                    // and kept as the inner exception.
                    FileOperationException fex = r as FileOperationException;
                    if (fex != null)
                        throw fex;
                    else
                        throw new FileOperationException(ErrorMessages.AsyncCallExceptionMessage, (Exception)r, FileOperationExceptionStatus.AsyncCallError);
                }
                // Callers cast this to the method's return type; for void methods the value is
                // ignored.
                return r;
            }
            else
                throw new ArgumentException(String.Format(System.Globalization.CultureInfo.InvariantCulture, ErrorMessages.InvalidAsyncResultMessage, methodInfo.Name), "asyncResult");
        }
        #endregion
        #region BeginGetDirectorySize/EndGetDirectorySize

        /// <summary>
        /// Occurs after a BeginGetDirectorySize call has been completed.
        /// </summary>
        [Description("Occurs after a BeginGetDirectorySize call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> GetDirectorySizeCompleted;

        /// <summary>
        /// Called when the operation initiated by the BeginGetDirectorySize has completed.
        /// </summary>
        protected virtual void OnGetDirectorySizeCompleted(IAsyncResult asyncResult)
        {
            // This reads the event field twice. A handler removed on another thread between the
            // check and the call could leave a null delegate.
            if (GetDirectorySizeCompleted != null)
            {
                // BeginInvoke does not wait, so the handler may run after this method returns and
                // after the caller has moved on.
                if (synchronizingObject != null)
                    synchronizingObject.BeginInvoke(GetDirectorySizeCompleted, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                else
                    GetDirectorySizeCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Start an asynchronous call to GetDirectorySize.
        /// </summary>
        /// <param name="path">Path of the directory to get the size.</param>
        /// <param name="recursive">Whether to get the subdirectory size.</param>
        /// <param name="searchConditions">Search conditions.</param>
        /// <param name="callback">The async callback.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginGetDirectorySize(string path, bool recursive, SearchCondition searchConditions, AsyncCallback callback, object state)
        {
            // An empty path is allowed here and resolves to the current directory in
            // GetDirectorySize. The check uses the remote rules whatever the concrete file system
            // is.
            FileSystemPath.ValidateRemotePathCanBeEmpty(path, "path");

            // The argument order must match the parameter order of the method named in
            // AsyncMethods.GetDirectorySize, because they are passed through reflection.
            return BeginInvokeOperation(callback, state, AsyncMethods.GetDirectorySize, path, recursive, searchConditions);
        }

        /// <summary>
        /// Start an asynchronous call to GetDirectorySize.
        /// </summary>
        /// <param name="path">Path of the directory to get the size.</param>
        /// <param name="recursive">Whether to get the subdirectory size.</param>
        /// <param name="searchConditions">Search conditions.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginGetDirectorySize(string path, bool recursive, SearchCondition searchConditions, object state)
        {
            // Overloads without an explicit callback route completion through
            // OnGetDirectorySizeCompleted, which raises GetDirectorySizeCompleted.
            return BeginGetDirectorySize(path, recursive, searchConditions, new AsyncCallback(OnGetDirectorySizeCompleted), state);
        }

        /// <summary>
        /// Start an asynchronous call to GetDirectorySize.
        /// </summary>
        /// <param name="path">Path of the directory to get the size.</param>
        /// <param name="recursive">Whether to get the subdirectory size.</param>
        /// <param name="searchConditions">Search conditions.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginGetDirectorySize(string path, bool recursive, SearchCondition searchConditions)
        {
            return BeginGetDirectorySize(path, recursive, searchConditions, new AsyncCallback(OnGetDirectorySizeCompleted), null);
        }

        /// <summary>
        /// Complete the asynchronous call to GetDirectorySize.
        /// </summary>
        /// <param name="asyncResult">An object representing the asynchronous call initiated of the BeginGetDirectorySize method.</param>
        /// <returns> Return value. The size of the directory.</returns>
        public long EndGetDirectorySize(IAsyncResult asyncResult)
        {
            // Unboxing cast: EndInvokeOperation returns the boxed long produced by
            // GetDirectorySize.
            return (long)EndInvokeOperation(asyncResult, AsyncMethods.GetDirectorySize);
        }

        #endregion
        #region BeginDeleteDirectory/EndDeleteDirectory

        /// <summary>
        /// Occurs after a BeginDeleteDirectory call has been completed.
        /// </summary>
        [Description("Occurs after a BeginDeleteDirectory call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> DeleteDirectoryCompleted;

        /// <summary>
        /// Called when the operation initiated by the BeginDeleteDirectory has completed.
        /// </summary>
        protected virtual void OnDeleteDirectoryCompleted(IAsyncResult asyncResult)
        {
            if (DeleteDirectoryCompleted != null)
            {
                if (synchronizingObject != null)
                    synchronizingObject.BeginInvoke(DeleteDirectoryCompleted, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                else
                    DeleteDirectoryCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Start an asynchronous call to DeleteDirectory.
        /// </summary>
        /// <param name="path">Directory path.</param>
        /// <param name="recursive">Whether to delete subdirectories.</param>
        /// <param name="searchConditions">Search conditions.</param>
        /// <param name="callback">The async callback.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginDeleteDirectory(string path, bool recursive, SearchCondition searchConditions, AsyncCallback callback, object state)
        {
            // Unlike BeginGetDirectorySize, an empty path is rejected here, because deleting the
            // current directory by omission is not allowed through the async entry point.
            FileSystemPath.ValidateRemotePath(path, "path");

            // A null searchConditions is passed through as is; DeleteDirectory then lists without
            // a filter.
            return BeginInvokeOperation(callback, state, AsyncMethods.DeleteDirectory, path, recursive, searchConditions);
        }

        /// <summary>
        /// Start an asynchronous call to DeleteDirectory.
        /// </summary>
        /// <param name="path">Directory path.</param>
        /// <param name="recursive">Whether to delete subdirectories.</param>
        /// <param name="searchConditions">Search conditions.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginDeleteDirectory(string path, bool recursive, SearchCondition searchConditions, object state)
        {
            return BeginDeleteDirectory(path, recursive, searchConditions, new AsyncCallback(OnDeleteDirectoryCompleted), state);
        }

        /// <summary>
        /// Start an asynchronous call to DeleteDirectory.
        /// </summary>
        /// <param name="path">Directory path.</param>
        /// <param name="recursive">Whether to delete subdirectories.</param>
        /// <param name="searchConditions">Search conditions.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginDeleteDirectory(string path, bool recursive, SearchCondition searchConditions)
        {
            return BeginDeleteDirectory(path, recursive, searchConditions, new AsyncCallback(OnDeleteDirectoryCompleted), null);
        }

        /// <summary>
        /// Start an asynchronous call to DeleteDirectory.
        /// </summary>
        /// <param name="path">Directory path.</param>
        /// <param name="recursive">Whether to delete subdirectories.</param>
        /// <param name="callback">The async callback.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginDeleteDirectory(string path, bool recursive, AsyncCallback callback, object state)
        {
            FileSystemPath.ValidateRemotePath(path, "path");

            // The explicit null keeps the argument count at three, matching the reflected
            // DeleteDirectory signature.
            return BeginInvokeOperation(callback, state, AsyncMethods.DeleteDirectory, path, recursive, null);
        }

        /// <summary>
        /// Start an asynchronous call to DeleteDirectory.
        /// </summary>
        /// <param name="path">Directory path.</param>
        /// <param name="recursive">Whether to delete subdirectories.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginDeleteDirectory(string path, bool recursive, object state)
        {
            return BeginDeleteDirectory(path, recursive, new AsyncCallback(OnDeleteDirectoryCompleted), state);
        }

        /// <summary>
        /// Start an asynchronous call to DeleteDirectory.
        /// </summary>
        /// <param name="path">Directory path.</param>
        /// <param name="recursive">Whether to delete subdirectories.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginDeleteDirectory(string path, bool recursive)
        {
            // The cast picks the SearchCondition overload, so this call does not resolve to the
            // (string, bool, object state) overload.
            return BeginDeleteDirectory(path, recursive, (SearchCondition)null);
        }

        /// <summary>
        /// Start an asynchronous call to DeleteDirectory.
        /// </summary>
        /// <param name="remotePath">Path of remote path to delete.</param>
        /// <param name="callback">The async callback.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginDeleteDirectory(string remotePath, AsyncCallback callback, object state)
        {
            FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

            // Non-recursive delete with no filter: only the files directly in the directory are
            // removed, and the directory itself only if that empties it.
            return BeginInvokeOperation(callback, state, AsyncMethods.DeleteDirectory, remotePath, false, null);
        }

        /// <summary>
        /// Start an asynchronous call to DeleteDirectory.
        /// </summary>
        /// <param name="remotePath">Path of remote path to delete.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginDeleteDirectory(string remotePath, object state)
        {
            return BeginDeleteDirectory(remotePath, new AsyncCallback(OnDeleteDirectoryCompleted), state);
        }

        /// <summary>
        /// Start an asynchronous call to DeleteDirectory.
        /// </summary>
        /// <param name="remotePath">Path of remote path to delete.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginDeleteDirectory(string remotePath)
        {
            return BeginDeleteDirectory(remotePath, new AsyncCallback(OnDeleteDirectoryCompleted), null);
        }

        /// <summary>
        /// Complete the asynchronous call to DeleteDirectory.
        /// </summary>
        /// <param name="asyncResult">An object representing the asynchronous call initiated of the BeginDeleteDirectory method.</param>
        public void EndDeleteDirectory(IAsyncResult asyncResult)
        {
            // Return value ignored; the call is still needed to observe any exception from the
            // operation.
            EndInvokeOperation(asyncResult, AsyncMethods.DeleteDirectory);
        }

        #endregion

        /// <summary>
        /// Use it to mark a beginning of a recursive loop. 
        /// </summary>
        protected void BeginLoop()
        {
            // Only the outermost loop resets statistics and sets Running. A nested GetDirectorySize
            // inside a running transfer keeps the transfer's counters, and a pending Cancel stays.
            if (loopCount == 0)
            {
                lastTransferStatistics = new FileSystemTransferStatistics();
                loopState = LoopState.Running;
            }
            loopCount++;
        }
        /// <summary>
        /// Use it to mark a ending of a recursive loop. 
        /// </summary>
        protected void EndLoop()
        {
            // Must be paired one-to-one with BeginLoop in a finally block; an extra EndLoop makes
            // loopCount negative and IsLooping false for good.
            loopCount--;
            if (loopCount == 0)
            {
                // Reset only at depth zero so that a cancel request raised during a nested loop
                // still stops the outer one.
                loopState = LoopState.Idle;
            }
        }

        /// <summary>
        /// Whether it's inside a recursive loop or not. 
        /// </summary>
        protected internal bool IsLooping()
        {
            // True while any operation between BeginLoop and EndLoop is active on this instance.
            return loopCount > 0;
        }

        /// <summary>
        /// Ensures that every directory of the specified path exists, creating the missing ones.
        /// </summary>
        /// <param name="directoryPath">Path of the directory to ensure.</param>
        protected virtual void EnsuresDirectoryCreated(string directoryPath)
        {
            // Splitting on every separator gives empty parts for a leading, trailing or doubled
            // separator. Example: "/a/b" gives "", "a", "b".
            string[] arDirPath = directoryPath.Split(DirectorySeparators);
            StringBuilder sbPath = new StringBuilder();

            foreach (string dirPart in arDirPath)
            {
                // Empty parts are appended too, so a leading separator is rebuilt: parts "", "a",
                // "b" produce checks on "/a" and then "/a/b".
                sbPath.Append(dirPart);
                // No existence check for empty parts, so a rooted path never asks about "" or the
                // root alone.
                if (dirPart.Length > 0)
                {
                    string path = sbPath.ToString();
                    // Failures are swallowed on purpose: a directory that exists but cannot be
                    // detected, or was created concurrently by another worker, must not stop the
                    // walk. A real failure shows up later when the file is written.
                    try
                    {
                        if (!DirectoryExists(path))
                            CreateDirectory(path);
                    }
                    catch { }
                }
                // The first separator is always used when rebuilding, so on a system with several
                // separators the rebuilt path may differ from the input. Example: "a\b" becomes
                // "a/b" if '/' is listed first.
                sbPath.Append(DirectorySeparators[0]);
            }
        }

        /// <summary>
        /// Check if abortion is requested or not.
        /// </summary>
        protected void CheckForCancelation()
        {
            // Called at each step of the recursive walks; a pending Cancel takes effect between
            // items, not in the middle of a single file operation.
            if (IsCancelling())
                throw new FileOperationException(ErrorMessages.OperationCancelledMessage, FileOperationExceptionStatus.OperationCancelled);
        }

        #region DeleteDirectory

#pragma warning disable 1573
        /// <summary>
        ///     Deletes a directory.
        /// </summary>
        /// <param name="path">Directory path.</param>
        /// <param name="recursive">Whether to delete subdirectories.</param>
        public void DeleteDirectory(string path, bool recursive)
        {
            // Overloads without the flag delete directories that become empty, including the top
            // directory itself.
            DeleteDirectory(path, recursive, true, null);
        }

        /// <summary>
        ///     Deletes a directory.
        /// </summary>
        /// <param name="path">Directory path.</param>
        /// <param name="recursive">Whether to delete subdirectories.</param>
        /// <param name="searchCondition">The search condition.</param>
        public void DeleteDirectory(string path, bool recursive, SearchCondition searchCondition)
        {
            DeleteDirectory(path, recursive, true, searchCondition);
        }

        /// <summary>
        ///     Deletes a directory under current directory. Deleting read-only/hidden/system directories are not supported, you must remove these attributes before requesting the deletion.
        /// </summary>
        /// <param name="path">Path of the directory to be deleted.</param>
        /// <param name="searchPattern">The search condition.</param>
        /// <param name="recursive">Whether to delete directory recursively.</param>
        public void DeleteDirectory(string path, bool recursive, string searchPattern)
        {
            // A null pattern means no filter. A non-null pattern, even an empty one, is wrapped in
            // a NameSearchCondition.
            DeleteDirectory(path, recursive, true, searchPattern != null ? new NameSearchCondition(searchPattern) : null);
        }
#pragma warning restore 1573

        /// <summary>
        /// Deletes a directory under current directory. Deleting read-only/hidden/system directories are not supported, you must remove these attributes before requesting the deletion.
        /// </summary>
        /// <param name="path">Path of the directory to be deleted.</param>
        /// <param name="searchCondition">The search condition.</param>
        /// <param name="recursive">Whether to delete directory recursively.</param>
        /// <param name="deleteEmptyDirectory">Whether to delete subdirectory that contains no file or subdirectory.</param>
        public virtual void DeleteDirectory(string path, bool recursive, bool deleteEmptyDirectory, SearchCondition searchCondition)
        {
            // Public callers never use sync mode; only Synchronize passes true, to raise the Sync*
            // events per deleted item.
            DeleteDirectory(path, recursive, deleteEmptyDirectory, searchCondition, false);
        }

        void DeleteDirectory(string path, bool recursive, bool deleteEmptyDirectory, SearchCondition searchCondition, bool isSyncChange)
        {
            // An empty path is allowed and resolves to the current directory, so the current
            // directory itself can be deleted.
            ValidatePathCanBeEmpty(path, "path");
            string oldDirectory = null;
            // The directory is saved only when this file system works by changing directory,
            // because only then does the walk move the current directory.
            if (ChangeDirectoryBeforeFileOperation || ChangeDirectoryBeforeListing)
                oldDirectory = GetCurrentDirectory();

            // Relative paths are made absolute first, because the recursive walk may change the
            // current directory before it uses them.
            if (!IsPathRooted(path))
            {
                if (oldDirectory == null)
                    oldDirectory = GetCurrentDirectory();
                path = CombinePath(oldDirectory, path);
            }

            // BeginLoop comes after validation and path resolution, so an invalid path throws
            // without touching loop state or statistics.
            BeginLoop();

            try
            {
                DeleteDirectoryInternal(oldDirectory, path, recursive, deleteEmptyDirectory, searchCondition, isSyncChange);
            }
            catch
            {
                // On failure the walk may have left the current directory inside the tree or in a
                // parent. Restoring is best effort and must not hide the original exception.
                if (ChangeDirectoryBeforeFileOperation || ChangeDirectoryBeforeListing)
                {
                    try { SetCurrentDirectory(oldDirectory); }
                    catch { }
                }
                throw;
            }
            finally
            {
                // Runs on success and failure, so every BeginLoop above is balanced.
                EndLoop();
            }
        }

        /// <summary>
        /// Returns true only when every listed entry was removed and, if deleteEmptyDirectory is
        /// set, the directory itself too; the parent uses this to count this directory as deleted.
        /// </summary>
        bool DeleteDirectoryInternal(string oldDirectory, string directoryPath, bool recursive, bool deleteEmptyDirectory, SearchCondition searchCondition, bool isSyncChange)
        {
            // Set when the directory whose listing was in progress was itself the caller's saved
            // directory. Changing back into it would fail after deletion, so the restore below is
            // skipped.
            bool oldDirectoryDeleted = false;
            int countDeleted = 0;
            IFileInfoCollection fileCollection;
            // In change-directory mode the listing is done from inside the directory, and later
            // file deletes use bare names relative to it.
            if (ChangeDirectoryBeforeListing || ChangeDirectoryBeforeFileOperation)
            {
                SetCurrentDirectory(directoryPath);
                // The recursive flag is passed as alwaysIncludeDirectories, so subdirectories
                // appear even when they do not match the search condition and can still be
                // descended into.
                fileCollection = ListDirectory(searchCondition, recursive);
            }
            else
                fileCollection = ListDirectory(directoryPath, searchCondition, recursive);

            foreach (IFileInfo fileInfo in fileCollection)
            {
                CheckForCancelation();
                // The child's full path is built from directoryPath rather than taken from
                // fileInfo, so it stays consistent with the absolute path resolved by the caller.
                string filePath = CombinePath(directoryPath, fileInfo.Name);
                if (fileInfo.IsDirectory)
                {
                    // In non-recursive mode subdirectories are neither counted nor deleted, so
                    // allDeleted stays false whenever the directory holds any subdirectory.
                    if (recursive)
                    {
                        // In sync mode a handler may veto the delete. A vetoed entry is not
                        // counted, which keeps its parent directory alive.
                        if (!isSyncChange || !ApplySyncChange(SyncChangeType.Delete, null, this, null, fileInfo))
                        {
                            // The nested call gets directoryPath as its saved directory, so when
                            // it returns it changes back to this level before the loop goes on.
                            if (DeleteDirectoryInternal(directoryPath, filePath, true, deleteEmptyDirectory, searchCondition, isSyncChange))
                                countDeleted++;
                            // Raised even when the subdirectory was only partly emptied, as long
                            // as the change was not vetoed.
                            if (isSyncChange)
                                ApplySyncChanged(SyncChangeType.Delete, null, this, null, fileInfo);
                        }
                    }
                }
                else
                {
                    if (!isSyncChange || !ApplySyncChange(SyncChangeType.Delete, null, this, null, fileInfo))
                    {
                        // One progress event per file, so a Progress handler can skip single files
                        // by setting Skip.
                        FileSystemProgressEventArgs fileEventArgs = new FileSystemProgressEventArgs(null, TransferState.DeletingFile, 0, 0, this, filePath, fileInfo, null, null, null, null, 0, 0, 0, null);
                        OnProgress(fileEventArgs);
                        if (!fileEventArgs.Skip)
                        {
                            // In change-directory mode the current directory is still
                            // directoryPath here, because each nested call restores it before
                            // returning.
                            if (ChangeDirectoryBeforeFileOperation || ChangeDirectoryBeforeListing)
                                DeleteFile(fileInfo.Name);
                            else
                                DeleteFile(fileInfo);
                            // Only files actually deleted are counted; a skipped file leaves the
                            // directory non-empty.
                            countDeleted++;

                            if (isSyncChange)
                                ApplySyncChanged(SyncChangeType.Delete, null, this, null, fileInfo);
                        }
                    }
                }
            }

            // The compare is against UnfilteredCount, not the filtered count. If the search
            // condition hid any entry, the directory is not empty and is not removed. Example: 3
            // entries on disk, 2 matching and deleted, 2 != 3 so the directory is kept.
            bool allDeleted = countDeleted == fileCollection.UnfilteredCount;
            if (allDeleted)
            {
                // When this flag is false the directory's contents are removed but the directory
                // itself is left, and the method still reports true.
                if (deleteEmptyDirectory)
                {
                    FileSystemProgressEventArgs dirEventArgs = new FileSystemProgressEventArgs(null, TransferState.DeletingDirectory, 0, 0, this, directoryPath, null, null, null, null, null, 0, 0, 0, null);
                    OnProgress(dirEventArgs);
                    if (!dirEventArgs.Skip)
                    {
                        // A directory cannot be removed while it is current, so the walk steps up
                        // to the parent and deletes the directory by its bare name.
                        if (ChangeDirectoryBeforeFileOperation || ChangeDirectoryBeforeListing)
                        {
                            string parent = GetDirectoryName(directoryPath);
                            SetCurrentDirectory(parent);
                            // Marks that the deleted directory is the caller's saved directory,
                            // which cannot be changed back into, so the restore below is skipped.
                            oldDirectoryDeleted = directoryPath == oldDirectory;
                            DeleteDirectory(GetFileName(directoryPath));
                        }
                        else
                            DeleteDirectory(directoryPath);

                    }
                    else
                        allDeleted = false;
                }
            }

            // Changes back to the caller's level so the caller's next relative operation works. It
            // is skipped when that level was the deleted directory itself.
            if (!oldDirectoryDeleted && oldDirectory != null)
            {
                if (ChangeDirectoryBeforeFileOperation || ChangeDirectoryBeforeListing)
                    SetCurrentDirectory(oldDirectory);
            }

            return allDeleted;
        }
        #endregion

        #region CopyDirectory
        /// <summary>
        /// Creates a directory empty, no attributes are copied except the directory name.
        /// </summary>
        /// <param name="sourceDirectory">The source directory instance of the file being copied.</param>
        /// <param name="path">New name of the directory.</param>
        protected virtual void CreateDirectory(IFileInfo sourceDirectory, string path)
        {
            // The base ignores sourceDirectory. Subclasses can override this to copy attributes or
            // times from it.
            CreateDirectory(path);
        }
        #endregion

        #region GetDirectorySize
        /// <summary>
        /// Gets the total size of a directory, subdirectories will be included.
        /// </summary>
        /// <param name="directoryPath">Path of the directory to get size.</param>
        public long GetDirectorySize(string directoryPath)
        {
            // The cast selects the SearchCondition overload instead of the string searchPattern
            // one.
            return GetDirectorySize(directoryPath, true, (SearchCondition)null);
        }

        /// <summary>
        /// Gets the total size of a directory.
        /// </summary>
        /// <param name="directoryPath">Path of the directory to get size.</param>
        /// <param name="recursive">True to include files in subdirectories, otherwise false.</param>
        public virtual long GetDirectorySize(string directoryPath, bool recursive)
        {
            return GetDirectorySize(directoryPath, recursive, (SearchCondition)null);
        }

        /// <summary>
        /// Gets the total size of a directory.
        /// </summary>
        /// <param name="directoryPath">Path of the directory to get size.</param>
        /// <param name="recursive">True to include files in subdirectories, otherwise false.</param>
        /// <param name="searchPattern">The search condition.</param>
        public virtual long GetDirectorySize(string directoryPath, bool recursive, string searchPattern)
        {
            return GetDirectorySize(directoryPath, recursive, searchPattern != null ? new NameSearchCondition(searchPattern) : null);
        }

        /// <summary>
        /// Gets the total size of a directory.
        /// </summary>
        /// <param name="directoryPath">Path of the directory to get size.</param>
        /// <param name="recursive">True to include files in subdirectories, otherwise false.</param>
        /// <param name="searchConditions">The search condition.</param>
        public virtual long GetDirectorySize(string directoryPath, bool recursive, SearchCondition searchConditions)
        {
            // An empty path means the current directory.
            ValidatePathCanBeEmpty(directoryPath, "directoryPath");
            string oldDirectory = null;
            if (ChangeDirectoryBeforeFileOperation || ChangeDirectoryBeforeListing)
                oldDirectory = GetCurrentDirectory();

            // Relative paths are made absolute before the recursion, which may change the current
            // directory.
            if (!IsPathRooted(directoryPath))
            {
                if (oldDirectory == null)
                    oldDirectory = GetCurrentDirectory();
                directoryPath = CombinePath(oldDirectory, directoryPath);
            }

            BeginLoop();

            try
            {
                // The return value is computed before the finally block runs, so restoring the
                // directory does not affect the result.
                return GetDirectorySizeInternal(directoryPath, recursive, searchConditions);
            }
            finally
            {
                // Only ChangeDirectoryBeforeListing is tested here, because only that mode changes
                // directory in GetDirectorySizeInternal. oldDirectory was saved whenever either
                // flag is set.
                if (ChangeDirectoryBeforeListing)
                    SetCurrentDirectory(oldDirectory);

                EndLoop();
            }
        }

        /// <summary>
        /// Sums file lengths below directoryPath. Symlinks and other entries that are neither file
        /// nor directory add nothing. Example: files of 10 and 20 bytes plus a subdirectory holding
        /// 5 bytes give 35 when recursive and 30 otherwise.
        /// </summary>
        long GetDirectorySizeInternal(string directoryPath, bool recursive, SearchCondition searchConditions)
        {
            IFileInfoCollection fileCollection;
            if (ChangeDirectoryBeforeListing)
            {
                SetCurrentDirectory(directoryPath);
                // The recursive flag is passed as alwaysIncludeDirectories, so subdirectories are
                // walked even when their names fail the search condition; the filter then applies
                // to files only.
                fileCollection = ListDirectory(searchConditions, recursive);
            }
            else
                fileCollection = ListDirectory(directoryPath, searchConditions, recursive);

            long directorySize = 0;
            foreach (IFileInfo fileInfo in fileCollection)
            {
                CheckForCancelation();
                string filePath = CombinePath(directoryPath, fileInfo.Name);
                // Lengths add into a long, so totals beyond 2 GB do not overflow.
                if (fileInfo.IsFile)
                    directorySize += fileInfo.Length;
                else if (recursive && fileInfo.IsDirectory)
                    directorySize += GetDirectorySizeInternal(filePath, true, searchConditions);
            }

            return directorySize;
        }
        #endregion
        #region TransferDataFromStreamToFile

        /// <summary>
        /// Transfers file data from a stream to the current file. Target file will be created if does not exist, otherwise it will be overwritten.
        /// </summary>
        /// <param name="source">Stream read source data from.</param>
        /// <param name="destinationFilePath">Full path of the file to transfer data to.</param>
        /// <returns>The byte length of trasferred data.</returns>
        public long TransferDataFromStreamToFile(Stream source, string destinationFilePath)
        {
            // The size 0 and the default time are placeholders; only the path is used to open the
            // destination.
            IFileInfo destFileInfo = CreateFileInfo(destinationFilePath, FileAttributes.Normal, 0, DefaultFileDateTime);
            // A null source system and source file mean that only the raw stream is known;
            // implementations must accept both.
            return TransferDataFromStreamToFile(null, null, source, destFileInfo);
        }
        #endregion
        #region TransferDataFromFileToStream
        /// <summary>
        /// Transfers file data to a stream.
        /// </summary>
        /// <param name="sourceFilePath">Path of the file to transfer data from.</param>
        /// <param name="sourceFileSize">Size of the file.</param>
        /// <param name="destinationStream">Stream to transfer data to.</param>
        /// <returns>The byte length of transferred data.</returns>
        public long TransferDataFromFileToStream(string sourceFilePath, long sourceFileSize, Stream destinationStream)
        {
            // The caller supplies the size because the source is not queried here; a wrong size
            // can affect the length read and the progress totals.
            IFileInfo sourceFileInfo = CreateFileInfo(sourceFilePath, FileAttributes.Normal, sourceFileSize, DefaultFileDateTime);
            return TransferDataFromFileToStream(sourceFileInfo, null, null, destinationStream, false);
        }
        #endregion
        #region DeleteFile
        /// <summary>
        /// Deletes a file under current directory. Deleting read-only/hidden/system files are not supported, you must remove these attributes before requesting the deletion.
        /// </summary>
        /// <param name="fileInfo">The file information.</param>
        public virtual void DeleteFile(IFileInfo fileInfo)
        {
            // Uses FullName, not Name, so it works whatever the current directory is.
            DeleteFile(fileInfo.FullName);
        }
        #endregion
        #region CopyFile

        /// <summary>
        /// Copy source file to a destination file.
        /// </summary>
        /// <param name="sourceFile">Path of the file to transfer data from.</param>
        /// <param name="destinationFileName">Name of the file to transfer data to.</param>
        /// <param name="destinationFileSystem">The destination file system.</param>       
        /// <returns>The byte length of transferred data.</returns>
        /// <exception cref="System.IO.IOException">Occurs when any I/O error happen.</exception>
        /// <exception cref="System.ArgumentException">Occurs when some argument is incorrect.</exception>
        /// <exception cref="System.NotSupportedException">Some feature (such as CommandChannelTransferMode.Binary) cannot be supported by FTP server.</exception>
        ///<remarks>
        /// Copy a file from local disk to an FTP server:
        /// <code>
        /// fileSystem.CopyFrom(DiskFileSystem.Default, "C:\\localfile.txt", "//server/serverfile.txt");
        /// </code>
        /// Download a file from an FTP server to local disk:
        /// <code>
        /// fileSystem.CopyTo("//server/serverfile.txt", DiskFileSystem.Default, "C:\\localfile.txt");
        /// </code>
        /// Copy a file to another file on the same FTP server:
        /// <code>
        /// fileSystem.CopyTo("//server/serverfile.txt", fileSystem, "//server/copiedserverfile.txt");
        /// </code>
        /// </remarks>
        public virtual long CopyTo(IFileInfo sourceFile, FileSystem destinationFileSystem, string destinationFileName)
        {
            // The destination info comes from the destination system, so its path rules and
            // separators apply to the name.
            IFileInfo destFile = destinationFileSystem.CreateFileInfo(destinationFileName, FileAttributes.Normal, 0, DefaultFileDateTime);
            return CopyTo(sourceFile, destinationFileSystem, destFile);
        }

        /// <summary>
        /// Copy source file to a destination file.
        /// </summary>
        /// <param name="sourceFilePath">Path of the file to transfer data from.</param>
        /// <param name="sourceFileSize">Size of the file.</param>
        /// <param name="destinationFileSystem">The destination file system.</param>
        /// <param name="destinationFile">The destination file.</param>
        /// <returns>The byte length of transferred data.</returns>
        /// <exception cref="System.IO.IOException">Occurs when any I/O error happen.</exception>
        /// <exception cref="System.ArgumentException">Occurs when some argument is incorrect.</exception>
        /// <exception cref="System.NotSupportedException">Some feature (such as CommandChannelTransferMode.Binary) cannot be supported by FTP server.</exception>
        ///<remarks>
        /// Copy a file from local disk to an FTP server:
        /// <code>
        /// fileSystem.CopyFrom(DiskFileSystem.Default, "C:\\localfile.txt", "//server/serverfile.txt");
        /// </code>
        /// Download a file from an FTP server to local disk:
        /// <code>
        /// fileSystem.CopyTo("//server/serverfile.txt", DiskFileSystem.Default, "C:\\localfile.txt");
        /// </code>
        /// Copy a file to another file on the same FTP server:
        /// <code>
        /// fileSystem.CopyTo("//server/serverfile.txt", fileSystem, "//server/copiedserverfile.txt");
        /// </code>
        /// </remarks>
        public virtual long CopyTo(string sourceFilePath, long sourceFileSize, FileSystem destinationFileSystem, IFileInfo destinationFile)
        {
            // The size given becomes sourceFile.Length, which feeds progress totals and may limit
            // the bytes read.
            IFileInfo sourceFileInfo = CreateFileInfo(sourceFilePath, FileAttributes.Normal, sourceFileSize, DefaultFileDateTime);
            return CopyTo(sourceFileInfo, destinationFileSystem, destinationFile);
        }

        /// <summary>
        /// Copy source file to a destination file.
        /// </summary>
        /// <param name="sourceFilePath">Path of the file to transfer data from.</param>
        /// <param name="sourceFileSize">Size of the file.</param>
        /// <param name="destinationFileSystem">The destination file system.</param>
        /// <param name="destinationFilePath">Name of the file to transfer data to.</param>
        /// <returns>The byte length of transferred data.</returns>
        /// <exception cref="System.IO.IOException">Occurs when any I/O error happen.</exception>
        /// <exception cref="System.ArgumentException">Occurs when some argument is incorrect.</exception>
        /// <exception cref="System.NotSupportedException">Some feature (such as CommandChannelTransferMode.Binary) cannot be supported by FTP server.</exception>
        ///<remarks>
        /// Copy a file from local disk to an FTP server:
        /// <code>
        /// fileSystem.CopyFrom(DiskFileSystem.Default, "C:\\localfile.txt", "//server/serverfile.txt");
        /// </code>
        /// Download a file from an FTP server to local disk:
        /// <code>
        /// fileSystem.CopyTo("//server/serverfile.txt", DiskFileSystem.Default, "C:\\localfile.txt");
        /// </code>
        /// Copy a file to another file on the same FTP server:
        /// <code>
        /// fileSystem.CopyTo("//server/serverfile.txt", fileSystem, "//server/copiedserverfile.txt");
        /// </code>
        /// </remarks>
        public virtual long CopyTo(string sourceFilePath, long sourceFileSize, FileSystem destinationFileSystem, string destinationFilePath)
        {
            IFileInfo sourceFileInfo = CreateFileInfo(sourceFilePath, FileAttributes.Normal, sourceFileSize, DefaultFileDateTime);
            IFileInfo destFileInfo = destinationFileSystem.CreateFileInfo(destinationFilePath, FileAttributes.Normal, 0, DefaultFileDateTime);
            return CopyTo(sourceFileInfo, destinationFileSystem, destFileInfo);
        }

        /// <summary>
        /// Copy source file to a destination file.
        /// </summary>
        /// <param name="sourceFile">The source file.</param>
        /// <param name="sourceFilePath">Path of the file to transfer data from.</param>
        /// <param name="sourceFileSize">Size of the file.</param>
        /// <param name="destinationFileSystem">The destination file system.</param>
        /// <param name="destinationFilePath">Name of the file to transfer data to.</param>
        /// <returns>The byte length of transferred data.</returns>
        /// <exception cref="System.IO.IOException">Occurs when any I/O error happen.</exception>
        /// <exception cref="System.ArgumentException">Occurs when some argument is incorrect.</exception>
        /// <exception cref="System.NotSupportedException">Some feature (such as CommandChannelTransferMode.Binary) cannot be supported by FTP server.</exception>
        ///<remarks>
        /// Copy a file from local disk to an FTP server:
        /// <code>
        /// fileSystem.CopyFrom(DiskFileSystem.Default, "C:\\localfile.txt", "//server/serverfile.txt");
        /// </code>
        /// Download a file from an FTP server to local disk:
        /// <code>
        /// fileSystem.CopyTo("//server/serverfile.txt", DiskFileSystem.Default, "C:\\localfile.txt");
        /// </code>
        /// Copy a file to another file on the same FTP server:
        /// <code>
        /// fileSystem.CopyTo("//server/serverfile.txt", fileSystem, "//server/copiedserverfile.txt");
        /// </code>
        /// </remarks>
        public virtual long CopyTo(IFileInfo sourceFile, string sourceFilePath, long sourceFileSize, FileSystem destinationFileSystem, string destinationFilePath)
        {
            // When sourceFile is given, sourceFilePath and sourceFileSize are ignored. Synchronize
            // relies on this, passing either a file or a name.
            if (sourceFile == null)
                sourceFile = CreateFileInfo(sourceFilePath, FileAttributes.Normal, sourceFileSize, DefaultFileDateTime);
            IFileInfo destFileInfo = destinationFileSystem.CreateFileInfo(destinationFilePath, FileAttributes.Normal, 0, DefaultFileDateTime);
            return CopyTo(sourceFile, destinationFileSystem, destFileInfo);
        }

        /// <summary>
        /// Copy source file to a destination file.
        /// </summary>
        /// <param name="sourceFilePath">Path of the file to transfer data from.</param>
        /// <param name="destinationFileSystem">The destination file system.</param>
        /// <param name="destinationFilePath">Name of the file to transfer data to.</param>
        /// <returns>The byte length of transferred data.</returns>
        /// <exception cref="System.IO.IOException">Occurs when any I/O error happen.</exception>
        /// <exception cref="System.ArgumentException">Occurs when some argument is incorrect.</exception>
        /// <exception cref="System.NotSupportedException">Some feature (such as CommandChannelTransferMode.Binary) cannot be supported by FTP server.</exception>
        ///<remarks>
        /// Copy a file from local disk to an FTP server:
        /// <code>
        /// fileSystem.CopyFrom(DiskFileSystem.Default, "C:\\localfile.txt", "//server/serverfile.txt");
        /// </code>
        /// Download a file from an FTP server to local disk:
        /// <code>
        /// fileSystem.CopyTo("//server/serverfile.txt", DiskFileSystem.Default, "C:\\localfile.txt");
        /// </code>
        /// Copy a file to another file on the same FTP server:
        /// <code>
        /// fileSystem.CopyTo("//server/serverfile.txt", fileSystem, "//server/copiedserverfile.txt");
        /// </code>
        /// </remarks>
        public virtual long CopyTo(string sourceFilePath, FileSystem destinationFileSystem, string destinationFilePath)
        {
            // Size 0 here, so progress events for this overload carry 0 as the total length.
            IFileInfo sourceFileInfo = CreateFileInfo(sourceFilePath, FileAttributes.Normal, 0, DefaultFileDateTime);
            IFileInfo destFileInfo = destinationFileSystem.CreateFileInfo(destinationFilePath, FileAttributes.Normal, 0, DefaultFileDateTime);
            return CopyTo(sourceFileInfo, destinationFileSystem, destFileInfo);
        }

        /// <summary>
        /// Copy source file to a destination file.
        /// </summary>
        /// <param name="sourceFile">The information for the source file.</param>
        /// <param name="destinationFile">The information for the destination file.</param>
        /// <param name="destinationFileSystem">The destination file system.</param>
        /// <returns>The byte length of transferred data.</returns>
        /// <exception cref="System.IO.IOException">Occurs when any I/O error happen.</exception>
        /// <exception cref="System.ArgumentException">Occurs when some argument is incorrect.</exception>
        /// <exception cref="System.NotSupportedException">Some feature (such as CommandChannelTransferMode.Binary) cannot be supported by FTP server.</exception>
        ///<remarks>
        /// Copy a file from local disk to an FTP server:
        /// <code>
        /// fileSystem.CopyFrom(DiskFileSystem.Default, "C:\\localfile.txt", "//server/serverfile.txt");
        /// </code>
        /// Download a file from an FTP server to local disk:
        /// <code>
        /// fileSystem.CopyTo("//server/serverfile.txt", DiskFileSystem.Default, "C:\\localfile.txt");
        /// </code>
        /// Copy a file to another file on the same FTP server:
        /// <code>
        /// fileSystem.CopyTo("//server/serverfile.txt", fileSystem, "//server/copiedserverfile.txt");
        /// </code>
        /// </remarks>
        public virtual long CopyTo(IFileInfo sourceFile, FileSystem destinationFileSystem, IFileInfo destinationFile)
        {
            // 0 on the first pass, which uses only systems reporting Yes. 1 on the second pass,
            // which also accepts TargetFirst. Reaching 2 means neither side offers a usable
            // stream.
            int uploadMethod = 0;
            // A skip from either side returns -1 before any data moves. Callers treat -1 as
            // skipped, not as a length.
            FileSystemProgressEventArgs fileEventArgs = new FileSystemProgressEventArgs(null, TransferState.StartDownloadFile, 0, 0, this, sourceFile.FullName, sourceFile, destinationFileSystem, destinationFile.FullName, destinationFile, null, 0, 0, sourceFile.Length, null);
            OnProgress(fileEventArgs);
            if (fileEventArgs.Skip)
                return -1;

            // A Progress handler may change the source or destination path. The change is written
            // back into the file info objects before the next event, so both events and the
            // transfer use it.
            if (fileEventArgs.SourcePathChanged)
                sourceFile.UpdateFullName(fileEventArgs.SourcePath);
            if (fileEventArgs.DestinationPathChanged)
                destinationFile.UpdateFullName(fileEventArgs.DestinationPath);

            // A second event goes to the destination system so that its handlers can also skip or
            // redirect.
            fileEventArgs = new FileSystemProgressEventArgs(null, TransferState.StartUploadFile, 0, 0, this, sourceFile.FullName, sourceFile, destinationFileSystem, destinationFile.FullName, destinationFile, null, 0, 0, sourceFile.Length, null);
            destinationFileSystem.OnProgress(fileEventArgs);
            if (fileEventArgs.Skip)
                return -1;

            if (fileEventArgs.SourcePathChanged)
                sourceFile.UpdateFullName(fileEventArgs.SourcePath);
            if (fileEventArgs.DestinationPathChanged)
                destinationFile.UpdateFullName(fileEventArgs.DestinationPath);


            long transferredLength = 0;
            bool transferred = false;
            do
            {
                // Writing into a stream opened on the destination is preferred to reading from a
                // source stream; the destination must report Yes, or TargetFirst on the second
                // pass.
                if (destinationFileSystem.CanGetStreamForWriting == CanGetStreamResult.Yes || destinationFileSystem.CanGetStreamForWriting == CanGetStreamResult.TargetFirst && uploadMethod == 1)
                {
                    Stream destinationStream = destinationFileSystem.GetStreamForWriting(destinationFile.FullName);
                    try
                    {
                        transferredLength = TransferDataFromFileToStream(sourceFile, destinationFileSystem, destinationFile, destinationStream, false);
                    }
                    finally
                    {
                        // The stream is always closed, even on failure, because the destination
                        // may only commit or release the file on Close.
                        destinationStream.Close();
                    }
                }
                else if (CanGetStreamForReading == CanGetStreamResult.Yes || CanGetStreamForReading == CanGetStreamResult.TargetFirst && uploadMethod == 1)
                {
                    Stream fileStream = GetStreamForReading(sourceFile.FullName);
                    try
                    {
                        transferredLength = destinationFileSystem.TransferDataFromStreamToFile(this, sourceFile, fileStream, destinationFile);
                    }
                    finally
                    {
                        fileStream.Close();
                    }
                }
                else
                {
                    // continue jumps to the while test. From 0 it loops once more with TargetFirst
                    // allowed; from 1 the loop ends with transferred false.
                    uploadMethod++;
                    continue;
                }

                transferred = true;
                break;
            }
            while (uploadMethod == 1);

            // Neither side gave a stream, so the whole file is buffered in memory. Memory use
            // grows with file size.
            if (!transferred)
            {
                MemoryStream fileData = new MemoryStream();
                try
                {
                    TransferDataFromFileToStream(sourceFile, destinationFileSystem, destinationFile, fileData, false);
                    // The buffer is rewound so the destination reads it from the start.
                    fileData.Seek(0, SeekOrigin.Begin);
                    // Only the length written to the destination is returned; the read length is
                    // discarded.
                    transferredLength = destinationFileSystem.TransferDataFromStreamToFile(this, sourceFile, fileData, destinationFile);
                }
                finally
                {
                    fileData.Close();
                }
            }

            // The completion events are raised in the reverse order of the start events:
            // FileDownloaded on the source system, FileUploaded on the destination.
            fileEventArgs = new FileSystemProgressEventArgs(null, TransferState.FileDownloaded, transferredLength, 0, this, sourceFile.FullName, sourceFile, destinationFileSystem, destinationFile.FullName, destinationFile, null, 0, 0, sourceFile.Length, null);
            OnProgress(fileEventArgs);

            fileEventArgs = new FileSystemProgressEventArgs(null, TransferState.FileUploaded, transferredLength, 0, this, sourceFile.FullName, sourceFile, destinationFileSystem, destinationFile.FullName, destinationFile, null, 0, 0, sourceFile.Length, null);
            destinationFileSystem.OnProgress(fileEventArgs);

            // The bytes moved, or -1 if skipped in a start event. A skip inside the transfer is
            // not shown here.
            return transferredLength;
        }
        #endregion
        #region CopyTo
        /// <summary>
        /// Copy source file to a destination file.
        /// </summary>
        /// <param name="sourceFileSystem">The source file system.</param>
        /// <param name="sourceFilePath">The source file.</param>
        /// <param name="destinationFilePath">The destination file.</param>
        /// <returns>The byte length of transferred data.</returns>
        /// <exception cref="System.IO.IOException">Occurs when any I/O error happen.</exception>
        /// <exception cref="System.ArgumentException">Occurs when some argument is incorrect.</exception>
        /// <exception cref="System.NotSupportedException">Some feature (such as CommandChannelTransferMode.Binary) cannot be supported by FTP server.</exception>
        ///<remarks>
        /// Copy a file from local disk to an FTP server:
        /// <code>
        /// fileSystem.CopyFrom(DiskFileSystem.Default, "C:\\localfile.txt", "//server/serverfile.txt");
        /// </code>
        /// Download a file from an FTP server to local disk:
        /// <code>
        /// fileSystem.CopyTo("//server/serverfile.txt", DiskFileSystem.Default, "C:\\localfile.txt");
        /// </code>
        /// Copy a file to another file on the same FTP server:
        /// <code>
        /// fileSystem.CopyTo("//server/serverfile.txt", fileSystem, "//server/copiedserverfile.txt");
        /// </code>
        /// </remarks>
        public virtual long CopyFrom(FileSystem sourceFileSystem, string sourceFilePath, string destinationFilePath)
        {
            // Both infos are made by this destination system, so the source path is parsed with
            // the destination's path rules.
            IFileInfo sourceFile = CreateFileInfo(sourceFilePath, FileAttributes.Normal, 0, DefaultFileDateTime);
            IFileInfo destFile = CreateFileInfo(destinationFilePath, FileAttributes.Normal, 0, DefaultFileDateTime);
            return CopyFrom(sourceFileSystem, sourceFile, destFile);
        }

        /// <summary>
        /// Copy source file to a destination file.
        /// </summary>
        /// <param name="sourceFileSystem">The source file system.</param>
        /// <param name="sourceFilePath">The source file.</param>
        /// <param name="sourceFileSize">The source file size.</param>
        /// <param name="destinationFile">The destination file.</param>
        /// <returns>The byte length of transferred data.</returns>
        /// <exception cref="System.IO.IOException">Occurs when any I/O error happen.</exception>
        /// <exception cref="System.ArgumentException">Occurs when some argument is incorrect.</exception>
        /// <exception cref="System.NotSupportedException">Some feature (such as CommandChannelTransferMode.Binary) cannot be supported by FTP server.</exception>
        ///<remarks>
        /// Copy a file from local disk to an FTP server:
        /// <code>
        /// fileSystem.CopyFrom(DiskFileSystem.Default, "C:\\localfile.txt", "//server/serverfile.txt");
        /// </code>
        /// Download a file from an FTP server to local disk:
        /// <code>
        /// fileSystem.CopyTo("//server/serverfile.txt", DiskFileSystem.Default, "C:\\localfile.txt");
        /// </code>
        /// Copy a file to another file on the same FTP server:
        /// <code>
        /// fileSystem.CopyTo("//server/serverfile.txt", fileSystem, "//server/copiedserverfile.txt");
        /// </code>
        /// </remarks>
        public virtual long CopyFrom(FileSystem sourceFileSystem, string sourceFilePath, long sourceFileSize, IFileInfo destinationFile)
        {
            IFileInfo sourceFile = CreateFileInfo(sourceFilePath, FileAttributes.Normal, sourceFileSize, DefaultFileDateTime);
            return CopyFrom(sourceFileSystem, sourceFile, destinationFile);
        }

        /// <summary>
        /// Copy source file to a destination file.
        /// </summary>
        /// <param name="sourceFileSystem">The source file system.</param>
        /// <param name="sourceFile">The source file.</param>
        /// <param name="destinationFile">The destination file.</param>
        /// <returns>The byte length of transferred data.</returns>
        /// <exception cref="System.IO.IOException">Occurs when any I/O error happen.</exception>
        /// <exception cref="System.ArgumentException">Occurs when some argument is incorrect.</exception>
        /// <exception cref="System.NotSupportedException">Some feature (such as CommandChannelTransferMode.Binary) cannot be supported by FTP server.</exception>
        ///<remarks>
        /// Copy a file from local disk to an FTP server:
        /// <code>
        /// fileSystem.CopyFrom(DiskFileSystem.Default, "C:\\localfile.txt", "//server/serverfile.txt");
        /// </code>
        /// Download a file from an FTP server to local disk:
        /// <code>
        /// fileSystem.CopyTo("//server/serverfile.txt", DiskFileSystem.Default, "C:\\localfile.txt");
        /// </code>
        /// Copy a file to another file on the same FTP server:
        /// <code>
        /// fileSystem.CopyTo("//server/serverfile.txt", fileSystem, "//server/copiedserverfile.txt");
        /// </code>
        /// </remarks>
        public virtual long CopyFrom(FileSystem sourceFileSystem, IFileInfo sourceFile, IFileInfo destinationFile)
        {
            // Mirrors CopyTo with the roles swapped. Here reading from a source stream is
            // preferred, then writing into a local stream.
            int downloadMethod = 0;
            // This side raises StartUploadFile on itself first, then asks the source system for
            // StartDownloadFile. Either skip returns -1.
            FileSystemProgressEventArgs fileEventArgs = new FileSystemProgressEventArgs(null, TransferState.StartUploadFile, 0, 0, sourceFileSystem, sourceFile.FullName, sourceFile, this, destinationFile.FullName, destinationFile, null, 0, 0, sourceFile.Length, null);
            OnProgress(fileEventArgs);
            if (fileEventArgs.Skip)
                return -1;

            if (fileEventArgs.SourcePathChanged)
                sourceFile.UpdateFullName(fileEventArgs.SourcePath);
            if (fileEventArgs.DestinationPathChanged)
                destinationFile.UpdateFullName(fileEventArgs.DestinationPath);

            fileEventArgs = new FileSystemProgressEventArgs(null, TransferState.StartDownloadFile, 0, 0, sourceFileSystem, sourceFile.FullName, sourceFile, this, destinationFile.FullName, destinationFile, null, 0, 0, sourceFile.Length, null);
            sourceFileSystem.OnProgress(fileEventArgs);
            if (fileEventArgs.Skip)
                return -1;

            if (fileEventArgs.SourcePathChanged)
                sourceFile.UpdateFullName(fileEventArgs.SourcePath);
            if (fileEventArgs.DestinationPathChanged)
                destinationFile.UpdateFullName(fileEventArgs.DestinationPath);

            long transferredLength = 0;
            bool transferred = false;
            do
            {
                // The source must report Yes, or TargetFirst on the second pass, for its read
                // stream to be used.
                if (sourceFileSystem.CanGetStreamForReading == CanGetStreamResult.Yes || sourceFileSystem.CanGetStreamForReading == CanGetStreamResult.TargetFirst && downloadMethod == 1)
                {
                    Stream fileStream = sourceFileSystem.GetStreamForReading(sourceFile.FullName);
                    try
                    {
                        transferredLength = TransferDataFromStreamToFile(sourceFileSystem, sourceFile, fileStream, destinationFile);
                    }
                    finally
                    {
                        fileStream.Close();
                    }
                }
                else if (CanGetStreamForWriting == CanGetStreamResult.Yes || CanGetStreamForWriting == CanGetStreamResult.TargetFirst && downloadMethod == 1)
                {
                    Stream destinationStream = GetStreamForWriting(destinationFile.FullName);
                    try
                    {
                        transferredLength = sourceFileSystem.TransferDataFromFileToStream(sourceFile, this, destinationFile, destinationStream, false);
                    }
                    finally
                    {
                        destinationStream.Close();
                    }
                }
                else
                {
                    // Same retry scheme as CopyTo: one extra pass that allows TargetFirst, then
                    // the in-memory fallback.
                    downloadMethod++;
                    continue;
                }

                transferred = true;
                break;
            }
            while (downloadMethod == 1);

            if (!transferred)
            {
                // Fallback that buffers the whole file in memory when neither side offers a
                // stream.
                MemoryStream fileData = new MemoryStream();
                try
                {
                    sourceFileSystem.TransferDataFromFileToStream(sourceFile, this, destinationFile, fileData, false);
                    // Rewind before reading back into the destination.
                    fileData.Seek(0, SeekOrigin.Begin);
                    transferredLength = TransferDataFromStreamToFile(sourceFileSystem, sourceFile, fileData, destinationFile);
                }
                finally
                {
                    fileData.Close();
                }
            }

            fileEventArgs = new FileSystemProgressEventArgs(null, TransferState.FileUploaded, transferredLength, 0, sourceFileSystem, sourceFile.FullName, sourceFile, this, destinationFile.FullName, destinationFile, null, 0, 0, sourceFile.Length, null);
            OnProgress(fileEventArgs);

            fileEventArgs = new FileSystemProgressEventArgs(null, TransferState.FileDownloaded, transferredLength, 0, sourceFileSystem, sourceFile.FullName, sourceFile, this, destinationFile.FullName, destinationFile, null, 0, 0, sourceFile.Length, null);
            sourceFileSystem.OnProgress(fileEventArgs);

            return transferredLength;
        }
        #endregion
        #region Clone
        /// <summary>
        /// Copy the important "internal" fields to another file system when cloning the file system.
        /// </summary>
        /// <param name="dest">The destination file system.</param>
        protected void CopyMembersToOtherSystem(FileSystem dest)
        {
            // Event delegates are copied, so handlers attached to the original also fire for
            // clones used by worker threads. The Sync* events and the *Completed events are not
            // copied.
            dest.Progress = Progress;
            dest.ThreadCompleted = ThreadCompleted;
            dest.ThreadsCompleted = ThreadsCompleted;
            dest.TransferConfirm = TransferConfirm;
            // Totals are copied so progress computed on a clone can show the whole job size; the
            // per-run counters are not copied.
            dest.LastTransferStatistics.totalSize = LastTransferStatistics.totalSize;
            dest.LastTransferStatistics.totalFiles = LastTransferStatistics.totalFiles;
        }
        #endregion

        #region TransferConfirm
        /// <summary>
        /// Occurs when the file system has detected an issue while transferring files such as file already exists, symlink detected or an transfer error encountered.
        /// </summary>
        [Description("Occurs when the file system has detected an issue while transferring files such as file already exists, symlink detected or an transfer error encountered.")]
        public event TransferConfirmEventHandler TransferConfirm;

        /// <summary>
        /// Called when transfer is confirm required.
        /// </summary>
        protected virtual void OnTransferConfirm(object sender, TransferConfirmEventArgs e)
        {
            // The sender argument is ignored; handlers always receive this instance.
            if (TransferConfirm != null)
                TransferConfirm(this, e);
        }
        #endregion
        #region Cancel operation methods

        /// <summary>
        /// Causes pending asynchronous file operations to be canceled. Does not block the calling thread.
        /// </summary>
        public virtual void Cancel()
        {
            // Cancel is only requested while an operation runs; a call while Idle is ignored, so
            // it cannot cancel the next operation ahead of time.
            if (loopState == LoopState.Running)
                loopState = LoopState.Cancelling;
        }

        /// <summary>
        /// Determines whether the asynchronous file operation is in the process of being cancelled. 
        /// </summary>
        /// <returns>true if the asynchronous file operation is in the process of being canceled, otherwise false.</returns>
        public virtual bool IsCancelling()
        {
            // Loops poll this between items, and it stays true until the outermost EndLoop.
            return loopState == LoopState.Cancelling;
        }
        #endregion

        #region Multiple threads

        /// <summary>
        /// ID of the file system, it's the ID of hosting thread if the file system is running.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public virtual int UniqueId
        {
            get { return uniqueId; }
            internal set { uniqueId = value; }
        }

        /// <summary>
        /// ID of the thread running the file system. 0 is returned if the instance is created by the constructor.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public virtual int ThreadId
        {
            get { return threadId; }
            internal set { threadId = value; }
        }
        #endregion

        #region Progression
        /// <summary>
        /// Occurs when a block of data is sent or received.
        /// </summary>
        [Description("Occurs when a block of data is sent or received.")]
        public event FileSystemProgressEventHandler Progress;

        /// <summary>
        /// Raised the Progress event.
        /// </summary>
        protected virtual void OnProgress(FileSystemProgressEventArgs e)
        {
            // Handlers run before the speed state below is reset, so they may set Skip to prevent
            // the reset.
            if (Progress != null)
                Progress(this, e);

            // On a non-skipped start event both systems reset their speed state to this tick. The
            // reset happens in the base class even if a subclass overrides only how events are
            // raised.
            if (e.State == TransferState.StartDownloadFile || e.State == TransferState.StartUploadFile || e.State == TransferState.StartComparingFile)
            {
                if (!e.Skip)
                {
                    // Environment.TickCount wraps about every 24.9 days; speed code must use
                    // differences of ticks, not absolute values.
                    int ticks = Environment.TickCount;
                    if (e.SourceFileSystem != null)
                        e.SourceFileSystem.SetProgressState(e.UserObject, ticks, 0, 0);
                    if (e.DestinationFileSystem != null)
                        e.DestinationFileSystem.SetProgressState(e.UserObject, ticks, 0, 0);
                }
            }
        }

        /// <summary>
        /// Returns if any progression registered.
        /// </summary>
        protected bool NeedProgression
        {
            // Lets subclasses skip building progress arguments when no one listens.
            get { return Progress != null; }
        }

        /// <summary>
        /// Set the temporary data about calcualtion of the data transferred per second.
        /// </summary>
        /// <param name="handle">User object of the transfer.</param>
        /// <param name="startTicks">Ticks count of the starting time.</param>
        /// <param name="lastTicks">Ticks count of the time of last calculation.</param>
        /// <param name="lastLength">Data length transferred at the time of the last calculation. Length in byte.</param>
        protected internal virtual void SetProgressState(object handle, int startTicks, long lastTicks, long lastLength)
        {
            // The handle is ignored in the base class, which keeps one state per instance;
            // overrides may key by handle.
            this.startTicks = startTicks;
            this.lastTicks = lastTicks;
            this.lastLength = lastLength;
        }

        /// <summary>
        /// Get the temporary data about calcualtion of the data transferred per second.
        /// </summary>
        /// <param name="handle">User object of the transfer.</param>
        /// <param name="startTicks">Ticks count of the starting time.</param>
        /// <param name="lastTicks">Ticks count of the time of last calculation.</param>
        /// <param name="lastLength">Data length transferred at the time of the last calculation. Length in byte.</param>
        protected internal virtual void GetProgressState(object handle, out int startTicks, out long lastTicks, out long lastLength)
        {
            startTicks = this.startTicks;
            lastTicks = this.lastTicks;
            lastLength = this.lastLength;
        }

        /// <summary>
        /// Update interval of the bytes per second data.
        /// </summary>
        public static int BytesPerSecondUpdateInterval
        {
            get { return bytesPerSecondUpdateInterval; }
            // Not validated, so zero or negative values are accepted as is.
            set { bytesPerSecondUpdateInterval = value; }
        }
        #endregion
        #region Validators
        #region GetDirectorySize
        [MethodValidation]
        internal static string ValidateMethods()
        {
            // Reports any AsyncMethods field that is null, which would make the async wrappers
            // fail at call time.
            return MethodFieldChecker.ReportNullMethodFields(typeof(AsyncMethods));
        }
        #endregion
        #endregion
        #region CreateDirectory
        /// <summary>
        /// Occurs after a BeginCreateDirectory call has been completed.
        /// </summary>
        [Description("Occurs after a BeginCreateDirectory call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> CreateDirectoryCompleted;

        /// <summary>
        /// Called when the operation initiated by the BeginCreateDirectory has completed.
        /// </summary>
        protected virtual void OnCreateDirectoryCompleted(IAsyncResult asyncResult)
        {
            if (CreateDirectoryCompleted != null)
            {
                if (synchronizingObject != null)
                    synchronizingObject.BeginInvoke(CreateDirectoryCompleted, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                else
                    CreateDirectoryCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Start an asynchronous call to CreateDirectory.
        /// </summary>
        /// <param name="remotePath">Path of the directory being created.</param>
        /// <param name="callback">The async callback.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginCreateDirectory(string remotePath, AsyncCallback callback, object state)
        {
            // Empty paths are rejected, since creating the current directory makes no sense.
            FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

            // The single argument must match the reflected CreateDirectory(string) signature.
            return BeginInvokeOperation(callback, state, AsyncMethods.CreateDirectory, remotePath);
        }

        /// <summary>
        /// Start an asynchronous call to CreateDirectory.
        /// </summary>
        /// <param name="remotePath">Path of the directory being created.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginCreateDirectory(string remotePath, object state)
        {
            return BeginCreateDirectory(remotePath, new AsyncCallback(OnCreateDirectoryCompleted), state);
        }

        /// <summary>
        /// Start an asynchronous call to CreateDirectory.
        /// </summary>
        /// <param name="remotePath">Path of the directory being created.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginCreateDirectory(string remotePath)
        {
            return BeginCreateDirectory(remotePath, new AsyncCallback(OnCreateDirectoryCompleted), null);
        }

        /// <summary>
        /// Complete the asynchronous call to CreateDirectory.
        /// </summary>
        /// <param name="asyncResult">An object representing the asynchronous call initiated of the BeginCreateDirectory method.</param>
        public void EndCreateDirectory(IAsyncResult asyncResult)
        {
            EndInvokeOperation(asyncResult, AsyncMethods.CreateDirectory);
        }
        #endregion
        #region SetCurrentDirectory
        /// <summary>
        /// Occurs after a BeginSetCurrentDirectory call has been completed.
        /// </summary>
        [Description("Occurs after a BeginSetCurrentDirectory call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> SetCurrentDirectoryCompleted;

        /// <summary>
        /// Called when the operation initiated by the BeginSetCurrentDirectory has completed.
        /// </summary>
        protected virtual void OnSetCurrentDirectoryCompleted(IAsyncResult asyncResult)
        {
            if (SetCurrentDirectoryCompleted != null)
            {
                if (synchronizingObject != null)
                    synchronizingObject.BeginInvoke(SetCurrentDirectoryCompleted, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                else
                    SetCurrentDirectoryCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Start an asynchronous call to SetCurrentDirectory.
        /// </summary>
        /// <param name="remotePath">Path of the directory being mounted.</param>
        /// <param name="callback">The async callback.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginSetCurrentDirectory(string remotePath, AsyncCallback callback, object state)
        {
            // Empty allowed; the meaning of an empty path is left to the implementation.
            FileSystemPath.ValidateRemotePathCanBeEmpty(remotePath, "remotePath");

            return BeginInvokeOperation(callback, state, AsyncMethods.SetCurrentDirectory, remotePath);
        }

        /// <summary>
        /// Start an asynchronous call to SetCurrentDirectory.
        /// </summary>
        /// <param name="remotePath">Path of the directory being mounted.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginSetCurrentDirectory(string remotePath, object state)
        {
            return BeginSetCurrentDirectory(remotePath, new AsyncCallback(OnSetCurrentDirectoryCompleted), state);
        }

        /// <summary>
        /// Start an asynchronous call to SetCurrentDirectory.
        /// </summary>
        /// <param name="remotePath">Path of the directory being mounted.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginSetCurrentDirectory(string remotePath)
        {
            return BeginSetCurrentDirectory(remotePath, new AsyncCallback(OnSetCurrentDirectoryCompleted), null);
        }

        /// <summary>
        /// Complete the asynchronous call to SetCurrentDirectory.
        /// </summary>
        /// <param name="asyncResult">An object representing the asynchronous call initiated of the BeginSetCurrentDirectory method.</param>
        public void EndSetCurrentDirectory(IAsyncResult asyncResult)
        {
            EndInvokeOperation(asyncResult, AsyncMethods.SetCurrentDirectory);
        }
        #endregion
        #region DeleteFile
        /// <summary>
        /// Occurs after a BeginDeleteFile call has been completed.
        /// </summary>
        [Description("Occurs after a BeginDeleteFile call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> DeleteFileCompleted;

        /// <summary>
        /// Called when the operation initiated by the BeginDeleteFile has completed.
        /// </summary>
        protected virtual void OnDeleteFileCompleted(IAsyncResult asyncResult)
        {
            if (DeleteFileCompleted != null)
            {
                if (synchronizingObject != null)
                    synchronizingObject.BeginInvoke(DeleteFileCompleted, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                else
                    DeleteFileCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Start an asynchronous call to DeleteFile.
        /// </summary>
        /// <param name="remotePath">Path of the file being removed.</param>
        /// <param name="callback">The async callback.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginDeleteFile(string remotePath, AsyncCallback callback, object state)
        {
            FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

            return BeginInvokeOperation(callback, state, AsyncMethods.DeleteFile, remotePath);
        }

        /// <summary>
        /// Start an asynchronous call to DeleteFile.
        /// </summary>
        /// <param name="remotePath">Path of the file being removed.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginDeleteFile(string remotePath, object state)
        {
            return BeginDeleteFile(remotePath, new AsyncCallback(OnDeleteFileCompleted), state);
        }

        /// <summary>
        /// Start an asynchronous call to DeleteFile.
        /// </summary>
        /// <param name="remotePath">Path of the file being removed.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginDeleteFile(string remotePath)
        {
            return BeginDeleteFile(remotePath, new AsyncCallback(OnDeleteFileCompleted), null);
        }

        /// <summary>
        /// Complete the asynchronous call to DeleteFile.
        /// </summary>
        /// <param name="asyncResult">An object representing the asynchronous call initiated of the BeginDeleteFile method.</param>
        public void EndDeleteFile(IAsyncResult asyncResult)
        {
            EndInvokeOperation(asyncResult, AsyncMethods.DeleteFile);
        }
        #endregion
        #region DirectoryExists
        /// <summary>
        /// Occurs after a BeginDirectoryExists call has been completed.
        /// </summary>
        [Description("Occurs after a BeginDirectoryExists call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> DirectoryExistsCompleted;

        /// <summary>
        /// Called when the operation initiated by the BeginDirectoryExists has completed.
        /// </summary>
        protected virtual void OnDirectoryExistsCompleted(IAsyncResult asyncResult)
        {
            if (DirectoryExistsCompleted != null)
            {
                if (synchronizingObject != null)
                    synchronizingObject.BeginInvoke(DirectoryExistsCompleted, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                else
                    DirectoryExistsCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Start an asynchronous call to DirectoryExists.
        /// </summary>
        /// <param name="remotePath">Path of the directory being checked.</param>
        /// <param name="callback">The async callback.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginDirectoryExists(string remotePath, AsyncCallback callback, object state)
        {
            FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

            return BeginInvokeOperation(callback, state, AsyncMethods.DirectoryExists, remotePath);
        }

        /// <summary>
        /// Start an asynchronous call to DirectoryExists.
        /// </summary>
        /// <param name="remotePath">Path of the directory being checked.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginDirectoryExists(string remotePath, object state)
        {
            return BeginDirectoryExists(remotePath, new AsyncCallback(OnDirectoryExistsCompleted), state);
        }

        /// <summary>
        /// Start an asynchronous call to DirectoryExists.
        /// </summary>
        /// <param name="remotePath">Path of the directory being checked.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginDirectoryExists(string remotePath)
        {
            return BeginDirectoryExists(remotePath, new AsyncCallback(OnDirectoryExistsCompleted), null);
        }

        /// <summary>
        /// Complete the asynchronous call to DirectoryExists.
        /// </summary>
        /// <param name="asyncResult">An object representing the asynchronous call initiated of the BeginDirectoryExists method.</param>
        /// <returns>Return value: true if the directory exists.</returns>
        public bool EndDirectoryExists(IAsyncResult asyncResult)
        {
            return (bool)EndInvokeOperation(asyncResult, AsyncMethods.DirectoryExists);
        }
        #endregion
        #region FileExists
        /// <summary>
        /// Occurs after a BeginFileExists call has been completed.
        /// </summary>
        [Description("Occurs after a BeginFileExists call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> FileExistsCompleted;

        /// <summary>
        /// Called when the operation initiated by the BeginFileExists has completed.
        /// </summary>
        protected virtual void OnFileExistsCompleted(IAsyncResult asyncResult)
        {
            if (FileExistsCompleted != null)
            {
                if (synchronizingObject != null)
                    synchronizingObject.BeginInvoke(FileExistsCompleted, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                else
                    FileExistsCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Start an asynchronous call to FileExists.
        /// </summary>
        /// <param name="remotePath">Path of the file being checked.</param>
        /// <param name="callback">The async callback.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginFileExists(string remotePath, AsyncCallback callback, object state)
        {
            FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

            return BeginInvokeOperation(callback, state, AsyncMethods.FileExists, remotePath);
        }

        /// <summary>
        /// Start an asynchronous call to FileExists.
        /// </summary>
        /// <param name="remotePath">Path of the file being checked.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginFileExists(string remotePath, object state)
        {
            return BeginFileExists(remotePath, new AsyncCallback(OnFileExistsCompleted), state);
        }

        /// <summary>
        /// Start an asynchronous call to FileExists.
        /// </summary>
        /// <param name="remotePath">Path of the file being checked.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginFileExists(string remotePath)
        {
            return BeginFileExists(remotePath, new AsyncCallback(OnFileExistsCompleted), null);
        }

        /// <summary>
        /// Complete the asynchronous call to FileExists.
        /// </summary>
        /// <param name="asyncResult">An object representing the asynchronous call initiated of the BeginFileExists method.</param>
        /// <returns>Return value: true if the file already exists, otherwise false.</returns>
        public bool EndFileExists(IAsyncResult asyncResult)
        {
            return (bool)EndInvokeOperation(asyncResult, AsyncMethods.FileExists);
        }
        #endregion
        #region GetLastWriteTime
        /// <summary>
        /// Occurs after a BeginGetLastWriteTime call has been completed.
        /// </summary>
        [Description("Occurs after a BeginGetLastWriteTime call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> GetLastWriteTimeCompleted;

        /// <summary>
        /// Called when the operation initiated by the BeginGetLastWriteTime has completed.
        /// </summary>
        protected virtual void OnGetLastWriteTimeCompleted(IAsyncResult asyncResult)
        {
            if (GetLastWriteTimeCompleted != null)
            {
                if (synchronizingObject != null)
                    synchronizingObject.BeginInvoke(GetLastWriteTimeCompleted, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                else
                    GetLastWriteTimeCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Start an asynchronous call to GetLastWriteTime.
        /// </summary>
        /// <param name="remotePath">Path of the file to get last written time.</param>
        /// <param name="callback">The async callback.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginGetLastWriteTime(string remotePath, AsyncCallback callback, object state)
        {
            FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

            return BeginInvokeOperation(callback, state, AsyncMethods.GetLastWriteTime, remotePath);
        }

        /// <summary>
        /// Start an asynchronous call to GetLastWriteTime.
        /// </summary>
        /// <param name="remotePath">Path of the file to get last written time.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginGetLastWriteTime(string remotePath, object state)
        {
            return BeginGetLastWriteTime(remotePath, new AsyncCallback(OnGetLastWriteTimeCompleted), state);
        }

        /// <summary>
        /// Start an asynchronous call to GetLastWriteTime.
        /// </summary>
        /// <param name="remotePath">Path of the file to get last written time.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginGetLastWriteTime(string remotePath)
        {
            return BeginGetLastWriteTime(remotePath, new AsyncCallback(OnGetLastWriteTimeCompleted), null);
        }

        /// <summary>
        /// Complete the asynchronous call to GetLastWriteTime.
        /// </summary>
        /// <param name="asyncResult">An object representing the asynchronous call initiated of the BeginGetLastWriteTime method.</param>
        /// <returns>Return value: The last written time of the remote file.</returns>
        public DateTime EndGetLastWriteTime(IAsyncResult asyncResult)
        {
            return (DateTime)EndInvokeOperation(asyncResult, AsyncMethods.GetLastWriteTime);
        }
        #endregion
        #region GetFileLength
        /// <summary>
        /// Occurs after a BeginGetFileLength call has been completed.
        /// </summary>
        [Description("Occurs after a BeginGetFileLength call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> GetFileLengthCompleted;

        /// <summary>
        /// Called when the operation initiated by the BeginGetFileLength has completed.
        /// </summary>
        protected virtual void OnGetFileLengthCompleted(IAsyncResult asyncResult)
        {
            if (GetFileLengthCompleted != null)
            {
                if (synchronizingObject != null)
                    synchronizingObject.BeginInvoke(GetFileLengthCompleted, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                else
                    GetFileLengthCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Start an asynchronous call to GetFileLength.
        /// </summary>
        /// <param name="remotePath">Path of the file to get length.</param>
        /// <param name="callback">The async callback.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginGetFileLength(string remotePath, AsyncCallback callback, object state)
        {
            FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

            return BeginInvokeOperation(callback, state, AsyncMethods.GetFileLength, remotePath);
        }

        /// <summary>
        /// Start an asynchronous call to GetFileLength.
        /// </summary>
        /// <param name="remotePath">Path of the file to get length.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginGetFileLength(string remotePath, object state)
        {
            return BeginGetFileLength(remotePath, new AsyncCallback(OnGetFileLengthCompleted), state);
        }

        /// <summary>
        /// Start an asynchronous call to GetFileLength.
        /// </summary>
        /// <param name="remotePath">Path of the file to get length.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginGetFileLength(string remotePath)
        {
            return BeginGetFileLength(remotePath, new AsyncCallback(OnGetFileLengthCompleted), null);
        }

        /// <summary>
        /// Complete the asynchronous call to GetFileLength.
        /// </summary>
        /// <param name="asyncResult">An object representing the asynchronous call initiated of the BeginGetFileLength method.</param>
        /// <returns>Return value: The length of remote file.</returns>
        public long EndGetFileLength(IAsyncResult asyncResult)
        {
            return (long)EndInvokeOperation(asyncResult, AsyncMethods.GetFileLength);
        }
        #endregion
        #region GetFileInfo
        /// <summary>
        /// Occurs after a BeginGetFileInfo call has been completed.
        /// </summary>
        [Description("Occurs after a BeginGetFileInfo call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> GetFileInfoCompleted;

        /// <summary>
        /// Called when the operation initiated by the BeginGetFileInfo has completed.
        /// </summary>
        protected virtual void OnGetFileInfoCompleted(IAsyncResult asyncResult)
        {
            if (GetFileInfoCompleted != null)
            {
                if (synchronizingObject != null)
                    synchronizingObject.BeginInvoke(GetFileInfoCompleted, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                else
                    GetFileInfoCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Start an asynchronous call to GetFileInfo.
        /// </summary>
        /// <param name="remotePath">Path of the file to get information.</param>
        /// <param name="callback">The async callback.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginGetFileInfo(string remotePath, AsyncCallback callback, object state)
        {
            FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

            return BeginInvokeOperation(callback, state, AsyncMethods.GetFileInfo, remotePath);
        }

        /// <summary>
        /// Start an asynchronous call to GetFileInfo.
        /// </summary>
        /// <param name="remotePath">Path of the file to get information.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginGetFileInfo(string remotePath, object state)
        {
            return BeginGetFileInfo(remotePath, new AsyncCallback(OnGetFileInfoCompleted), state);
        }

        /// <summary>
        /// Start an asynchronous call to GetFileInfo.
        /// </summary>
        /// <param name="remotePath">Path of the file to get information.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginGetFileInfo(string remotePath)
        {
            return BeginGetFileInfo(remotePath, new AsyncCallback(OnGetFileInfoCompleted), null);
        }

        /// <summary>
        /// Complete the asynchronous call to GetFileInfo.
        /// </summary>
        /// <param name="asyncResult">An object representing the asynchronous call initiated of the BeginGetFileInfo method.</param>
        /// <returns>Return value: An IFileInfo instance that contains information about the file.</returns>
        public IFileInfo EndGetFileInfo(IAsyncResult asyncResult)
        {
            return (IFileInfo)EndInvokeOperation(asyncResult, AsyncMethods.GetFileInfo);
        }
        #endregion
        #region ListDirectory
        /// <summary>
        /// Occurs after a BeginListDirectory call has been completed.
        /// </summary>
        [Description("Occurs after a BeginListDirectory call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> ListDirectoryCompleted;

        /// <summary>
        /// Called when the operation initiated by the BeginListDirectory has completed.
        /// </summary>
        protected virtual void OnListDirectoryCompleted(IAsyncResult asyncResult)
        {
            if (ListDirectoryCompleted != null)
            {
                if (synchronizingObject != null)
                    synchronizingObject.BeginInvoke(ListDirectoryCompleted, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                else
                    ListDirectoryCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Start an asynchronous call to ListDirectory.
        /// </summary>
        /// <param name="path">Path of the directory to list.</param>
        /// <param name="callback">The async callback.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginListDirectory(string path, AsyncCallback callback, object state)
        {
            // No path check here, so a null or empty path reaches ListDirectory and is resolved by
            // it. The null and false values fill the condition and alwaysIncludeDirectories
            // parameters.
            return BeginInvokeOperation(callback, state, AsyncMethods.ListDirectory, path, null, false);
        }

        /// <summary>
        /// Start an asynchronous call to ListDirectory.
        /// </summary>
        /// <param name="path">Path of the directory to list.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginListDirectory(string path, object state)
        {
            return BeginListDirectory(path, new AsyncCallback(OnListDirectoryCompleted), state);
        }

        /// <summary>
        /// Start an asynchronous call to ListDirectory.
        /// </summary>
        /// <param name="path">Path of the directory to list.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginListDirectory(string path)
        {
            return BeginListDirectory(path, new AsyncCallback(OnListDirectoryCompleted), null);
        }

        /// <summary>
        /// Start an asynchronous call to ListDirectory.
        /// </summary>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginListDirectory(object state)
        {
            // A null path lists the current directory of the implementation.
            return BeginListDirectory(null, new AsyncCallback(OnListDirectoryCompleted), state);
        }

        /// <summary>
        /// Start an asynchronous call to ListDirectory.
        /// </summary>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginListDirectory()
        {
            return BeginListDirectory(null, new AsyncCallback(OnListDirectoryCompleted), null);
        }

        /// <summary>
        /// Complete the asynchronous call to ListDirectory.
        /// </summary>
        /// <param name="asyncResult">An object representing the asynchronous call initiated of the BeginListDirectory method.</param>
        /// <returns>An array of file or directory in the form of the FileSystemInfo[] with matching file names.</returns>
        public IFileInfoCollection EndListDirectory(IAsyncResult asyncResult)
        {
            return (IFileInfoCollection)EndInvokeOperation(asyncResult, AsyncMethods.ListDirectory);
        }
        #endregion
        #region ListName
        /// <summary>
        /// Occurs after a BeginListName call has been completed.
        /// </summary>
        [Description("Occurs after a BeginListName call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> ListNameCompleted;

        /// <summary>
        /// Called when the operation initiated by the BeginListName has completed.
        /// </summary>
        protected virtual void OnListNameCompleted(IAsyncResult asyncResult)
        {
            if (ListNameCompleted != null)
            {
                if (synchronizingObject != null)
                    synchronizingObject.BeginInvoke(ListNameCompleted, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                else
                    ListNameCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Start an asynchronous call to ListName.
        /// </summary>
        /// <param name="path">Path of the directory to list.</param>
        /// <param name="callback">The async callback.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginListName(string path, AsyncCallback callback, object state)
        {
            // No path validation; null is passed through to ListName.
            return BeginInvokeOperation(callback, state, AsyncMethods.ListName, path);
        }

        /// <summary>
        /// Start an asynchronous call to ListName.
        /// </summary>
        /// <param name="path">Path of the directory to list.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginListName(string path, object state)
        {
            return BeginListName(path, new AsyncCallback(OnListNameCompleted), state);
        }

        /// <summary>
        /// Start an asynchronous call to ListName.
        /// </summary>
        /// <param name="path">Path of the directory to list.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginListName(string path)
        {
            return BeginListName(path, new AsyncCallback(OnListNameCompleted), null);
        }

        /// <summary>
        /// Complete the asynchronous call to ListName.
        /// </summary>
        /// <param name="asyncResult">An object representing the asynchronous call initiated of the BeginListName method.</param>
        /// <returns>Return value: Names of the files and directories.</returns>
        public string[] EndListName(IAsyncResult asyncResult)
        {
            return (string[])EndInvokeOperation(asyncResult, AsyncMethods.ListName);
        }
        #endregion
        #region ListRawName
        /// <summary>
        /// Occurs after a BeginListRawName call has been completed.
        /// </summary>
        [Description("Occurs after a BeginListRawName call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> ListRawNameCompleted;

        /// <summary>
        /// Called when the operation initiated by the BeginListRawName has completed.
        /// </summary>
        protected virtual void OnListRawNameCompleted(IAsyncResult asyncResult)
        {
            if (ListRawNameCompleted != null)
            {
                if (synchronizingObject != null)
                    synchronizingObject.BeginInvoke(ListRawNameCompleted, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                else
                    ListRawNameCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Start an asynchronous call to ListRawName.
        /// </summary>
        /// <param name="path">Path of the directory to list.</param>
        /// <param name="callback">The async callback.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginListRawName(string path, AsyncCallback callback, object state)
        {
            return BeginInvokeOperation(callback, state, AsyncMethods.ListRawName, path);
        }

        /// <summary>
        /// Start an asynchronous call to ListRawName.
        /// </summary>
        /// <param name="path">Path of the directory to list.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginListRawName(string path, object state)
        {
            return BeginListRawName(path, new AsyncCallback(OnListRawNameCompleted), state);
        }

        /// <summary>
        /// Start an asynchronous call to ListRawName.
        /// </summary>
        /// <param name="path">Path of the directory to list.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginListRawName(string path)
        {
            return BeginListRawName(path, new AsyncCallback(OnListRawNameCompleted), null);
        }

        /// <summary>
        /// Complete the asynchronous call to ListRawName.
        /// </summary>
        /// <param name="asyncResult">An object representing the asynchronous call initiated of the BeginListRawName method.</param>
        /// <returns>Return value: Raw names of the files and directories.</returns>
        public string[] EndListRawName(IAsyncResult asyncResult)
        {
            return (string[])EndInvokeOperation(asyncResult, AsyncMethods.ListRawName);
        }
        #endregion
        #region Rename
        /// <summary>
        /// Occurs after a BeginRename call has been completed.
        /// </summary>
        [Description("Occurs after a BeginRename call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> RenameCompleted;

        /// <summary>
        /// Called when the operation initiated by the BeginRename has completed.
        /// </summary>
        protected virtual void OnRenameCompleted(IAsyncResult asyncResult)
        {
            if (RenameCompleted != null)
            {
                if (synchronizingObject != null)
                    synchronizingObject.BeginInvoke(RenameCompleted, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                else
                    RenameCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Start an asynchronous call to Rename.
        /// </summary>
        /// <param name="fromPath">Current path of the file or directory to move.</param>
        /// <param name="toPath">New path.</param>
        /// <param name="callback">The async callback.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginRename(string fromPath, string toPath, AsyncCallback callback, object state)
        {
            // Both paths are validated before the operation starts, so an invalid destination
            // fails synchronously.
            FileSystemPath.ValidateRemotePath(fromPath, "fromPath");
            FileSystemPath.ValidateRemotePath(toPath, "toPath");

            return BeginInvokeOperation(callback, state, AsyncMethods.Rename, fromPath, toPath);
        }

        /// <summary>
        /// Start an asynchronous call to Rename.
        /// </summary>
        /// <param name="fromPath">Current path of the file or directory to move.</param>
        /// <param name="toPath">New path.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginRename(string fromPath, string toPath, object state)
        {
            return BeginRename(fromPath, toPath, new AsyncCallback(OnRenameCompleted), state);
        }

        /// <summary>
        /// Start an asynchronous call to Rename.
        /// </summary>
        /// <param name="fromPath">Current path of the file or directory to move.</param>
        /// <param name="toPath">New path.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginRename(string fromPath, string toPath)
        {
            return BeginRename(fromPath, toPath, new AsyncCallback(OnRenameCompleted), null);
        }

        /// <summary>
        /// Complete the asynchronous call to Rename.
        /// </summary>
        /// <param name="asyncResult">An object representing the asynchronous call initiated of the BeginRename method.</param>
        public void EndRename(IAsyncResult asyncResult)
        {
            EndInvokeOperation(asyncResult, AsyncMethods.Rename);
        }
        #endregion
        #region SetLastWriteTime
        /// <summary>
        /// Occurs after a BeginSetLastWriteTime call has been completed.
        /// </summary>
        [Description("Occurs after a BeginSetLastWriteTime call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> SetLastWriteTimeCompleted;

        /// <summary>
        /// Called when the operation initiated by the BeginSetLastWriteTime has completed.
        /// </summary>
        protected virtual void OnSetLastWriteTimeCompleted(IAsyncResult asyncResult)
        {
            if (SetLastWriteTimeCompleted != null)
            {
                if (synchronizingObject != null)
                    synchronizingObject.BeginInvoke(SetLastWriteTimeCompleted, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                else
                    SetLastWriteTimeCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Start an asynchronous call to SetLastWriteTime.
        /// </summary>
        /// <param name="remotePath">Path of the file or directory to set last write time.</param>
        /// <param name="newDateTime">Last write time being set.</param>
        /// <param name="callback">The async callback.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginSetLastWriteTime(string remotePath, DateTime newDateTime, AsyncCallback callback, object state)
        {
            FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

            // The DateTime is boxed into the argument array and passed unchanged.
            return BeginInvokeOperation(callback, state, AsyncMethods.SetLastWriteTime, remotePath, newDateTime);
        }

        /// <summary>
        /// Start an asynchronous call to SetLastWriteTime.
        /// </summary>
        /// <param name="remotePath">Path of the file or directory to set last write time.</param>
        /// <param name="newDateTime">Last write time being set.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginSetLastWriteTime(string remotePath, DateTime newDateTime, object state)
        {
            return BeginSetLastWriteTime(remotePath, newDateTime, new AsyncCallback(OnSetLastWriteTimeCompleted), state);
        }

        /// <summary>
        /// Start an asynchronous call to SetLastWriteTime.
        /// </summary>
        /// <param name="remotePath">Path of the file or directory to set last write time.</param>
        /// <param name="newDateTime">Last write time being set.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginSetLastWriteTime(string remotePath, DateTime newDateTime)
        {
            return BeginSetLastWriteTime(remotePath, newDateTime, new AsyncCallback(OnSetLastWriteTimeCompleted), null);
        }

        /// <summary>
        /// Complete the asynchronous call to SetLastWriteTime.
        /// </summary>
        /// <param name="asyncResult">An object representing the asynchronous call initiated of the BeginSetLastWriteTime method.</param>
        public void EndSetLastWriteTime(IAsyncResult asyncResult)
        {
            EndInvokeOperation(asyncResult, AsyncMethods.SetLastWriteTime);
        }
        #endregion

        #region Multiple threads support
        
        /// <summary>
        /// Occurs after all threads used to upload or download files have been completed.
        /// </summary>
        [Description("Occurs after all threads used to upload or download files have been completed.")]
        public event ThreadsCompletedEventHandler ThreadsCompleted;

        /// <summary>
        /// Raised the ThreadsCompleted event.
        /// </summary>
        protected virtual void OnThreadsCompleted(ThreadsCompletedEventArgs e)
        {
            if (ThreadsCompleted != null)
                ThreadsCompleted(this, e);
        }
        
        /// <summary>
        /// Occurs after the thread using this class instance has been completed.
        /// </summary>
        [Description("Occurs after the thread using this class instance has been completed.")]
        public event ThreadCompletedEventHandler ThreadCompleted;

        /// <summary>
        /// Raised the ThreadCompleted event.
        /// </summary>
        protected virtual void OnThreadCompleted(ThreadCompletedEventArgs e)
        {
            if (ThreadCompleted != null)
                ThreadCompleted(this, e);
        }
        #endregion

        #region SynchronizingObject
        /// <summary>
        /// Specifies the object used to marshal event-handler calls when they are rised.
        /// </summary>
        /// <value>null (Nothing in Visual Basic) if this property has not been set.</value>
        /// <filterpriority>2</filterpriority>
        [DefaultValue(null)]
        [Category("Behavior")]
        [Description("Specifies the object used to marshal event-handler calls when they are rised.")]
        public ISynchronizeInvoke SynchronizingObject
        {
            get
            {
                // In the designer, an unset value defaults to the root component if it can marshal
                // calls, such as a form. The value is then stored, so later reads return it too.
                if (synchronizingObject == null && DesignMode)
                {
                    IDesignerHost host = (IDesignerHost)GetService(typeof(IDesignerHost));
                    if (host != null)
                    {
                        object baseComponent = host.RootComponent;
                        if (baseComponent != null && baseComponent is ISynchronizeInvoke)
                            synchronizingObject = (ISynchronizeInvoke)baseComponent;
                    }
                }

                return synchronizingObject;
            }
            set
            {
                // Setting null means events are raised directly on the worker thread.
                synchronizingObject = value;
            }
        }
        #endregion

        #region Synchronization
        /// <summary>
        /// Occurs when a file change is about to be tried while synchronizing files.
        /// </summary>
        [Description("Occurs when a file change is about to be tried while synchronizing files.")]
        public event SyncApplyingChangeEventHandler SyncApplyingChange;

        /// <summary>
        /// Raised the SyncApplyingChange event.
        /// </summary>
        protected virtual void OnSyncApplyingChange(SyncApplyingChangeEventArgs e)
        {
            if (SyncApplyingChange != null)
                SyncApplyingChange(this, e);
        }


        /// <summary>
        /// Occurs when a file change is skipped while synchronizing files.
        /// </summary>
        [Description("Occurs when a file change is skipped while synchronizing files.")]
        public event SyncSkippedChangeEventHandler SyncSkippedChange;

        /// <summary>
        /// Raised the SyncSkippedChange event.
        /// </summary>
        protected virtual void OnSyncSkippedChange(SyncSkippedChangeEventArgs e)
        {
            if (SyncSkippedChange != null)
                SyncSkippedChange(this, e);
        }

        /// <summary>
        /// Occurs when a file change has been applied while synchronizing files.
        /// </summary>
        [Description("Occurs when a file change has been applied while synchronizing files.")]
        public event SyncAppliedChangeEventHandler SyncAppliedChange;

        /// <summary>
        /// Raised the SyncAppliedChange event.
        /// </summary>
        protected virtual void OnSyncAppliedChange(SyncAppliedChangeEventArgs e)
        {
            if (SyncAppliedChange != null)
                SyncAppliedChange(this, e);
        }

        /// <summary>
        /// Returns true when the change must be skipped. The source is asked first, then the
        /// destination; a skip from either raises SyncSkippedChange on both. One event object is
        /// shared, so the destination sees a SkipChange value left by the source's handler.
        /// </summary>
        static bool ApplySyncChange(SyncChangeType changeType, FileSystem source, FileSystem destination, IFileInfo sourceFile, IFileInfo destinationFile)
        {
            SyncApplyingChangeEventArgs e = new SyncApplyingChangeEventArgs(changeType, sourceFile, destinationFile);
            if (source != null)
            {
                source.OnSyncApplyingChange(e);
                if (e.SkipChange)
                {
                    NotifySyncSkippedChange(changeType, source, destination, sourceFile, destinationFile);
                    return true;
                }
            }
            if (destination != null)
            {
                destination.OnSyncApplyingChange(e);
                if (e.SkipChange)
                {
                    NotifySyncSkippedChange(changeType, source, destination, sourceFile, destinationFile);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Raised after a change has been applied, on both systems that are not null.
        /// </summary>
        static void ApplySyncChanged(SyncChangeType changeType, FileSystem source, FileSystem destination, IFileInfo sourceFile, IFileInfo destinationFile)
        {
            SyncAppliedChangeEventArgs e = new SyncAppliedChangeEventArgs(changeType, sourceFile, destinationFile);
            if (source != null)
                source.OnSyncAppliedChange(e);
            if (destination != null)
                destination.OnSyncAppliedChange(e);
        }

        static void NotifySyncSkippedChange(SyncChangeType changeType, FileSystem source, FileSystem destination, IFileInfo sourceFile, IFileInfo destinationFile)
        {
            SyncSkippedChangeEventArgs e = new SyncSkippedChangeEventArgs(changeType, sourceFile, destinationFile);
            if (source != null)
                source.OnSyncSkippedChange(e);
            if (destination != null)
                destination.OnSyncSkippedChange(e);
        }

        /// <summary>
        /// One level of a synchronization. Parameter order: source system, destination system,
        /// source path to restore, source directory, destination path to restore, destination
        /// directory. On return the current directories are set back to the two restore paths.
        /// </summary>
        static void Synchronize(FileSystem source, FileSystem destination, string sourcePath, string sourceDirectory, string destPath, string destDirectory, SyncOptions syncOptions)
        {
            // Despite its name, srcFileList is filled from the destination's listing; it holds
            // what already exists there, keyed by Name.
            Dictionary<string, IFileInfo> srcFileList = new Dictionary<string, IFileInfo>();
            // Collects the names found in the source, so the final pass can delete destination
            // entries that have no source counterpart.
            Dictionary<string, IFileInfo> destFileList = new Dictionary<string, IFileInfo>();

            bool changeSourceDir = source.ChangeDirectoryBeforeListing || source.ChangeDirectoryBeforeFileOperation;
            bool changeDestDir = destination.ChangeDirectoryBeforeListing || destination.ChangeDirectoryBeforeFileOperation;

            IFileInfoCollection infoList;
            // The destination is listed first, so the source pass can look up each name in it.
            if (changeDestDir)
            {
                destination.SetCurrentDirectory(destDirectory);
                // true keeps directories in the listing whatever the filter, so matching can
                // recurse into them.
                infoList = destination.ListDirectory(syncOptions.SearchConditions, true);
            }
            else
                infoList = destination.ListDirectory(destDirectory, syncOptions.SearchConditions, true);

            foreach (IFileInfo info in infoList)
            {
                // Symlinks on the destination are left out, so they are never compared and never
                // deleted. A source file with the same name is treated as new.
                if (!info.IsSymlink)
                    srcFileList.Add(info.Name, info);
            }

            if (changeSourceDir)
            {
                source.SetCurrentDirectory(sourceDirectory);
                infoList = source.ListDirectory(syncOptions.SearchConditions, true);
            }
            else
                infoList = source.ListDirectory(sourceDirectory, syncOptions.SearchConditions, true);

            foreach (IFileInfo sourceInfo in infoList)
            {
                if (destination.IsCancelling() || source.IsCancelling())
                    throw new FileOperationException(ErrorMessages.OperationCancelledMessage, FileOperationExceptionStatus.OperationCancelled);


                // Dictionary.Add throws on a duplicate Name. Names are unique within one listed
                // directory, so this holds per level.
                destFileList.Add(sourceInfo.Name, sourceInfo);
                string newPath = destination.CombinePath(destDirectory, sourceInfo.Name);
                IFileInfo destInfo;
                // Uses the destination entry of the same name, if any.
                srcFileList.TryGetValue(sourceInfo.Name, out destInfo);
                if (destInfo == null)
                {
                    SyncChangeType changeType = SyncChangeType.Create;
                    // Directories count as creations only when recursion is on; otherwise they are
                    // neither created nor reported.
                    bool notifyChange = sourceInfo.IsFile || sourceInfo.IsDirectory && syncOptions.Recursive;
                    if (!notifyChange || !ApplySyncChange(changeType, source, destination, sourceInfo, destInfo))
                    {
                        if (sourceInfo.IsFile)
                        {
                            // In change-directory mode the source is passed by name and the full
                            // info is dropped, so CopyTo builds a new info with the listed length.
                            IFileInfo srcFile = changeSourceDir ? null : sourceInfo;
                            string srcPath = changeSourceDir ? sourceInfo.Name : null;
                            string destFilePath = changeDestDir ? sourceInfo.Name : newPath;
                            source.CopyTo(srcFile, srcPath, sourceInfo.Length, destination, destFilePath);
                        }
                        else if (sourceInfo.IsDirectory && syncOptions.Recursive)
                        {
                            // A new directory is copied with a full recursive transfer that always
                            // overwrites and skips symlinks; synchronizeMode makes it raise Sync
                            // events per file.
                            TransferOptions o = new TransferOptions(false, true, true, syncOptions.SearchConditions, FileExistsResolveAction.OverwriteAll, SymlinksResolveAction.Skip, syncOptions.SyncFileDateTime);
                            o.synchronizeMode = true;
                            // Runs single-threaded (0 threads), so the nested transfer finishes
                            // before this loop goes on.
                            TransferFiles(source, sourceInfo.FullName, (IFileInfo[])null, destination, newPath, o, 0, false);
                        }

                        // Only files get their time set; directory times are left as the copy made
                        // them.
                        if (sourceInfo.IsFile && syncOptions.setDateTime)
                        {
                            try
                            {
                                if (destination.ChangeDirectoryBeforeFileOperation || destination.ChangeDirectoryBeforeListing)
                                    destination.SetLastWriteTime(sourceInfo.Name, sourceInfo.LastWriteTime);
                                else
                                    destination.SetLastWriteTime(newPath, sourceInfo.LastWriteTime);
                            }
                            catch
                            {
                                // The first failure turns time setting off for the rest of the
                                // run. This changes the caller's SyncOptions object.
                                syncOptions.setDateTime = false;
                            }
                        }

                        if (notifyChange)
                            ApplySyncChanged(changeType, source, destination, sourceInfo, destInfo);
                    }
                }
                else if (sourceInfo.IsFile)
                {
                    FileComparer comparer = syncOptions.Comparer;
                    if (comparer == null)
                        throw new FileOperationException(ErrorMessages.SyncComparerNullMessage,
                            FileOperationExceptionStatus.InvalidOperation);

                    // The larger of the two lengths is the progress total for a compare. Example:
                    // 100 bytes against 120 gives 120.
                    long totalLength = (sourceInfo.Length > destInfo.Length ? sourceInfo.Length : destInfo.Length);
                    FileSystemProgressEventArgs fileEventArgs = new FileSystemProgressEventArgs(null, TransferState.StartComparingFile, 0, 0, source, sourceInfo.FullName, sourceInfo, destination, destInfo.FullName, destInfo, null, 0, 0, totalLength, null);
                    // A Progress handler may decide the result by setting ComparisonResult, so the
                    // comparer is skipped: Equal skips the file, NotEqual forces a copy.
                    source.OnProgress(fileEventArgs);
                    if (!fileEventArgs.Skip)
                    {
                        bool compareResult;
                        if (fileEventArgs.ComparisonResult == FileComparisonResult.NotEqual)
                            compareResult = false;
                        else if (fileEventArgs.ComparisonResult == FileComparisonResult.Equal)
                            continue;
                        else
                        {
                            // Only when the source handler left the result undecided does the
                            // destination get a say, using the same event object.
                            destination.OnProgress(fileEventArgs);
                            if (fileEventArgs.Skip)
                                continue;

                            if (fileEventArgs.ComparisonResult == FileComparisonResult.NotEqual)
                                compareResult = false;
                            else if (fileEventArgs.ComparisonResult == FileComparisonResult.Equal)
                                continue;
                            else
                            {
                                // The comparer returns true for equal. The argument order is
                                // destination, then source.
                                compareResult = comparer.Compare(destInfo, sourceInfo);
                                fileEventArgs = new FileSystemProgressEventArgs(null, TransferState.FileCompared, 0, 0, source, sourceInfo.FullName, sourceInfo, destination, destInfo.FullName, destInfo, null, 0, 0, totalLength, null);
                                // FileCompared reports the comparer's result to both sides; it
                                // cannot change the decision any more.
                                fileEventArgs.ComparisonResult = (compareResult ? FileComparisonResult.Equal : FileComparisonResult.NotEqual);

                                source.OnProgress(fileEventArgs);

                                destination.OnProgress(fileEventArgs);
                            }
                        }

                        if (!compareResult)
                        {
                            // Paths are built as in the create branch: names in change-directory
                            // mode, full paths otherwise.
                            IFileInfo srcFile = changeSourceDir ? null : sourceInfo;
                            string srcPath = changeSourceDir ? sourceInfo.Name : null;
                            string destFilePath = changeDestDir ? sourceInfo.Name : newPath;

                            SyncChangeType changeType = SyncChangeType.Update;
                            if (!ApplySyncChange(changeType, source, destination, sourceInfo, destInfo))
                            {
                                source.CopyTo(srcFile, srcPath, sourceInfo.Length, destination, destFilePath);

                                if (sourceInfo.IsFile && syncOptions.setDateTime)
                                {
                                    try
                                    {
                                        if (destination.ChangeDirectoryBeforeFileOperation ||
                                            destination.ChangeDirectoryBeforeListing)
                                            destination.SetLastWriteTime(sourceInfo.Name, sourceInfo.LastWriteTime);
                                        else
                                            destination.SetLastWriteTime(newPath, sourceInfo.LastWriteTime);
                                    }
                                    catch
                                    {
                                        syncOptions.setDateTime = false;
                                    }
                                }

                                ApplySyncChanged(changeType, source, destination, sourceInfo, destInfo);
                            }
                        }
                    }
                }
                else if (sourceInfo.IsDirectory && syncOptions.Recursive)
                {
                    // The subdirectory is synchronized in place. Its restore paths are this
                    // level's directories, so on return both systems are back at this level.
                    Synchronize(source, destination, sourceDirectory, sourceInfo.FullName, destDirectory, newPath, syncOptions);
                }
            }

            // Deletion pass: destination entries whose names do not appear in the source listing
            // are removed.
            foreach (IFileInfo destInfo in srcFileList.Values)
            {
                if (destination.IsCancelling() || source.IsCancelling())
                    throw new FileOperationException(ErrorMessages.OperationCancelledMessage, FileOperationExceptionStatus.OperationCancelled);

                if (!destFileList.ContainsKey(destInfo.Name))
                {
                    // Only entries that match the search condition are deleted, so filtered-out
                    // destination files survive. Each delete can be vetoed.
                    if (destInfo.Matches(syncOptions.SearchConditions) && !ApplySyncChange(SyncChangeType.Delete, source, destination, null, destInfo))
                    {
                        if (destInfo.IsFile)
                        {
                            if (changeDestDir)
                                destination.DeleteFile(destInfo.Name);
                            else
                                destination.DeleteFile(destination.CombinePath(destDirectory, destInfo.Name));
                        }
                        else if (destInfo.IsDirectory)
                        {
                            // The private overload is used with isSyncChange true, so each nested
                            // delete raises Sync events and can be vetoed one by one.
                            if (changeDestDir)
                                destination.DeleteDirectory(destInfo.Name, true, true, null, true);
                            else
                                destination.DeleteDirectory(destination.CombinePath(destDirectory, destInfo.Name), true, true, null, true);
                        }

                        ApplySyncChanged(SyncChangeType.Delete, source, destination, null, destInfo);
                    }
                }
            }

            // Restores both current directories to the caller's paths. This is skipped on an
            // exception; the public Synchronize restores in that case.
            if (destination.ChangeDirectoryBeforeFileOperation || destination.ChangeDirectoryBeforeListing)
                destination.SetCurrentDirectory(destPath);
            if (source.ChangeDirectoryBeforeFileOperation || source.ChangeDirectoryBeforeListing)
                source.SetCurrentDirectory(sourcePath);
        }
        /// <summary>
        /// Synchronizes a directory with a directory on the local file system.
        /// </summary>
        /// <param name="sourceDirectory">Directory of the remote file system.</param>
        /// <param name="localDirectory">Directory of the local file system.</param>
        /// <param name="sourceIsMaster">true to copy from source to local, false to copy from local to sorce.</param>
        /// <param name="syncOptions">The synchonization options.</param>
        /// <exception cref="System.ArgumentException">Occurs when some argument is incorrect.</exception>
        /// <exception cref="System.IO.IOException">Occurs when any I/O error happen.</exception>
        ///<remarks>
        /// Synchronize from local disk to the one on an FTP server:
        /// <code>
        /// fileSystem.Synchronize("//server/dir/", "C:\\localdir\\", false, syncOptions);
        /// </code>
        /// </remarks>
        public void Synchronize(string sourceDirectory, string localDirectory, bool sourceIsMaster, SyncOptions syncOptions)
        {
            // This system is the remote side and the local disk is the destination; sourceIsMaster
            // picks the direction.
            Synchronize(this, DiskFileSystem.Default, sourceDirectory, localDirectory, sourceIsMaster, syncOptions);
        }

        /// <summary>
        /// Synchronizes 2 directories.
        /// </summary>
        /// <param name="destination">Destination file system</param>
        /// <param name="sourceDirectory">Directory of the remote file system.</param>
        /// <param name="destDirectory">Directory of the destination file system.</param>
        /// <param name="sourceIsMaster">true to copy from source to local, false to copy from local to sorce.</param>
        /// <param name="syncOptions">The synchonization options.</param>
        public void Synchronize(FileSystem destination, string sourceDirectory, string destDirectory, bool sourceIsMaster, SyncOptions syncOptions)
        {
            Synchronize(this, destination, sourceDirectory, destDirectory, sourceIsMaster, syncOptions);
        }

        /// <summary>
        /// Synchronizes 2 directories.
        /// </summary>
        /// <param name="source">Source file system</param>
        /// <param name="destination">Destination file system</param>
        /// <param name="sourceDirectory">Directory of the source file system.</param>
        /// <param name="destDirectory">Directory of the destination file system.</param>
        /// <param name="sourceIsMaster">true to copy from source to local, false to copy from local to sorce.</param>
        /// <param name="syncOptions">The synchonization options.</param>
        public static void Synchronize(FileSystem source, FileSystem destination, string sourceDirectory, string destDirectory, bool sourceIsMaster, SyncOptions syncOptions)
        {
            // Options are checked first, because the recursion reads SearchConditions and Comparer
            // without null checks.
            if (syncOptions == null)
                throw new ArgumentNullException("syncOptions");

            if (source == null)
                throw new ArgumentNullException("source");

            if (destination == null)
                throw new ArgumentNullException("destination");

            // The destination directory is checked with local-path rules and the source with
            // remote-path rules, whatever the actual systems are.
            FileSystemPath.ValidateLocalPathCanBeEmpty(destDirectory, "destDirectory");
            FileSystemPath.ValidateRemotePathCanBeEmpty(sourceDirectory, "sourceDirectory");

            string oldSrcDirectory = null;
            if (source.ChangeDirectoryBeforeFileOperation || source.ChangeDirectoryBeforeListing)
                oldSrcDirectory = source.GetCurrentDirectory();

            // A blank source means its current directory. oldSrcDirectory is then filled even when
            // the system does not change directories, because it is also the restore path.
            if (sourceDirectory.Trim().Length == 0)
            {
                if (oldSrcDirectory == null)
                    oldSrcDirectory = source.GetCurrentDirectory();
                sourceDirectory = oldSrcDirectory;
            }
            else if (!source.IsPathRooted(sourceDirectory))
            {
                if (oldSrcDirectory == null)
                    oldSrcDirectory = source.GetCurrentDirectory();
                sourceDirectory = source.CombinePath(oldSrcDirectory, sourceDirectory);
            }

            string oldDestDirectory = null;
            if (destination.ChangeDirectoryBeforeFileOperation || destination.ChangeDirectoryBeforeListing)
                oldDestDirectory = destination.GetCurrentDirectory();

            if (destDirectory.Trim().Length == 0)
            {
                if (oldDestDirectory == null)
                    oldDestDirectory = destination.GetCurrentDirectory();
                destDirectory = oldDestDirectory;
            }
            else if (!destination.IsPathRooted(destDirectory))
            {
                if (oldDestDirectory == null)
                    oldDestDirectory = destination.GetCurrentDirectory();
                destDirectory = destination.CombinePath(oldDestDirectory, destDirectory);
            }

            // Both systems enter a loop, so Cancel on either one stops the run, and both
            // statistics reset on the first level.
            source.BeginLoop();
            destination.BeginLoop();

            try
            {
                // When the local side is master, the roles are swapped, including the restore
                // paths, so the same routine copies in the other direction.
                if (sourceIsMaster)
                    Synchronize(source, destination, oldSrcDirectory, sourceDirectory, oldDestDirectory, destDirectory, syncOptions);
                else
                    Synchronize(destination, source, oldDestDirectory, destDirectory, oldSrcDirectory, sourceDirectory, syncOptions);
            }
            catch
            {
                // The failing level did not restore directories. This puts both back to where they
                // were before the call, best effort.
                if (source.ChangeDirectoryBeforeFileOperation || source.ChangeDirectoryBeforeListing)
                {
                    try { source.SetCurrentDirectory(oldSrcDirectory); }
                    catch { }
                }
                if (destination.ChangeDirectoryBeforeFileOperation || destination.ChangeDirectoryBeforeListing)
                {
                    try { destination.SetCurrentDirectory(oldDestDirectory); }
                    catch { }
                }
                throw;
            }
            finally
            {
                source.EndLoop();
                destination.EndLoop();
            }
        }
        /// <summary>
        /// Occurs after a BeginSynchronize call has been completed.
        /// </summary>
        [Description("Occurs after a BeginSynchronize call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> SynchronizeCompleted;

        /// <summary>
        /// Called when the operation initiated by the BeginSynchronize has completed.
        /// </summary>
        protected virtual void OnSynchronizeCompleted(IAsyncResult asyncResult)
        {
            if (SynchronizeCompleted != null)
            {
                if (synchronizingObject != null)
                    synchronizingObject.BeginInvoke(SynchronizeCompleted, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                else
                    SynchronizeCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
            }
        }

        /// <summary>
        /// Start an asynchronous call to Synchronize.
        /// </summary>
        /// <param name="sourceDirectory">Directory of the source file system to synchronize with.</param>
        /// <param name="destDirectory">Directory of the file system to be synchronized.</param>
        /// <param name="sourceIsMaster">true to copy from source to local, false to copy from local to sorce.</param>
        /// <param name="syncOptions">Synchronization options.</param>
        /// <param name="callback">The async callback.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginSynchronize(string sourceDirectory, string destDirectory, bool sourceIsMaster, SyncOptions syncOptions, AsyncCallback callback, object state)
        {
            // Without a destination argument the local disk is the other side.
            return BeginSynchronize(DiskFileSystem.Default, sourceDirectory, destDirectory, sourceIsMaster, syncOptions, callback, state);
        }

        /// <summary>
        /// Start an asynchronous call to Synchronize.
        /// </summary>
        /// <param name="sourceDirectory">Directory of the source file system to synchronize with.</param>
        /// <param name="destDirectory">Directory of the file system to be synchronized.</param>
        /// <param name="sourceIsMaster">true to copy from source to local, false to copy from local to sorce.</param>
        /// <param name="syncOptions">Synchronization options.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginSynchronize(string sourceDirectory, string destDirectory, bool sourceIsMaster, SyncOptions syncOptions, object state)
        {
            return BeginSynchronize(DiskFileSystem.Default, sourceDirectory, destDirectory, sourceIsMaster, syncOptions, new AsyncCallback(OnSynchronizeCompleted), state);
        }

        /// <summary>
        /// Start an asynchronous call to Synchronize.
        /// </summary>
        /// <param name="sourceDirectory">Directory of the source file system to synchronize with.</param>
        /// <param name="destDirectory">Directory of the file system to be synchronized.</param>
        /// <param name="sourceIsMaster">true to copy from source to local, false to copy from local to sorce.</param>
        /// <param name="syncOptions">Synchronization options.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginSynchronize(string sourceDirectory, string destDirectory, bool sourceIsMaster, SyncOptions syncOptions)
        {
            return BeginSynchronize(DiskFileSystem.Default, sourceDirectory, destDirectory, sourceIsMaster, syncOptions, new AsyncCallback(OnSynchronizeCompleted), null);
        }

        /// <summary>
        /// Start an asynchronous call to Synchronize.
        /// </summary>
        /// <param name="destination">Destination file system to synchronize with.</param>
        /// <param name="sourceDirectory">Directory of the source file system to synchronize with.</param>
        /// <param name="destDirectory">Directory of the file system to be synchronized.</param>
        /// <param name="sourceIsMaster">true to copy from source to local, false to copy from local to sorce.</param>
        /// <param name="syncOptions">Synchronization options.</param>
        /// <param name="callback">The async callback.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginSynchronize(FileSystem destination, string sourceDirectory, string destDirectory, bool sourceIsMaster, SyncOptions syncOptions, AsyncCallback callback, object state)
        {
            // The sourceIsMaster bool is boxed for the reflected call; the argument order must
            // match Synchronize(FileSystem, string, string, bool, SyncOptions).
            return BeginInvokeOperation(callback, state, AsyncMethods.Synchronize, destination, sourceDirectory, destDirectory, sourceIsMaster, syncOptions);
        }

        /// <summary>
        /// Start an asynchronous call to Synchronize.
        /// </summary>
        /// <param name="destination">Destination file system to synchronize with.</param>
        /// <param name="sourceDirectory">Directory of the source file system to synchronize with.</param>
        /// <param name="destDirectory">Directory of the file system to be synchronized.</param>
        /// <param name="sourceIsMaster">true to copy from source to local, false to copy from local to sorce.</param>
        /// <param name="syncOptions">Synchronization options.</param>
        /// <param name="state">The state object.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginSynchronize(FileSystem destination, string sourceDirectory, string destDirectory, bool sourceIsMaster, SyncOptions syncOptions, object state)
        {
            return BeginSynchronize(destination, sourceDirectory, destDirectory, sourceIsMaster, syncOptions, new AsyncCallback(OnSynchronizeCompleted), state);
        }

        /// <summary>
        /// Start an asynchronous call to Synchronize.
        /// </summary>
        /// <param name="destination">Destination file system to synchronize with.</param>
        /// <param name="sourceDirectory">Directory of the source file system to synchronize with.</param>
        /// <param name="destDirectory">Directory of the file system to be synchronized.</param>
        /// <param name="sourceIsMaster">true to copy from source to local, false to copy from local to sorce.</param>
        /// <param name="syncOptions">Synchronization options.</param>
        /// <returns>IAsyncResult object for handling the result.</returns>
        public IAsyncResult BeginSynchronize(FileSystem destination, string sourceDirectory, string destDirectory, bool sourceIsMaster, SyncOptions syncOptions)
        {
            return BeginSynchronize(destination, sourceDirectory, destDirectory, sourceIsMaster, syncOptions, new AsyncCallback(OnSynchronizeCompleted), null);
        }

        /// <summary>
        /// Complete the asynchronous call to Synchronize.
        /// </summary>
        /// <param name="asyncResult">An object representing the asynchronous call initiated of the BeginSynchronize method.</param>
        public void EndSynchronize(IAsyncResult asyncResult)
        {
            EndInvokeOperation(asyncResult, AsyncMethods.Synchronize);
        }

        #endregion

        /// <summary>
        /// Stops a thread and causes pending asynchronous file operations to be canceled. 
        /// </summary>
        public void StopThread()
        {
            // Stopped ends this instance's worker loop at its next check. Cancel also makes the
            // current item fail with OperationCancelled if a loop is running.
            workerState = WorkerState.Stopped;
            Cancel();
        }

        /// <summary>
        /// Pause a thread.
        /// </summary>
        public void PauseThread()
        {
            // Run only polls while Paused, sleeping 200 ms per check, so an item already being
            // transferred completes first.
            workerState = WorkerState.Paused;
        }

        /// <summary>
        /// Determines whether the asynchronous file operation is paused. 
        /// </summary>
        /// <returns>true if the asynchronous file operation is paused, otherwise false.</returns>
        public bool IsThreadPaused()
        {
            return workerState == WorkerState.Paused;
        }

        /// <summary>
        /// Resumes a paused thread.
        /// </summary>
        public void UnpauseThread()
        {
            // Only a paused worker is resumed; Stopped or Finished cannot be undone here.
            if (workerState == WorkerState.Paused)
                workerState = WorkerState.Running;
        }
        #endregion


        /// <summary>
        /// Returns true only when this call made the connection, so the caller knows it owns it and
        /// must disconnect. Local or already connected systems return false.
        /// </summary>
        static bool AutoConnectAuthenticate(IFileSystem fileSystem, object[] connectParameters, object[] authenticateParameters)
        {
            IRemoteFileSystem remoteFileSystem = fileSystem as IRemoteFileSystem;
            if (remoteFileSystem == null)
                return false;

            if (!remoteFileSystem.IsConnected)
            {
                // Explicit parameters win. An empty array counts as absent and falls back to the
                // system's stored parameters.
                if (connectParameters != null && connectParameters.Length > 0)
                    remoteFileSystem.Connect(connectParameters);
                else
                    remoteFileSystem.Connect(remoteFileSystem.GetConnectionParameters());
                try
                {
                    if (authenticateParameters != null && authenticateParameters.Length > 0)
                        remoteFileSystem.Authenticate(authenticateParameters);
                    else
                        remoteFileSystem.Authenticate(remoteFileSystem.GetAuthenticationParameters());
                    return true;
                }
                catch
                {
                    // A connection that fails to authenticate is closed, so no half-open
                    // connection is left, and the original error is rethrown.
                    remoteFileSystem.Disconnect();
                    throw;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Walks the source tree, adding directories and files to the plan in depth-first order.
        /// Directory entries are added before their contents, so creation can happen in order.
        /// </summary>
        static void BuildFileStructureTree(FileSystem sourceFileSystem, FileSystem destinationFileSystem, TransferItem parentNode, string sourceDirectoryPath, TransferPlan plan)
        {
            FileSystemProgressEventArgs buildingEventArgs = new FileSystemProgressEventArgs(null, TransferState.BuildingDirectoryStructure, 0, 0, sourceFileSystem, sourceDirectoryPath, null, destinationFileSystem, null, null, null, 0, 0, 0, null);
            sourceFileSystem.OnProgress(buildingEventArgs);
            // One event object goes to both systems, so a skip set by either one stops this
            // directory.
            destinationFileSystem.OnProgress(buildingEventArgs);
            if (buildingEventArgs.Skip)
                return;

            IFileInfoCollection sourceFileInfoCollection;
            if (sourceFileSystem.ChangeDirectoryBeforeListing)
            {
                sourceFileSystem.SetCurrentDirectory(sourceDirectoryPath);
                // The Recursive option doubles as alwaysIncludeDirectories, so directories pass
                // the filter only when recursing.
                sourceFileInfoCollection = sourceFileSystem.ListDirectory(plan.options.SearchCondition, plan.options.Recursive);
            }
            else
                sourceFileInfoCollection = sourceFileSystem.ListDirectory(sourceDirectoryPath, plan.options.SearchCondition, plan.options.Recursive);

            foreach (IFileInfo sourceFileInfo in sourceFileInfoCollection)
            {
                if (destinationFileSystem.IsCancelling() || sourceFileSystem.IsCancelling())
                    throw new FileOperationException(ErrorMessages.OperationCancelledMessage, FileOperationExceptionStatus.OperationCancelled);

                if (sourceFileInfo.IsDirectory)
                {
                    if (plan.options.Recursive)
                    {
                        // This overload of AddItem ignores duplicates and does not count as a
                        // file, so a directory reached twice is silently dropped.
                        TransferItem node = new TransferItem(sourceFileInfo, parentNode, false);
                        plan.AddItem(node);
                        // Counted here, but not in AddItem, so the directory count covers only
                        // tree-built directories.
                        plan.directoryCount++;
                        // Without the pre-build option, a directory's children are listed later by
                        // the worker that handles the directory.
                        if (plan.options.BuildDirectoryTreeBeforeTransfer)
                            BuildFileStructureTree(sourceFileSystem, destinationFileSystem, node, sourceFileInfo.FullName, plan);
                    }
                }
                else if (!sourceFileInfo.IsSymlink)
                    plan.AddItem(sourceFileInfo, parentNode, false);
            }
        }
        /// <summary>
        /// Transfer files from one file system to another.
        /// </summary>
        /// <param name="sourceFileSystem">Source file system.</param>
        /// <param name="sourceDirectoryPath">Source path, if no file is specified in sourceFilesToTransfer then source path will be the source directory being transfer. Otherwise it will be the parent directory of the source files in sourceFilesToTransfer.</param>
        /// <param name="sourceFilesToTransfer">Array of files to transfer, source and target directory can not be the same when this parameter is specified.</param>
        /// <param name="destinationFileSystem">Destination file system.</param>
        /// <param name="destinationDirectoryPath">Destination directory path.</param>
        /// <param name="options">Options to manupilate the progress during transfer.</param>
        public static void TransferFiles(FileSystem sourceFileSystem, string sourceDirectoryPath, IFileInfo[] sourceFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options)
        {
            // Runs on the calling thread and returns after every item is done.
            TransferFiles(sourceFileSystem, sourceDirectoryPath, sourceFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, 0, false);
        }
        /// <summary>
        /// Transfer files from one file system to another.
        /// </summary>
        /// <param name="sourceFileSystem">Source file system.</param>
        /// <param name="sourceDirectoryPath">Source path, if no file is specified in sourceFilesToTransfer then source path will be the source directory being transfer. Otherwise it will be the parent directory of the source files in sourceFilesToTransfer.</param>
        /// <param name="sourceFilesToTransfer">Array of files to transfer, source and target directory can not be the same when this parameter is specified.</param>
        /// <param name="destinationFileSystem">Destination file system.</param>
        /// <param name="destinationDirectoryPath">Destination directory path.</param>
        /// <param name="options">Options to manupilate the progress during transfer.</param>
        /// <param name="threads">Number of threads to transfer files when transferring larger than 4 files.</param>
        /// <param name="waitForThreads">Wait for all threads to complete before returning from this method.</param>
        /// <returns>
        /// Pairs of FileSystem instances that are running the transferring operations, this only available if all files will not be transferred and waitForThreads is false.
        /// </returns>
        public static SourceDestinationFileSystemsPair[] TransferFiles(FileSystem sourceFileSystem, string sourceDirectoryPath, string[] sourceFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options, int threads, bool waitForThreads)
        {
            return TransferFiles(sourceFileSystem, sourceDirectoryPath, null, sourceFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, threads, waitForThreads);
        }

        /// <summary>
        /// Transfer files from one file system to another.
        /// </summary>
        /// <param name="sourceFileSystem">Source file system.</param>
        /// <param name="sourceDirectoryPath">Source path, if no file is specified in sourceFilesToTransfer then source path will be the source directory being transfer. Otherwise it will be the parent directory of the source files in sourceFilesToTransfer.</param>
        /// <param name="sourceFilesToTransfer">Array of files to transfer, source and target directory can not be the same when this parameter is specified.</param>
        /// <param name="destinationFileSystem">Destination file system.</param>
        /// <param name="destinationDirectoryPath">Destination directory path.</param>
        /// <param name="options">Options to manupilate the progress during transfer.</param>
        /// <param name="threads">Number of threads to transfer files when transferring larger than 4 files.</param>
        /// <param name="waitForThreads">Wait for all threads to complete before returning from this method.</param>
        /// <returns>
        /// Pairs of FileSystem instances that are running the transferring operations, this only available if all files will not be transferred and waitForThreads is false.
        /// </returns>
        public static SourceDestinationFileSystemsPair[] TransferFiles(FileSystem sourceFileSystem, string sourceDirectoryPath, IFileInfo[] sourceFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options, int threads, bool waitForThreads)
        {
            return TransferFiles(sourceFileSystem, sourceDirectoryPath, sourceFilesToTransfer, null, destinationFileSystem, destinationDirectoryPath, options, threads, waitForThreads);
        }

        static void ProcessSearchableFileName(FileSystem sourceFileSystem, ref string sourceDirectoryPath, TransferOptions options)
        {
            if (sourceDirectoryPath.IndexOfAny(FileSystemPath.WildcardCharacters) != -1)
            {
                string path1; string path2;
                FileSystemPath.SplitPath(sourceDirectoryPath, out path1, out path2);
                sourceDirectoryPath = path1;
                // Depending on SearchConditionCombinedWithMasksInSourcePath, the mask is combined
                // with an existing condition by AND or by OR. This changes the caller's
                // TransferOptions object.
                if (options.SearchCondition == null)
                    options.SearchCondition = new NameSearchCondition(path2);
                else if (options.SearchConditionCombinedWithMasksInSourcePath)
                    options.SearchCondition = new AndSearchCondition(options.SearchCondition, new NameSearchCondition(path2));
                else
                    options.SearchCondition = new OrSearchCondition(options.SearchCondition, new NameSearchCondition(path2));
            }
        }

        static SourceDestinationFileSystemsPair[] TransferFiles(FileSystem sourceFileSystem, string sourceDirectoryPath, IFileInfo[] sourceFileInfoToTransfer, string[] sourceFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options, int threads, bool waitForThreads)
        {
            if (sourceFileSystem == null)
                throw new ArgumentNullException("sourceFileSystem");

            if (destinationFileSystem == null)
                throw new ArgumentNullException("destinationFileSystem");

            sourceFileSystem.ValidatePathCanBeEmpty(sourceDirectoryPath, "sourceDirectoryPath");
            destinationFileSystem.ValidatePathCanBeEmpty(destinationDirectoryPath, "destinationDirectoryPath");

            // Only the per-run counters are cleared here; totals are set once the plan is built.
            sourceFileSystem.LastTransferStatistics.filesTransferred = 0;
            sourceFileSystem.LastTransferStatistics.bytesTransferred = 0;
            sourceFileSystem.LastTransferStatistics.filesSkipped = 0;
            sourceFileSystem.LastTransferStatistics.bytesSkipped = 0;

            destinationFileSystem.LastTransferStatistics.filesTransferred = 0;
            destinationFileSystem.LastTransferStatistics.bytesTransferred = 0;
            destinationFileSystem.LastTransferStatistics.filesSkipped = 0;
            destinationFileSystem.LastTransferStatistics.bytesSkipped = 0;

            if (options == null)
                throw new ArgumentNullException("options");
            ProcessSearchableFileName(sourceFileSystem, ref sourceDirectoryPath, options);

            // Local paths are made absolute with the process's working directory, and a blank path
            // means the disk system's current directory.
            if (sourceFileSystem is DiskFileSystem)
                sourceDirectoryPath = sourceDirectoryPath.Trim().Length == 0 ? sourceFileSystem.GetCurrentDirectory() : Path.GetFullPath(sourceDirectoryPath);
            if (destinationFileSystem is DiskFileSystem)
                destinationDirectoryPath = destinationDirectoryPath.Trim().Length == 0 ? destinationFileSystem.GetCurrentDirectory() : Path.GetFullPath(destinationDirectoryPath);

            // Connecting happens before the directory is read, because GetCurrentDirectory on a
            // remote system needs a session. The returned flag records who owns the connection.
            bool srcAutoConnectAuthenticate = AutoConnectAuthenticate(sourceFileSystem, options.SrcConnectionParameters, options.SrcAuthenticationParameters);
            string srcOldDirectoryPath = null;
            if (sourceFileSystem.ChangeDirectoryBeforeFileOperation || sourceFileSystem.ChangeDirectoryBeforeListing)
                srcOldDirectoryPath = sourceFileSystem.GetCurrentDirectory();
            // Same resolution as Synchronize: a blank path means the current directory, and a
            // relative path is joined to it.
            if (sourceDirectoryPath.Trim().Length == 0)
            {
                if (srcOldDirectoryPath == null)
                    srcOldDirectoryPath = sourceFileSystem.GetCurrentDirectory();
                sourceDirectoryPath = srcOldDirectoryPath;
            }
            else if (!sourceFileSystem.IsPathRooted(sourceDirectoryPath))
            {
                if (srcOldDirectoryPath == null)
                    srcOldDirectoryPath = sourceFileSystem.GetCurrentDirectory();
                sourceDirectoryPath = sourceFileSystem.CombinePath(srcOldDirectoryPath, sourceDirectoryPath);
            }

            bool destAutoConnectAuthenticate = AutoConnectAuthenticate(destinationFileSystem, options.DestConnectionParameters, options.DestAuthenticationParameters);
            string destOldDirectoryPath = null;
            if (destinationFileSystem.ChangeDirectoryBeforeFileOperation || destinationFileSystem.ChangeDirectoryBeforeListing)
                destOldDirectoryPath = destinationFileSystem.GetCurrentDirectory();
            if (destinationDirectoryPath.Trim().Length == 0)
            {
                if (destOldDirectoryPath == null)
                    destOldDirectoryPath = destinationFileSystem.GetCurrentDirectory();
                destinationDirectoryPath = destOldDirectoryPath;
            }
            else if (!destinationFileSystem.IsPathRooted(destinationDirectoryPath))
            {
                if (destOldDirectoryPath == null)
                    destOldDirectoryPath = destinationFileSystem.GetCurrentDirectory();
                destinationDirectoryPath = destinationFileSystem.CombinePath(destOldDirectoryPath, destinationDirectoryPath);
            }

            TransferPlan plan = new TransferPlan();
            plan.items = new List<TransferItem>();
            plan.threadCount = threads;
            plan.options = options;
            // Loops begin only after connecting, so a failed connect does not leave loopCount
            // raised; that path disconnects nothing.
            sourceFileSystem.BeginLoop();
            destinationFileSystem.BeginLoop();
            // Set once at least one thread has started. From then on cleanup and EndLoop are left
            // to the last worker, not to the finally block here.
            bool success = false;
            try
            {
                if (sourceFilesToTransfer != null)
                {
                    // String names are turned into infos up front; a missing one fails the whole
                    // call before anything moves.
                    sourceFileInfoToTransfer = new IFileInfo[sourceFilesToTransfer.Length];
                    for (int i = 0; i < sourceFilesToTransfer.Length; i++)
                    {
                        string filePath = sourceFilesToTransfer[i];
                        if (!sourceFileSystem.IsPathRooted(filePath))
                            filePath = sourceFileSystem.CombinePath(sourceDirectoryPath, filePath);
                        IFileInfo fileInfo = sourceFileSystem.GetFileInfo(filePath);
                        if (fileInfo == null)
                            throw new FileOperationException(string.Format(ErrorMessages.FileOrDirectoryNotFoundMessage, filePath), FileOperationExceptionStatus.FileOrDirectoryNotFound);
                        sourceFileInfoToTransfer[i] = fileInfo;
                    }
                }

                if (sourceFileInfoToTransfer != null && sourceFileInfoToTransfer.Length > 0)
                {
                    int l = sourceDirectoryPath.Length;
                    char c;
                    // One trailing slash or backslash is dropped, so the prefix test below adds
                    // exactly one separator. Example: "/a/" becomes "/a", then tested as "/a/".
                    string trimmedSourceDirectoryPath = l > 0 && ((c = sourceDirectoryPath[l - 1]) == '/' || c == '\\') ? sourceDirectoryPath.Substring(0, l - 1) : sourceDirectoryPath;
                    foreach (IFileInfo sourceFileInfo in sourceFileInfoToTransfer)
                    {
                        if (destinationFileSystem.IsCancelling() || sourceFileSystem.IsCancelling())
                            throw new FileOperationException(ErrorMessages.OperationCancelledMessage, FileOperationExceptionStatus.OperationCancelled);

                        if (sourceFileSystem.IsPathRooted(sourceFileInfo.FullName))
                        {
                            bool found = false;
                            foreach (char separator in sourceFileSystem.DirectorySeparators)
                            {
                                // A case-insensitive substring test, not an anchored prefix test.
                                // Every explicit file must contain the source directory plus a
                                // separator somewhere in its path.
                                if (sourceFileInfo.FullName.IndexOf(trimmedSourceDirectoryPath + separator, 0, StringComparison.InvariantCultureIgnoreCase) != -1)
                                {
                                    found = true; break;
                                }
                            }
                            if (!found)
                                throw new ArgumentException(string.Format("File or directory '{0}' is invalid, it must be under '{1}'", sourceFileInfo.FullName, sourceDirectoryPath), "sourceFilesToTransferFileInfo");
                        }
                        // Explicit entries are roots. Their destination parent directories are
                        // created on demand, and duplicates throw.
                        plan.AddItem(sourceFileInfo, null, true);
                        if (sourceFileInfo.IsDirectory && options.BuildDirectoryTreeBeforeTransfer)
                            BuildFileStructureTree(sourceFileSystem, destinationFileSystem, plan.items[plan.items.Count - 1], sourceFileInfo.FullName, plan);

                    }
                }
                else
                    BuildFileStructureTree(sourceFileSystem, destinationFileSystem, null, sourceDirectoryPath, plan);

                FileSystemProgressEventArgs fileEventArgs = new FileSystemProgressEventArgs(null, TransferState.DirectoryStructureBuilt, 0, 0, sourceFileSystem, sourceDirectoryPath, null, destinationFileSystem, destinationDirectoryPath, null, null, 0, 0, 0, null);
                sourceFileSystem.OnProgress(fileEventArgs);
                destinationFileSystem.OnProgress(fileEventArgs);
                // Returning here, with success still false, sends the finally block through its
                // cleanup, so directories and connections are restored.
                if (fileEventArgs.Skip)
                    return null;

                if (options.BuildDirectoryTreeBeforeTransfer)
                {
                    // Totals are only known when the whole tree was built up front; otherwise they
                    // are reported as 0.
                    sourceFileSystem.LastTransferStatistics.totalSize = plan.totalBytes;
                    sourceFileSystem.LastTransferStatistics.totalFiles = plan.totalFiles;
                    destinationFileSystem.LastTransferStatistics.totalSize = plan.totalBytes;
                    destinationFileSystem.LastTransferStatistics.totalFiles = plan.totalFiles;
                }
                else
                {
                    sourceFileSystem.LastTransferStatistics.totalSize = 0; sourceFileSystem.LastTransferStatistics.totalFiles = 0;
                    destinationFileSystem.LastTransferStatistics.totalSize = 0; destinationFileSystem.LastTransferStatistics.totalFiles = 0;
                }

                // The destination root is created before any worker starts, so root-level items
                // can assume it exists.
                if (destinationDirectoryPath.Length > 0 && !destinationFileSystem.DirectoryExists(destinationDirectoryPath))
                    destinationFileSystem.CreateDirectory(destinationDirectoryPath);

                if (sourceDirectoryPath.Length > 0)
                {
                    char lastChar;
                    // A separator is added to both roots, because item paths are formed by cutting
                    // the root prefix off the source path and appending the rest to the
                    // destination root.
                    if ((lastChar = sourceDirectoryPath[sourceDirectoryPath.Length - 1]) != '/' && lastChar != '\\')
                        sourceDirectoryPath = sourceDirectoryPath + sourceFileSystem.DirectorySeparators[0];
                }
                if (destinationDirectoryPath.Length > 0)
                {
                    char lastChar;
                    if ((lastChar = destinationDirectoryPath[destinationDirectoryPath.Length - 1]) != '/' && lastChar != '\\')
                        destinationDirectoryPath = destinationDirectoryPath + destinationFileSystem.DirectorySeparators[0];
                }


                plan.sourceRoot = sourceDirectoryPath;
                plan.destinationRoot = destinationDirectoryPath;
                // When this call made the connection, nothing is restored, because the last worker
                // disconnects instead.
                plan.sourceWorkingDirectory = srcAutoConnectAuthenticate ? null : srcOldDirectoryPath;
                plan.destinationWorkingDirectory = destAutoConnectAuthenticate ? null : destOldDirectoryPath;
                // The speed figures measure from here, so connecting and tree building are not
                // counted.
                plan.startTick = Environment.TickCount;
                // threads 0 runs inline on the calling thread. The index -1 makes TransferEntry
                // rethrow errors instead of storing them.
                if (threads == 0)
                {
                    TransferWorker worker = new TransferWorker();
                    worker.workerIndex = -1;
                    worker.plan = plan;
                    worker.workingSource = sourceFileSystem;
                    worker.workingDestination = destinationFileSystem;
                    worker.sourceFileSystem = sourceFileSystem;
                    worker.destinationFileSystem = destinationFileSystem;

                    // Count is re-read on every pass, because directory entries may append their
                    // children while the loop runs.
                    for (int i = 0; i < plan.items.Count; i++)
                    {
                        if (destinationFileSystem.IsCancelling() || sourceFileSystem.IsCancelling())
                            throw new FileOperationException(ErrorMessages.OperationCancelledMessage, FileOperationExceptionStatus.OperationCancelled);

                        TransferItem node = plan.items[i];
                        worker.TransferEntry(node);
                    }
                    // success stays false on this path, so the finally block restores directories,
                    // disconnects and ends the loops.
                    return null;
                }
                else
                {
                    // Only the source original is set to Running; clones start with the default
                    // value, which is Running.
                    sourceFileSystem.workerState = WorkerState.Running;
                    SourceDestinationFileSystemsPair[] systems = new SourceDestinationFileSystemsPair[threads];

                    for (int i = 0; i < threads; i++)
                    {
                        TransferWorker worker = new TransferWorker();
                        worker.workerIndex = i;
                        worker.plan = plan;

                        // Worker 0 reuses the caller's instances and disconnects only the
                        // connections this call opened.
                        if (i == 0)
                        {
                            worker.workingSource = sourceFileSystem;
                            worker.workingDestination = destinationFileSystem;
                            worker.disconnectSource = srcAutoConnectAuthenticate;
                            worker.disconnectDestination = destAutoConnectAuthenticate;
                        }
                        else
                        {
                            // Every other worker gets its own clones, so each thread has its own
                            // connection and current directory; clones are always disconnected at
                            // the end.
                            FileSystem sourceFileSystemClone = (FileSystem)sourceFileSystem.Clone();
                            sourceFileSystemClone.ThreadId = i;
                            FileSystem destinationFileSystemClone = (FileSystem)destinationFileSystem.Clone();
                            destinationFileSystemClone.ThreadId = i;
                            worker.workingSource = sourceFileSystemClone;
                            worker.workingDestination = destinationFileSystemClone;

                            worker.disconnectSource = worker.disconnectDestination = true;

                        }

                        // All workers report statistics and completion events to the originals,
                        // whatever instance they transfer with.
                        worker.sourceFileSystem = sourceFileSystem;
                        worker.destinationFileSystem = destinationFileSystem;

                        Thread t = new Thread(new ThreadStart(worker.Run));
                        systems[i] = new SourceDestinationFileSystemsPair(worker.workingSource, worker.workingDestination);

                        t.Start();
                        // Set after the first Start, so an exception while creating later workers
                        // does not run the full cleanup while a thread is live.
                        success = true;
                    }

                    // The signal is set by the last worker to finish, after statistics and
                    // cleanup.
                    if (waitForThreads)
                        plan.completionSignal.WaitOne();

                    // The clones are returned so the caller can pause or stop single workers.
                    return systems;
                }
            }
            finally
            {
                if (success == false)
                {
                    if (!srcAutoConnectAuthenticate)
                    {
                        if (sourceFileSystem.ChangeDirectoryBeforeFileOperation || sourceFileSystem.ChangeDirectoryBeforeListing)
                        {
                            try { sourceFileSystem.SetCurrentDirectory(srcOldDirectoryPath); }
                            catch { }
                        }
                    }
                    if (!destAutoConnectAuthenticate)
                    {
                        if (destinationFileSystem.ChangeDirectoryBeforeFileOperation || destinationFileSystem.ChangeDirectoryBeforeListing)
                        {
                            try { destinationFileSystem.SetCurrentDirectory(destOldDirectoryPath); }
                            catch { }
                        }
                    }

                    IRemoteFileSystem remoteSource = sourceFileSystem as IRemoteFileSystem;
                    if (srcAutoConnectAuthenticate && remoteSource.IsConnected)
                        remoteSource.Disconnect();

                    IRemoteFileSystem remoteDestination = destinationFileSystem as IRemoteFileSystem;
                    if (destAutoConnectAuthenticate && remoteDestination.IsConnected)
                        remoteDestination.Disconnect();

                    int totalConnectTransferTime = Environment.TickCount - plan.startTick;
                    // Elapsed time covers tree building and transfer from plan.startTick; bytes
                    // per second uses bytes times 1000 over milliseconds. Example: 5,000,000 bytes
                    // in 2,000 ms gives 2,500,000.
                    sourceFileSystem.LastTransferStatistics.elapsedTime = destinationFileSystem.LastTransferStatistics.elapsedTime = totalConnectTransferTime;
                    sourceFileSystem.LastTransferStatistics.bytesPerSecond = destinationFileSystem.LastTransferStatistics.bytesPerSecond = totalConnectTransferTime > 0 ? (int)(sourceFileSystem.LastTransferStatistics.bytesTransferred * 1000L / totalConnectTransferTime) : 0;
                    sourceFileSystem.EndLoop();
                    destinationFileSystem.EndLoop();
                }
            }
        }

        /// <summary>
        /// One planned entry. For directories, directoryCreated gates the children; failed lets
        /// waiting children give up and skipped drops them; childCount tracks children pending
        /// when moving.
        /// </summary>
        class TransferItem
        {
            public IFileInfo fileInfo;
            public bool directoryCreated;
            public bool failed;
            public bool skipped;
            public readonly TransferItem parent;
            public readonly bool isRoot;
            public int childCount;

            public TransferItem(IFileInfo fileInfo, TransferItem parent, bool isRoot)
            {
                this.fileInfo = fileInfo;
                this.parent = parent;
                this.isRoot = isRoot;
            }
        }

        /// <summary>
        /// State shared by all workers of one transfer. Items are only appended, and NextItem hands
        /// each one out once in index order.
        /// </summary>
        class TransferPlan
        {
            public string sourceRoot;
            public string destinationRoot;
            public string sourceWorkingDirectory;
            public string destinationWorkingDirectory;
            public TransferOptions options;
            public long totalBytes;
            public int totalFiles;
            public int startTick;
            /// <summary>
            /// Index of the next item to hand out; guarded by the items list lock.
            /// </summary>
            int nextIndex;
            public List<TransferItem> items;
            public int threadCount;
            public int finishedThreads;
            /// <summary>
            /// Number of workers currently idle with nothing to do, not workers that are
            /// transferring.
            /// </summary>
            public int runningThreads;
            public bool aborted;
            public int directoryCount;
            /// <summary>
            /// Full names already planned, used to detect links that loop or files listed twice.
            /// </summary>
            readonly Dictionary<string, bool> addedPaths = new Dictionary<string, bool>();
            /// <summary>
            /// Destination parent directories already ensured for root items. Guarded by its own
            /// lock.
            /// </summary>
            public readonly Dictionary<string, bool> createdDirectories = new Dictionary<string, bool>();
            public readonly ManualResetEvent completionSignal = new ManualResetEvent(false);

            public void AddItem(IFileInfo fileInfo, TransferItem parent, bool isRoot)
            {
                // A repeat entry throws rather than being skipped, because a symlink loop would
                // otherwise make the tree endless.
                if (addedPaths.ContainsKey(fileInfo.FullName))
                {
                    string message = string.Format(ErrorMessages.RecursiveLinkDetectedMessage, fileInfo.FullName);
                    throw new FileOperationException(message, FileOperationExceptionStatus.RecursiveLinkDetected);
                }
                items.Add(new TransferItem(fileInfo, parent, isRoot));
                addedPaths.Add(fileInfo.FullName, true);
                // Only files add to the totals; directories add nothing to bytes or files.
                if (fileInfo.IsFile)
                {
                    totalBytes += fileInfo.Length;
                    totalFiles++;
                }
                if (parent != null)
                    parent.childCount++;
            }

            /// <summary>
            /// Used for tree-built directory entries. A duplicate is ignored without an error and
            /// totals count only bytes, not files.
            /// </summary>
            public void AddItem(TransferItem item)
            {
                if (addedPaths.ContainsKey(item.fileInfo.FullName))
                    return;
                items.Add(item);
                addedPaths.Add(item.fileInfo.FullName, true);
                if (item.fileInfo.IsFile)
                    totalBytes += item.fileInfo.Length;
                if (item.parent != null)
                    item.parent.childCount++;
            }

            public TransferItem NextItem()
            {
                // Workers append to items under lock(plan) but read under lock(items), so adding
                // and taking do not share one lock.
                lock (items)
                {
                    if (nextIndex >= items.Count)
                        return null;
                    return items[nextIndex++];
                }
            }
        }

        /// <summary>
        /// Runs items for one thread. It holds its own connections and tracks the current directory
        /// it last set on each side, to avoid repeat changes.
        /// </summary>
        class TransferWorker
        {
            string currentDestinationDirectory;
            string currentSourceDirectory;
            Exception error;
            public int workerIndex;
            public TransferPlan plan;
            public FileSystem sourceFileSystem;
            public FileSystem destinationFileSystem;
            public FileSystem workingSource;
            public FileSystem workingDestination;
            public bool disconnectSource;
            public bool disconnectDestination;

            /// <summary>
            /// Marks this worker idle. If every worker that has not finished is now idle, there is
            /// no more work and nothing can add any, so the plan is marked aborted to end all
            /// loops.
            /// </summary>
            bool EnterIdle()
            {
                lock (plan)
                {
                    plan.runningThreads++;
                    // Example: 4 threads, 1 finished; when 3 are idle, 3 == 4 - 1, so the work is
                    // done.
                    if (plan.runningThreads == plan.threadCount - plan.finishedThreads)
                    {
                        plan.aborted = true;
                        return true;
                    }
                }
                return false;
            }

            public void Run()
            {
                try
                {
                    // Loops until this worker's systems are stopped or cancelling, the originals
                    // are marked Finished, every worker is idle or finished, or the plan is aborted.
                    while (workingSource.workerState != WorkerState.Stopped
                        && workingDestination.workerState != WorkerState.Stopped
                        && !workingSource.IsCancelling() && !workingDestination.IsCancelling()
                        && sourceFileSystem.workerState != WorkerState.Finished
                        && destinationFileSystem.workerState != WorkerState.Finished
                        && plan.runningThreads + plan.finishedThreads < plan.threadCount
                        && !plan.aborted)
                    {
                        // Paused workers fall to the else branch and sleep, so pausing takes
                        // effect between items.
                        if (workingSource.workerState == WorkerState.Running || workingSource.workerState == WorkerState.Pausing)
                        {
                            TransferItem item = plan.NextItem();
                            if (item == null)
                            {
                                // The first empty pull marks this worker idle; later pulls just
                                // wait for another worker to add children.
                                if (workingSource.workerState != WorkerState.Pausing)
                                {
                                    workingSource.workerState = WorkerState.Pausing;
                                    workingDestination.workerState = WorkerState.Pausing;
                                    if (EnterIdle())
                                        break;
                                }
                                // Polls every 50 ms, because another worker may still list a
                                // directory and add work.
                                Thread.Sleep(50);
                            }
                            else
                            {
                                // Leaving idle takes this worker off the idle count, under
                                // lock(plan) as EnterIdle adds to it.
                                if (workingSource.workerState == WorkerState.Pausing)
                                {
                                    workingSource.workerState = WorkerState.Running;
                                    workingDestination.workerState = WorkerState.Running;
                                    lock (plan)
                                        plan.runningThreads--;
                                }
                                try
                                {
                                    // false means an ancestor of this item failed or an error was
                                    // stored. The worker then marks itself idle and exits.
                                    if (!TransferEntry(item))
                                    {
                                        EnterIdle();
                                        break;
                                    }
                                }
                                catch
                                {
                                    // Marking the item failed makes children waiting on it return
                                    // instead of spinning forever.
                                    item.failed = true;
                                    throw;
                                }
                            }
                        }
                        else
                            Thread.Sleep(200);
                    }
                }
                catch (Exception ex)
                {
                    XTrace.WriteLine(null, workingSource, TraceEventType.Verbose, 0, "Error while starting a thread: " + ex.Message, "FileSystem");
                    FileOperationException fileException = ex as FileOperationException;
                    // Cancellation is not reported as an error in ThreadCompleted.
                    if (fileException == null || fileException.Status != FileOperationExceptionStatus.OperationCancelled)
                        error = ex;
                }

                // Disconnects only connections this worker owns: the clones', or on worker 0 those
                // the call opened.
                if (disconnectSource)
                {
                    IRemoteFileSystem remoteSource = workingSource as IRemoteFileSystem;
                    if (remoteSource != null)
                    {
                        try { remoteSource.Disconnect(); }
                        catch { }
                    }
                }
                if (disconnectDestination)
                {
                    IRemoteFileSystem remoteDestination = workingDestination as IRemoteFileSystem;
                    if (remoteDestination != null)
                    {
                        try { remoteDestination.Disconnect(); }
                        catch { }
                    }
                }

                // Each worker reports its own instances and error to the originals' handlers.
                sourceFileSystem.OnThreadCompleted(new ThreadCompletedEventArgs(workingSource, error));
                destinationFileSystem.OnThreadCompleted(new ThreadCompletedEventArgs(workingDestination, error));

                lock (plan)
                {
                    plan.finishedThreads++;
                    // The last worker restores directories, raises ThreadsCompleted, finalizes
                    // statistics, ends the loops begun by TransferFiles and releases any waiting
                    // caller.
                    if (plan.finishedThreads == plan.threadCount)
                    {
                        if (plan.sourceWorkingDirectory != null)
                        {
                            if (sourceFileSystem.ChangeDirectoryBeforeFileOperation || sourceFileSystem.ChangeDirectoryBeforeListing)
                            {
                                try { sourceFileSystem.SetCurrentDirectory(plan.sourceWorkingDirectory); }
                                catch { }
                            }
                        }
                        if (plan.destinationWorkingDirectory != null)
                        {
                            if (destinationFileSystem.ChangeDirectoryBeforeFileOperation || destinationFileSystem.ChangeDirectoryBeforeListing)
                            {
                                try { destinationFileSystem.SetCurrentDirectory(plan.destinationWorkingDirectory); }
                                catch { }
                            }
                        }
                        sourceFileSystem.OnThreadsCompleted(new ThreadsCompletedEventArgs());
                        destinationFileSystem.OnThreadsCompleted(new ThreadsCompletedEventArgs());

                        int elapsed = Environment.TickCount - plan.startTick;
                        sourceFileSystem.LastTransferStatistics.elapsedTime = destinationFileSystem.LastTransferStatistics.elapsedTime = elapsed;
                        sourceFileSystem.LastTransferStatistics.bytesPerSecond = destinationFileSystem.LastTransferStatistics.bytesPerSecond = elapsed > 0 ? (int)(sourceFileSystem.LastTransferStatistics.bytesTransferred * 1000L / elapsed) : 0;
                        sourceFileSystem.EndLoop();
                        // Reset to Running so the originals can start another multi-threaded
                        // transfer.
                        sourceFileSystem.workerState = WorkerState.Running;
                        destinationFileSystem.EndLoop();
                        destinationFileSystem.workerState = WorkerState.Running;
                        plan.completionSignal.Set();
                    }
                }
            }

            /// <summary>
            /// Transfers one planned item. Returns false only when a multi-threaded worker must
            /// stop: an ancestor failed or an error was stored. With index -1 errors are rethrown
            /// instead.
            /// </summary>
            public bool TransferEntry(TransferItem item)
            {
                // Reconnects lazily when a session was dropped; ownership is not tracked here.
                AutoConnectAuthenticate(workingSource, plan.options.SrcConnectionParameters, plan.options.SrcAuthenticationParameters);
                AutoConnectAuthenticate(workingDestination, plan.options.DestConnectionParameters, plan.options.DestAuthenticationParameters);

                if (item.fileInfo.IsSymlink)
                {
                    string message;
                    TransferConfirmEventArgs args;
                    if (plan.options.SymlinksResolveAction != SymlinksResolveAction.Follow)
                    {
                        // Skip drops links silently. The default action in the confirm event is
                        // FollowLink.
                        if (plan.options.SymlinksResolveAction == SymlinksResolveAction.Skip)
                            return true;

                        message = string.Format(ErrorMessages.LinkFoundMessage, item.fileInfo.FullName);
                        args = new TransferConfirmEventArgs(message, workingSource, item.fileInfo, workingDestination, null, TransferConfirmNextActions.FollowLink, TransferConfirmNextActions.FollowLink | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel, null, TransferConfirmReason.SymlinkDetected);
                        workingSource.OnTransferConfirm(workingSource, args);
                        workingDestination.OnTransferConfirm(workingDestination, args);
                        if (args.NextAction == TransferConfirmNextActions.Skip)
                            return true;
                        if (args.NextAction == TransferConfirmNextActions.Cancel)
                            throw new FileOperationException(message, FileOperationExceptionStatus.LinkDetected);
                    }

                    // Systems that cannot resolve links skip them even when following was asked
                    // for.
                    if ((workingSource.FileSystemFeatures & NorraTix.IO.FileSystemFeatures.ResolveSymlink) == 0)
                        return true;

                    while (true)
                    {
                        string linkPath = item.fileInfo.FullName;
                        try
                        {
                            // The link is replaced by its target's info, so the rest of this
                            // method transfers the target.
                            item.fileInfo = workingSource.GetFileInfo(linkPath);
                        }
                        catch (Exception ex)
                        {
                            XTrace.WriteLine(null, workingSource, TraceEventType.Verbose, 0, string.Format("Error while following the link '{0}': {1}", linkPath, ex.Message), "FileSystem");
                            message = string.Format(ErrorMessages.LinkNotFoundMessage, linkPath);
                            args = new TransferConfirmEventArgs(message, workingSource, item.fileInfo, workingDestination, null, TransferConfirmNextActions.Cancel, TransferConfirmNextActions.Retry | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel, ex, TransferConfirmReason.LinkNotFound);
                            workingSource.OnTransferConfirm(workingSource, args);
                            workingDestination.OnTransferConfirm(workingDestination, args);
                            if (args.NextAction == TransferConfirmNextActions.Retry)
                                continue;
                            if (args.NextAction == TransferConfirmNextActions.Cancel)
                                throw new FileOperationException(message, ex, FileOperationExceptionStatus.LinkNotFound);
                            // Skip, or any other answer than Retry or Cancel, drops the link.
                            return true;
                        }
                        break;
                    }
                }

                try
                {
                    // Only root items need their parent directory ensured; other items wait on
                    // their parent entry instead.
                    if (item.isRoot)
                    {
                        // Destination path = destination root + source path without the source
                        // root, normalized for the destination. Example: roots "/src/" and
                        // "C:\dst\", item "/src/a/b.txt" gives "C:\dst\a\b.txt".
                        string directory = plan.destinationRoot + workingDestination.NormalizePath(item.fileInfo.FullName.Substring(plan.sourceRoot.Length));
                        directory = workingDestination.GetDirectoryName(directory);
                        if (directory.Length > 0)
                        {
                            // Done under lock, so two workers never ensure the same directory at
                            // once. The path is recorded even if creation quietly failed.
                            lock (plan.createdDirectories)
                            {
                                if (!plan.createdDirectories.ContainsKey(directory))
                                {
                                    workingDestination.EnsuresDirectoryCreated(directory);
                                    plan.createdDirectories.Add(directory, true);
                                }
                            }
                        }
                    }

                    if (item.fileInfo.IsDirectory)
                    {
                        IFileInfoCollection children = null;
                        // When the tree was built up front, the children are already planned and
                        // are not listed again.
                        if (!plan.options.BuildDirectoryTreeBeforeTransfer)
                        {
                            if (workingSource.ChangeDirectoryBeforeListing)
                            {
                                currentSourceDirectory = item.fileInfo.FullName;
                                workingSource.SetCurrentDirectory(item.fileInfo.FullName);
                                children = workingSource.ListDirectory(plan.options.SearchCondition, plan.options.Recursive);
                            }
                            else
                                children = workingSource.ListDirectory(item.fileInfo.FullName, plan.options.SearchCondition, plan.options.Recursive);
                        }

                        bool skipped = false;
                        // With the tree pre-built, children stays null and every planned directory
                        // is created, because its planned files wait on directoryCreated.
                        if (plan.options.CreateEmptyDirectory || plan.options.BuildDirectoryTreeBeforeTransfer || children != null && children.Count > 0)
                        {
                            // The item lock stops two workers from creating the same directory;
                            // waiting on the parent happens while the lock is held.
                            lock (item)
                            {
                                if (item.parent != null)
                                {
                                    // Busy-waits at 20 ms intervals until another worker creates
                                    // the parent. It gives up when any ancestor has failed, and is
                                    // dropped when one was skipped.
                                    while (!item.parent.directoryCreated)
                                    {
                                        TransferItem ancestor = item.parent;
                                        do
                                        {
                                            if (ancestor.failed || ancestor.skipped)
                                                return ancestor.skipped;
                                            ancestor = ancestor.parent;
                                        }
                                        while (ancestor != null);
                                        Thread.Sleep(20);
                                    }
                                }

                                if (!item.directoryCreated)
                                {
                                    string directoryPath = plan.destinationRoot + workingDestination.NormalizePath(item.fileInfo.FullName.Substring(plan.sourceRoot.Length));
                                    while (true)
                                    {
                                        try
                                        {
                                            if (!workingDestination.DirectoryExists(directoryPath))
                                            {
                                                // In change-directory mode the directory is created
                                                // by name inside its parent;
                                                // currentDestinationDirectory avoids a change when
                                                // already there.
                                                if (workingDestination.ChangeDirectoryBeforeFileOperation)
                                                {
                                                    string parentPath, name;
                                                    FileSystemPath.SplitPath(directoryPath, out parentPath, out name);
                                                    if (parentPath.Length > 0 && parentPath != currentDestinationDirectory)
                                                        workingDestination.SetCurrentDirectory(currentDestinationDirectory = parentPath);
                                                    workingDestination.CreateDirectory(item.fileInfo, name);
                                                }
                                                else
                                                    workingDestination.CreateDirectory(item.fileInfo, directoryPath);
                                            }
                                            item.directoryCreated = true;
                                            break;
                                        }
                                        catch (Exception ex)
                                        {
                                            XTrace.WriteLine(null, workingSource, TraceEventType.Verbose, 0, string.Format("Error while creating a new directory '{0}': {1}", directoryPath, ex.Message), "FileSystem");
                                            string message = string.Format(ErrorMessages.CreateDirectoryFailedMessage, directoryPath);
                                            TransferConfirmEventArgs args = new TransferConfirmEventArgs(message, workingSource, item.fileInfo, workingDestination, workingDestination.CreateFileInfo(directoryPath, FileAttributes.Directory, 0, DefaultFileDateTime), TransferConfirmNextActions.Cancel, TransferConfirmNextActions.Rename | TransferConfirmNextActions.Retry | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel, ex, TransferConfirmReason.CannotCreateDirectory);
                                            workingSource.OnTransferConfirm(workingSource, args);
                                            workingDestination.OnTransferConfirm(workingDestination, args);
                                            if (args.NextAction == TransferConfirmNextActions.Retry)
                                                continue;
                                            // Rename replaces only the last path part with the
                                            // handler's new name and retries.
                                            if (args.NextAction == TransferConfirmNextActions.Rename)
                                            {
                                                string parentPath, name;
                                                FileSystemPath.SplitPath(directoryPath, out parentPath, out name);
                                                directoryPath = workingDestination.CombinePath(parentPath, args.NewName);
                                                continue;
                                            }
                                            if (args.NextAction == TransferConfirmNextActions.Cancel)
                                                throw new FileOperationException(message, ex, FileOperationExceptionStatus.CannotCreateDirectory);
                                            // Any other answer skips the directory. Its children
                                            // are not planned, and planned children are dropped
                                            // while their workers go on.
                                            skipped = item.skipped = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (!skipped && children != null && children.Count > 0)
                            {
                                // Children are added under lock(plan). A duplicate throws
                                // RecursiveLinkDetected and ends this item as an error.
                                lock (plan)
                                {
                                    foreach (IFileInfo child in children)
                                    {
                                        // Subdirectories are planned only when recursing; files
                                        // always are.
                                        if (plan.options.Recursive || !child.IsDirectory)
                                            plan.AddItem(child, item, false);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (item.parent != null)
                        {
                            // A file waits until its parent directory exists, checking every 20
                            // ms. It stops when an ancestor failed, which returns false and stops
                            // this worker, and is dropped when an ancestor was skipped.
                            while (!item.parent.directoryCreated)
                            {
                                TransferItem ancestor = item.parent;
                                do
                                {
                                    if (ancestor.failed || ancestor.skipped)
                                        return ancestor.skipped;
                                    ancestor = ancestor.parent;
                                }
                                while (ancestor != null);
                                Thread.Sleep(20);
                            }
                        }

                        string destinationPath = plan.destinationRoot + workingDestination.NormalizePath(item.fileInfo.FullName.Substring(plan.sourceRoot.Length));
                        IFileInfo existingFile = null;
                        // On a retry or rename the existing-file check is skipped, so a renamed
                        // target is not checked again and is overwritten.
                        bool retrying = false;
                        while (true)
                        {
                            try
                            {
                                bool skipFile = false;
                                if (!retrying)
                                {
                                    if (workingDestination.ChangeDirectoryBeforeFileOperation)
                                    {
                                        string destinationDirectory = workingDestination.GetDirectoryName(destinationPath);
                                        // The destination directory is changed only when it
                                        // differs from the one this worker last set.
                                        if (destinationDirectory != currentDestinationDirectory)
                                        {
                                            currentDestinationDirectory = destinationDirectory;
                                            if (currentDestinationDirectory.Length > 0)
                                                workingDestination.SetCurrentDirectory(currentDestinationDirectory);
                                        }
                                    }

                                    // OverwriteAll skips the lookup; every other mode needs the
                                    // existing file's info.
                                    if (plan.options.FileExistsResolveAction != FileExistsResolveAction.OverwriteAll)
                                    {
                                        existingFile = workingDestination.GetFileInfo(destinationPath);
                                        if (existingFile != null)
                                        {
                                            switch (plan.options.FileExistsResolveAction)
                                            {
                                                case FileExistsResolveAction.SkipAll:
                                                    skipFile = true;
                                                    break;
                                                case FileExistsResolveAction.OverwriteFilesWithDifferentSizes:
                                                    // Same size means the file is assumed current and is
                                                    // skipped. Example: 500 and 500 skip; 500 and 510
                                                    // overwrite.
                                                    skipFile = existingFile.Length == item.fileInfo.Length;
                                                    break;
                                                case FileExistsResolveAction.OverwriteOlderFiles:
                                                    // An equal or newer destination time skips; only an
                                                    // older destination file is overwritten.
                                                    skipFile = existingFile.LastWriteTime >= item.fileInfo.LastWriteTime;
                                                    break;
                                                case FileExistsResolveAction.CustomCompare:
                                                    if (plan.options.Comparer == null)
                                                        throw new ArgumentException(ErrorMessages.CustomCompareNullComparerMessage);
                                                    // The comparer returns true to mean equal, so the
                                                    // file is skipped.
                                                    skipFile = plan.options.Comparer.Compare(item.fileInfo, existingFile);
                                                    break;
                                                case FileExistsResolveAction.Confirm:
                                                    string message = string.Format(ErrorMessages.FileAlreadyExistsMessage, destinationPath);
                                                    TransferConfirmEventArgs args = new TransferConfirmEventArgs(message, workingSource, item.fileInfo, workingDestination, existingFile, TransferConfirmNextActions.Cancel, TransferConfirmNextActions.Overwrite | TransferConfirmNextActions.CheckAndOverwriteFilesWithDifferentSizes | TransferConfirmNextActions.CheckAndOverwriteOlderFiles | TransferConfirmNextActions.Rename | TransferConfirmNextActions.Retry | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel, null, TransferConfirmReason.FileAlreadyExists);
                                                    workingSource.OnTransferConfirm(workingSource, args);
                                                    workingDestination.OnTransferConfirm(workingDestination, args);
                                                    // continue re-enters the loop with retrying still
                                                    // false, so the existence check runs again.
                                                    if (args.NextAction == TransferConfirmNextActions.Retry)
                                                        continue;
                                                    if (args.NextAction == TransferConfirmNextActions.Rename)
                                                    {
                                                        string parentPath, name;
                                                        FileSystemPath.SplitPath(destinationPath, out parentPath, out name);
                                                        destinationPath = workingDestination.CombinePath(parentPath, args.NewName);
                                                        continue;
                                                    }
                                                    if (args.NextAction == TransferConfirmNextActions.Cancel)
                                                        throw new FileOperationException(message, FileOperationExceptionStatus.FileAlreadyExists);
                                                    if (args.NextAction == TransferConfirmNextActions.CheckAndOverwriteFilesWithDifferentSizes)
                                                        skipFile = existingFile.Length == item.fileInfo.Length;
                                                    else if (args.NextAction != TransferConfirmNextActions.Overwrite)
                                                        skipFile = args.NextAction != TransferConfirmNextActions.CheckAndOverwriteOlderFiles || existingFile.LastWriteTime >= item.fileInfo.LastWriteTime;
                                                    break;
                                            }
                                        }
                                    }
                                }

                                if (!skipFile)
                                {
                                    // In change-directory mode the destination is addressed by
                                    // bare name inside the current directory set above.
                                    string targetPath = workingDestination.ChangeDirectoryBeforeFileOperation ? workingDestination.GetFileName(destinationPath) : destinationPath;
                                    string sourcePath = item.fileInfo.FullName;
                                    if (workingSource.ChangeDirectoryBeforeFileOperation)
                                    {
                                        string sourceDirectory = workingSource.GetDirectoryName(sourcePath);
                                        if (sourceDirectory != currentSourceDirectory)
                                        {
                                            currentSourceDirectory = sourceDirectory;
                                            if (currentSourceDirectory.Length > 0)
                                                workingSource.SetCurrentDirectory(currentSourceDirectory);
                                        }
                                        // The source is likewise addressed by name after changing
                                        // into its directory.
                                        sourcePath = item.fileInfo.Name;
                                    }

                                    IFileInfo syncTarget = null;
                                    if (plan.options.synchronizeMode)
                                    {
                                        // In sync mode each file raises its own Create event; a
                                        // veto turns it into a skip and counts it as skipped.
                                        syncTarget = existingFile ?? workingDestination.CreateFileInfo(destinationPath, FileAttributes.Normal, item.fileInfo.Length, DefaultFileDateTime);
                                        skipFile = ApplySyncChange(SyncChangeType.Create, workingSource, workingDestination, item.fileInfo, syncTarget);
                                    }

                                    if (!skipFile)
                                    {
                                        long length = workingSource.ChangeDirectoryBeforeFileOperation ? workingSource.CopyTo(sourcePath, item.fileInfo.Length, workingDestination, targetPath) : workingSource.CopyTo(item.fileInfo, workingDestination, targetPath);
                                        // -1 means a progress handler skipped inside CopyTo; the
                                        // file then falls through to the skipped counters.
                                        if (length != -1)
                                        {
                                            if (plan.options.synchronizeMode)
                                                ApplySyncChanged(SyncChangeType.Create, workingSource, workingDestination, item.fileInfo, syncTarget);

                                            if (plan.options.SetFileDateTime)
                                            {
                                                // Times are set only when one side is not
                                                // disk-compatible; disk-to-disk copies are assumed
                                                // to keep the time.
                                                if (!(workingSource is IDiskCompatibleFileSystem) || !(workingDestination is IDiskCompatibleFileSystem))
                                                {
                                                    try
                                                    {
                                                        workingDestination.SetLastWriteTime(targetPath, item.fileInfo.LastWriteTime);
                                                    }
                                                    catch
                                                    {
                                                        if (plan.options.FailedOnSetFileDateTimeError)
                                                            throw;
                                                        // Without the fail flag, the first error turns time
                                                        // setting off for the rest of the job, on the shared
                                                        // options object.
                                                        plan.options.SetFileDateTime = false;
                                                    }
                                                }
                                            }

                                            // Counters add the planned length, not the bytes
                                            // actually copied, under the plan's lock, as every
                                            // thread of the job updates them.
                                            lock (plan)
                                            {
                                                sourceFileSystem.LastTransferStatistics.bytesTransferred += item.fileInfo.Length;
                                                destinationFileSystem.LastTransferStatistics.bytesTransferred += item.fileInfo.Length;
                                                sourceFileSystem.LastTransferStatistics.filesTransferred++;
                                                destinationFileSystem.LastTransferStatistics.filesTransferred++;
                                            }
                                            // The clone's statistics reference is pointed at the
                                            // original's object, so progress on a clone reports
                                            // job-wide figures.
                                            workingSource.LastTransferStatistics = sourceFileSystem.LastTransferStatistics;
                                            workingDestination.LastTransferStatistics = destinationFileSystem.LastTransferStatistics;

                                            // For a move, the source is deleted only after a
                                            // successful copy; a Skip in the DeletingFile event
                                            // keeps it.
                                            if (plan.options.MoveFiles)
                                            {
                                                FileSystemProgressEventArgs progressArgs = new FileSystemProgressEventArgs(null, TransferState.DeletingFile, 0, 0, workingSource, item.fileInfo.FullName, item.fileInfo, workingDestination, destinationPath, null, null, 0, 0, item.fileInfo.Length, null);
                                                sourceFileSystem.OnProgress(progressArgs);
                                                if (!progressArgs.Skip)
                                                {
                                                    try
                                                    {
                                                        workingSource.DeleteFile(sourcePath);
                                                    }
                                                    catch
                                                    {
                                                        IDiskCompatibleFileSystem diskFileSystem = workingSource as IDiskCompatibleFileSystem;
                                                        if (diskFileSystem != null && (item.fileInfo.Attributes & FileAttributes.ReadOnly) != 0)
                                                        {
                                                            // A read-only local file gets its attributes cleared
                                                            // and is deleted again; other delete errors are
                                                            // swallowed and the source stays.
                                                            diskFileSystem.SetFileAttributes(item.fileInfo, FileAttributes.Normal);
                                                            workingSource.DeleteFile(sourcePath);
                                                        }
                                                    }

                                                    // Once a moved file's parent has no pending
                                                    // children, an attempt is made to remove the now
                                                    // empty source directory, which then counts as
                                                    // done for its own parent.
                                                    for (TransferItem parent = item.parent; parent != null && --parent.childCount <= 0; parent = parent.parent)
                                                    {
                                                        string parentPath = parent.fileInfo.FullName;
                                                        if (workingSource.ChangeDirectoryBeforeFileOperation || workingSource.ChangeDirectoryBeforeListing)
                                                        {
                                                            // In change-directory mode the directory is removed
                                                            // by its full path after changing to its parent.
                                                            string grandparentPath = workingSource.GetDirectoryName(parentPath);
                                                            if (grandparentPath != currentSourceDirectory)
                                                            {
                                                                currentSourceDirectory = grandparentPath;
                                                                if (currentSourceDirectory.Length > 0)
                                                                    workingSource.SetCurrentDirectory(currentSourceDirectory);
                                                            }
                                                        }
                                                        try
                                                        {
                                                            // Failure is ignored, because the directory may
                                                            // still hold filtered or skipped entries.
                                                            workingSource.DeleteDirectory(parentPath);
                                                        }
                                                        catch { }
                                                    }
                                                }
                                            }
                                            return true;
                                        }
                                    }
                                }

                                // Reached for skips decided by the resolve rules, a sync veto or a
                                // skip inside CopyTo; the planned length counts as skipped bytes.
                                lock (plan)
                                {
                                    sourceFileSystem.LastTransferStatistics.bytesSkipped += item.fileInfo.Length;
                                    destinationFileSystem.LastTransferStatistics.bytesSkipped += item.fileInfo.Length;
                                    sourceFileSystem.LastTransferStatistics.filesSkipped++;
                                    destinationFileSystem.LastTransferStatistics.filesSkipped++;
                                }
                                break;
                            }
                            catch (Exception ex)
                            {
                                XTrace.WriteLine(null, workingSource, TraceEventType.Verbose, 0, string.Format("Error while transfer file '{0}': {1}", destinationPath, ex.Message), "FileSystem");
                                // Library errors such as cancellation or a Cancel answer pass
                                // through; only other errors ask the user.
                                if (ex is FileOperationException)
                                    throw;

                                string message = string.Format(ErrorMessages.TransferFileFailedMessage, destinationPath);
                                TransferConfirmEventArgs args = new TransferConfirmEventArgs(message, workingSource, item.fileInfo, workingDestination, existingFile ?? workingDestination.CreateFileInfo(destinationPath, FileAttributes.Normal, item.fileInfo.Length, DefaultFileDateTime), TransferConfirmNextActions.Cancel, TransferConfirmNextActions.Rename | TransferConfirmNextActions.Retry | TransferConfirmNextActions.Skip | TransferConfirmNextActions.Cancel, ex, TransferConfirmReason.FileTransferFailed);
                                workingSource.OnTransferConfirm(workingSource, args);
                                workingDestination.OnTransferConfirm(workingDestination, args);
                                if (args.NextAction == TransferConfirmNextActions.Retry)
                                {
                                    retrying = true;
                                    continue;
                                }
                                if (args.NextAction == TransferConfirmNextActions.Rename)
                                {
                                    // Unlike the other rename prompts, a rooted new name replaces
                                    // the whole destination path.
                                    if (workingDestination.IsPathRooted(args.NewName))
                                        destinationPath = args.NewName;
                                    else
                                    {
                                        string parentPath, name;
                                        FileSystemPath.SplitPath(destinationPath, out parentPath, out name);
                                        destinationPath = workingDestination.CombinePath(parentPath, args.NewName);
                                    }
                                    retrying = true;
                                    continue;
                                }
                                if (args.NextAction == TransferConfirmNextActions.Cancel)
                                    throw new FileOperationException(message, ex, FileOperationExceptionStatus.TransferFailed);

                                lock (plan)
                                {
                                    sourceFileSystem.LastTransferStatistics.bytesSkipped += item.fileInfo.Length;
                                    destinationFileSystem.LastTransferStatistics.bytesSkipped += item.fileInfo.Length;
                                    sourceFileSystem.LastTransferStatistics.filesSkipped++;
                                    destinationFileSystem.LastTransferStatistics.filesSkipped++;
                                }
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    XTrace.WriteLine(null, this, TraceEventType.Verbose, 0, "Error: " + ex.Message, "FileSystem");
                    // Inline runs rethrow to the TransferFiles caller. Threaded runs store the
                    // error and stop the worker, except for cancellation.
                    if (workerIndex == -1)
                        throw;
                    FileOperationException fileException = ex as FileOperationException;
                    if (fileException == null || fileException.Status != FileOperationExceptionStatus.OperationCancelled)
                    {
                        error = ex;
                        item.failed = true;
                        return false;
                    }
                }
                // A cancelled item in a threaded run counts as handled, and the worker loop then
                // ends when it sees the stopped or cancelling state.
                return true;
            }
        }

        /// <summary>
        /// Run loops while Running, keeps idle workers in Pausing, sleeps while Paused, and exits
        /// on Stopped or on Finished set on an original.
        /// </summary>
        enum WorkerState
        {
            Running,
            Pausing,
            Paused,
            Stopped,
            Finished
        }

        /// <summary>
        /// Idle when no loop runs. Cancel only moves Running to Cancelling, and only the outermost
        /// EndLoop returns to Idle.
        /// </summary>
        enum LoopState
        {
            Idle,
            Running,
            Cancelling
        }
    }
}
