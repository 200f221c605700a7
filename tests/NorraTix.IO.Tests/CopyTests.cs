/*
 * Checks copying a single file from one DiskFileSystem to another through every CopyTo and
 * CopyFrom overload, and reading or writing file data through streams. Both file systems raise
 * Progress: the source side reports the download start, each data chunk and the end, while the
 * destination side reports only upload start and end. Handlers can cancel the copy with Skip at
 * either start, stop it part-way during the data, or redirect it with DestinationPath. The offset
 * and length forms are checked on a ten-byte file so the exact bytes moved can be read back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace NorraTix.IO.Tests
{
    /// <summary>Copying one file between file systems, and stream transfers.</summary>
    public class CopyTests
    {
        [Fact]
        public void CopyToRaisesProgressOnBothSystemsAndKeepsTheFileTime()
        {
            using TempTree tree = new TempTree();
            // 200000 bytes span several data chunks, so Downloading events come between the start
            // and the end.
            string source = tree.Write("s.bin", new string('x', 200000));
            DateTime time = new DateTime(2010, 5, 6, 7, 8, 9);
            File.SetLastWriteTime(source, time);
            DiskFileSystem from = new DiskFileSystem(), to = new DiskFileSystem();
            List<TransferState> fromStates = new List<TransferState>(), toStates = new List<TransferState>();
            long lastBytes = 0;
            // The last byte count seen on the source side must reach the full file length.
            from.Progress += (s, e) => { fromStates.Add(e.State); lastBytes = e.BytesTransferred; };
            to.Progress += (s, e) => toStates.Add(e.State);

            // CopyTo returns the number of bytes copied.
            Assert.Equal(200000, from.CopyTo(from.GetFileInfo(source), to, tree["d.bin"]));

            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(tree["d.bin"]));
            // The copy takes over the source's last write time.
            Assert.Equal(time, File.GetLastWriteTime(tree["d.bin"]));
            Assert.Equal(TransferState.StartDownloadFile, fromStates[0]);
            Assert.Equal(TransferState.Downloading, fromStates[1]);
            Assert.Equal(TransferState.FileDownloaded, fromStates[fromStates.Count - 1]);
            Assert.Equal(200000, lastBytes);
            // The destination raises only the start and end of the upload, with no per-chunk
            // events.
            Assert.Equal(new[] { TransferState.StartUploadFile, TransferState.FileUploaded }, toStates);
        }

        [Fact]
        public void EveryCopyOverloadCopiesTheFile()
        {
            using TempTree tree = new TempTree("s.txt");
            DiskFileSystem from = new DiskFileSystem(), to = new DiskFileSystem();
            string s = tree["s.txt"];
            IFileInfo info = from.GetFileInfo(s);
            // Builds a destination file description with Normal attributes, zero length and the
            // default date; the copy fills in the data.
            Func<string, IFileInfo> dest = name => to.CreateFileInfo(tree[name], FileAttributes.Normal, 0, FileSystem.DefaultFileDateTime);

            from.CopyTo(info, to, tree["1"]);
            // The length-taking overloads get 5, the size of s.txt, which holds "s.txt".
            from.CopyTo(s, 5, to, dest("2"));
            from.CopyTo(s, 5, to, tree["3"]);
            from.CopyTo(null, s, 5, to, tree["4"]);
            from.CopyTo(s, to, tree["5"]);
            to.CopyFrom(from, s, tree["6"]);
            to.CopyFrom(from, s, 5, dest("7"));
            to.CopyFrom(from, info, dest("8"));

            for (int i = 1; i <= 8; i++)
                Assert.Equal("s.txt", tree.Read(i.ToString()));
        }

        [Fact]
        public void ProgressHandlersSkipOrRedirectTheCopy()
        {
            using TempTree tree = new TempTree("s.txt");
            DiskFileSystem from = new DiskFileSystem(), to = new DiskFileSystem();

            // Skip at the download start makes CopyTo return -1 and create no file.
            from.Progress += (s, e) => e.Skip = e.State == TransferState.StartDownloadFile;
            Assert.Equal(-1, from.CopyTo(tree["s.txt"], to, tree["skipped"]));
            Assert.False(tree.Exists("skipped"));

            DiskFileSystem other = new DiskFileSystem(), skipping = new DiskFileSystem();
            // Skipping on the destination side at the upload start has the same effect as on the
            // source side.
            skipping.Progress += (s, e) => e.Skip = e.State == TransferState.StartUploadFile;
            Assert.Equal(-1, other.CopyTo(tree["s.txt"], skipping, tree["skipped"]));
            Assert.False(tree.Exists("skipped"));

            // The destination handler changes the target path at upload start, so the data goes to
            // "redirected", "planned" is never created, and 5 bytes are reported.
            to.Progress += (s, e) => { if (e.State == TransferState.StartUploadFile) e.DestinationPath = tree["redirected"]; };
            Assert.Equal(5, other.CopyTo(tree["s.txt"], to, tree["planned"]));
            Assert.False(tree.Exists("planned"));
            Assert.Equal("s.txt", tree.Read("redirected"));
        }

        [Fact]
        public void SkipDuringTheDataStopsTheTransfer()
        {
            using TempTree tree = new TempTree();
            tree.Write("big", new string('x', 300000));
            DiskFileSystem from = new DiskFileSystem();
            // Skip on the first Downloading event stops the copy after that chunk.
            from.Progress += (s, e) => e.Skip = e.State == TransferState.Downloading;

            // Both the returned count and the partial file are 65536 bytes, one chunk of a
            // 300000-byte file.
            Assert.Equal(64 * 1024, from.CopyTo(tree["big"], new DiskFileSystem(), tree["part"]));
            Assert.Equal(64 * 1024, new FileInfo(tree["part"]).Length);
        }

        [Fact]
        public void StreamTransfersReadAndWriteFiles()
        {
            using TempTree tree = new TempTree();
            DiskFileSystem fs = new DiskFileSystem();

            Assert.Equal(10, fs.TransferDataFromStreamToFile(new MemoryStream(Encoding.ASCII.GetBytes("0123456789")), tree["f"]));
            Assert.Equal("0123456789", tree.Read("f"));
            MemoryStream read = new MemoryStream();
            // The 10 is the length to read, the whole file.
            Assert.Equal(10, fs.TransferDataFromFileToStream(tree["f"], 10, read));
            Assert.Equal("0123456789", Encoding.ASCII.GetString(read.ToArray()));
        }

        [Fact]
        public void OffsetAndLengthFormsMoveOnlyThePartAsked()
        {
            using TempTree tree = new TempTree();
            tree.Write("f", "0123456789");
            DiskFileSystem fs = new DiskFileSystem();
            IFileInfo file = fs.GetFileInfo(tree["f"]);

            MemoryStream part = new MemoryStream();
            // From offset 2 take 3 bytes of "0123456789", giving "234".
            Assert.Equal(3, fs.TransferDataFromFileToStream(file, 2, null, null, part, 3));
            Assert.Equal("234", Encoding.ASCII.GetString(part.ToArray()));

            // Two bytes taken from the stream at offset 1 are "bc"; written at file offset 4 they
            // replace "45" without truncating, giving "0123bc6789".
            Assert.Equal(2, fs.TransferDataFromStreamToFile(null, null, new MemoryStream(Encoding.ASCII.GetBytes("abcdef")), 1, file, 4, 2));
            Assert.Equal("0123bc6789", tree.Read("f"));
        }
    }
}
