/*
 * Checks the static FileSystemPath helpers, which join, split, normalize, quote and validate paths
 * and turn file masks into regular expressions. The second test covers the local and remote
 * validators with and without the CanBeEmpty forms. The last test raises one TransferConfirm
 * question by copying onto an existing file, then checks the rules its event arguments enforce on
 * the next action and the new name.
 */
using System;
using Xunit;

namespace NorraTix.IO.Tests
{
    /// <summary>The path helpers, and the rules of a transfer confirmation.</summary>
    public class PathAndConfirmTests
    {
        [Fact]
        public void PathHelpersSplitJoinAndCheckPaths()
        {
            // Combine joins with '/' and one separator; a rooted second part replaces the first, a
            // trailing "/." is dropped, another separator can be given, and a blank second part
            // returns the first.
            Assert.Equal("a/b", FileSystemPath.Combine("a", "b"));
            Assert.Equal("a/b", FileSystemPath.Combine("a/", "b"));
            Assert.Equal("/b", FileSystemPath.Combine("a", "/b"));
            Assert.Equal("a/b", FileSystemPath.Combine("a/.", "b"));
            Assert.Equal("a\\b", FileSystemPath.Combine("a", "b", '\\'));
            Assert.Equal("a", FileSystemPath.Combine("a", " "));
            // Both separators become the chosen one and doubled separators collapse to one.
            Assert.Equal("a/b/c", FileSystemPath.NormalizePath("a\\b//c"));
            Assert.Equal("a\\b", FileSystemPath.NormalizePath("a/b", '\\'));

            // SplitPath returns true when there is a directory part, giving "/" for a name under
            // the root; with none it returns false and an empty directory.
            Assert.True(FileSystemPath.SplitPath("/a/b.txt", out string directory, out string name));
            Assert.Equal(("/a", "b.txt"), (directory, name));
            Assert.True(FileSystemPath.SplitPath("/x", out directory, out name));
            Assert.Equal(("/", "x"), (directory, name));
            Assert.False(FileSystemPath.SplitPath("x", out directory, out name));
            Assert.Equal(("", "x"), (directory, name));
            // Either separator is accepted, and a path ending in a separator has an empty file
            // name.
            Assert.Equal("a/b", FileSystemPath.GetRemoteDirectoryName("a/b/c"));
            Assert.Equal("", FileSystemPath.GetRemoteDirectoryName("abc"));
            Assert.Equal("c", FileSystemPath.GetRemoteFileName("a\\b\\c"));
            Assert.Equal("", FileSystemPath.GetRemoteFileName("a/"));

            Assert.True(FileSystemPath.IsPathRooted("\\a"));
            Assert.False(FileSystemPath.IsPathRooted("a/b"));
            Assert.False(FileSystemPath.IsPathRooted(null));
            // Quotes are added only when the path holds a space, and a quoted path is not quoted
            // again.
            Assert.Equal("\"a b\"", FileSystemPath.EncloseWithQuotes("a b"));
            Assert.Equal("\"a b\"", FileSystemPath.EncloseWithQuotes("\"a b\""));
            Assert.Equal("ab", FileSystemPath.EncloseWithQuotes("ab"));

            // With false the mask ignores case; with true it is case-sensitive, must cover the
            // whole name, and "*.*" still matches a name with no dot.
            Assert.Matches(FileSystemPath.MaskToRegex("a?.TXT", false), "ab.txt");
            Assert.DoesNotMatch(FileSystemPath.MaskToRegex("a?.TXT", true), "ab.txt");
            Assert.DoesNotMatch(FileSystemPath.MaskToRegex("*.txt", true), "a.txt.bak");
            Assert.Matches(FileSystemPath.MaskToRegex("*.*", true), "noextension");
        }

        [Fact]
        public void ValidationRejectsNullEmptyAndIllegalPaths()
        {
            // Local paths reject null, blank and NUL; the CanBeEmpty form accepts "" but still
            // rejects NUL.
            Assert.Throws<ArgumentNullException>(() => FileSystemPath.ValidateLocalPath(null, "p"));
            Assert.Throws<ArgumentException>(() => FileSystemPath.ValidateLocalPath(" ", "p"));
            Assert.Throws<ArgumentException>(() => FileSystemPath.ValidateLocalPath("a\0", "p"));
            FileSystemPath.ValidateLocalPathCanBeEmpty("", "p");
            Assert.Throws<ArgumentException>(() => FileSystemPath.ValidateLocalPathCanBeEmpty("a\0", "p"));
            // Remote paths reject "" and control characters; the CanBeEmpty form accepts a blank
            // but not null.
            Assert.Throws<ArgumentException>(() => FileSystemPath.ValidateRemotePath("", "p"));
            Assert.Throws<ArgumentException>(() => FileSystemPath.ValidateRemotePath("a\u0010", "p"));
            FileSystemPath.ValidateRemotePathCanBeEmpty(" ", "p");
            Assert.Throws<ArgumentNullException>(() => FileSystemPath.ValidateRemotePathCanBeEmpty(null, "p"));
        }

        [Fact]
        public void ConfirmationChecksTheAnswerAndTheNewName()
        {
            using TempTree tree = new TempTree("s/x", "d/x");
            DiskFileSystem to = new DiskFileSystem();
            TransferConfirmEventArgs asked = null;
            // The handler keeps the arguments for later checks and answers Skip to the question.
            to.TransferConfirm += (s, e) => { asked = e; e.NextAction = TransferConfirmNextActions.Skip; };
            // Confirm on existing files makes the copy of s/x onto the existing d/x ask the
            // destination.
            TransferOptions options = new TransferOptions(false, true, true, null, FileExistsResolveAction.Confirm, SymlinksResolveAction.Skip, false);

            FileSystem.TransferFiles(new DiskFileSystem(), tree["s"], (IFileInfo[])null, to, tree["d"], options);

            Assert.Equal(TransferConfirmNextActions.Skip, asked.NextAction);
            // FollowLink alone is not offered, but a combination passes as long as one of its
            // flags is allowed.
            Assert.True(asked.CanPerform(TransferConfirmNextActions.Overwrite));
            Assert.False(asked.CanPerform(TransferConfirmNextActions.FollowLink));
            Assert.True(asked.CanPerform(TransferConfirmNextActions.FollowLink | TransferConfirmNextActions.Skip));
            Assert.Throws<ArgumentException>(() => asked.NextAction = TransferConfirmNextActions.FollowLink);
            // A new name must be a single non-empty name, with no separator or NUL.
            Assert.Throws<ArgumentNullException>(() => asked.NewName = null);
            Assert.Throws<ArgumentException>(() => asked.NewName = "");
            Assert.Throws<ArgumentException>(() => asked.NewName = "a/b");
            Assert.Throws<ArgumentException>(() => asked.NewName = "a\0b");
            asked.NewName = "y";
            Assert.Equal("y", asked.NewName);
            // Skip left d/x untouched; it still holds its own path "d/x".
            Assert.Equal("d/x", tree.Read("d/x"));
        }
    }
}
