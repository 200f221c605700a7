/*
 * Holds user-facing message texts as compile-time constants. Those with {0} or {1} are composite
 * format templates for string.Format, filled with a path, operation, property or method-name
 * fragment.
 */
using System;

internal static class ErrorMessages
{
	public const string OperationCancelledMessage = "The operation was cancelled.";
	public const string CreateDirectoryFailedMessage = "Unable to create directory '{0}'.";
	public const string TransferFileFailedMessage = "Unable to transfer file '{0}'.";
	public const string FileAlreadyExistsMessage = "File '{0}' already exists.";
	public const string LinkFoundMessage = "Link '{0}' found.";
	public const string RecursiveLinkDetectedMessage = "Recursive link or duplicate item '{0}' detected. This might be caused my an incorrect setting in the TransferOptions object, please make sure there is no duplicate item in the list of files to transfer and the buildTree parameter does cause any confliction.";
	public const string LinkNotFoundMessage = "Link '{0}' not found.";
	public const string CustomCompareNullComparerMessage = "CustomCompare mode selected but the custom Comparer is null reference.";
	public const string SyncComparerNullMessage = "Comparer in SyncOptions is null reference.";
	/// <summary>
	/// These three are passed unformatted by the FileSystemPath validators and
	/// TransferConfirmEventArgs.NewName, so they carry no placeholders.
	/// </summary>
	public const string IllegalPathCharsMessage = "Illegal characters in path.";
	public const string PathEmptyMessage = "Path cannot be empty.";
	public const string PathNullMessage = "Path cannot be null.";
	/// <summary>
	/// The AndSearchCondition constructor uses this text as is when it gets null or fewer than two
	/// conditions.
	/// </summary>
	public const string AndSearchConditionMessage = "An AndSearchCondition requires at least two conditions.";
	public const string FileMasksEmptyMessage = "The fileMasks is an empty string, or contains only whitespace.";
	public const string FileMasksContainsPathMessage = "The fileMasks contains a path.";
	public const string OperationNotSupportedMessage = "The '{0}' operation is not supported.";
	/// <summary>
	/// Needs two arguments, {0} the property name and {1} the file; formatting it with only one
	/// throws FormatException.
	/// </summary>
	public const string PropertyNotAvailableMessage = "This '{0}' property is not available for file '{1}' because it does not exist or inaccessible.";
	public const string AsyncCallExceptionMessage = "Asynchronous call exception.";
	/// <summary>
	/// {0} takes the bare operation name because the text already prepends End; given GetFileInfo,
	/// it reads EndGetFileInfo.
	/// </summary>
	public const string EndCalledTwiceMessage = "End{0} can only be called once for each asynchronous operation.";
	public const string AsyncMethodNotFoundMessage = "Unable to asynchronously call non-existant method {0}.";
	/// <summary>
	/// Both {0} slots come from one argument, so the Begin and End names always share the same
	/// operation.
	/// </summary>
	public const string InvalidAsyncResultMessage = "The IAsyncResult object supplied to End{0} was not returned from the corresponding Begin{0} method on this class.";
	public const string FileOrDirectoryNotFoundMessage = "File or directory '{0}' not found";
}
