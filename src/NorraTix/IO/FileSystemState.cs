namespace NorraTix.IO
{
	/// <summary>
	/// The different state for the RemoteFileSystem.
	/// </summary>
   public enum RemoteFileSystemState
   {
      /// <summary> Not connected.</summary>
      Disconnected,
      /// <summary> Connecting.</summary>
      Connecting,
      /// <summary> Connected.</summary>
      Connected,
      /// <summary> Waiting for jobs.</summary>
      Idle,
      /// <summary> Sending data to remote.</summary>
      Sending,
      /// <summary> Reading data from remote.</summary>
      Reading,
      /// <summary> Processing.</summary>
      Processing,
      /// <summary> When the object is disposed.</summary>
      Disposed,
   }

   /// <summary>
   /// Unknown is listed first, so it is the zero value and the default of an unset field.
   /// </summary>
   public enum RemoteServerOs
   {
      /// <summary> Unknown operating system.</summary>
      Unknown,
      /// <summary> Windows-based operating system.</summary>
      Windows,
      /// <summary> Unix-based operating system.</summary>
      Unix
   }
}
