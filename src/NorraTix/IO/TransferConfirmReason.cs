/*
 * Lists the reasons a transfer can ask for confirmation, covering directory, file and
 * symbolic-link problems.
 */
namespace NorraTix.IO
	{
	public enum TransferConfirmReason
		{
		InvalidDirectoryName,
		CannotCreateDirectory,
		DirectoryNotFound,
		InaccessibleDirectory,
		InvalidFileName,
		FileNotFound,
		FileTransferFailed,
		FileAlreadyExists,
		RecursiveSymlink,
		SymlinkDetected,
		CannotResolveSymlink,
		LinkNotFound,
		NotSupported
		}
	}
