using System;

namespace NorraTix.IO
{
	/// <summary>
	/// Provides information about a RemoteFileSystemState change.
	/// </summary>
	[Serializable]
	public class RemoteFileSystemStateChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Both values are set only by the internal constructor, so handlers cannot change them.
		/// </summary>
		private readonly RemoteFileSystemState state;
		private readonly RemoteFileSystemState oldState;

		internal RemoteFileSystemStateChangedEventArgs( RemoteFileSystemState state, RemoteFileSystemState oldState )
		{
			this.state = state;
			this.oldState = oldState;
		}

		/// <summary>
		/// Gets the current state.
		/// </summary>
		/// <value>
		/// The RemoteFileSystemState enumeration value representing the current state.
		/// </value>
		public RemoteFileSystemState State
		{
			get { return this.state; }
		}

		/// <summary>
		/// Gets the old state that was replaced by the new state.
		/// </summary>
		/// <value>
		/// The RemoteFileSystemState enumeration value representing the state prior to the change.
		/// </value>
		public RemoteFileSystemState OldState
		{
			get { return this.oldState; }
		}
	}

	/// <exclude/>
	public delegate void RemoteFileSystemStateChangedEventHandler( object sender, RemoteFileSystemStateChangedEventArgs e );
}
