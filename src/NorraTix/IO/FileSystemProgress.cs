namespace NorraTix.IO
{
    /// <exclude/>
    public delegate void FileSystemProgressEventHandler ( object sender, FileSystemProgressEventArgs e );
}
