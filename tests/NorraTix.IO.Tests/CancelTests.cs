/*
 * Checks that Cancel, called from event handlers or a search condition while an operation runs,
 * makes that operation throw FileOperationException with the OperationCancelled status and stop
 * early. Each test cancels from inside a callback the operation itself raises, then checks how
 * much work was left undone on disk. The cases cover sizing, recursive delete, transfer and
 * synchronize, the transfer and delete nested in a synchronize, a transfer run by two workers, and
 * the async delete.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace NorraTix.IO.Tests
{
    /// <summary>Cancel ends a running operation with the OperationCancelled status.</summary>
    public class CancelTests
    {
        /// <summary>A condition that cancels its file system when it is first asked.</summary>
        class CancellingCondition : SearchCondition
        {
            /// <summary>
            /// The instance to cancel; Matches cancels it the first time the running operation
            /// tests an entry.
            /// </summary>
            readonly FileSystem fileSystem;
            public CancellingCondition(FileSystem fileSystem) : base(SearchConditionFileTypes.Any) { this.fileSystem = fileSystem; }
            public override bool Matches(IFileInfo file) { fileSystem.Cancel(); return true; }
        }

        /// <summary>
        /// Three files directly in s and one in s/sub, so s holds four entries.
        /// </summary>
        static readonly string[] Files = { "s/1", "s/2", "s/3", "s/sub/4" };

        /// <summary>
        /// Passes only if the operation throws FileOperationException with the OperationCancelled
        /// status.
        /// </summary>
        static void AssertCancelled(Action operation)
            => Assert.Equal(FileOperationExceptionStatus.OperationCancelled, Assert.Throws<FileOperationException>(operation).Status);

        [Fact]
        public void CancelEndsEachLongOperation()
        {
            using TempTree tree = new TempTree(Files);
            DiskFileSystem fs = new DiskFileSystem();
            // A Cancel with nothing running leaves no pending cancel behind, as IsCancelling
            // shows.
            fs.Cancel();
            Assert.False(fs.IsCancelling());

            AssertCancelled(() => fs.GetDirectorySize(tree["s"], true, new CancellingCondition(fs)));

            // Cancelling at the first file deletion or the first download start makes each later
            // operation stop after at most one file.
            fs.Progress += (s, e) => { if (e.State == TransferState.DeletingFile || e.State == TransferState.StartDownloadFile) fs.Cancel(); };
            AssertCancelled(() => fs.DeleteDirectory(tree["s"], true));
            // One of the four entries of s was deleted before the cancel took effect, leaving
            // three.
            Assert.Equal(3, Directory.GetFileSystemEntries(tree["s"]).Length);

            TransferOptions options = new TransferOptions(false, true, true, null, FileExistsResolveAction.OverwriteAll, SymlinksResolveAction.Skip, false);
            AssertCancelled(() => FileSystem.TransferFiles(fs, tree["s"], (IFileInfo[])null, new DiskFileSystem(), tree["d"], options));
            // The transfer is cancelled at its first download start, so no file counts as
            // transferred.
            Assert.Equal(0, fs.LastTransferStatistics.FilesTransferred);

            // The same Progress handler cancels the synchronize, and afterwards the cancel is no
            // longer pending.
            AssertCancelled(() => fs.Synchronize(new DiskFileSystem(), tree["s"], tree.Dir("e"), true, new SyncOptions { Comparer = FileSystem.FileSizeComparer }));
            Assert.False(fs.IsCancelling());
        }

        [Fact]
        public void CancelDuringSynchronizeStopsItsNestedTransferAndDelete()
        {
            using TempTree tree = new TempTree("s/sub/1", "s/sub/2", "e/old/1");
            DiskFileSystem fs = new DiskFileSystem();
            // NewFile is null when the change is a deletion, so the current file is checked
            // instead; cancelling on a directory entry lands inside the nested transfer or delete.
            fs.SyncApplyingChange += (s, e) => { if ((e.NewFile ?? e.CurrentFile).IsDirectory) fs.Cancel(); };
            SyncOptions options = new SyncOptions { Recursive = true, Comparer = FileSystem.FileSizeComparer };

            AssertCancelled(() => fs.Synchronize(new DiskFileSystem(), tree["s"], tree.Dir("d"), true, options));
            // The nested copy of s/sub stopped before its first file reached d.
            Assert.False(tree.Exists("d/sub/1"));

            // Here fs is the side whose directory is deleted: s/sub is the master.
            AssertCancelled(() => fs.Synchronize(new DiskFileSystem(), tree["e"], tree["s/sub"], false, options));
            // The nested delete of the slave's extra directory stopped before removing e/old/1.
            Assert.True(tree.Exists("e/old/1"));
        }

        [Fact]
        public void ACancelledWorkerStartsNoFurtherFile()
        {
            // Thirteen files, s/0 through s/12, give both workers several files each.
            string[] files = Enumerable.Range(0, 13).Select(i => "s/" + i).ToArray();
            using TempTree tree = new TempTree(files);
            DiskFileSystem fs = new DiskFileSystem();
            // Only the first worker's own instance is cancelled; the other works on clones.
            fs.Progress += (s, e) => { if (s == fs && e.State == TransferState.FileDownloaded) fs.Cancel(); };
            TransferOptions options = new TransferOptions(false, true, true, null, FileExistsResolveAction.OverwriteAll, SymlinksResolveAction.Skip, false);

            // The transfer runs on a task so a hang shows up as a timeout rather than a stuck test
            // run.
            Task transfer = Task.Run(() => FileSystem.TransferFiles(fs, tree["s"], (IFileInfo[])null, new DiskFileSystem(), tree["d"], options, 2, true));

            Assert.True(transfer.Wait(TimeSpan.FromSeconds(30)), "TransferFiles did not return");
            // Every file must still reach d, each holding its own source path, even though the
            // first worker's instance was cancelled.
            foreach (string file in files)
                Assert.Equal(file, tree.Read("d" + file.Substring(1)));
        }

        [Fact]
        public void CancelReachesEndDeleteDirectory()
        {
            using TempTree tree = new TempTree(Files);
            DiskFileSystem fs = new DiskFileSystem();
            // Every progress event cancels, so the async delete stops at its first step and End
            // rethrows the cancellation.
            fs.Progress += (s, e) => fs.Cancel();

            IAsyncResult result = fs.BeginDeleteDirectory(tree["s"], true);
            AssertCancelled(() => fs.EndDeleteDirectory(result));
        }
    }
}
