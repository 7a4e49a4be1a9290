using System;
using System.IO;
using System.Diagnostics;
using System.Resources;
using System.Windows.Forms;

namespace Calteto.Diagnostics
{
	public class CaltetoBooksInUseException : EvviRioExceptionBase
	{
		public readonly string InUseBy;
		public readonly string DataFolder;
		public readonly string BooksTitle;

		/// <summary>
		/// Exception Thrown when an operation attempts to Exclusively open
		/// some instance data but another user or application instance currently
		/// has some of the required physical files exclusively locked.
		/// </summary>
		/// <param name="BooksTitle">What we're trying to open the data for</param>
		/// <param name="DataFolder">Where the data is to be opened from</param>
 		/// <param name="InUseBy">Who is currently open on that data folder.</param>
		public CaltetoBooksInUseException( string BooksTitle, 
			string DataFolder, 
			string InUseBy )
			: base( string.Format( ErrorText( new StackFrame( true ).GetMethod().ReflectedType ), BooksTitle, DataFolder, InUseBy ) )
		{
			this.InUseBy = InUseBy;
			this.DataFolder = DataFolder;
			this.BooksTitle = BooksTitle;
		}
	}

	public class CaltetoObtainFileLockException : EvviRioExceptionBase
	{
		public readonly string FileName;

		/// <summary>
		/// An exception returned when an exclusive lock on the requested file
		/// cannot be obtained. The remaining detail of this exception is
		/// defined by the resource string 'CaltetoObtainFileLockException'.
		/// </summary>
		/// <param name="FileName">The file name of the file we failed to lock.</param>
		/// <param name="Inner">The exception that details what actually happened.</param>
		public CaltetoObtainFileLockException( string FileName,
			Exception Inner )
			: base( string.Format( ErrorText( new StackFrame( true ).GetMethod().ReflectedType ), FileName ), Inner )
		{
			this.FileName = FileName;
		}
	}

	public class CaltetoBooksExclusivlyOpenedException : EvviRioExceptionBase
	{
		public readonly string LockedByMenu;
		public readonly string SelectedMenu;
		public readonly string BooksTitle;
		/// <summary>
		/// An Exception thrown when 'some other,' application menu comand handler already has exclusively opened some
		/// data instance for usage (that we really need to).
		/// </summary>
		public CaltetoBooksExclusivlyOpenedException( string BooksTitle, string SelectedMenu, string LockedByMenu ) : base( string.Format( ErrorText( new StackFrame( true ).GetMethod().ReflectedType ), SelectedMenu, BooksTitle, LockedByMenu ) )
		{
			this.SelectedMenu = SelectedMenu;
			this.BooksTitle = BooksTitle;
			this.LockedByMenu = LockedByMenu;
		}
	}

	public class CaltetoExclusiveOpenDeniedException : EvviRioExceptionBase
	{
		public readonly string SelectedMenu;
		public readonly string BooksTitle;

		public CaltetoExclusiveOpenDeniedException( string BooksTitle, string SelectedMenu ) : base( string.Format( ErrorText( new StackFrame( true ).GetMethod().ReflectedType ), BooksTitle, SelectedMenu ) )
		{
			this.BooksTitle = BooksTitle;
			this.SelectedMenu = SelectedMenu;
		}
	}

	public class CaltetoNoDataFoldersException : EvviRioExceptionBase
	{
		public readonly string DataSpec;

		public override MessageBoxIcon Severity
		{
			get
			{
				return( MessageBoxIcon.Stop );
			}
		}

		/// <summary>
		/// Exception thrown when we attempt to use a data folder that does not exist.
		/// </summary>
		/// <param name="DataSpec">Conventional Name of the data folder, (ie AccData, BookData etc).</param>
		public CaltetoNoDataFoldersException( string DataSpec ) : base( string.Format( ErrorText( new StackFrame( true ).GetMethod().ReflectedType ), DataSpec ) )
		{
			this.DataSpec = DataSpec;
		}
	}

	public class CaltetoNoProgramFolderException : EvviRioExceptionBase
	{
		public readonly string DataSpec;

		public override MessageBoxIcon Severity
		{
			get
			{
				return( MessageBoxIcon.Stop );
			}
		}

		/// <summary>
		/// An exception thrown when we attempt to use a from non-existent program folder.
		/// </summary>
		/// <param name="DataSpec">The conventional name of a data folder (AccData, BookData etc).</param>
		public CaltetoNoProgramFolderException( string DataSpec ) : base( string.Format( ErrorText( new StackFrame( true ).GetMethod().ReflectedType ), DataSpec ) )
		{
			this.DataSpec = DataSpec;
		}
	}

	public abstract class CaltetoFileNotFoundException : EvviRioExceptionBase
	{
		protected readonly FileInfo _File;

		public override MessageBoxIcon Severity
		{
			get
			{
				return( MessageBoxIcon.Stop );
			}
		}

		/// <summary>
		/// Base class for Exceptions thrown when we a file can't be found.
		/// </summary>
		/// <param name="File">The file information we were looking for.</param>
		/// <param name="Message">The body of the error message text.</param>
		protected CaltetoFileNotFoundException( FileInfo File, string Message ) : base( Message )
		{
			_File = File;
		}

		protected CaltetoFileNotFoundException( string FileDetails,
			FileInfo File ) : base( string.Format( ErrorText( new StackFrame( true ).GetMethod().ReflectedType ), FileDetails, File.Name, File.DirectoryName ))
		{
			_File = File;
		}
	}

	public class AccBatchFileNotFoundException : CaltetoFileNotFoundException
	{
		/// <summary>
		/// Exception for not finding the Manbooks batch file.
		/// </summary>
		public AccBatchFileNotFoundException() : base( ErrorText( new StackFrame( true ).GetMethod().ReflectedType ), new FileInfo( Environment.CurrentDirectory + @"\smtl.bat" ) )
		{
		}
	}

	public class AccPackageExeFileNotFoundException : CaltetoFileNotFoundException
	{
		/// <summary>
		/// An exception thrown when a package's .exe cannot be found.
		/// </summary>
		/// <param name="PackageExe">The full path and filename the package's exe should have been in.</param>
		public AccPackageExeFileNotFoundException( string PackageExe ) : base( ErrorText( new StackFrame( true ).GetMethod().ReflectedType ), new FileInfo( PackageExe ) )
		{
		}
	}

	public class AccSecFileNotFoundException : CaltetoFileNotFoundException
	{
		/// <summary>
		/// An exception thrown when we cannot find a package's .sec file.
		/// </summary>
		/// <param name="SecFile">Fully qualified path and filename of the expected .sec file.</param>
		public AccSecFileNotFoundException( string SecFile ) : base( string.Format( ErrorText( new StackFrame( true ).GetMethod().ReflectedType ), SecFile ), new FileInfo( SecFile ) )
		{
		}
	}

	public class AccBatchManBooksFileNotFoundException : CaltetoFileNotFoundException
	{
		/// <summary>
		/// An Exception thrown when the supporting .exe for our batch ManBooks menu items isn't found.
		/// </summary>
		/// <param name="ManBooksFile">Fully qualified path and filename of the expected missing file.</param>
		public AccBatchManBooksFileNotFoundException( string ManBooksFile ) : base( "batch Manbooks", new FileInfo( ManBooksFile ) )
		{
		}
	}

	public class CaltetoNoPrintersDefinedException : EvviRioExceptionBase
	{
		public CaltetoNoPrintersDefinedException()
			: base( ErrorText( new StackFrame( true ).GetMethod().ReflectedType ) )
		{
		}
	}

	public class CaltetoNoPrintersException : EvviRioExceptionBase
	{
		public CaltetoNoPrintersException( Exception Inner ) : base( string.Format( ErrorText( new StackFrame( true ).GetMethod().ReflectedType ), Inner.Message ), Inner )
		{
		}
	}

	public class CaltetoPageLengthException : EvviRioExceptionBase
	{
		public readonly string PageLength;
		public readonly int MinRange;
		public readonly int MaxRange;

		public CaltetoPageLengthException( string PageLength, int Max, int Min ) : base( string.Format( ErrorText( new StackFrame( true ).GetMethod().ReflectedType ), PageLength, Min, Max ) )
		{
			MaxRange = Max;
			MinRange = Min;
			this.PageLength = PageLength;
		}
	}

	public class CaltetoNoRootDataFolderException : EvviRioExceptionBase
	{
		public readonly string PortfolioTitle;
		public readonly DirectoryInfo PortfolioFolder;

		public override MessageBoxIcon Severity
		{
			get
			{
				return( MessageBoxIcon.Stop );
			}
		}

		/// <summary>
		/// Exception thrown when we ask a init file manager object to create a data file name, but the root data folder doesn't actually exist.
		/// </summary>
		/// <param name="PortfolioTitle">The name of the 'portfolio' (book set) we were attempting to reference.</param>
		/// <param name="PortfolioFolder">The folder (supposedly) at the root of the data folders.</param>
		public CaltetoNoRootDataFolderException( string PortfolioTitle, DirectoryInfo PortfolioFolder ) : base( string.Format( ErrorText( new StackFrame( true ).GetMethod().ReflectedType ), PortfolioTitle, PortfolioFolder ) )
		{
			this.PortfolioTitle = PortfolioTitle;
			this.PortfolioFolder = PortfolioFolder;
		}
	}
}
