using System;
using System.Reflection;
using System.Threading;
using NorraTix.IO;

/// <summary>
/// One asynchronous call of a FileSystem method: BeginOperation runs it on a pool thread, and
/// EndOperation waits for it and hands back its result, or the exception it threw as the result
/// value.
/// </summary>
internal class AsyncInvocation : IAsyncResult
{
   private readonly FileSystem owner;
   private readonly MethodInfo methodInfo;
   private readonly AsyncCallback callback;
   private readonly object state;
   private readonly object[] parameters;
   private readonly ManualResetEvent completedEvent = new ManualResetEvent( false );
   private volatile bool completed;
   private object result;
   private int endCalled;

   public AsyncInvocation( FileSystem owner, MethodInfo methodInfo, AsyncCallback callback, object state, object[] parameters )
   {
      // A null handle is an AsyncMethods field whose overload was not found.
      if( methodInfo == null )
         throw new ArgumentNullException( "methodInfo", string.Format( ErrorMessages.AsyncMethodNotFoundMessage, string.Empty ) );

      this.owner = owner;
      this.methodInfo = methodInfo;
      this.callback = callback;
      this.state = state;
      this.parameters = parameters;
   }

   public void BeginOperation()
   {
      ThreadPool.QueueUserWorkItem( Run );
   }

   private void Run( object unused )
   {
      try
      {
         this.result = this.methodInfo.Invoke( this.owner, this.parameters );
      }
      catch( TargetInvocationException x )
      {
         this.result = x.InnerException;
      }
      catch( Exception x )
      {
         this.result = x;
      }

      // Completed and signalled before the callback runs, so a callback may call End at once.
      this.completed = true;
      this.completedEvent.Set();
      if( this.callback != null )
         this.callback( this );
   }

   /// <summary>
   /// Waits for the call and returns its result. Only the file system and method that began the
   /// call may end it, and only once.
   /// </summary>
   public object EndOperation( FileSystem owner, MethodInfo methodInfo )
   {
      if( owner != this.owner || methodInfo != this.methodInfo )
         throw new ArgumentException( string.Format( ErrorMessages.InvalidAsyncResultMessage, methodInfo.Name ), "asyncResult" );

      if( Interlocked.Exchange( ref this.endCalled, 1 ) != 0 )
         throw new InvalidOperationException( string.Format( ErrorMessages.EndCalledTwiceMessage, methodInfo.Name ) );

      this.completedEvent.WaitOne();
      return this.result;
   }

   public object AsyncState
   {
      get { return this.state; }
   }

   public WaitHandle AsyncWaitHandle
   {
      get { return this.completedEvent; }
   }

   public bool CompletedSynchronously
   {
      get { return false; }
   }

   public bool IsCompleted
   {
      get { return this.completed; }
   }
}
