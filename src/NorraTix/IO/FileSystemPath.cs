using System;
using System.Text.RegularExpressions;

namespace NorraTix.IO
{
	/// <summary>
	/// Provides static helper function for checking and manipulating directory names and paths.
	/// </summary>
	public static class FileSystemPath
	{
		internal static readonly char[] WildcardCharacters = new char[] { '*', '?' };
		internal static readonly char[] SeparatorCharacters = new char[] { '/', '\\' };
		internal static char[] InvalidLocalPathChars = System.IO.Path.GetInvalidPathChars();
		/// <summary>
		/// Remote paths reject only this fixed set of control characters. Local paths use the
		/// platform list above instead.
		/// </summary>
		internal static readonly char[] InvalidRemotePathChars = new char[] { '\0', '\u0008', '\u0010', '\u0011', '\u0012', '\u0014', '\u0015', '\u0016', '\u0017', '\u0018', '\u0019', };

		/// <summary>
		/// Convert a wildcard pattern to a regular expression.
		/// </summary>
		/// <param name="pattern">Pattern consists of '*' and '?' wildcards.</param>
		/// <param name="caseSensitive">Specify to use case-sensitive match or not.</param>
		/// <returns>Regular expression object that matches the wildcard pattern.</returns>
		public static Regex MaskToRegex(string pattern, bool caseSensitive)
		{
			RegexOptions options = caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase;

			// "*.*" should match even if there is no "." in the file name.
			if (pattern == "*.*")
				pattern = "*";

			// Escaping first makes '.', '+' and other regex metacharacters in the mask match
			// literally. Escape turns '*' into "\*" and '?' into "\?", which the next line turns
			// back into wildcards. Example: "a?.txt" becomes "^a.\.txt$".
			pattern = Regex.Escape(pattern);
			pattern = pattern.Replace("\\*", ".*").Replace("\\?", ".");

			// Anchoring at both ends makes the mask match the whole name, not a substring.
			return new Regex("^" + pattern + "$", options);
		}

		/// <summary>
		/// Check whether the specified path is rooted or not.
		/// </summary>
		/// <param name="remotePath">The path to check.</param>
		/// <returns>true if the specified path is a full path; false otherwise.</returns>
		public static bool IsPathRooted(string remotePath)
		{
			// A null or empty path counts as relative rather than being rejected.
			if (string.IsNullOrEmpty(remotePath))
				return false;

			// Only a leading separator counts as rooted, so a drive-letter path such as "C:\x"
			// returns false.
			char firstChar = remotePath[0];
			return (firstChar == '/' || firstChar == '\\');
		}

		/// <summary>
		/// Replace all backslashes with forward slashes and remove duplicated forward slashes from
		/// the specified path.
		/// </summary>
		/// <param name="remotePath">The path to normalize.</param>
		/// <returns>The normalized path.</returns>
		public static string NormalizePath(string remotePath)
		{
			return NormalizePath(remotePath, '/');
		}

		/// <summary>
		/// Replace all backslashes or forward slashes according to the specified separator and remove duplicated forward slashes from
		/// the specified path.
		/// </summary>
		/// <param name="remotePath">The path to normalize.</param>
		/// <param name="separator">Specifies the directory separator to use.</param>
		/// <returns>The normalized path.</returns>
		public static string NormalizePath(string remotePath, char separator)
		{
			if (remotePath == null)
				throw new ArgumentNullException("remotePath");

			// Quick return if the path is empty.
			if (remotePath.Length == 0)
				return remotePath;

			// The other separator is swapped for the chosen one. For example, with '/' the path
			// "a\b" becomes "a/b".
			char replacedChar = (separator == '/') ? '\\' : '/';
			string result = remotePath.Replace(replacedChar, separator);
			// Pairs are collapsed until none is left, so "a//b" and "a///b" both become "a/b".
			while (result.Contains(separator + separator.ToString()))
				result = result.Replace(separator + separator.ToString(), separator.ToString());
			return result;
		}

		/// <summary>
		/// Combines two paths.
		/// </summary>
		/// <param name="path1">A path.</param>
		/// <param name="path2">A path to combine with path1.</param>
		/// <param name="separator">The char to use for path separator.</param>
		/// <returns>Combined path.</returns>
		public static string Combine(string path1, string path2, char separator)
		{
			if (path1 == null)
				throw new ArgumentNullException("path1");

			if (path2 == null)
				throw new ArgumentNullException("path2");

			// A whitespace-only side counts as empty, and the other side is returned unchanged.
			if (path1.Trim().Length == 0)
				return path2;

			if (path2.Trim().Length == 0)
				return path1;

			// A path2 that starts with a separator is treated as rooted and replaces path1
			// entirely.
			char firstCharInPath2 = path2[0];
			if (firstCharInPath2 == '/' || firstCharInPath2 == '\\')
				return path2;

			int path1Length = path1.Length;
			char lastCharInPath1 = path1[path1Length - 1];
			// No separator is added when path1 already ends with one: "a/" + "b" gives "a/b".
			if (lastCharInPath1 == '/' || lastCharInPath1 == '\\')
				return path1 + path2;

			// A trailing "." is handled as the current directory: "a/." + "b" gives "a/b", and "."
			// + "b" gives "b". A name that merely ends in a dot keeps it: "a." + "b" gives "a./b".
			if (lastCharInPath1 == '.')
			{
				if (path1Length > 1)
				{
					char secondLastCharInPath1 = path1[path1Length - 2];
					if (secondLastCharInPath1 == '/' || secondLastCharInPath1 == '\\')
						return path1.Substring(0, path1Length - 1) + path2;

					return path1 + separator + path2;
				}

				return path2;
			}

			return path1 + separator + path2;
		}

		/// <summary>
		/// Combines two paths.
		/// </summary>
		/// <param name="path1">A path.</param>
		/// <param name="path2">A path to combine with path1.</param>
		/// <returns>Combined path.</returns>
		public static string Combine(string path1, string path2)
		{
			// Uses '/', so the result follows remote-path style.
			return Combine(path1, path2, '/');
		}

		/// <summary>
		/// This function in intended for DOS and Windows only. It encloses the specified remote path 
		/// with quotes if the path contains a space and it is not already enclosed.
		/// </summary>
		/// <param name="remotePath">The path to check.</param>
		/// <returns>The return value is the same as remotePath parameter if remotePath does not contain a space
		/// or is already enclosed in quotes. Otherwise, it is remotePath with quote in the beginning and the end.</returns>
		public static string EncloseWithQuotes(string remotePath)
		{
			// remotePath[0] is read only when the path contains a space, so the string cannot be
			// empty there. A null path throws from Contains.
			if (remotePath.Contains(" ") && remotePath[0] != '\"')
				remotePath = '\"' + remotePath + '\"';

			return remotePath;
		}

		#region Validation

		/// <summary>
		/// Check the specified path and raise an exception if it is invalid.
		/// </summary>
		/// <param name="path">The path to check.</param>
		/// <param name="paramName">The name of the parameter that is to be checked.</param>
		public static void ValidateLocalPath(string path, string paramName)
		{
			// Checks run in this order: null, illegal characters, then blank. A whitespace-only
			// path is rejected as empty.
			if (path == null)
				throw new ArgumentNullException(paramName, ErrorMessages.PathNullMessage);

			if (path.IndexOfAny(InvalidLocalPathChars) >= 0)
				throw new ArgumentException(ErrorMessages.IllegalPathCharsMessage, paramName);

			if (path.Trim().Length == 0)
				throw new ArgumentException(ErrorMessages.PathEmptyMessage, paramName);
		}

		/// <summary>
		/// Check the specified path and raise an exception if it contains an invalid path.
		/// </summary>
		/// <param name="path">The path to check.</param>
		/// <param name="paramName">The name of the parameter that is to be checked.</param>
		public static void ValidateLocalPathCanBeEmpty(string path, string paramName)
		{
			// Same checks as ValidateLocalPath, but an empty or whitespace-only path passes.
			if (path == null)
				throw new ArgumentNullException(paramName, ErrorMessages.PathNullMessage);

			if (path.IndexOfAny(InvalidLocalPathChars) >= 0)
				throw new ArgumentException(ErrorMessages.IllegalPathCharsMessage, paramName);
		}

		/// <summary>
		/// Check the specified path and raise an exception if it is invalid.
		/// </summary>
		/// <param name="path">The path to check.</param>
		/// <param name="paramName">The name of the parameter that is to be checked.</param>
		public static void ValidateRemotePath(string path, string paramName)
		{
			// Same checks as ValidateLocalPath, made against the fixed remote character set.
			if (path == null)
				throw new ArgumentNullException(paramName, ErrorMessages.PathNullMessage);

			if (path.IndexOfAny(InvalidRemotePathChars) >= 0)
				throw new ArgumentException(ErrorMessages.IllegalPathCharsMessage, paramName);

			if (path.Trim().Length == 0)
				throw new ArgumentException(ErrorMessages.PathEmptyMessage, paramName);
		}

		/// <summary>
		/// Check the specified path and raise an exception if it contains an invalid path.
		/// </summary>
		/// <param name="path">The path to check.</param>
		/// <param name="paramName">The name of the parameter that is to be checked.</param>
		public static void ValidateRemotePathCanBeEmpty(string path, string paramName)
		{
			// Same as ValidateRemotePath, but an empty or whitespace-only path passes.
			if (path == null)
				throw new ArgumentNullException(paramName, ErrorMessages.PathNullMessage);

			if (path.IndexOfAny(InvalidRemotePathChars) >= 0)
				throw new ArgumentException(ErrorMessages.IllegalPathCharsMessage, paramName);
		}

		#endregion Validation

		#region Remote Path Utility

		/// <summary>
		/// Returns the directory information for the specified path string.
		/// </summary>
		/// <param name="path">The path of a file or directory.</param>
		/// <returns>Directory information for path.</returns>
		public static string GetRemoteDirectoryName(string path)
		{
			// Both '/' and '\' count as separators. Examples: "a/b/c" gives "a/b", "/a" gives "/",
			// "/" gives "/", "a/" gives "a", and "abc" gives "".
			FileSystemPath.ValidateRemotePathCanBeEmpty(path, "path");

			int result = path.LastIndexOfAny(SeparatorCharacters);
			if (result == 0)
				return path.Substring(0, 1);
			return (result == -1) ? string.Empty : path.Substring(0, result);
		}

		/// <summary>
		/// Returns the file name of the specified path string.
		/// </summary>
		/// <param name="path">The path of a file or directory.</param>
		/// <returns>The characters after the last directory character in path.</returns>
		public static string GetRemoteFileName(string path)
		{
			// "a/b.txt" gives "b.txt". A path that ends with a separator gives "". A path with no
			// separator is returned as is.
			FileSystemPath.ValidateRemotePathCanBeEmpty(path, "path");

			int index = path.LastIndexOfAny(SeparatorCharacters);
			if (index == -1)
			{
				return path;
			}
			else
			{
				return path.Substring(index + 1);
			}
		}

		/// <summary>
		/// Split a file path to directory path and file name.
		/// </summary>
		/// <param name="path">The path to split.</param>
		/// <param name="directoryName">The returned value of directory path.</param>
		/// <param name="fileName">The returned value of the remainder after the specified directory path has been removed.</param>
		/// <returns>true if the specified path contains a directory separator, false otherwise.</returns>
		public static bool SplitPath(string path, out string directoryName, out string fileName)
		{
			// Splits at the same point as GetRemoteDirectoryName and GetRemoteFileName. "/x" gives
			// "/" and "x", "a/b" gives "a" and "b", and both return true. "x" gives "" and "x" and
			// returns false.
			FileSystemPath.ValidateRemotePathCanBeEmpty(path, "path");

			int index = path.LastIndexOfAny(SeparatorCharacters);
			if (index == 0)
			{
				directoryName = path.Substring(0, 1);
				fileName = path.Substring(index + 1);
				return true;
			}
			else if (index != -1)
			{
				directoryName = path.Substring(0, index);
				fileName = path.Substring(index + 1);
				return true;
			}
			else
			{
				directoryName = string.Empty;
				fileName = path;
				return false;
			}
		}

		#endregion Remote Path Utility
	}
}
