/*
 * Keeps transfer counters in internal fields that code inside the assembly can set, and exposes
 * each one through a get-only property, so outside callers can read the figures but not change
 * them.
 */
namespace NorraTix.IO
{
    public class FileSystemTransferStatistics 
    {
        /// <summary>
        /// Byte totals are long, while file counts, elapsed time and rate are int.
        /// </summary>
        internal long totalSize;
        internal int totalFiles;
        internal int filesTransferred;
        internal int filesSkipped;
        internal long bytesSkipped;
        internal long bytesTransferred;
        internal int elapsedTime;
        internal int bytesPerSecond;

        public long TotalSize { get { return totalSize; } }

        public int TotalFiles { get { return totalFiles; } }

        public int FilesTransferred { get { return filesTransferred; } }

        public long BytesTransferred { get { return bytesTransferred; } }

        public int FilesSkipped { get { return filesSkipped; } }

        public long BytesSkipped { get { return bytesSkipped; } }

        public int ElapsedTime { get { return elapsedTime; } }

        public int BytesPerSecond { get { return bytesPerSecond; } }
    }
}
