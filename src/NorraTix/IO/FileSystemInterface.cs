using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace NorraTix.IO
{
   /// <summary> Classes that implement this interface define a remote file system object that represents information about a file or directory on a remote file system. </summary>
   /// <remarks>
   /// Normal list/directory methods in other file system objects will return a FileInfoCollection object with all item(s) returned as IFileInfo. 
   /// 
   /// This interface also provides additional information like file size, file permission etc.
   /// </remarks>
   public interface IFileInfo
   {
      /// <summary> Gets the name of the file or directory on the file system.</summary>
      /// <value>The name of the file or directory.</value>
      string Name { get; }

      /// <summary> Gets the long name of the file or directory on the file system.</summary>
      /// <value>The long name of the file or directory if the file system supports long filenames; otherwise Name value.</value>
      string LongName { get; }

      /// <summary> Gets the full name of the file or directory. </summary>
      /// <value>The full name of the file or directory.</value>
      /// <remarks>
      /// <para> If it is an IFile object, it contains the directory path and file name. If it is an IDirectory object, it contains the directory path without the trailing slash (if any). </para>
      /// <para>
      /// To update this value, call UpdateFullName method.
      /// </para>
      /// </remarks>
      string FullName { get; }

      /// <summary> Updates FullName property with a new value. This is an internal operation and you should never call this method for normal operation. </summary>
      /// <param name="newFullName">The new full name to update.</param>
      void UpdateFullName( string newFullName );

      /// <summary> Gets the creation time of the current file or directory. </summary>
      /// <value>The creation time of the current file or directory.</value>
      DateTime CreationTime { get; }

      /// <summary> Gets the time the current file or directory was last accessed. </summary>
      /// <value>The time that the current file or directory was last accessed.</value>
      DateTime LastAccessTime { get; }

      /// <summary> Gets the time that the current file or directory was last written to. </summary>
      /// <value>The time that the current file or directory was last written to.</value>
      DateTime LastWriteTime { get; }

      /// <summary> Gets the attributes of the current item. </summary>
      /// <value>The FileAttributes of the current file or directory. This property represents permission of the file or directory.</value>
      FileAttributes Attributes { get; }

      /// <summary> Gets the total length in bytes of the current file. This property will return 0 when it is a directory. It might also return 0 if the file is empty or the file system does not provide file size. </summary>
      /// <value>The length of the file in bytes, or 0 if the current file is a directory or does not exist.</value>
      long Length { get; }

      /// <summary>
      /// Gets a value indicating whether the current file is a file.
      /// </summary>
      /// <value>true if the current object represents a file; otherwise false.</value>
      bool IsFile { get; }

      /// <summary>
      /// Gets a value indicating whether the current file is a directory.
      /// </summary>
      /// <value>true if the current object represents a directory; otherwise false.</value>
      bool IsDirectory { get; }

      /// <summary> Gets a value indicating whether the current file or directory is a symbolic link. </summary>
      /// <value>true if the current file or directory represents this object is a symbolic link; otherwise false.</value>
      bool IsSymlink { get; }

      /// <summary> Gets a value indicating whether the current file or directory is an archive item. </summary>
      /// <value>true if the current file or directory is an archive item; otherwise false.</value>
      bool IsArchiveItem { get; }

      /// <summary> Gets the file system owns the file or directory represents by this instance. </summary>
      /// <value>The file system owns the file or directory represents by this instance.</value>
      IFileSystem FileSystem { get; }

      /// <summary> Specifies whether the current file matches the search condition or not. </summary>
      /// <returns>true if the current file or directory is matches the search condition; otherwise false.</returns>
      bool Matches( SearchCondition conditions );
   }

   /// <summary> Classes that implement this interface represent a collection of IFileInfo instances. </summary>
   public interface IFileInfoCollection : ICollection
   {
      /// <summary> Gets the number of elements in the collection before applying file search conditions.</summary>
      /// <value>The number of elements in the collection before applying file search conditions.</value>
      /// <remarks> When a file system supports applying file search conditions after collecting the list, the actual number of elements in the collection maybe less than the actual collected files.</remarks>
      int UnfilteredCount { get; }
   }

   /// <summary> Classes that implement this interface define a file system object. </summary>
   public interface IFileSystem
   {
      #region File

      /// <summary>
      /// Checks whether the specified file exists.
      /// </summary>
      /// <param name="filePath">The path of the file.</param>
      /// <returns>true if the specified file exists; otherwise false.</returns>
      bool FileExists( string filePath );

      /// <summary> Renames a file or directory to a new name. </summary>
      /// <param name="path">The path to the current file or directory.</param>
      /// <param name="newPath">The new path of the file or directory.</param>
      /// <exception cref="FileOperationException">
      /// The specified path (<c>path</c>, <c>newPath</c>) is not allowed.
      /// </exception>   
      void Rename( string path, string newPath );

      /// <summary>
      /// AsyncMethods looks up FileSystem.SetLastWriteTime by the exact (string, DateTime)
      /// parameter list. If that signature changes on FileSystem, its handle becomes null.
      /// </summary>
      void SetLastWriteTime( string path, DateTime lastWriteTime );

      /// <summary>
      /// AsyncMethods looks up FileSystem.GetLastWriteTime by a single string parameter.
      /// </summary>
      DateTime GetLastWriteTime( string path );

      /// <summary> Gets the size of the specified file in bytes.</summary>
      /// <param name="filePath">The path of the file.</param>
      /// <returns>The length of the specified file path in bytes.</returns>
      /// <exception cref="FileOperationException">
      /// Indicates that the specified file cannot be found.
      /// </exception>
      long GetFileLength( string filePath );

      /// <summary>
      /// Transfer data from stream to a given file system. Method is blocked until operation is completed.
      /// </summary>
      /// <param name="sourceOffset">The offset in the source stream to begin reading data.</param>
      /// <param name="destinationOffset">The offset in the file to begin writing data.</param>
      /// <param name="length">The maximum number of bytes to transfer.</param>
      /// <returns>Number of bytes written to the file.</returns>
      long TransferDataFromStreamToFile( IFileSystem sourceFileSystem, IFileInfo sourceFile, Stream source, long sourceOffset, IFileInfo destFile, long destinationOffset, long length );

      /// <summary>
      /// Transfer data from stream to a given file system. Method is blocked until operation is completed.
      /// </summary>
      /// <returns>Number of bytes written to the file.</returns>
      long TransferDataFromStreamToFile( IFileSystem sourceFileSystem, IFileInfo sourceFile, Stream source, IFileInfo destFile );

      /// <summary>
      /// Transfer data from a given file system to stream. Method is blocked until operation is completed.
      /// </summary>
      /// <param name="sourceOffset">The starting index in the file to begin reading.</param>
      /// <param name="destinationStream">The stream that acts as destination.</param>
      /// <param name="length">The number of bytes to be read.</param>
      /// <returns>Number of bytes written to the specified stream.</returns>
      long TransferDataFromFileToStream( IFileInfo sourceFile, long sourceOffset, IFileSystem destinationFileSystem, IFileInfo destFile, Stream destinationStream, long length );

      /// <summary>
      /// Transfer data from a given file system to stream on a given file system. Method is blocked until operation is completed.
      /// </summary>
      /// <returns>Number of bytes written to the specified stream.</returns>
      long TransferDataFromFileToStream( IFileInfo sourceFile, IFileSystem destinationFileSystem, IFileInfo destFile, Stream destinationStream, bool forComparison );

      /// <summary>
      /// Whether a stream can be obtained is reported separately by CanGetStreamForWriting as a
      /// CanGetStreamResult.
      /// </summary>
      Stream GetStreamForWriting( string filePath );

      /// <summary>
      /// Gets a stream for reading the specified file.
      /// </summary>
      /// <param name="filePath">The path of the file to open.</param>
      /// <returns>The stream for reading the file.</returns>
      Stream GetStreamForReading( string filePath );

      #endregion File

      #region Query

      /// <summary> Gets a IFileInfo object representing the file or directory at the specified path on the remote file system. </summary>
      /// <param name="path">The path of the file or directory.</param>
      /// <returns>A IFileInfo object representing the file or directory at the specified path.</returns>
      IFileInfo GetFileInfo( string path );

      /// <summary>
      /// Creates a IFileInfo instance without querying the file system. This is useful when there is a need to provide client side file system with IFileInfo instance but querying the information whether it exists in the remote file system is not meaningful.
      /// </summary>
      IFileInfo CreateFileInfo( string path, FileAttributes attrs, long size, DateTime lastWriteTime );

      #endregion Query

      #region Directory

      /// <summary> Creates a new directory at the specified path. </summary>
      /// <param name="path">The path of the directory to create.</param>
      void CreateDirectory( string path );

      /// <summary>
      /// AsyncMethods resolves a three-parameter FileSystem.DeleteDirectory (string, bool,
      /// SearchCondition). That is a different overload from the ones declared here.
      /// </summary>
      void DeleteDirectory( string path );

      void DeleteDirectory( string path, bool recursive );

      /// <summary>
      /// This four-parameter form is not among the overloads AsyncMethods resolves by reflection.
      /// </summary>
      void DeleteDirectory( string path, bool recursive, bool deleteEmptyDirectory, SearchCondition condition );

      /// <summary> Gets a collection of name(s) in the current directory. </summary>
      /// <returns>A FileInfoCollection object containing all files and directories in the current directory.</returns>
      IFileInfoCollection ListDirectory();

      /// <summary> Gets a collection of name(s) in the current directory, including only items which match the specified search condition. </summary>
      /// <param name="searchCondition">Search condition</param>
      /// <returns>A FileInfoCollection object containing all files and directories in the current directory and matches the search condition.</returns>
      IFileInfoCollection ListDirectory( SearchCondition searchCondition );

      /// <summary> Gets a collection of name(s) in the current directory, including only items which match the specified search condition. </summary>
      /// <param name="searchCondition">Search condition</param>
      /// <param name="alwaysIncludeDirectories">Specfies whether to always include directories in the results or not.</param>
      /// <returns>A FileInfoCollection object containing all files and directories in the current directory and matches the search condition.</returns>
      IFileInfoCollection ListDirectory( SearchCondition searchCondition, bool alwaysIncludeDirectories );

      /// <summary> Gets a collection of name(s) at the specified path. </summary>
      /// <param name="path">The path of the directory to list name(s) of subdirectories and files.</param>
      /// <returns>A FileInfoCollection object containing all files and directories in the current directory.</returns>
      IFileInfoCollection ListDirectory( string path );

      /// <summary> Gets a collection of name(s) in the specific directory, including only the file name(s) that match the specified conditions. </summary>
      /// <param name="condition">Search condition</param>
      /// <returns>A FileInfoCollection object containing all files and directories in the current directory and matches the search condition.</returns>
      IFileInfoCollection ListDirectory( string path, SearchCondition condition );

      /// <summary> Gets a collection of name(s) in the specific directory, including only the file name(s) that match the specified conditions. </summary>
      /// <param name="searchCondition">Search condition</param>
      /// <param name="alwaysIncludeDirectories">Specfies whether to always include directories in the results or not.</param>
      /// <returns>A FileInfoCollection object containing all files and directories in the current directory and matches the search condition.</returns>
      IFileInfoCollection ListDirectory( string path, SearchCondition searchCondition, bool alwaysIncludeDirectories );

      /// <summary> Gets a collection of name(s) in the current directory. </summary>
      /// <returns>A string array containing name(s) of subdirectories and files in the current directory.</returns>
      string[] ListName();

      /// <summary> Gets a collection of name(s) at the specified path. </summary>
      /// <param name="path">The path of the directory to list name(s) of subdirectories and files.</param>
      /// <returns> A string array containing name(s) of subdirectories and files in the specified path. </returns>
      /// <exception cref="FileOperationException">
      /// Indicates that path is null.
      /// </exception>
      string[] ListName( string path );

      /// <summary> Gets a collection of file system raw name(s) in the current directory. The raw name means the name which is returned by the remote file system without any interpretation. For example, file name(s) returned by FTP server are based on file system encoding. </summary>
      /// <returns>A string array containing raw name(s) of subdirectories and files in the current directory.</returns>
      string[] ListRawName();

      /// <summary> Gets a collection of file system raw name(s) at the specified path. The raw name means the name which is returned by the remote file system without any interpretation. For example, file name(s) returned by FTP server are based on file system encoding. </summary>
      /// <param name="path">The path of the directory to list raw name(s) of subdirectories and files.</param>
      /// <returns>A string array containing raw name(s) of subdirectories and files in the current directory.</returns>
      string[] ListRawName( string path );

      /// <summary>
      /// Checks whether the specified directory exists.
      /// </summary>
      /// <param name="directoryPath">The path of the directory to check.</param>
      /// <returns>true if the specified directory exists; otherwise false.</returns>
      bool DirectoryExists( string directoryPath );

      /// <summary> Returns the size of the specified directory in bytes.</summary>
      /// <param name="directoryPath">The path of the directory.</param>
      /// <returns>The length of the specified directory in bytes.</returns>
      /// <exception cref="FileOperationException">
      /// Indicates that the specified sub directory cannot be found.
      /// </exception>
      long GetDirectorySize( string directoryPath );

      /// <summary>Returns the size of the specified directory in bytes.</summary>
      /// <param name="directoryPath">The path of the directory.</param>
      /// <param name="recursive">Also get total size of its subdirectories, or not.</param>
      /// <param name="searchConditions">Search condition</param>
      /// <returns>The length of the specified directory and all subdirectories (only if recursive param is true) in bytes.</returns>
      /// <exception cref="FileOperationException">
      /// Indicates that the specified sub directory cannot be found.
      /// </exception>
      long GetDirectorySize( string directoryPath, bool recursive, SearchCondition searchConditions );

      /// <summary> Gets the current working directory in the file system. </summary>
      /// <returns>The path of the current working directory is returned.</returns>
      string GetCurrentDirectory();

      /// <summary> Sets the current working directory to the specified path. </summary>
      /// <param name="path">The path to change directory.</param>
      void SetCurrentDirectory( string path );
      #endregion Directory

      #region Path

      /// <summary>
      /// Same signature as FileSystemPath.ValidateLocalPath and ValidateRemotePath. Those throw
      /// ArgumentNullException on null, and ArgumentException on illegal characters or a blank
      /// path.
      /// </summary>
      void ValidatePath( string path, string paramName );

      /// <summary>
      /// Same signature as FileSystemPath.ValidateLocalPathCanBeEmpty and
      /// ValidateRemotePathCanBeEmpty, which accept an empty path.
      /// </summary>
      void ValidatePathCanBeEmpty( string path, string paramName );

      /// <summary>
      /// FileSystemPath.IsPathRooted treats only a leading '/' or '\' as rooted, and treats null or
      /// empty as relative.
      /// </summary>
      bool IsPathRooted( string path );

      /// <summary>
      /// FileSystemPath.Combine gives a second path that starts with a separator precedence over
      /// the first, and skips empty sides.
      /// </summary>
      string CombinePath( string path1, string path2 );

      /// <summary> Replace specified character(s) to file system directory separator(s). </summary>
      /// <remarks> This method does not check whether the specified path is valid or not. </remarks>
      string NormalizePath( string path );

      /// <summary>
      /// Get a char array of directory separators. (/ or \) 
      /// </summary>
      char[] DirectorySeparators { get; }

      /// <summary>
      /// Get a char array of invalid filename chars.
      /// </summary>
      char[] InvalidPathChars { get; }

      /// <summary>
      /// FileSystemPath.GetRemoteDirectoryName returns "/" for a top-level item and "" when there
      /// is no separator.
      /// </summary>
      string GetDirectoryName( string path );

      /// <summary>
      /// FileSystemPath.GetRemoteFileName returns "" for a path that ends with a separator.
      /// </summary>
      string GetFileName( string path );
      #endregion Path

      #region Cancellation

      /// <summary> Checks whether the file system is currently cancelling. Upon calling Cancel(), this method returns true. It may a short time to complete all the jobs in background. This method returns false after everything is completed. </summary>
      /// <returns>true if the threads are currently cancelling.</returns>
      bool IsCancelling();

      /// <summary> Call this method to cancel all file system operations in a fair manner. Calling this method will immediately set this object to cancellation mode. All the file system operations invoked after cancellation are terminated immediately until all pending tasks are handled. This method returns immediately but it may take sometime to complete the jobs in background - all the thread(s) will be stopped gracefully as quickly as possible. </summary>
      void Cancel();

      IFileSystem Clone();

      /// <summary>
      /// Yes is the zero value of CanGetStreamResult, so an unset result reads as Yes.
      /// </summary>
      CanGetStreamResult CanGetStreamForWriting { get; }

      /// <summary>
      /// Reports whether GetStreamForReading is available, using the same CanGetStreamResult
      /// values.
      /// </summary>
      CanGetStreamResult CanGetStreamForReading { get; }

      #endregion Cancellation

      #region Enumerators

      /// <summary> Indicates that whether current() directory path should be changed before listing a directory. </summary>
      bool ChangeDirectoryBeforeListing { get; }

      /// <summary> Indicates that whether current() directory path should be changed before any file operation (copy/move/delete). </summary>
      bool ChangeDirectoryBeforeFileOperation { get; }

      /// <summary>
      /// Get the unique ID of this FileSystem object instance.
      /// </summary>
      /// <remarks>
      /// Each of the threads in the same file system will have the same UniqueId as the owner object FileSystem.
      /// </remarks>
      int UniqueId { get; }

      /// <summary>
      /// Get the ID of the thread.
      /// </summary>
      int ThreadId { get; }

      /// <summary>
      /// Stop the thread.
      /// </summary>
      void StopThread();

      /// <summary>
      /// Pause the thread.
      /// </summary>
      void PauseThread();

      /// <summary>
      /// Unpause the thread.
      /// </summary>
      void UnpauseThread();

      /// <summary>
      /// Get the paused state of the thread.
      /// </summary>
      /// <returns>true if the thread is paused, false otherwise.</returns>
      bool IsThreadPaused();

      #endregion        

      #region Events

      /// <summary>
      /// Raises when an exception or asking confirmation is needed during file operations.
      /// </summary>
      /// <remarks>
      /// You should handle this event and ask for user's confirmation about what action to take.
      /// </remarks>
      event TransferConfirmEventHandler TransferConfirm;

      /// <summary>
      /// Raises to report the progress of file operations.
      /// </summary>
      event FileSystemProgressEventHandler Progress;

      /// <summary>
      /// FileSystemFeatures is a [Flags] enum, so test it with a bitwise AND. All is 0xFFFF, which
      /// also sets bits with no named member, such as 0x1 and 0x2.
      /// </summary>
      FileSystemFeatures FileSystemFeatures { get; }

      #endregion
   }

   /// <summary>
   /// Not derived from IFileSystem. Code that needs both must check for each interface separately.
   /// </summary>
   public interface IRemoteFileSystem : IDisposable
   {
      bool IsConnected { get; }

      bool IsBusy { get; }

      void Connect( string server, int port );

      /// <summary>
      /// The object[] forms of Connect and Authenticate sit beside GetConnectionParameters and
      /// GetAuthenticationParameters, which also return object[]. The element layout is not fixed
      /// by this interface.
      /// </summary>
      void Connect( object[] parameters );

      void Disconnect();

      void Authenticate( string userName, string password );

      void Authenticate( object[] parameters );

      object[] GetConnectionParameters();

      object[] GetAuthenticationParameters();

      string Server { get; }

      int Port { get; }

      string UserName { get; }

      /// <summary>
      /// Takes RemoteFileSystemState values, from Disconnected through Disposed. Changes are
      /// published through StateChanged.
      /// </summary>
      RemoteFileSystemState State { get; }

      /// <summary>
      /// The only settable member here. Values are Unknown, Windows and Unix.
      /// </summary>
      RemoteServerOs ServerOs { get; set; }

      event RemoteFileSystemStateChangedEventHandler StateChanged;
   }
}
