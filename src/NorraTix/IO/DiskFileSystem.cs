using System;
using System.IO;

namespace NorraTix.IO
{
    /// <summary>
    /// The local disk as a FileSystem. Relative paths resolve against the instance's own current
    /// directory, which starts as the process's working directory and is changed apart from it.
    /// </summary>
    public class DiskFileSystem : FileSystem, IDiskCompatibleFileSystem
    {
        /// <summary>
        /// The local disk that Synchronize and BeginSynchronize use when no other file system is given.
        /// </summary>
        public static readonly DiskFileSystem Default = new DiskFileSystem();

        const int BufferSize = 64 * 1024;
        static readonly char[] directorySeparators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

        string currentDirectory = Directory.GetCurrentDirectory();
        bool changeDirectoryBeforeListing;
        bool changeDirectoryBeforeFileOperation;

        /// <summary>
        /// Resolves a path against the current directory. Where canBeEmpty is set, a null or empty
        /// path is the current directory itself; otherwise the path is validated.
        /// </summary>
        string GetFullPath(string path, bool canBeEmpty)
        {
            if (canBeEmpty && string.IsNullOrEmpty(path))
                return currentDirectory;
            ValidatePath(path, "path");
            return Path.GetFullPath(path, currentDirectory);
        }

        /// <summary>
        /// Makes an IFileInfo that holds the values of info under fullName.
        /// </summary>
        IFileInfo CreateFileInfo(string fullName, FileSystemInfo info)
        {
            long length = info is FileInfo ? ((FileInfo)info).Length : 0;
            return new DiskFileInfo(this, fullName, info.Attributes, length, info.CreationTime, info.LastAccessTime, info.LastWriteTime);
        }

        /// <summary>
        /// Turns a failure of the disk into a FileOperationException; a missing file or directory
        /// gets the FileOrDirectoryNotFound status.
        /// </summary>
        protected override Exception ProcessException(Exception x)
        {
            if (x is FileOperationException)
                return x;
            if (x is FileNotFoundException || x is DirectoryNotFoundException)
                return new FileOperationException(x.Message, x, FileOperationExceptionStatus.FileOrDirectoryNotFound);
            return new FileOperationException(x.Message, x, FileOperationExceptionStatus.OperationFailed);
        }

        #region Path

        /// <summary>
        /// Whether to change directory before listing directory. false by default.
        /// </summary>
        public override bool ChangeDirectoryBeforeListing
        {
            get { return changeDirectoryBeforeListing; }
            set { changeDirectoryBeforeListing = value; }
        }

        /// <summary>
        /// Whether to change directory before performing file operations. false by default.
        /// </summary>
        public override bool ChangeDirectoryBeforeFileOperation
        {
            get { return changeDirectoryBeforeFileOperation; }
            set { changeDirectoryBeforeFileOperation = value; }
        }

        public override char[] DirectorySeparators
        {
            get { return directorySeparators; }
        }

        public override char[] InvalidPathChars
        {
            get { return FileSystemPath.InvalidLocalPathChars; }
        }

        public override void ValidatePath(string path, string paramName)
        {
            FileSystemPath.ValidateLocalPath(path, paramName);
        }

        public override void ValidatePathCanBeEmpty(string path, string paramName)
        {
            FileSystemPath.ValidateLocalPathCanBeEmpty(path, paramName);
        }

        public override string NormalizePath(string path)
        {
            return FileSystemPath.NormalizePath(path, Path.DirectorySeparatorChar);
        }

        public override string CombinePath(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        public override string GetDirectoryName(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public override string GetFileName(string path)
        {
            return Path.GetFileName(path);
        }

        public override bool IsPathRooted(string path)
        {
            return Path.IsPathRooted(path);
        }

        public override string GetCurrentDirectory()
        {
            return currentDirectory;
        }

        /// <summary>
        /// Sets the current directory; an empty path keeps it. A missing directory fails.
        /// </summary>
        public override void SetCurrentDirectory(string path)
        {
            string fullPath = GetFullPath(path, true);
            if (!Directory.Exists(fullPath))
                throw new FileOperationException(string.Format(ErrorMessages.FileOrDirectoryNotFoundMessage, path), FileOperationExceptionStatus.FileOrDirectoryNotFound);
            currentDirectory = Path.TrimEndingDirectorySeparator(fullPath);
        }

        #endregion

        #region Query and change

        public override bool FileExists(string filePath)
        {
            return File.Exists(GetFullPath(filePath, false));
        }

        public override bool DirectoryExists(string directoryPath)
        {
            return Directory.Exists(GetFullPath(directoryPath, false));
        }

        /// <summary>
        /// Gets the file or directory at the path, or null when there is none. A symbolic link is
        /// followed: the info holds its target's values under the link's path.
        /// </summary>
        public override IFileInfo GetFileInfo(string path)
        {
            string fullPath = Path.TrimEndingDirectorySeparator(GetFullPath(path, false));
            try
            {
                FileSystemInfo info = Directory.Exists(fullPath) ? (FileSystemInfo)new DirectoryInfo(fullPath) : new FileInfo(fullPath);
                if (!info.Exists)
                    return null;
                if (info.LinkTarget != null)
                {
                    info = info.ResolveLinkTarget(true);
                    if (!info.Exists)
                        throw new FileOperationException(string.Format(ErrorMessages.LinkNotFoundMessage, fullPath), FileOperationExceptionStatus.LinkNotFound);
                }
                return CreateFileInfo(fullPath, info);
            }
            catch (Exception x) { throw ProcessException(x); }
        }

        public override IFileInfo CreateFileInfo(string path, FileAttributes attrs, long size, DateTime lastWriteTime)
        {
            return new DiskFileInfo(this, path, attrs, size, lastWriteTime, lastWriteTime, lastWriteTime);
        }

        public override long GetFileLength(string filePath)
        {
            IFileInfo info = GetFileInfo(filePath);
            if (info == null)
                throw new FileOperationException(string.Format(ErrorMessages.FileOrDirectoryNotFoundMessage, filePath), FileOperationExceptionStatus.FileOrDirectoryNotFound);
            return info.Length;
        }

        public override DateTime GetLastWriteTime(string path)
        {
            IFileInfo info = GetFileInfo(path);
            if (info == null)
                throw new FileOperationException(string.Format(ErrorMessages.FileOrDirectoryNotFoundMessage, path), FileOperationExceptionStatus.FileOrDirectoryNotFound);
            return info.LastWriteTime;
        }

        public override void SetLastWriteTime(string path, DateTime lastWriteTime)
        {
            string fullPath = GetFullPath(path, false);
            try { File.SetLastWriteTime(fullPath, lastWriteTime); }
            catch (Exception x) { throw ProcessException(x); }
        }

        public override void Rename(string path, string newPath)
        {
            string fullPath = GetFullPath(path, false);
            string newFullPath = GetFullPath(newPath, false);
            try
            {
                if (Directory.Exists(fullPath))
                    Directory.Move(fullPath, newFullPath);
                else
                    File.Move(fullPath, newFullPath);
            }
            catch (Exception x) { throw ProcessException(x); }
        }

        public override void CreateDirectory(string path)
        {
            string fullPath = GetFullPath(path, false);
            try { Directory.CreateDirectory(fullPath); }
            catch (Exception x) { throw ProcessException(x); }
        }

        /// <summary>
        /// Deletes an empty directory.
        /// </summary>
        public override void DeleteDirectory(string path)
        {
            string fullPath = GetFullPath(path, false);
            try { Directory.Delete(fullPath, false); }
            catch (Exception x) { throw ProcessException(x); }
        }

        public override void DeleteFile(string path)
        {
            string fullPath = GetFullPath(path, false);
            try { File.Delete(fullPath); }
            catch (Exception x) { throw ProcessException(x); }
        }

        public void SetFileAttributes(IFileInfo info, FileAttributes attributes)
        {
            SetFileAttributes(info.FullName, attributes);
        }

        public void SetFileAttributes(string file, FileAttributes attributes)
        {
            string fullPath = GetFullPath(file, false);
            try { File.SetAttributes(fullPath, attributes); }
            catch (Exception x) { throw ProcessException(x); }
        }

        #endregion

        #region Listing

        public override IFileInfoCollection ListDirectory()
        {
            return ListDirectory(null, null, false);
        }

        public override IFileInfoCollection ListDirectory(SearchCondition searchCondition)
        {
            return ListDirectory(null, searchCondition, false);
        }

        public override IFileInfoCollection ListDirectory(SearchCondition searchCondition, bool alwaysIncludeDirectories)
        {
            return ListDirectory(null, searchCondition, alwaysIncludeDirectories);
        }

        public override IFileInfoCollection ListDirectory(string path)
        {
            return ListDirectory(path, null, false);
        }

        public override IFileInfoCollection ListDirectory(string path, SearchCondition searchCondition)
        {
            return ListDirectory(path, searchCondition, false);
        }

        /// <summary>
        /// Lists the directory at the path; a null or empty path lists the current directory.
        /// </summary>
        public override IFileInfoCollection ListDirectory(string path, SearchCondition searchCondition, bool alwaysIncludeDirectories)
        {
            string fullPath = GetFullPath(path, true);
            FileInfoCollection list = new FileInfoCollection();
            try
            {
                foreach (FileSystemInfo info in new DirectoryInfo(fullPath).EnumerateFileSystemInfos())
                {
                    IFileInfo item = CreateFileInfo(info.FullName, info);
                    list.unfilteredCount++;
                    if (item.Matches(searchCondition) || alwaysIncludeDirectories && item.IsDirectory)
                        list.Add(item);
                }
            }
            catch (Exception x) { throw ProcessException(x); }
            return list;
        }

        public override string[] ListName()
        {
            return ListName(string.Empty);
        }

        /// <summary>
        /// Lists the names in the directory at the path; an empty path lists the current directory.
        /// </summary>
        public override string[] ListName(string path)
        {
            if (path == null)
                throw new FileOperationException(ErrorMessages.PathNullMessage, FileOperationExceptionStatus.InvalidOperation);

            IFileInfoCollection list = ListDirectory(path);
            string[] names = new string[list.Count];
            int i = 0;
            foreach (IFileInfo info in list)
                names[i++] = info.Name;
            return names;
        }

        /// <summary>
        /// The disk reports names as they are, so raw names are the names.
        /// </summary>
        public override string[] ListRawName()
        {
            return ListName();
        }

        public override string[] ListRawName(string path)
        {
            return ListName(path);
        }

        #endregion

        #region Data

        public override CanGetStreamResult CanGetStreamForWriting
        {
            get { return CanGetStreamResult.Yes; }
        }

        public override CanGetStreamResult CanGetStreamForReading
        {
            get { return CanGetStreamResult.Yes; }
        }

        public override Stream GetStreamForReading(string filePath)
        {
            return File.OpenRead(GetFullPath(filePath, false));
        }

        public override Stream GetStreamForWriting(string filePath)
        {
            return File.Create(GetFullPath(filePath, false));
        }

        public override long TransferDataFromStreamToFile(IFileSystem sourceFileSystem, IFileInfo sourceFile, Stream source, IFileInfo destinationFile)
        {
            return TransferDataFromStreamToFile(sourceFileSystem, sourceFile, source, 0, destinationFile, 0, long.MaxValue);
        }

        /// <summary>
        /// Writes from the source stream into the file; a destination offset of 0 replaces the
        /// file, a larger one writes into it from there.
        /// </summary>
        public override long TransferDataFromStreamToFile(IFileSystem sourceFileSystem, IFileInfo sourceFile, Stream source, long sourceOffset, IFileInfo destinationFile, long destinationOffset, long length)
        {
            if (sourceOffset > 0)
                source.Seek(sourceOffset, SeekOrigin.Begin);
            using (FileStream destination = new FileStream(GetFullPath(destinationFile.FullName, false), destinationOffset > 0 ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write))
            {
                destination.Seek(destinationOffset, SeekOrigin.Begin);
                return TransferData(source, destination, length, TransferState.Uploading, sourceFileSystem, sourceFile, this, destinationFile);
            }
        }

        public override long TransferDataFromFileToStream(IFileInfo sourceFile, IFileSystem destinationFileSystem, IFileInfo destFile, Stream destinationStream, bool forComparison)
        {
            return TransferDataFromFileToStream(sourceFile, 0, destinationFileSystem, destFile, destinationStream, long.MaxValue, forComparison ? TransferState.Comparing : TransferState.Downloading);
        }

        public override long TransferDataFromFileToStream(IFileInfo sourceFile, long sourceOffset, IFileSystem destinationFileSystem, IFileInfo destinationFile, Stream destinationStream, long length)
        {
            return TransferDataFromFileToStream(sourceFile, sourceOffset, destinationFileSystem, destinationFile, destinationStream, length, TransferState.Downloading);
        }

        long TransferDataFromFileToStream(IFileInfo sourceFile, long sourceOffset, IFileSystem destinationFileSystem, IFileInfo destinationFile, Stream destinationStream, long length, TransferState state)
        {
            using (FileStream source = File.OpenRead(GetFullPath(sourceFile.FullName, false)))
            {
                source.Seek(sourceOffset, SeekOrigin.Begin);
                return TransferData(source, destinationStream, length, state, this, sourceFile, destinationFileSystem, destinationFile);
            }
        }

        /// <summary>
        /// Copies up to length bytes. Between blocks it stops on Cancel, raises Progress with the
        /// bytes so far and the average speed since the file started, refreshed every
        /// BytesPerSecondUpdateInterval, and stops when a handler sets Skip.
        /// </summary>
        long TransferData(Stream source, Stream destination, long length, TransferState state, IFileSystem sourceFileSystem, IFileInfo sourceFile, IFileSystem destinationFileSystem, IFileInfo destinationFile)
        {
            byte[] buffer = new byte[BufferSize];
            long transferred = 0;
            long bytesPerSecond = 0;
            int startTicks;
            long lastTicks;
            long lastLength;
            GetProgressState(null, out startTicks, out lastTicks, out lastLength);
            while (transferred < length)
            {
                CheckForCancelation();
                int read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, length - transferred));
                if (read <= 0)
                    break;
                destination.Write(buffer, 0, read);
                transferred += read;

                if (NeedProgression)
                {
                    int ticks = Environment.TickCount;
                    if (ticks - lastTicks >= BytesPerSecondUpdateInterval && ticks - startTicks > 0)
                    {
                        bytesPerSecond = transferred * 1000L / (ticks - startTicks);
                        lastTicks = ticks;
                        SetProgressState(null, startTicks, lastTicks, transferred);
                    }
                    FileSystemProgressEventArgs e = new FileSystemProgressEventArgs(null, state, transferred, bytesPerSecond, sourceFileSystem as FileSystem, sourceFile != null ? sourceFile.FullName : null, sourceFile, destinationFileSystem as FileSystem, destinationFile != null ? destinationFile.FullName : null, destinationFile, null, LastTransferStatistics.bytesTransferred + transferred, LastTransferStatistics.totalSize, sourceFile != null ? sourceFile.Length : 0, null);
                    OnProgress(e);
                    if (e.Skip)
                        break;
                }
            }
            return transferred;
        }

        /// <summary>
        /// Copies through the base class, then gives a disk-compatible destination the source
        /// file's last write time: TransferFiles leaves file times to disk-to-disk copies.
        /// </summary>
        public override long CopyTo(IFileInfo sourceFile, FileSystem destinationFileSystem, IFileInfo destinationFile)
        {
            long length = base.CopyTo(sourceFile, destinationFileSystem, destinationFile);
            if (length != -1 && destinationFileSystem is IDiskCompatibleFileSystem)
                destinationFileSystem.SetLastWriteTime(destinationFile.FullName, GetLastWriteTime(sourceFile.FullName));
            return length;
        }

        #endregion

        /// <summary>
        /// A local disk lists directories, resumes at an offset, stores attributes and resolves
        /// symbolic links.
        /// </summary>
        public override FileSystemFeatures FileSystemFeatures
        {
            get { return FileSystemFeatures.ListDirectory | FileSystemFeatures.ResolveSymlink | FileSystemFeatures.ResumeCopyFrom | FileSystemFeatures.ResumeCopyTo | FileSystemFeatures.StoreFileAttributes; }
        }

        /// <summary>
        /// Makes a DiskFileSystem with the same current directory, settings and event handlers;
        /// each then changes its current directory on its own.
        /// </summary>
        public override IFileSystem Clone()
        {
            DiskFileSystem clone = new DiskFileSystem();
            clone.currentDirectory = currentDirectory;
            clone.changeDirectoryBeforeListing = changeDirectoryBeforeListing;
            clone.changeDirectoryBeforeFileOperation = changeDirectoryBeforeFileOperation;
            CopyMembersToOtherSystem(clone);
            return clone;
        }
    }

    /// <summary>
    /// A file or directory of the local disk, as listed or as made by CreateFileInfo. Its values
    /// are read once, when it is made. A symbolic link is neither a file nor a directory.
    /// </summary>
    internal sealed class DiskFileInfo : IFileInfo
    {
        readonly DiskFileSystem fileSystem;
        readonly string name;
        string fullName;
        readonly FileAttributes attributes;
        readonly long length;
        readonly DateTime creationTime;
        readonly DateTime lastAccessTime;
        readonly DateTime lastWriteTime;

        internal DiskFileInfo(DiskFileSystem fileSystem, string fullName, FileAttributes attributes, long length, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime)
        {
            this.fileSystem = fileSystem;
            this.fullName = fullName;
            this.name = Path.GetFileName(fullName);
            this.attributes = attributes;
            this.length = length;
            this.creationTime = creationTime;
            this.lastAccessTime = lastAccessTime;
            this.lastWriteTime = lastWriteTime;
        }

        public string Name { get { return name; } }

        public string LongName { get { return name; } }

        public string FullName { get { return fullName; } }

        public void UpdateFullName(string newFullName)
        {
            fullName = newFullName;
        }

        public DateTime CreationTime { get { return creationTime; } }

        public DateTime LastAccessTime { get { return lastAccessTime; } }

        public DateTime LastWriteTime { get { return lastWriteTime; } }

        public FileAttributes Attributes { get { return attributes; } }

        public long Length { get { return length; } }

        public bool IsFile
        {
            get { return (attributes & (FileAttributes.Directory | FileAttributes.ReparsePoint)) == 0; }
        }

        public bool IsDirectory
        {
            get { return (attributes & FileAttributes.Directory) != 0 && !IsSymlink; }
        }

        public bool IsSymlink
        {
            get { return (attributes & FileAttributes.ReparsePoint) != 0; }
        }

        public bool IsArchiveItem { get { return false; } }

        public IFileSystem FileSystem { get { return fileSystem; } }

        /// <summary>
        /// A null condition matches every item; an item outside the condition's file types does not match.
        /// </summary>
        public bool Matches(SearchCondition conditions)
        {
            return conditions == null || conditions.Evaluate(this) == SearchConditionResult.Yes;
        }
    }
}
