using System;

namespace NorraTix.IO
{
	/// <exclude/>
	public delegate void ThreadsCompletedEventHandler ( object sender, ThreadsCompletedEventArgs e );

	/// <exclude/>
	public delegate void ThreadCompletedEventHandler( object sender, ThreadCompletedEventArgs e );

	/// <summary>
	/// Provides data for the ThreadsCompleted event, raised once every thread of a transfer has ended.
	/// </summary>
	public class ThreadsCompletedEventArgs : EventArgs
	{
	}

	/// <summary>
	/// Provides data for the ThreadCompleted event of the FileSystem.
	/// </summary>
	public class ThreadCompletedEventArgs : EventArgs
	{
		private readonly FileSystem fileSystem;
		private readonly Exception error;

		internal ThreadCompletedEventArgs( FileSystem fileSystem, Exception error )
		{
			this.fileSystem = fileSystem;
			this.error = error;
		}

		/// <summary>
		/// Gets the file system the thread worked with.
		/// </summary>
		public FileSystem FileSystem
		{
			get { return this.fileSystem; }
		}

		/// <summary>
		/// Gets the error that ended the thread, or null when it ended normally or was cancelled.
		/// </summary>
		public Exception Error
		{
			get { return this.error; }
		}
	}

	/// <summary>
	/// Provides data for the *Completed events; pass AsyncResult to the matching End method.
	/// </summary>
	public class AsyncMethodCompletedEventArgs : EventArgs
	{
		private readonly IAsyncResult asyncResult;

		internal AsyncMethodCompletedEventArgs( IAsyncResult asyncResult )
		{
			this.asyncResult = asyncResult;
		}

		/// <summary>
		/// Gets the IAsyncResult of the completed call.
		/// </summary>
		public IAsyncResult AsyncResult
		{
			get { return this.asyncResult; }
		}
	}

	/// <summary>
	/// The two file systems one thread of a multi-threaded transfer works with; pause the thread
	/// through SourceFileSystem, and stop it through either of them.
	/// </summary>
	public class SourceDestinationFileSystemsPair
	{
		private readonly FileSystem sourceFileSystem;
		private readonly FileSystem destinationFileSystem;

		internal SourceDestinationFileSystemsPair( FileSystem sourceFileSystem, FileSystem destinationFileSystem )
		{
			this.sourceFileSystem = sourceFileSystem;
			this.destinationFileSystem = destinationFileSystem;
		}

		/// <summary>
		/// Gets the source file system of the thread.
		/// </summary>
		public FileSystem SourceFileSystem
		{
			get { return this.sourceFileSystem; }
		}

		/// <summary>
		/// Gets the destination file system of the thread.
		/// </summary>
		public FileSystem DestinationFileSystem
		{
			get { return this.destinationFileSystem; }
		}
	}
}
