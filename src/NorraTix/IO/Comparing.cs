using System.IO;
using System.Security.Cryptography;

namespace NorraTix.IO
{
    public abstract class FileComparer
    {
        /// <summary>
        /// Returns true when the two files count as matching under this rule.
        /// </summary>
        public abstract bool Compare(IFileInfo x, IFileInfo y);

        /// <summary>
        /// Addition is a synonym for the &amp; operator, so a + b and a &amp; b both build an AND
        /// of the two comparers.
        /// </summary>
        public static FileComparer operator +(FileComparer a, FileComparer b) { return new AndFileComparer(new FileComparer[] { a, b }); }

        public static FileComparer operator &(FileComparer a, FileComparer b) { return new AndFileComparer(new FileComparer[] { a, b }); }

        public static FileComparer operator |(FileComparer a, FileComparer b) { return new OrFileComparer(new FileComparer[] { a, b }); }

        public static FileComparer operator !(FileComparer a) { return new NotFileComparer(a); }
    }

    public class AndFileComparer : FileComparer
    {
        private readonly FileComparer[] comparers;

        public AndFileComparer(params FileComparer[] comparers) { this.comparers = comparers; }

        public override bool Compare(IFileInfo x, IFileInfo y)
        {
            // Stops at the first comparer that reports a mismatch, so later comparers are not
            // called; an empty array yields true.
            foreach (var comparer in comparers) if (!comparer.Compare(x, y)) return false;
            return true;
        }
    }

    public class OrFileComparer : FileComparer
    {
        private readonly FileComparer[] comparers;

        public OrFileComparer(params FileComparer[] comparers) { this.comparers = comparers; }

        public override bool Compare(IFileInfo x, IFileInfo y)
        {
            // Stops at the first comparer that reports a match, so later comparers are not called;
            // an empty array yields false.
            foreach (var comparer in comparers) if (comparer.Compare(x, y)) return true;
            return false;
        }
    }

    public class NotFileComparer : FileComparer
    {
        private readonly FileComparer comparer;

        public NotFileComparer(FileComparer comparer) { this.comparer = comparer; }

        public override bool Compare(IFileInfo x, IFileInfo y)
        {
            return !comparer.Compare(x, y);
        }
    }

    /// <summary>
    /// Files count as equal when their lengths are equal.
    /// </summary>
    public class FileSizeComparer : FileComparer
    {
        public override bool Compare(IFileInfo x, IFileInfo y)
        {
            return x.Length == y.Length;
        }
    }

    /// <summary>
    /// Files count as equal when their bytes are equal. Each file is read through its own file
    /// system and only a hash of its content is kept.
    /// </summary>
    public class FileContentComparer : FileComparer
    {
        public override bool Compare(IFileInfo x, IFileInfo y)
        {
            if (x.Length != y.Length)
                return false;

            return CryptographicOperations.FixedTimeEquals(Hash(x), Hash(y));
        }

        static byte[] Hash(IFileInfo file)
        {
            using (SHA256 sha = SHA256.Create())
            using (CryptoStream stream = new CryptoStream(Stream.Null, sha, CryptoStreamMode.Write))
            {
                file.FileSystem.TransferDataFromFileToStream(file, null, null, stream, true);
                stream.FlushFinalBlock();
                return sha.Hash;
            }
        }
    }

    /// <summary>
    /// Files count as equal when their attributes are equal.
    /// </summary>
    public class FileAttributesComparer : FileComparer
    {
        public override bool Compare(IFileInfo x, IFileInfo y)
        {
            return x.Attributes == y.Attributes;
        }
    }

    /// <summary>
    /// Files count as equal when their names are equal, ignoring case unless told otherwise.
    /// </summary>
    public class FileNameComparer : FileComparer
    {
        private readonly bool ignoreCase;

        public FileNameComparer() : this(true) { }

        /// <param name="ignoreCase">false to compare names case-sensitively.</param>
        public FileNameComparer(bool ignoreCase) { this.ignoreCase = ignoreCase; }

        public override bool Compare(IFileInfo x, IFileInfo y)
        {
            return string.Compare(x.Name, y.Name, ignoreCase) == 0;
        }
    }

    /// <summary>
    /// Files count as equal when their last write times are equal.
    /// </summary>
    public class FileLastWriteTimeComparer : FileComparer
    {
        public override bool Compare(IFileInfo x, IFileInfo y)
        {
            return x.LastWriteTime == y.LastWriteTime;
        }
    }
}
