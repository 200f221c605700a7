/*
 * Checks that the search conditions pick the expected entries when passed to ListDirectory: name
 * masks, size and time ranges, and And and Or combinations. Each condition applies only to the
 * entry types it covers, by default files for size and everything for time, and an entry outside
 * that scope never matches, even inside an And. The last test checks the argument errors and their
 * messages.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace NorraTix.IO.Tests
{
    /// <summary>Search conditions.</summary>
    public class SearchConditionTests
    {
        /// <summary>
        /// Ordinal sorting puts upper case first, so "B.TXT" comes before "a.txt".
        /// </summary>
        static string[] List(DiskFileSystem fs, string path, SearchCondition condition)
            => fs.ListDirectory(path, condition).Cast<IFileInfo>().Select(i => i.Name).OrderBy(n => n, StringComparer.Ordinal).ToArray();

        [Fact]
        public void ConditionsSelectTheMatchingEntries()
        {
            using TempTree tree = new TempTree("a.txt", "B.TXT", "c.md", "long.log", "dir.txt/x");
            tree.Write("long.log", new string('x', 100));
            File.SetLastWriteTime(tree["c.md"], new DateTime(2000, 1, 1));
            DiskFileSystem fs = new DiskFileSystem();

            // Masks are separated by ';' and may carry spaces; matching ignores case, and the
            // directory dir.txt matches too.
            Assert.Equal(new[] { "B.TXT", "a.txt", "c.md", "dir.txt" }, List(fs, tree.Root, new NameSearchCondition("*.txt; ?.md")));
            // long.log was rewritten to 100 bytes, so only the three short files fit 0 to 10; the
            // directory is out of scope.
            Assert.Equal(new[] { "B.TXT", "a.txt", "c.md" }, List(fs, tree.Root, new SizeSearchCondition(0, 10)));
            // Only c.md had its write time set inside the range.
            Assert.Equal(new[] { "c.md" }, List(fs, tree.Root, new TimeSearchCondition(new DateTime(1999, 1, 1), new DateTime(2001, 1, 1))));
            Assert.Equal(new[] { "B.TXT", "a.txt" }, List(fs, tree.Root, new AndSearchCondition(new NameSearchCondition("*.txt"), new SizeSearchCondition(0, 10))));
            // The Or adds long.log, 100 bytes in the 50 to 200 range, to the "*.txt" names.
            Assert.Equal(new[] { "B.TXT", "a.txt", "dir.txt", "long.log" }, List(fs, tree.Root, new OrSearchCondition(new NameSearchCondition("*.txt"), new SizeSearchCondition(50, 200))));
        }

        [Fact]
        public void ItemsOutsideTheFileTypesDoNotMatch()
        {
            using TempTree tree = new TempTree("f", "d/x");
            File.CreateSymbolicLink(tree["l"], tree["f"]);
            DiskFileSystem fs = new DiskFileSystem();
            DateTime from = DateTime.MinValue, to = DateTime.MaxValue;

            // The size condition covers files only, so neither the directory nor the link matches.
            Assert.Equal(new[] { "f" }, List(fs, tree.Root, new SizeSearchCondition(0, long.MaxValue)));
            Assert.Equal(new[] { "d" }, List(fs, tree.Root, new TimeSearchCondition(from, to, SearchConditionFileTypes.Directory)));
            Assert.Equal(new[] { "l" }, List(fs, tree.Root, new TimeSearchCondition(from, to, SearchConditionFileTypes.Symlink)));
            Assert.Equal(new[] { "d", "f", "l" }, List(fs, tree.Root, new TimeSearchCondition(from, to)));
            // A directory is out of the size condition's scope, so the And leaves it out too.
            Assert.Empty(List(fs, tree.Root, new AndSearchCondition(new NameSearchCondition("d"), new SizeSearchCondition(0, long.MaxValue))));
        }

        [Fact]
        public void ArgumentErrors()
        {
            // The message ends with the parameter name, as ArgumentException appends it; a mask
            // with a path, or an And of one condition, is rejected.
            Assert.Equal(ErrorMessages.FileMasksEmptyMessage + " (Parameter 'fileMasks')", Assert.Throws<ArgumentException>(() => new NameSearchCondition(" ")).Message);
            Assert.StartsWith(ErrorMessages.FileMasksContainsPathMessage, Assert.Throws<ArgumentException>(() => new NameSearchCondition("dir/*.txt")).Message);
            Assert.StartsWith(ErrorMessages.AndSearchConditionMessage, Assert.Throws<ArgumentException>(() => new AndSearchCondition(new NameSearchCondition("*"))).Message);
        }
    }
}
