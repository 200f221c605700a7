/*
 * Checks recursive and non-recursive directory deletion and directory sizing, each with and
 * without changing directory before the operation. Files hold their own relative paths, so their
 * lengths are known: a.txt and b.tmp 5, sub/c.tmp 9 and sub/deeper/d.txt 16 bytes. Masks, size
 * conditions and Skip from a Progress handler decide which entries go, and a directory that still
 * holds a kept entry stays. The sizing test starts in sub so relative paths and the unchanged
 * current directory can both be checked.
 */
using System;
using System.IO;
using Xunit;

namespace NorraTix.IO.Tests
{
    /// <summary>Deleting a directory and sizing it, also in change-directory mode.</summary>
    public class DeleteAndSizeTests
    {
        static readonly string[] Files = { "a.txt", "b.tmp", "sub/c.tmp", "sub/deeper/d.txt" };

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DeleteDirectoryRemovesTheTree(bool changeDirectory)
        {
            using TempTree tree = new TempTree(Files);
            DiskFileSystem fs = new DiskFileSystem { ChangeDirectoryBeforeFileOperation = changeDirectory };

            // Without recursion only the files directly in sub go; sub/deeper and its file stay.
            fs.DeleteDirectory(tree["sub"], false);
            Assert.False(tree.Exists("sub/c.tmp"));
            Assert.True(tree.Exists("sub/deeper/d.txt"));

            // A recursive delete with a mask removes only the matching files in the whole tree;
            // directories that still hold files remain.
            fs.DeleteDirectory(tree.Root, true, "*.tmp");
            Assert.False(tree.Exists("b.tmp"));
            Assert.True(tree.Exists("a.txt"));
            Assert.True(tree.Exists("sub/deeper/d.txt"));

            fs.DeleteDirectory(tree.Root, true);
            Assert.False(Directory.Exists(tree.Root));
        }

        [Fact]
        public void FilteredOrSkippedEntriesKeepTheirDirectory()
        {
            using TempTree tree = new TempTree(Files);
            DiskFileSystem fs = new DiskFileSystem();

            // The 0 to 10 byte range takes c.tmp at 9 bytes and spares d.txt at 16, so deeper and
            // sub stay.
            fs.DeleteDirectory(tree["sub"], true, new SizeSearchCondition(0, 10));
            Assert.True(tree.Exists("sub/deeper/d.txt"));
            Assert.False(tree.Exists("sub/c.tmp"));

            // With the third argument false the directory itself is kept while its file is
            // removed.
            fs.DeleteDirectory(tree["sub/deeper"], true, false, null);
            Assert.True(Directory.Exists(tree["sub/deeper"]));
            Assert.False(tree.Exists("sub/deeper/d.txt"));

            // Skipping a.txt keeps it, so the root survives while sub is removed completely.
            fs.Progress += (s, e) => e.Skip = e.SourcePath == tree["a.txt"];
            fs.DeleteDirectory(tree.Root, true);
            Assert.True(tree.Exists("a.txt"));
            Assert.False(tree.Exists("sub"));
        }

        [Fact]
        public void DeletingTheCurrentDirectoryInChangeDirectoryMode()
        {
            using TempTree tree = new TempTree("x/a.txt");
            DiskFileSystem fs = new DiskFileSystem { ChangeDirectoryBeforeFileOperation = true };
            fs.SetCurrentDirectory(tree["x"]);

            // An empty path means the current directory x; once it is gone, the current directory
            // becomes its parent, the tree root.
            fs.DeleteDirectory("", true);

            Assert.False(Directory.Exists(tree["x"]));
            Assert.Equal(tree.Root, fs.GetCurrentDirectory());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GetDirectorySizeAddsTheFileLengths(bool changeDirectory)
        {
            using TempTree tree = new TempTree(Files);
            DiskFileSystem fs = new DiskFileSystem { ChangeDirectoryBeforeListing = changeDirectory };
            fs.SetCurrentDirectory(tree["sub"]);

            // All four files give 5+5+9+16 = 35; without recursion only the two root files count,
            // and "*.tmp" picks b.tmp and c.tmp.
            Assert.Equal(5 + 5 + 9 + 16, fs.GetDirectorySize(tree.Root));
            Assert.Equal(5 + 5, fs.GetDirectorySize(tree.Root, false));
            Assert.Equal(5 + 9, fs.GetDirectorySize(tree.Root, true, "*.tmp"));
            // "deeper" resolves against the current directory sub; in its 10 to 20 byte range only
            // d.txt at 16 bytes counts.
            Assert.Equal(16, fs.GetDirectorySize("deeper", true, new SizeSearchCondition(10, 20)));
            // Sizing leaves the current directory as it was, even when changing directory before
            // listing.
            Assert.Equal(tree["sub"], fs.GetCurrentDirectory());
            Assert.Equal(FileOperationExceptionStatus.FileOrDirectoryNotFound, Assert.Throws<FileOperationException>(() => fs.GetDirectorySize(tree["missing"])).Status);
        }
    }
}
