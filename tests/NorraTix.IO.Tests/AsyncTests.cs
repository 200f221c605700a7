/*
 * Exercises the asynchronous form of DiskFileSystem, where each operation has a Begin call
 * returning an IAsyncResult and a matching End call that yields the result or throws the error.
 * The first test pairs every Begin directly with its End on a small temporary tree. The second
 * drives completion through the Completed event, first plainly and then marshalled through an
 * ISynchronizeInvoke. The third checks which results End accepts and how errors reach the caller,
 * and the last expects FileSystem.ValidateMethods to report null.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Xunit;

namespace NorraTix.IO.Tests
{
    /// <summary>The Begin/End calls and their Completed events, and the self-check of their handles.</summary>
    public class AsyncTests
    {
        /// <summary>Runs what it is given at once, counting the calls.</summary>
        class CountingSynchronizer : ISynchronizeInvoke
        {
            public int Calls;
            /// <summary>
            /// Always reports that marshalling is needed, so the file system's use of BeginInvoke
            /// can be counted.
            /// </summary>
            public bool InvokeRequired => true;
            /// <summary>
            /// Calls is raised with Interlocked before the delegate runs inline on the calling
            /// thread, so the count is already set once the handler has signalled; no handle is
            /// returned.
            /// </summary>
            public IAsyncResult BeginInvoke(Delegate method, object[] args) { Interlocked.Increment(ref Calls); method.DynamicInvoke(args); return null; }
            public object EndInvoke(IAsyncResult result) => null;
            public object Invoke(Delegate method, object[] args) => method.DynamicInvoke(args);
        }

        [Fact]
        public void EveryOperationRunsThroughBeginAndEnd()
        {
            using TempTree tree = new TempTree("s/a.txt");
            DiskFileSystem fs = new DiskFileSystem();
            DateTime time = new DateTime(2002, 2, 2);

            // Each End waits for its own operation, so the steps run in order: later calls rely on
            // d existing and on the current directory being s.
            fs.EndCreateDirectory(fs.BeginCreateDirectory(tree["d"]));
            Assert.True(fs.EndDirectoryExists(fs.BeginDirectoryExists(tree["d"])));
            fs.EndSetCurrentDirectory(fs.BeginSetCurrentDirectory(tree["s"]));
            Assert.True(fs.EndFileExists(fs.BeginFileExists("a.txt")));
            // The temporary file holds its own relative path, "s/a.txt", so its length is 7.
            Assert.Equal(7, fs.EndGetFileLength(fs.BeginGetFileLength("a.txt")));
            Assert.Equal("a.txt", fs.EndGetFileInfo(fs.BeginGetFileInfo("a.txt")).Name);
            fs.EndSetLastWriteTime(fs.BeginSetLastWriteTime("a.txt", time));
            Assert.Equal(time, fs.EndGetLastWriteTime(fs.BeginGetLastWriteTime("a.txt")));
            // With no path, the listing is of the current directory s, which holds only a.txt.
            Assert.Single(fs.EndListDirectory(fs.BeginListDirectory()));
            Assert.Equal(new[] { "a.txt" }, fs.EndListName(fs.BeginListName("")));
            Assert.Equal(new[] { "a.txt" }, fs.EndListRawName(fs.BeginListRawName(tree["s"])));
            // An empty path with recursion and a null condition sizes the current directory: the
            // one 7-byte file.
            Assert.Equal(7, fs.EndGetDirectorySize(fs.BeginGetDirectorySize("", true, null)));
            // The size comparer sees a.txt missing from d, so synchronizing s into d copies it,
            // which the next assert checks.
            fs.EndSynchronize(fs.BeginSynchronize(new DiskFileSystem(), tree["s"], tree["d"], true, new SyncOptions { Comparer = FileSystem.FileSizeComparer }));
            Assert.True(File.Exists(tree["d/a.txt"]));
            fs.EndRename(fs.BeginRename(tree["d/a.txt"], tree["d/b.txt"]));
            fs.EndDeleteFile(fs.BeginDeleteFile(tree["d/b.txt"]));
            fs.EndDeleteDirectory(fs.BeginDeleteDirectory(tree["d"], true));
            Assert.False(Directory.Exists(tree["d"]));
        }

        [Fact]
        public void CompletedEventsHandTheResultToEndAlsoThroughASynchronizingObject()
        {
            using TempTree tree = new TempTree("a.txt");
            DiskFileSystem fs = new DiskFileSystem();
            ManualResetEvent done = new ManualResetEvent(false);
            long length = 0;
            // The handler ends the operation with the result carried in the event arguments, then
            // signals the waiting test thread.
            fs.GetFileLengthCompleted += (s, e) => { length = fs.EndGetFileLength(e.AsyncResult); done.Set(); };

            fs.BeginGetFileLength(tree["a.txt"]);
            // The event is raised off the test thread, so the test waits up to ten seconds for it.
            Assert.True(done.WaitOne(10000));
            // This tree's a.txt holds "a.txt", five bytes.
            Assert.Equal(5, length);

            CountingSynchronizer synchronizer = new CountingSynchronizer();
            // From here the Completed event goes through the synchronizer, which runs the handler
            // inline inside its BeginInvoke.
            fs.SynchronizingObject = synchronizer;
            done.Reset();
            object state = new object();
            IAsyncResult started = fs.BeginGetFileLength(tree["a.txt"], state);
            Assert.True(done.WaitOne(10000));
            // The state object given to Begin comes back unchanged as AsyncState on the returned
            // result.
            Assert.Same(state, started.AsyncState);
            Assert.True(started.IsCompleted);
            // One operation raised exactly one marshalled event.
            Assert.Equal(1, synchronizer.Calls);
        }

        [Fact]
        public void EndRethrowsTheOperationsErrorAndRejectsForeignResults()
        {
            using TempTree tree = new TempTree("a.txt");
            DiskFileSystem fs = new DiskFileSystem();

            // Begin does not throw for the missing file; the error is held until End.
            IAsyncResult missing = fs.BeginGetFileLength(tree["missing"]);
            Assert.Equal(FileOperationExceptionStatus.FileOrDirectoryNotFound, Assert.Throws<FileOperationException>(() => fs.EndGetFileLength(missing)).Status);
            // A result can be ended only once; the second End fails with InvalidOperationException
            // instead of rethrowing.
            Assert.Throws<InvalidOperationException>(() => fs.EndGetFileLength(missing));

            // Null options give an argument error inside the call, which End wraps in an
            // AsyncCallError whose InnerException is the ArgumentNullException, unlike the file
            // error above that comes out directly.
            IAsyncResult noOptions = fs.BeginSynchronize(new DiskFileSystem(), tree.Root, tree.Root, true, null);
            FileOperationException wrapped = Assert.Throws<FileOperationException>(() => fs.EndSynchronize(noOptions));
            Assert.Equal(FileOperationExceptionStatus.AsyncCallError, wrapped.Status);
            Assert.IsType<ArgumentNullException>(wrapped.InnerException);

            IAsyncResult exists = fs.BeginFileExists(tree["a.txt"]);
            // End rejects a result from another operation, from another instance, or one not made
            // by Begin; the later End succeeds, so a rejected attempt does not use the result up.
            Assert.Throws<ArgumentException>(() => fs.EndDirectoryExists(exists));
            Assert.Throws<ArgumentException>(() => new DiskFileSystem().EndFileExists(exists));
            Assert.Throws<ArgumentException>(() => fs.EndFileExists(new System.Threading.Tasks.Task(() => { })));
            Assert.True(fs.EndFileExists(exists));
        }

        [Fact]
        public void EveryAsyncMethodHandleResolves()
        {
            Assert.Null(FileSystem.ValidateMethods());
        }
    }
}
