/*
 * Opens AccManUsage.lck in a given folder with a chosen sharing mode, creating the file if needed,
 * and keeps it open until Dispose. While it is held, that sharing mode decides whether others can
 * open the same file. If the open fails with a plain IOException, the failure becomes one of two
 * exception types, depending on whether a shared or an exclusive hold was asked for. Other errors
 * are traced and rethrown.
 */
using System;
using System.IO;
using Calteto.Diagnostics;

namespace Calteto.EvviRio.IO
{
  /// <summary>
  /// Provides operational control of the .lck file for EvviRioWin usage locking
  /// </summary>
  public class UsageLockFile : IDisposable
  {
		#region Access

    public const string LOCK_FILE_NAME="AccManUsage.lck";

    public class AccLockFileSharedOpenedException : EvviRioRandomAccessExceptionBase
    {
      public readonly string FileName;

      /// <summary>
      /// The message is ErrorText for the class whose constructor is running, found through the
      /// current stack frame's method, with the lock file's path filled in.
      /// </summary>
      internal AccLockFileSharedOpenedException(string FileName, Exception Inner)
        : base(string.Format(EvviRioRandomAccessExceptionBase.ErrorText((new System.Diagnostics.StackFrame(true).GetMethod()).ReflectedType), FileName), Inner)
      { this.FileName=FileName; }

      public override System.Windows.Forms.MessageBoxIcon Severity
      {
        get { return System.Windows.Forms.MessageBoxIcon.Stop; }
      }
	  }

    public class AccLockFileExclusiveOpenedException : EvviRioRandomAccessExceptionBase
    {
      public readonly string FileName;

      internal AccLockFileExclusiveOpenedException(string FileName, Exception Inner)
        : base(string.Format(EvviRioRandomAccessExceptionBase.ErrorText((new System.Diagnostics.StackFrame(true).GetMethod()).ReflectedType), FileName), Inner)
      { this.FileName=FileName; }

      public override System.Windows.Forms.MessageBoxIcon Severity
      {
        get { return System.Windows.Forms.MessageBoxIcon.Stop; }
      }
	  }

    private string _FileName;
    private FileStream _FileStream=null; 

		#endregion

    #region Methods
    #region Construction

    public UsageLockFile(string FilePath, FileShare LockType)
    {
      _FileName=Path.Combine(FilePath, LOCK_FILE_NAME);

      try
      {
        // This open succeeds only if every earlier open of the file allows ReadWrite sharing.
        // LockType then decides which later opens this stream permits.
        _FileStream = File.Open(_FileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, LockType );
      }
      catch ( Exception e )
      {
        // The exact type is compared, so IOException subclasses such as FileNotFoundException skip
        // the mapping and are traced and rethrown.
        if ( e.GetType() == typeof(IOException) )
        {
          // A ReadWrite share request counts as a shared hold; any other share mode counts as
          // exclusive.
          if ( LockType == FileShare.ReadWrite )
            throw( new AccLockFileSharedOpenedException(_FileName, e) );
          else
            throw( new AccLockFileExclusiveOpenedException(_FileName, e) );
        }
        CaltetoDiag.TraceError( e );
        // throw; keeps the original exception and its stack trace.
        throw;
      }
    }

    #endregion

    #region Destruction

    public void Dispose()
    {
      try
      {
        if ( _FileStream != null )
        {
          try
          {
            // Errors while closing are swallowed and the field is cleared, so a second Dispose
            // does nothing.
            _FileStream.Close();
          }
          catch ( Exception )
          {
          }
          _FileStream=null;
        }
      }
      catch ( Exception )
      {
      }
    }
    
    #endregion

    #endregion
  }
}
