/*
 * Runs Synchronize between two DiskFileSystem instances over temporary trees, and also tests the
 * FileComparer objects that decide which files count as changed. Each sync test builds a TempTree,
 * picks a master side and a SyncOptions whose Comparer judges equality, then checks the files on
 * disk and the change names gathered from the SyncApplyingChange, SyncAppliedChange and
 * SyncSkippedChange handlers. The last test calls the comparers directly and combines them with
 * the &, +, | and ! operators.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace NorraTix.IO.Tests
{
    /// <summary>Synchronizing two directories, and the file comparers it uses.</summary>
    public class SynchronizeTests
    {
        /// <summary>
        /// Sync options shared by most tests: recursive, with the given comparer. A SyncOptions
        /// without a Comparer is rejected, as SynchronizeWithTheDefaultDiskAndItsErrors shows.
        /// </summary>
        static SyncOptions Options(FileComparer comparer) => new SyncOptions { Recursive = true, Comparer = comparer };

        /// <summary>
        /// Runs once with each directory-change mode of DiskFileSystem. With the source as master,
        /// new files and directories are copied into the destination, differing files are updated,
        /// and extra files and directories are deleted, also below the top level.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SynchronizeMakesTheDestinationLikeTheSource(bool changeDirectory)
        {
            using TempTree tree = new TempTree("s/new.txt", "s/sub/deep.txt", "s/newdir/x.txt", "d/extra.txt", "d/olddir/y.txt");
            // The two sizes are 11 and 3 bytes, so FileSizeComparer calls the files different and
            // an Update is expected.
            tree.Write("s/changed.txt", "new content");
            tree.Write("d/changed.txt", "old");
            // gone.txt sits in sub, which exists on both sides, so this checks that deletion also
            // happens inside a directory shared by both sides.
            tree.Write("d/sub/gone.txt", "gone");
            DiskFileSystem source = new DiskFileSystem { ChangeDirectoryBeforeListing = changeDirectory, ChangeDirectoryBeforeFileOperation = changeDirectory };
            DiskFileSystem destination = new DiskFileSystem { ChangeDirectoryBeforeListing = changeDirectory, ChangeDirectoryBeforeFileOperation = changeDirectory };
            List<string> applied = new List<string>();
            // A Delete has no new file, so the name falls back to OldFile; "Delete extra.txt"
            // depends on that.
            destination.SyncAppliedChange += (s, e) => applied.Add(e.ChangeType + " " + (e.NewFile ?? e.OldFile).Name);

            // The fourth argument true makes s the master;
            // TheOtherSideCanBeMasterAndRecursionCanBeOff passes false so that d is the master.
            source.Synchronize(destination, tree["s"], tree["d"], true, Options(FileSystem.FileSizeComparer));

            // TempTree writes each listed path as the file's content, so finding "s/new.txt" here
            // proves the file was copied from the source.
            Assert.Equal("s/new.txt", tree.Read("d/new.txt"));
            Assert.Equal("new content", tree.Read("d/changed.txt"));
            Assert.Equal("s/sub/deep.txt", tree.Read("d/sub/deep.txt"));
            Assert.Equal("s/newdir/x.txt", tree.Read("d/newdir/x.txt"));
            Assert.False(tree.Exists("d/extra.txt"));
            Assert.False(tree.Exists("d/sub/gone.txt"));
            // olddir has no source counterpart, so the whole directory must be removed along with
            // its y.txt.
            Assert.False(tree.Exists("d/olddir"));
            Assert.Contains("Create new.txt", applied);
            Assert.Contains("Update changed.txt", applied);
            Assert.Contains("Delete extra.txt", applied);
            Assert.Contains("Create x.txt", applied);
        }

        /// <summary>
        /// A handler vetoes a change by setting SkipChange; the veto must leave the disk unchanged,
        /// and each vetoed change must be reported through SyncSkippedChange.
        /// </summary>
        [Fact]
        public void AVetoedChangeIsSkippedAndReported()
        {
            using TempTree tree = new TempTree("s/new.txt", "s/other.txt", "d/extra.txt");
            DiskFileSystem source = new DiskFileSystem(), destination = new DiskFileSystem();
            List<string> skipped = new List<string>();
            // The Delete check comes first, so NewFile.Name is read only for changes that are not
            // deletions.
            source.SyncApplyingChange += (s, e) => e.SkipChange = e.ChangeType == SyncChangeType.Delete || e.NewFile.Name == "other.txt";
            destination.SyncSkippedChange += (s, e) => skipped.Add(e.ChangeType.ToString());

            source.Synchronize(destination, tree["s"], tree["d"], true, Options(FileSystem.FileSizeComparer));

            Assert.True(tree.Exists("d/new.txt"));
            Assert.False(tree.Exists("d/other.txt"));
            Assert.True(tree.Exists("d/extra.txt"));
            // The expected order is the Create of other.txt and then the Delete of extra.txt.
            Assert.Equal(new[] { "Create", "Delete" }, skipped.ToArray());
        }

        /// <summary>
        /// With false, d is the master, so s receives d's top-level file and loses its own;
        /// recursion is off, so d/sub is not copied.
        /// </summary>
        [Fact]
        public void TheOtherSideCanBeMasterAndRecursionCanBeOff()
        {
            using TempTree tree = new TempTree("s/only-source.txt", "d/only-destination.txt", "d/sub/x.txt");
            SyncOptions options = Options(FileSystem.FileSizeComparer);
            options.Recursive = false;
            options.SyncFileDateTime = true;
            // This known time lets the check below show that SyncFileDateTime carried it to the
            // copy.
            File.SetLastWriteTime(tree["d/only-destination.txt"], new DateTime(2005, 1, 1));

            new DiskFileSystem().Synchronize(new DiskFileSystem(), tree["s"], tree["d"], false, options);

            Assert.True(tree.Exists("s/only-destination.txt"));
            Assert.Equal(new DateTime(2005, 1, 1), File.GetLastWriteTime(tree["s/only-destination.txt"]));
            Assert.False(tree.Exists("s/only-source.txt"));
            Assert.False(tree.Exists("s/sub"));
        }

        /// <summary>
        /// This overload takes no destination file system. It works when a comparer is set; without
        /// one it throws InvalidOperation, and null options throw ArgumentNullException.
        /// </summary>
        [Fact]
        public void SynchronizeWithTheDefaultDiskAndItsErrors()
        {
            using TempTree tree = new TempTree("s/x.txt", "d/x.txt");
            tree.Write("s/y.txt", "y");
            DiskFileSystem source = new DiskFileSystem();

            source.Synchronize(tree["s"], tree["d"], true, new SyncOptions { Comparer = FileSystem.FileSizeComparer });
            Assert.True(tree.Exists("d/y.txt"));

            Assert.Equal(FileOperationExceptionStatus.InvalidOperation, Assert.Throws<FileOperationException>(() => source.Synchronize(tree["s"], tree["d"], true, new SyncOptions())).Status);
            Assert.Throws<ArgumentNullException>(() => source.Synchronize(tree["s"], tree["d"], true, null));
        }

        /// <summary>
        /// Each comparer sees a different file pair as changed. same is 4 bytes on each side; text
        /// is "new" against "old", 3 bytes each; time is 4 bytes on each side.
        /// </summary>
        [Theory]
        [InlineData("size")]
        [InlineData("content")]
        [InlineData("time")]
        public void EachComparerUpdatesTheFilesItCallsDifferent(string rule)
        {
            // same: equal in every way; text: same size and time, other bytes; time: same bytes, other time.
            using TempTree tree = new TempTree();
            // Both same files and both text files get this time. Of the time files, only s/time
            // gets it, so d/time keeps the time it was written with and the pair differs in time
            // only.
            DateTime time = new DateTime(2004, 1, 1);
            foreach (string side in new[] { "s", "d" })
            {
                tree.Write(side + "/same", "same");
                tree.Write(side + "/text", side == "s" ? "new" : "old");
                tree.Write(side + "/time", "time");
                File.SetLastWriteTime(tree[side + "/same"], time);
                File.SetLastWriteTime(tree[side + "/text"], time);
            }
            File.SetLastWriteTime(tree["s/time"], time);
            FileComparer comparer = rule == "size" ? FileSystem.FileSizeComparer : rule == "content" ? FileSystem.FileContentComparer : FileSystem.FileLastWriteTimeComparer;
            List<string> updated = new List<string>();
            DiskFileSystem source = new DiskFileSystem();
            // Only files with a name on both sides are made here, so every applied change is an
            // update of an existing file.
            source.SyncAppliedChange += (s, e) => updated.Add(e.NewFile.Name);

            source.Synchronize(new DiskFileSystem(), tree["s"], tree["d"], true, Options(comparer));

            // By size, all three pairs are equal (4, 3 and 4 bytes), so nothing is updated; by
            // content, only text differs; by write time, only time differs.
            string[] expected = rule == "size" ? new string[0] : rule == "content" ? new[] { "text" } : new[] { "time" };
            Assert.Equal(expected, updated.ToArray());
        }

        /// <summary>
        /// f holds "a/f.txt", 7 bytes, the same size as g's "other!!", so the two differ only in
        /// content. readOnly has f's name but in another directory and with other attributes, while
        /// upper differs from f only in letter case.
        /// </summary>
        [Fact]
        public void ComparersAndTheirCombinations()
        {
            using TempTree tree = new TempTree("a/f.txt", "b/F.TXT", "b/f.txt");
            tree.Write("a/g.txt", "other!!");
            File.SetAttributes(tree["b/f.txt"], FileAttributes.ReadOnly);
            DiskFileSystem fs = new DiskFileSystem();
            IFileInfo f = fs.GetFileInfo(tree["a/f.txt"]), upper = fs.GetFileInfo(tree["b/F.TXT"]), readOnly = fs.GetFileInfo(tree["b/f.txt"]), g = fs.GetFileInfo(tree["a/g.txt"]);

            // The plain name comparer ignores case, so f.txt matches F.TXT; the case-sensitive one
            // does not, but it still matches a same-named file in another directory.
            Assert.True(FileSystem.FileNameComparer.Compare(f, upper));
            Assert.False(FileSystem.FileNameComparerCaseSensitive.Compare(f, upper));
            Assert.True(FileSystem.FileNameComparerCaseSensitive.Compare(f, readOnly));
            Assert.False(FileSystem.FileAttributesComparer.Compare(f, readOnly));
            Assert.True(FileSystem.FileAttributesComparer.Compare(f, upper));
            Assert.True(FileSystem.FileSizeComparer.Compare(f, g));
            Assert.False(FileSystem.FileContentComparer.Compare(f, g));

            // & and + hold only when both comparers hold. Size is equal but content is not, so
            // both give false, while | gives true and negating the content comparer gives true.
            Assert.False((FileSystem.FileSizeComparer & FileSystem.FileContentComparer).Compare(f, g));
            Assert.False((FileSystem.FileSizeComparer + FileSystem.FileContentComparer).Compare(f, g));
            Assert.True((FileSystem.FileSizeComparer | FileSystem.FileContentComparer).Compare(f, g));
            Assert.True((!FileSystem.FileContentComparer).Compare(f, g));
        }
    }
}
