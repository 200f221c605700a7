using System;
using System.IO;
using NorraTix.IO;

/// <summary>
/// Transfers a source folder's tree into a destination folder on the local disk, printing the
/// progress, then the transfer's statistics and the destination's size.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("Usage: NorraTix.IO.Example <source folder> <destination folder>");
            return 1;
        }
        if (!Directory.Exists(args[0]))
        {
            Console.Error.WriteLine("Source folder '{0}' does not exist.", args[0]);
            return 1;
        }

        // Two instances, so each side keeps its own statistics; the source reports the progress.
        DiskFileSystem source = DiskFileSystem.Default;
        DiskFileSystem destination = new DiskFileSystem();
        source.Progress += delegate(object sender, FileSystemProgressEventArgs e)
        {
            Console.WriteLine("{0,-26} {1} ({2} of {3} bytes)", e.State, e.SourcePath, e.BytesTransferred, e.Length);
        };

        TransferOptions options = new TransferOptions(true, true, true, null, FileExistsResolveAction.OverwriteAll, SymlinksResolveAction.Skip, true);
        try
        {
            FileSystem.TransferFiles(source, args[0], (IFileInfo[])null, destination, args[1], options);
        }
        catch (Exception x)
        {
            Console.Error.WriteLine("Transfer failed: {0}", x.Message);
            return 1;
        }

        FileSystemTransferStatistics statistics = source.LastTransferStatistics;
        Console.WriteLine("Files: {0} of {1} transferred, {2} skipped", statistics.FilesTransferred, statistics.TotalFiles, statistics.FilesSkipped);
        Console.WriteLine("Bytes: {0} of {1} transferred in {2} ms", statistics.BytesTransferred, statistics.TotalSize, statistics.ElapsedTime);
        Console.WriteLine("Destination size: {0} bytes", destination.GetDirectorySize(args[1]));
        return 0;
    }
}
