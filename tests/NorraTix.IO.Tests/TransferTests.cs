/*
 * Drives FileSystem.TransferFiles between DiskFileSystem instances over temporary trees. The tests
 * cover tree copying, worker threads, masks and search conditions, existing-file actions,
 * TransferConfirm answers, explicit item lists, symbolic links, and pausing or stopping a worker.
 * Most tests go through the Transfer helper, which makes a hang fail the test. Others call
 * TransferFiles directly when they need its returned pairs or its exceptions. Tests that pass
 * false as the last argument get control back before the workers end, so they wait on
 * ThreadsCompleted or on their own events before checking.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace NorraTix.IO.Tests
{
    /// <summary>Transferring a tree, with its options and threads.</summary>
    public class TransferTests
    {
        /// <summary>
        /// Each file's content is its own path, so the contents total 7 + 7 + 11 + 18 = 43 bytes,
        /// which the byte count checks rely on.
        /// </summary>
        static readonly string[] Files = { "s/a.txt", "s/b.log", "s/sub/c.txt", "s/sub/deeper/d.txt" };

        /// <summary>
        /// The defaults: no tree built first, empty directories created, recursive, no search
        /// condition, the given existing-file action, symbolic links skipped, and source times not
        /// copied.
        /// </summary>
        static TransferOptions Options(FileExistsResolveAction action = FileExistsResolveAction.OverwriteAll)
            => new TransferOptions(false, true, true, null, action, SymlinksResolveAction.Skip, false);

        /// <summary>
        /// Null items means the whole source path is transferred, and threads 0 is the default
        /// count passed on to TransferFiles.
        /// </summary>
        static void Transfer(DiskFileSystem from, string source, DiskFileSystem to, string destination, TransferOptions options, IFileInfo[] items = null, int threads = 0)
        {
            // A hang is a failure too.
            Task transfer = Task.Run(() => FileSystem.TransferFiles(from, source, items, to, destination, options, threads, true));
            // The call runs on a task with a timeout, so a deadlock among workers fails the test
            // instead of hanging the run.
            Assert.True(transfer.Wait(TimeSpan.FromSeconds(30)), "TransferFiles did not return");
        }

        [Theory]
        [InlineData(false, true, false)]
        [InlineData(true, true, false)]
        [InlineData(true, false, false)]
        [InlineData(false, true, true)]
        [InlineData(true, true, true)]
        public void TransferFilesCopiesTheTree(bool buildTree, bool createEmptyDirectory, bool changeDirectory)
        {
            using TempTree tree = new TempTree(Files);
            // An empty directory, which should be copied only when empty directories are created
            // or the tree is built first.
            tree.Dir("s/empty");
            DiskFileSystem from = new DiskFileSystem { ChangeDirectoryBeforeListing = changeDirectory, ChangeDirectoryBeforeFileOperation = changeDirectory };
            DiskFileSystem to = new DiskFileSystem { ChangeDirectoryBeforeListing = changeDirectory, ChangeDirectoryBeforeFileOperation = changeDirectory };
            TransferOptions options = Options();
            options.BuildDirectoryTreeBeforeTransfer = buildTree;
            options.CreateEmptyDirectory = createEmptyDirectory;

            Transfer(from, tree["s"], to, tree["d"], options);

            foreach (string file in Files)
                Assert.Equal(file, tree.Read("d" + file.Substring(1)));
            // With the tree built first, every planned directory is created.
            Assert.Equal(createEmptyDirectory || buildTree, tree.Exists("d/empty"));
            // Statistics are read from both file systems: 4 files on the source and 43 bytes on
            // the destination.
            Assert.Equal(4, from.LastTransferStatistics.FilesTransferred);
            Assert.Equal(Files.Sum(f => f.Length), to.LastTransferStatistics.BytesTransferred);
            // TotalFiles is known only when the tree was listed before the transfer; otherwise it
            // stays 0.
            Assert.Equal(buildTree ? 4 : 0, from.LastTransferStatistics.TotalFiles);
        }

        /// <summary>
        /// With 3 threads, one pair comes back per worker. ThreadCompleted fires once per worker
        /// with no error, and ThreadsCompleted fires once.
        /// </summary>
        [Fact]
        public void ThreadsTransferTheTreeAndReportTheirEnd()
        {
            using TempTree tree = new TempTree(Files);
            DiskFileSystem from = new DiskFileSystem(), to = new DiskFileSystem();
            int threadCompleted = 0, threadsCompleted = 0;
            // The handlers run on worker threads, so the counters use Interlocked.
            from.ThreadCompleted += (s, e) => { Assert.Null(e.Error); Interlocked.Increment(ref threadCompleted); };
            from.ThreadsCompleted += (s, e) => Interlocked.Increment(ref threadsCompleted);

            SourceDestinationFileSystemsPair[] pairs = FileSystem.TransferFiles(from, tree["s"], (IFileInfo[])null, to, tree["d"], Options(), 3, true);

            Assert.Equal(3, pairs.Length);
            // The first pair's source is the file system that was passed in.
            Assert.Same(from, pairs[0].SourceFileSystem);
            Assert.Equal(3, threadCompleted);
            Assert.Equal(1, threadsCompleted);
            foreach (string file in Files)
                Assert.Equal(file, tree.Read("d" + file.Substring(1)));
            // Files moved by all three workers are counted together on the source's statistics: 4
            // in all.
            Assert.Equal(4, from.LastTransferStatistics.FilesTransferred);
        }

        [Fact]
        public void NonRecursiveTransferTakesTheTopFilesOnly()
        {
            using TempTree tree = new TempTree(Files);
            TransferOptions options = Options();
            options.Recursive = false;

            Transfer(new DiskFileSystem(), tree["s"], new DiskFileSystem(), tree["d"], options);

            Assert.True(tree.Exists("d/a.txt"));
            Assert.False(tree.Exists("d/sub"));
        }

        /// <summary>
        /// Runs with a changing directory and with the tree built first.
        /// </summary>
        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void MoveFilesRemovesTheSourceTree(bool changeDirectory, bool buildTree)
        {
            using TempTree tree = new TempTree("s/a.txt", "s/sub/c.txt", "s/sub/deeper/d.txt");
            DiskFileSystem from = new DiskFileSystem { ChangeDirectoryBeforeFileOperation = changeDirectory };
            TransferOptions options = Options();
            options.MoveFiles = true;
            options.BuildDirectoryTreeBeforeTransfer = buildTree;

            Transfer(from, tree["s"], new DiskFileSystem(), tree["d"], options);

            Assert.Equal("s/sub/deeper/d.txt", tree.Read("d/sub/deeper/d.txt"));
            Assert.False(tree.Exists("s/a.txt"));
            // A directory that held only a moved subdirectory goes too; the source root stays.
            Assert.False(tree.Exists("s/sub"));
            Assert.True(tree.Exists("s"));
        }

        /// <summary>
        /// The *.txt mask in the source path filters files at every depth; an added SearchCondition
        /// joins it by AND or by OR, depending on SearchConditionCombinedWithMasksInSourcePath.
        /// </summary>
        [Fact]
        public void MasksInTheSourcePathFilterTheTransfer()
        {
            using TempTree tree = new TempTree(Files);
            Transfer(new DiskFileSystem(), tree["s/*.txt"], new DiskFileSystem(), tree["d"], Options());
            Assert.True(tree.Exists("d/a.txt"));
            Assert.True(tree.Exists("d/sub/deeper/d.txt"));
            Assert.False(tree.Exists("d/b.log"));

            TransferOptions and = Options();
            // With AND, a file must match *.txt and be 0 to 7 bytes. a.txt is 7 bytes and passes;
            // b.log fails the mask.
            and.SearchCondition = new SizeSearchCondition(0, 7);
            and.SearchConditionCombinedWithMasksInSourcePath = true;
            Transfer(new DiskFileSystem(), tree["s/*.txt"], new DiskFileSystem(), tree["and"], and);
            Assert.True(tree.Exists("and/a.txt"));
            Assert.False(tree.Exists("and/b.log"));

            TransferOptions or = Options();
            or.SearchCondition = new SizeSearchCondition(0, 7);
            // With OR, b.log is 7 bytes and meets the size condition, so it is copied even though
            // it fails the mask.
            Transfer(new DiskFileSystem(), tree["s/*.txt"], new DiskFileSystem(), tree["or"], or);
            Assert.True(tree.Exists("or/b.log"));

            // This shorter overload also checks for null options, naming the parameter "options".
            Assert.Equal("options", Assert.Throws<ArgumentNullException>(() => FileSystem.TransferFiles(new DiskFileSystem(), tree["s/*.txt"], (IFileInfo[])null, new DiskFileSystem(), tree["d"], null)).ParamName);
        }

        /// <summary>
        /// In each case, one of the two destination files is skipped or both are, and skipped plus
        /// transferred is 2. older is 3 bytes at the source and 8 at the destination, with the
        /// destination older. same is 3 bytes on each side, with the destination newer. SkipAll
        /// skips both; the other two actions overwrite only older.
        /// </summary>
        [Theory]
        [InlineData(FileExistsResolveAction.SkipAll, "long one", 2)]
        [InlineData(FileExistsResolveAction.OverwriteOlderFiles, "new", 1)]
        [InlineData(FileExistsResolveAction.OverwriteFilesWithDifferentSizes, "new", 1)]
        public void ExistingFilesFollowTheResolveAction(FileExistsResolveAction action, string expectedOlder, int expectedSkipped)
        {
            // d/older is older and longer than its source; d/same is newer and of the same size.
            using TempTree tree = new TempTree();
            tree.Write("s/older", "new");
            tree.Write("s/same", "new");
            tree.Write("d/older", "long one");
            tree.Write("d/same", "old");
            File.SetLastWriteTime(tree["d/older"], new DateTime(2000, 1, 1));
            File.SetLastWriteTime(tree["s/same"], new DateTime(2000, 1, 1));
            DiskFileSystem from = new DiskFileSystem();

            Transfer(from, tree["s"], new DiskFileSystem(), tree["d"], Options(action));

            Assert.Equal(expectedOlder, tree.Read("d/older"));
            Assert.Equal("old", tree.Read("d/same"));
            Assert.Equal(expectedSkipped, from.LastTransferStatistics.FilesSkipped);
            Assert.Equal(2 - expectedSkipped, from.LastTransferStatistics.FilesTransferred);
        }

        /// <summary>
        /// CustomCompare skips a file that the comparer calls equal. d/x already holds the source's
        /// content; d/y does not.
        /// </summary>
        [Fact]
        public void CustomCompareSkipsWhatTheComparerCallsEqual()
        {
            using TempTree tree = new TempTree("s/x", "s/y");
            tree.Write("d/x", "s/x");
            tree.Write("d/y", "d/y");
            TransferOptions options = Options(FileExistsResolveAction.CustomCompare);
            options.Comparer = FileSystem.FileContentComparer;
            // An old time on d/x lets the check below show that the file was not rewritten.
            File.SetLastWriteTime(tree["d/x"], new DateTime(2000, 1, 1));

            Transfer(new DiskFileSystem(), tree["s"], new DiskFileSystem(), tree["d"], options);

            Assert.Equal(new DateTime(2000, 1, 1), File.GetLastWriteTime(tree["d/x"]));
            Assert.Equal("s/y", tree.Read("d/y"));
            // CustomCompare with no comparer fails the whole transfer with TransferFailed,
            // wrapping an ArgumentException.
            options.Comparer = null;
            FileOperationException error = Assert.Throws<FileOperationException>(() => FileSystem.TransferFiles(new DiskFileSystem(), tree["s"], (IFileInfo[])null, new DiskFileSystem(), tree["d"], options));
            Assert.Equal(FileOperationExceptionStatus.TransferFailed, error.Status);
            Assert.IsType<ArgumentException>(error.InnerException);
        }

        /// <summary>
        /// Confirm raises TransferConfirm on the destination file system once for the clash, and
        /// the answer decides the outcome. Rename keeps the old file and writes the source under
        /// NewName.
        /// </summary>
        [Theory]
        [InlineData(TransferConfirmNextActions.Skip, "old", null)]
        [InlineData(TransferConfirmNextActions.Overwrite, "s/x", null)]
        [InlineData(TransferConfirmNextActions.Rename, "old", "x2")]
        public void ConfirmAsksTheHandler(TransferConfirmNextActions answer, string expected, string renamed)
        {
            using TempTree tree = new TempTree("s/x");
            tree.Write("d/x", "old");
            DiskFileSystem to = new DiskFileSystem();
            int asked = 0;
            to.TransferConfirm += (s, e) =>
            {
                asked++;
                Assert.Equal(TransferConfirmReason.FileAlreadyExists, e.ConfirmReason);
                Assert.Equal(tree["d/x"], e.DestinationFileInfo.FullName);
                e.NextAction = answer;
                if (renamed != null)
                    e.NewName = renamed;
            };

            Transfer(new DiskFileSystem(), tree["s"], to, tree["d"], Options(FileExistsResolveAction.Confirm));

            Assert.Equal(1, asked);
            Assert.Equal(expected, tree.Read("d/x"));
            if (renamed != null)
                Assert.Equal("s/x", tree.Read("d/" + renamed));
        }

        /// <summary>
        /// Cancel ends the transfer with a FileAlreadyExists exception.
        /// </summary>
        [Fact]
        public void ConfirmCancelEndsTheTransfer()
        {
            using TempTree tree = new TempTree("s/x", "d/x");
            DiskFileSystem to = new DiskFileSystem();
            to.TransferConfirm += (s, e) => e.NextAction = TransferConfirmNextActions.Cancel;

            FileOperationException error = Assert.Throws<FileOperationException>(() => FileSystem.TransferFiles(new DiskFileSystem(), tree["s"], (IFileInfo[])null, to, tree["d"], Options(FileExistsResolveAction.Confirm)));
            Assert.Equal(FileOperationExceptionStatus.FileAlreadyExists, error.Status);
        }

        [Fact]
        public void SetFileDateTimeGivesTheSourceTime()
        {
            using TempTree tree = new TempTree("s/x");
            DateTime time = new DateTime(2003, 4, 5, 6, 7, 8);
            File.SetLastWriteTime(tree["s/x"], time);
            TransferOptions options = Options();
            options.SetFileDateTime = true;

            Transfer(new DiskFileSystem(), tree["s"], new DiskFileSystem(), tree["d"], options);

            Assert.Equal(time, File.GetLastWriteTime(tree["d/x"]));
        }

        /// <summary>
        /// Items can be names relative to the source path, full paths, or IFileInfo objects. A
        /// named directory brings its whole subtree, placed under the same relative path.
        /// </summary>
        [Fact]
        public void ExplicitListsTransferTheNamedItems()
        {
            using TempTree tree = new TempTree(Files);
            DiskFileSystem from = new DiskFileSystem();

            FileSystem.TransferFiles(from, tree["s"], new[] { "a.txt", tree["s/sub/deeper"] }, new DiskFileSystem(), tree["d"], Options(), 0, false);
            Assert.True(tree.Exists("d/a.txt"));
            Assert.True(tree.Exists("d/sub/deeper/d.txt"));
            Assert.False(tree.Exists("d/b.log"));
            Assert.False(tree.Exists("d/sub/c.txt"));

            FileSystem.TransferFiles(from, tree["s"], new[] { from.GetFileInfo(tree["s/b.log"]) }, new DiskFileSystem(), tree["e"], Options());
            Assert.True(tree.Exists("e/b.log"));

            IFileInfo a = from.GetFileInfo(tree["s/a.txt"]);
            // Naming the same item twice gives RecursiveLinkDetected, and an unknown name gives
            // FileOrDirectoryNotFound.
            Assert.Equal(FileOperationExceptionStatus.RecursiveLinkDetected, Assert.Throws<FileOperationException>(() => FileSystem.TransferFiles(from, tree["s"], new[] { a, a }, new DiskFileSystem(), tree["f"], Options())).Status);
            Assert.Equal(FileOperationExceptionStatus.FileOrDirectoryNotFound, Assert.Throws<FileOperationException>(() => FileSystem.TransferFiles(from, tree["s"], new[] { "missing" }, new DiskFileSystem(), tree["f"], Options(), 0, false)).Status);
            // a lies outside the given source path s/sub, which is an argument error.
            Assert.Throws<ArgumentException>(() => FileSystem.TransferFiles(from, tree["s/sub"], new[] { a }, new DiskFileSystem(), tree["f"], Options()));
        }

        /// <summary>
        /// 16 files across two directories, with 4 threads. A file named dir0 blocks creating that
        /// directory until the confirm handler removes it.
        /// </summary>
        [Fact]
        public void AnExplicitDirectoryIsCreatedBeforeItsPlannedFiles()
        {
            string[] files = Enumerable.Range(0, 16).Select(i => (i < 8 ? "s/dir0/" : "s/dir3/") + i).ToArray();
            using TempTree tree = new TempTree(files);
            tree.Write("d/dir0", "in the way");
            DiskFileSystem from = new DiskFileSystem(), to = new DiskFileSystem();
            to.TransferConfirm += (s, e) =>
            {
                if (e.ConfirmReason != TransferConfirmReason.CannotCreateDirectory)
                    return;
                // The sleep keeps dir0's creation pending while other workers reach its files. All
                // of them must still land, so those files wait for their directory.
                Thread.Sleep(200);
                File.Delete(tree["d/dir0"]);
                e.NextAction = TransferConfirmNextActions.Retry;
            };
            TransferOptions options = Options();
            options.BuildDirectoryTreeBeforeTransfer = true;

            Transfer(from, tree["s"], to, tree["d"], options, new[] { from.GetFileInfo(tree["s/dir0"]), from.GetFileInfo(tree["s/dir3"]) }, 4);

            foreach (string file in files)
                Assert.Equal(file, tree.Read("d" + file.Substring(1)));
        }

        [Fact]
        public void APlannedDirectoryThatCannotBeCreatedReleasesItsFiles()
        {
            // A file of the directory's name stands in each destination.
            using TempTree tree = new TempTree(Enumerable.Range(0, 8).Select(i => "s/blocked/" + i).Append("s/sub/x").ToArray());
            tree.Write("d/blocked", "in the way");
            tree.Write("e/blocked", "in the way");
            TransferOptions options = Options();
            options.BuildDirectoryTreeBeforeTransfer = true;

            // Cancel, the default answer, fails the directory, and the workers waiting on it end.
            DiskFileSystem from = new DiskFileSystem();
            ManualResetEvent done = new ManualResetEvent(false);
            Exception error = null;
            // Keeps the error of any worker that ended with one.
            from.ThreadCompleted += (s, e) => { if (e.Error != null) error = e.Error; };
            from.ThreadsCompleted += (s, e) => done.Set();
            FileSystem.TransferFiles(from, tree["s"], (IFileInfo[])null, new DiskFileSystem(), tree["d"], options, 4, false);
            Assert.True(done.WaitOne(30000), "ThreadsCompleted was not raised");
            Assert.Equal(FileOperationExceptionStatus.CannotCreateDirectory, Assert.IsType<FileOperationException>(error).Status);

            // Skip leaves the directory out, and the rest of the tree is transferred.
            DiskFileSystem to = new DiskFileSystem();
            // Answering Skip leaves out only the blocked directory.
            to.TransferConfirm += (s, e) => e.NextAction = TransferConfirmNextActions.Skip;
            Transfer(new DiskFileSystem(), tree["s"], to, tree["e"], options);
            Assert.Equal("s/sub/x", tree.Read("e/sub/x"));
            Assert.False(tree.Exists("e/blocked/0"));
        }

        [Fact]
        public void WorkersGoOnPastASkippedDirectory()
        {
            // a holds files and b directories, more of each than there are workers, and a file of
            // each one's name stands in the destination.
            using TempTree tree = new TempTree(Enumerable.Range(0, 8).Select(i => "s/a/" + i).Append("s/sub/x").ToArray());
            // b's entries are directories with a nested child, so skipping b drops whole subtrees.
            for (int i = 0; i < 8; i++)
                tree.Dir("s/b/" + i + "/inner");
            tree.Write("d/a", "in the way");
            tree.Write("d/b", "in the way");
            DiskFileSystem from = new DiskFileSystem(), to = new DiskFileSystem();
            to.TransferConfirm += (s, e) => e.NextAction = TransferConfirmNextActions.Skip;
            TransferOptions options = Options();
            options.BuildDirectoryTreeBeforeTransfer = true;

            Transfer(from, tree["s"], to, tree["d"], options, new[] { "a", "b", "sub" }.Select(n => from.GetFileInfo(tree["s/" + n])).ToArray(), 4);

            Assert.Equal("s/sub/x", tree.Read("d/sub/x"));
        }

        /// <summary>
        /// The destination changes directory before each file operation. The item order takes it
        /// from a to b and back to a, so z.txt must land in d/a and not at the root.
        /// </summary>
        [Fact]
        public void ChangeDirectoryModeTracksTheDestinationDirectory()
        {
            using TempTree tree = new TempTree("s/a/x.txt", "s/a/z.txt", "s/b/y.txt");
            DiskFileSystem from = new DiskFileSystem();
            DiskFileSystem to = new DiskFileSystem { ChangeDirectoryBeforeFileOperation = true };
            IFileInfo[] items = { from.GetFileInfo(tree["s/a/x.txt"]), from.GetFileInfo(tree["s/b"]), from.GetFileInfo(tree["s/a/z.txt"]) };

            FileSystem.TransferFiles(from, tree["s"], items, to, tree["d"], Options());

            Assert.True(tree.Exists("d/a/z.txt"));
            Assert.False(tree.Exists("d/z.txt"));
            Assert.True(tree.Exists("d/b/y.txt"));
        }

        [Fact]
        public void SymbolicLinksAreFollowedOrConfirmed()
        {
            // Links are met when a directory's children are listed, so they sit in a subfolder.
            using TempTree tree = new TempTree("target.txt", "s/sub/a.txt");
            File.CreateSymbolicLink(tree["s/sub/link"], tree["target.txt"]);
            TransferOptions options = Options();
            options.SymlinksResolveAction = SymlinksResolveAction.Follow;
            Transfer(new DiskFileSystem(), tree["s"], new DiskFileSystem(), tree["d"], options);
            // Follow copies the content of the link's target.
            Assert.Equal("target.txt", tree.Read("d/sub/link"));

            DiskFileSystem from = new DiskFileSystem();
            // Confirm asks the source file system with SymlinkDetected, and Skip drops the link
            // but keeps the other files.
            from.TransferConfirm += (s, e) => { Assert.Equal(TransferConfirmReason.SymlinkDetected, e.ConfirmReason); e.NextAction = TransferConfirmNextActions.Skip; };
            options.SymlinksResolveAction = SymlinksResolveAction.Confirm;
            Transfer(from, tree["s"], new DiskFileSystem(), tree["e"], options);
            Assert.True(tree.Exists("e/sub/a.txt"));
            Assert.False(tree.Exists("e/sub/link"));

            // Following a link whose target is gone fails with LinkNotFound.
            File.CreateSymbolicLink(tree["s/sub/broken"], tree["missing"]);
            options.SymlinksResolveAction = SymlinksResolveAction.Follow;
            Assert.Equal(FileOperationExceptionStatus.LinkNotFound, Assert.Throws<FileOperationException>(() => FileSystem.TransferFiles(new DiskFileSystem(), tree["s"], (IFileInfo[])null, new DiskFileSystem(), tree["f"], options)).Status);
        }

        /// <summary>
        /// Blocks the single worker at its first file, pauses it, then releases it. No other file
        /// may start until it is unpaused. The second run stops the worker after one file.
        /// </summary>
        [Fact]
        public void AReturnedPairPausesAndStopsItsThread()
        {
            using TempTree tree = new TempTree("s/1", "s/2", "s/3");
            DiskFileSystem from = new DiskFileSystem(), to = new DiskFileSystem();
            ManualResetEvent started = new ManualResetEvent(false), go = new ManualResetEvent(false), done = new ManualResetEvent(false);
            int starts = 0;
            from.Progress += (s, e) =>
            {
                // Only the first StartDownloadFile blocks. The count is Interlocked because the
                // event is raised on the worker thread.
                if (e.State == TransferState.StartDownloadFile && Interlocked.Increment(ref starts) == 1)
                {
                    started.Set();
                    go.WaitOne();
                }
            };
            from.ThreadsCompleted += (s, e) => done.Set();

            SourceDestinationFileSystemsPair[] pairs = FileSystem.TransferFiles(from, tree["s"], (IFileInfo[])null, to, tree["d"], Options(), 1, false);
            Assert.True(started.WaitOne(10000));
            pairs[0].SourceFileSystem.PauseThread();
            Assert.True(pairs[0].SourceFileSystem.IsThreadPaused());
            go.Set();
            // While paused, the worker does not start another file, so ThreadsCompleted is not
            // raised within a second and starts stays 1.
            Assert.False(done.WaitOne(1000));
            Assert.Equal(1, starts);

            pairs[0].SourceFileSystem.UnpauseThread();
            Assert.True(done.WaitOne(10000));
            Assert.Equal(3, Directory.GetFiles(tree["d"]).Length);

            done.Reset();
            // The first handler no longer blocks, since starts is already past 1. This one stops
            // the worker when its first file is downloaded, so e holds exactly one file.
            from.Progress += (s, e) => { if (e.State == TransferState.FileDownloaded) from.StopThread(); };
            FileSystem.TransferFiles(from, tree["s"], (IFileInfo[])null, to, tree["e"], Options(), 1, false);
            Assert.True(done.WaitOne(10000));
            Assert.Single(Directory.GetFiles(tree["e"]));
        }
    }
}
