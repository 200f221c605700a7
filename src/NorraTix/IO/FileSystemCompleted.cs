namespace NorraTix.IO
{
	/// <exclude/>
	public delegate void ThreadsCompletedEventHandler ( object sender, ThreadsCompletedEventArgs e );

	/// <exclude/>
	public delegate void ThreadCompletedEventHandler( object sender, ThreadCompletedEventArgs e );
}
