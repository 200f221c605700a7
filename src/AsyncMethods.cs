/*
 * Caches reflected handles to methods of NorraTix.IO.FileSystem, each looked up once by name and
 * exact parameter type list when this class is first used. The methods can then be invoked through
 * MethodInfo instead of a direct call.
 */
using System;
using System.Reflection;
using NorraTix.IO;

internal class AsyncMethods
{
   /// <summary>
   /// Type.GetMethod with a Type array matches only a public method whose parameters are exactly
   /// these types in this order. If none matches, the field holds null instead of throwing.
   /// </summary>
   public static readonly MethodInfo GetDirectorySize = typeof( NorraTix.IO.FileSystem ).GetMethod( "GetDirectorySize", new Type[] { typeof( string ), typeof( bool ), typeof( SearchCondition ) } );
   public static readonly MethodInfo DeleteDirectory = typeof( NorraTix.IO.FileSystem ).GetMethod( "DeleteDirectory", new Type[] { typeof( string ), typeof( bool ), typeof( SearchCondition ) } );
   public static readonly MethodInfo SetCurrentDirectory = typeof( NorraTix.IO.FileSystem ).GetMethod( "SetCurrentDirectory", new Type[] { typeof( string ) } );
   public static readonly MethodInfo GetLastWriteTime = typeof( NorraTix.IO.FileSystem ).GetMethod( "GetLastWriteTime", new Type[] { typeof( string ) } );
   public static readonly MethodInfo FileExists = typeof( NorraTix.IO.FileSystem ).GetMethod( "FileExists", new Type[] { typeof( string ) } );
   public static readonly MethodInfo GetFileLength = typeof( NorraTix.IO.FileSystem ).GetMethod( "GetFileLength", new Type[] { typeof( string ) } );
   public static readonly MethodInfo GetFileInfo = typeof( NorraTix.IO.FileSystem ).GetMethod( "GetFileInfo", new Type[] { typeof( string ) } );
   /// <summary>
   /// The parameter order here is path, condition, then bool. GetDirectorySize above takes the bool
   /// before the condition, so each array must follow its own overload's order.
   /// </summary>
   public static readonly MethodInfo ListDirectory = typeof( NorraTix.IO.FileSystem ).GetMethod( "ListDirectory", new Type[] { typeof( string ), typeof( SearchCondition ), typeof( bool ) } );
   public static readonly MethodInfo ListName = typeof( NorraTix.IO.FileSystem ).GetMethod( "ListName", new Type[] { typeof( string ) } );
   public static readonly MethodInfo ListRawName = typeof( NorraTix.IO.FileSystem ).GetMethod( "ListRawName", new Type[] { typeof( string ) } );
   public static readonly MethodInfo Rename = typeof( NorraTix.IO.FileSystem ).GetMethod( "Rename", new Type[] { typeof( string ), typeof( string ) } );
   public static readonly MethodInfo SetLastWriteTime = typeof( NorraTix.IO.FileSystem ).GetMethod( "SetLastWriteTime", new Type[] { typeof( string ), typeof( DateTime ) } );
   /// <summary>
   /// This lookup puts a FileSystem as the first parameter, so a reflected call must supply another
   /// file system ahead of the two path strings.
   /// </summary>
   public static readonly MethodInfo Synchronize = typeof( NorraTix.IO.FileSystem ).GetMethod( "Synchronize", new Type[] { typeof( NorraTix.IO.FileSystem ), typeof( string ), typeof( string ), typeof( bool ), typeof( SyncOptions ) } );
   public static readonly MethodInfo CreateDirectory = typeof( NorraTix.IO.FileSystem ).GetMethod( "CreateDirectory", new Type[] { typeof( string ) } );
   public static readonly MethodInfo DeleteFile = typeof( NorraTix.IO.FileSystem ).GetMethod( "DeleteFile", new Type[] { typeof( string ) } );
   public static readonly MethodInfo DirectoryExists = typeof( NorraTix.IO.FileSystem ).GetMethod( "DirectoryExists", new Type[] { typeof( string ) } );
}
