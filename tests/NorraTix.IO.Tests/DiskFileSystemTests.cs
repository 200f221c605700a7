/*
 * Checks the synchronous DiskFileSystem operations against the real disk: existence and info
 * queries, write times, create, rename and delete, listing, and the errors these raise. Relative
 * paths resolve against a current directory each instance keeps for itself, apart from the
 * process's, and Clone copies it along with the settings. Missing paths and disk failures turn
 * into FileOperationException with a status, while bad arguments raise the usual argument
 * exceptions. Symbolic links are followed by GetFileInfo but listed as links.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace NorraTix.IO.Tests
{
    /// <summary>Disk queries and changes, and listing.</summary>
    public class DiskFileSystemTests
    {
        [Fact]
        public void QueriesAndChangesActOnTheDisk()
        {
            using TempTree tree = new TempTree("a.txt");
            DiskFileSystem fs = new DiskFileSystem();

            // A path counts as existing only for its own kind, file or directory.
            Assert.True(fs.FileExists(tree["a.txt"]));
            Assert.False(fs.DirectoryExists(tree["a.txt"]));
            IFileInfo info = fs.GetFileInfo(tree["a.txt"]);
            Assert.True(info.IsFile);
            Assert.Equal("a.txt", info.Name);
            // The file holds its own name, "a.txt", so it is five bytes long.
            Assert.Equal(5, info.Length);
            // A missing path gives null here, whereas GetFileLength throws for it.
            Assert.Null(fs.GetFileInfo(tree["missing"]));
            Assert.Equal(5, fs.GetFileLength(tree["a.txt"]));

            DateTime time = new DateTime(2001, 2, 3, 4, 5, 6);
            fs.SetLastWriteTime(tree["a.txt"], time);
            Assert.Equal(time, File.GetLastWriteTime(tree["a.txt"]));
            Assert.Equal(time, fs.GetLastWriteTime(tree["a.txt"]));

            // The missing parent d is created along with e.
            fs.CreateDirectory(tree["d/e"]);
            Assert.True(Directory.Exists(tree["d/e"]));
            Assert.True(fs.GetFileInfo(tree["d"]).IsDirectory);

            // Relative paths resolve against the file system's own current directory.
            fs.SetCurrentDirectory(tree["d"]);
            Assert.Equal(tree["d"], fs.GetCurrentDirectory());
            Assert.NotEqual(tree["d"], Directory.GetCurrentDirectory());
            // The relative new name resolves against the current directory d, so the rename also
            // moves the file there.
            fs.Rename(tree["a.txt"], "b.txt");
            Assert.Equal("a.txt", File.ReadAllText(tree["d/b.txt"]));
            fs.Rename("e", "f");
            Assert.True(Directory.Exists(tree["d/f"]));

            fs.DeleteFile("b.txt");
            Assert.False(File.Exists(tree["d/b.txt"]));
            fs.DeleteDirectory(tree["d/f"]);
            Assert.False(Directory.Exists(tree["d/f"]));
        }

        [Fact]
        public void FailuresAndArgumentErrors()
        {
            using TempTree tree = new TempTree();
            DiskFileSystem fs = new DiskFileSystem();

            // Missing paths map to FileOrDirectoryNotFound; deleting the non-empty d without
            // recursion gives OperationFailed.
            Assert.Equal(FileOperationExceptionStatus.FileOrDirectoryNotFound, Assert.Throws<FileOperationException>(() => fs.SetCurrentDirectory(tree["missing"])).Status);
            Assert.Equal(FileOperationExceptionStatus.FileOrDirectoryNotFound, Assert.Throws<FileOperationException>(() => fs.GetFileLength(tree["missing"])).Status);
            Assert.Equal(FileOperationExceptionStatus.FileOrDirectoryNotFound, Assert.Throws<FileOperationException>(() => fs.Rename(tree["missing"], tree["other"])).Status);
            tree.Write("d/x", "x");
            Assert.Equal(FileOperationExceptionStatus.OperationFailed, Assert.Throws<FileOperationException>(() => fs.DeleteDirectory(tree["d"])).Status);

            // A null path gives ArgumentNullException, while a blank path or one holding a NUL
            // gives ArgumentException.
            Assert.Throws<ArgumentNullException>(() => fs.FileExists(null));
            Assert.Throws<ArgumentException>(() => fs.DeleteFile(" "));
            Assert.Throws<ArgumentException>(() => fs.CreateDirectory(tree["a\0b"]));
        }

        [Fact]
        public void SymbolicLinksAreFollowedByGetFileInfoAndListedAsLinks()
        {
            using TempTree tree = new TempTree("target.txt");
            File.CreateSymbolicLink(tree["link"], tree["target.txt"]);
            File.CreateSymbolicLink(tree["broken"], tree["missing"]);
            DiskFileSystem fs = new DiskFileSystem();

            // The link is followed for kind and length, 10 bytes of "target.txt", but FullName
            // keeps the link's own path.
            IFileInfo followed = fs.GetFileInfo(tree["link"]);
            Assert.True(followed.IsFile);
            Assert.Equal(tree["link"], followed.FullName);
            Assert.Equal(10, followed.Length);
            // A broken link throws with LinkNotFound, unlike a missing path, which gives null.
            Assert.Equal(FileOperationExceptionStatus.LinkNotFound, Assert.Throws<FileOperationException>(() => fs.GetFileInfo(tree["broken"])).Status);

            // Listing does not follow links: the link comes back as a symlink that is neither file
            // nor directory.
            IFileInfo listed = fs.ListDirectory(tree.Root).Cast<IFileInfo>().Single(i => i.Name == "link");
            Assert.True(listed.IsSymlink);
            Assert.False(listed.IsFile || listed.IsDirectory);
        }

        [Fact]
        public void CloneKeepsItsOwnCurrentDirectory()
        {
            using TempTree tree = new TempTree();
            DiskFileSystem fs = new DiskFileSystem { ChangeDirectoryBeforeListing = true };
            fs.SetCurrentDirectory(tree.Dir("a"));
            // The clone starts with the same settings and current directory, then changes its
            // directory without affecting the original.
            DiskFileSystem clone = (DiskFileSystem)fs.Clone();

            clone.SetCurrentDirectory(tree.Dir("b"));
            Assert.Equal(tree["a"], fs.GetCurrentDirectory());
            Assert.Equal(tree["b"], clone.GetCurrentDirectory());
            Assert.True(clone.ChangeDirectoryBeforeListing);
        }

        [Fact]
        public void ListingOverloadsReturnTheDirectoryEntries()
        {
            using TempTree tree = new TempTree("a.txt", "b.log", "sub/c.txt");
            DiskFileSystem fs = new DiskFileSystem();
            NameSearchCondition txt = new NameSearchCondition("*.txt");
            // Sorting the names makes the comparisons independent of listing order.
            string[] Names(IFileInfoCollection list) => list.Cast<IFileInfo>().Select(i => i.Name).OrderBy(n => n).ToArray();

            Assert.Equal(new[] { "a.txt", "b.log", "sub" }, Names(fs.ListDirectory(tree.Root)));
            Assert.Equal(new[] { "a.txt" }, Names(fs.ListDirectory(tree.Root, txt)));
            // Passing true keeps directories whatever the mask; UnfilteredCount counts all three
            // entries, Count the two kept.
            IFileInfoCollection withDirectories = fs.ListDirectory(tree.Root, txt, true);
            Assert.Equal(new[] { "a.txt", "sub" }, Names(withDirectories));
            Assert.Equal(3, withDirectories.UnfilteredCount);
            Assert.Equal(2, withDirectories.Count);

            fs.SetCurrentDirectory(tree.Root);
            Assert.Equal(new[] { "a.txt", "b.log", "sub" }, Names(fs.ListDirectory()));
            Assert.Equal(new[] { "a.txt" }, Names(fs.ListDirectory(txt)));
            Assert.Equal(new[] { "a.txt", "sub" }, Names(fs.ListDirectory(txt, true)));
            // The relative path "sub" resolves against the current directory, now the root.
            Assert.Equal(new[] { "c.txt" }, Names(fs.ListDirectory("sub")));
            Assert.Equal(new[] { "a.txt", "b.log", "sub" }, fs.ListName().OrderBy(n => n));
            Assert.Equal(new[] { "c.txt" }, fs.ListName("sub"));
            Assert.Equal(new[] { "a.txt", "b.log", "sub" }, fs.ListRawName().OrderBy(n => n));
            Assert.Equal(new[] { "c.txt" }, fs.ListRawName(tree["sub"]));
        }

        [Fact]
        public void ListingErrors()
        {
            using TempTree tree = new TempTree();
            DiskFileSystem fs = new DiskFileSystem();

            Assert.Equal(FileOperationExceptionStatus.FileOrDirectoryNotFound, Assert.Throws<FileOperationException>(() => fs.ListDirectory(tree["missing"])).Status);
            // A null path here gives FileOperationException, not the ArgumentNullException that
            // FileExists raises.
            Assert.Throws<FileOperationException>(() => fs.ListName(null));
        }
    }
}
