/*
 * Numbers the stages of a transfer, with aliases sharing values so that upload, store, download,
 * copy and extract report the same stage numbers.
 */
namespace NorraTix.IO
	{
	public enum TransferState
		{
		None,
		BuildingDirectoryStructure,
		DirectoryStructureBuilt,
		StartUploadFile,
		StartStoringFile = StartUploadFile,
		Uploading,
		Storing = Uploading,
		FileUploaded,
		FileStored = FileUploaded,
		StartDownloadFile,
		StartCopyingFile = StartDownloadFile,
		StartExtractingFile = StartDownloadFile,
		Downloading,
		Extracting = Downloading,
		Copying = Downloading,
		FileDownloaded,
		FileCopied = FileDownloaded,
		FileExtracted = FileDownloaded,
		DeletingFile,
		DeletingDirectory,
		/// <summary>
		/// Set to 12, so no member has the value 11; the next two members become 13 and 14.
		/// </summary>
		Comparing = 12,
		StartComparingFile,
		FileCompared,
		}
	}
