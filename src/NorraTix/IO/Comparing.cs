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
}
