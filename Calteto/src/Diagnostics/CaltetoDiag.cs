/*
 * Central static diagnostics for the application. The static constructor names the current user,
 * prunes older AccMan*.log files in the temp folder and registers two file listeners with Trace:
 * one timestamps every line, the other receives indented method entry and exit lines. The Trace*
 * methods write categorised text through Trace to every registered listener, and info and warning
 * output is gated by the LogWriterSwitch level. ProgTraceEnter and ProgTraceLeave are called in
 * pairs around a method body, so nested calls show up as deeper indentation in the trace file.
 * ProcessTopLevelError reports a caught exception to the user, and OnAllDone closes both
 * listeners.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Collections;
using System.Windows.Forms;

namespace Calteto.Diagnostics
{
	public sealed class CaltetoDiag
	{
		/// <summary>
		/// Stack frame index of the method that called ProgTraceEnter or ProgTraceLeave, since
		/// frame 0 is the tracing method itself.
		/// </summary>
		private const int CALLING_METHOD		= 1;
		/// <summary>
		/// Longest ThisUser value kept; longer identifiers keep only their trailing characters.
		/// </summary>
		private const int MAX_IDENTIFIER_LENGTH = 64;

		public const string CATEGORY_ERROR		= "ERROR";
		public const string CATEGORY_WARNING	= "WARNING";
		public const string CATEGORY_INFO		= "INFO";

		/// <summary>
		/// Set true only at the end of a successful static constructor; while it is false the
		/// ProgTrace methods write nothing.
		/// </summary>
		private static readonly bool								m_LoggingEnabled = false;
		private static CaltetoDiagTextWriterTraceListener				m_LogWriter		= null;
		private static TextWriterTraceListener						m_TraceWriter   = null;
		private	static System.Diagnostics.TraceSwitch				m_TraceSwitch	= null;
		/// <summary>
		/// Direction recorded by the latest ProgTraceEnter or ProgTraceLeave, shared by all
		/// threads; each of those calls returns the value from before its own.
		/// </summary>
		private static ProgTraceDirection							LastDirection	= ProgTraceDirection.In;

		public static readonly string LogFileName;
		public static readonly string TraceFileName;
		public static readonly string ThisUser;

		public static bool									 LoggingEnabled{ get{ return m_LoggingEnabled; } }
		public	static System.Diagnostics.TraceSwitch		 TraceSwitch{ get{ return m_TraceSwitch; } }

		/// <summary>
		/// Orders FileInfo objects newest first by creation time, so after sorting index 0 is the
		/// most recent file; equal times compare as 0.
		/// </summary>
		private class DateCompare : IComparer
		{
			#region IComparer Members

			public int Compare(object a,
				object b)
			{
				int Result = 0;
				FileInfo File1 = (FileInfo)a;
				FileInfo File2 = (FileInfo)b;

				if( File1.CreationTime.Ticks > File2.CreationTime.Ticks )
				{
					Result = -1;
				}
				else if( File1.CreationTime.Ticks < File2.CreationTime.Ticks )
				{
					Result = 1;
				}

				return( Result );
			}

			#endregion

		}

		/// <summary>
		/// Listener for the log file that puts the current date and time and a tab before each line
		/// written through WriteLine.
		/// </summary>
		private class CaltetoDiagTextWriterTraceListener : TextWriterTraceListener
		{
			public CaltetoDiagTextWriterTraceListener(string FileName,
				string Name) : base( FileName, Name )
			{
			}

			private void WriteHeader()
			{
				Write( System.DateTime.Now + "\t" );
			}

			public override void WriteLine(object o)
			{
				WriteHeader();
				base.WriteLine (o);
			}

			public override void WriteLine(string Text)
			{
				WriteHeader();
				base.WriteLine (Text);
			}

			/// <summary>
			/// Writes a separator line without the timestamp header and swallows any error there,
			/// so the base Close still releases the file.
			/// </summary>
			public override void Close()
			{
				try
				{
					base.WriteLine( "==============================================================================" );
					Flush();
				}
				catch( System.Exception )
				{
				}
				finally
				{
					base.Close ();
				}
			}
		}

		public enum ProgTraceDirection
		{
			In,
			Out
		};

		/// <summary>
		/// Writes at INFO category whatever the switch level is, unlike TraceInfo, which needs Info
		/// or Verbose.
		/// </summary>
		public static void TraceAlways( string Text )
		{
			try
			{
				System.Diagnostics.Trace.WriteLine( Text, CATEGORY_INFO );
			}
			catch( System.Exception )
			{
				// Don't care!
			}
		}

		public static void TraceInfo( string Text )
		{
			if( m_TraceSwitch.TraceInfo )
			{
				try
				{
					System.Diagnostics.Trace.WriteLine( Text, CATEGORY_INFO );
				}
				catch( System.Exception )
				{
					// don't care
				}
			}
		}

		public static void TraceWarning( string Text )
		{
			if( m_TraceSwitch.TraceWarning )
			{
				try
				{
					System.Diagnostics.Trace.WriteLine( Text, CATEGORY_WARNING );
				}
				catch( System.Exception )
				{
				}
			}
		}

		/// <summary>
		/// Errors are written whatever the switch level is.
		/// </summary>
		public static void TraceError( string Text )
		{
			try
			{
				System.Diagnostics.Trace.WriteLine( Text, CATEGORY_ERROR );
			}
			catch( System.Exception )
			{
			}
		}

		public static void TraceError( System.Exception Error )
		{
			try
			{
				// Message, source and stack trace are joined with blank lines between them and
				// written as one ERROR entry.
				TraceError( Error.Message + 
					System.Environment.NewLine +
					System.Environment.NewLine +
					Error.Source + 
					System.Environment.NewLine +
					System.Environment.NewLine +
					Error.StackTrace );
			}
			catch( System.Exception )
			{
			}
		}

		public static void ProcessTopLevelError( System.Exception Error )
		{
			ProgTraceEnter();

			frmUnexpectedErrorDialog	UnexpectedError = null;

			try
			{
				// Exceptions derived from EvviRioExceptionBase are reported plainly: their
				// Severity picks both the trace category and the message box icon.
				if( Error is EvviRioExceptionBase )
				{
					EvviRioExceptionBase CaltetoError = (EvviRioExceptionBase)Error;
					// MessageBoxIcon.Stop and Hand share the value of Error, so subclasses
					// returning Stop are traced as errors; Exclamation and Asterisk likewise match
					// Warning and Information, and any other icon traces nothing but still shows
					// the box.
					switch( CaltetoError.Severity )
					{
						case MessageBoxIcon.Error:
							TraceError( Error.Message );
							break;

						case MessageBoxIcon.Warning:
							TraceWarning( Error.Message );
							break;

						case MessageBoxIcon.Information:
							TraceInfo( Error.Message );
							break;
					}

					// With an active form the box is owned by it and stays in front of it;
					// otherwise the box is shown unowned.
					if( System.Windows.Forms.Form.ActiveForm != null )
					{
						MessageBox.Show( System.Windows.Forms.Form.ActiveForm, CaltetoError.Message, CaltetoError.Title, MessageBoxButtons.OK, CaltetoError.Severity );
					}
					else
					{
						MessageBox.Show( CaltetoError.Message, CaltetoError.Title, MessageBoxButtons.OK, CaltetoError.Severity );
					}
				}
				else
				{
					// Any other exception is traced in full and then shown in the modal
					// unexpected-error dialog.
					TraceError( Error );
					UnexpectedError = new frmUnexpectedErrorDialog( Error );

					UnexpectedError.ShowDialog();
				}
			}
			catch( System.Exception )
			{
				// If reporting itself throws, the original exception's full text is still traced.
				TraceError( Error.ToString() );
			}
			finally
			{
				ProgTraceLeave();

				// The dialog is disposed after ProgTraceLeave whether or not ShowDialog returned
				// normally.
				if( UnexpectedError != null )
				{
					UnexpectedError.Dispose();
				}
				UnexpectedError = null;
			}
		}

		/// <summary>
		/// Closes the log listener, which appends its separator line, then the trace listener,
		/// ignoring close failures, and clears both fields and the switch.
		/// </summary>
		public static void OnAllDone()
		{
			if( m_LogWriter != null )
			{
				try
				{
					m_LogWriter.Close();
				}
				catch( System.Exception )
				{
				}
				m_LogWriter = null;
			}

			if( m_TraceWriter != null )
			{
				try
				{
					m_TraceWriter.Close();
				}
				catch( System.Exception )
				{
				}
				m_TraceWriter = null;
			}

			m_TraceSwitch = null;
		}
		
		public static ProgTraceDirection ProgTraceEnter()
		{
			// Entry lines are written only when logging started and the switch is Verbose; the
			// lock stops threads from interleaving their indent changes and writes.
			if( m_LoggingEnabled && m_TraceSwitch.TraceVerbose )
			{
				lock( m_TraceWriter )
				{
					StackFrame	Frame = new System.Diagnostics.StackTrace().GetFrame(CALLING_METHOD);

					try
					{
						string	ProcName = Frame.GetMethod().DeclaringType + "::" + Frame.GetMethod().Name;

						// Indent rises before the + line and falls after the matching - line in
						// ProgTraceLeave, so a method's entry and exit share one indent. For
						// example, starting at level 1 with IndentSize 4, an outermost method's
						// lines sit 8 spaces in and a method it calls 12.
						m_TraceWriter.IndentLevel++;
						m_TraceWriter.WriteLine( "+" + ProcName + " " + DateTime.Now );
						m_TraceWriter.Flush();
					}
					catch( System.Exception )
					{
					}
					finally
					{
					}
				}
			}
			ProgTraceDirection	Ret = LastDirection;
			LastDirection = ProgTraceDirection.In;
			return( Ret );
		}

		public static ProgTraceDirection ProgTraceEnter(object[] ParamNames,
			object[] Params)
		{
			ProgTraceDirection	Ret = ProgTraceEnter();

			try
			{
				if( m_LoggingEnabled == true )
				{
					if( m_TraceSwitch.TraceInfo || m_TraceSwitch.TraceVerbose )
					{
						// Names and values are paired by index up to ParamNames.Length and written
						// through Trace, so they reach both listeners; any exception from the loop
						// is swallowed.
						for( int i=0; i < ParamNames.Length; i++ )
						{
							System.Diagnostics.Trace.WriteLine( string.Format( "Param: {0}\nValue: {1}", ParamNames[ i ], Params[ i ] ) );
						}
					}
				}
			}
			catch( System.Exception )
			{
				// Don't Care!!!
			}

			return( Ret );
		}

		public static ProgTraceDirection ProgTraceEnter(Hashtable Params)
		{
			ProgTraceDirection	Ret = ProgTraceEnter();

			// A null table writes nothing beyond the entry line; pairs come out in Hashtable
			// enumeration order, not insertion order.
			if( Params != null && m_LoggingEnabled == true )
			{
				if( m_TraceSwitch.TraceInfo || m_TraceSwitch.TraceVerbose )
				{
					IDictionaryEnumerator Pairs = Params.GetEnumerator();
					while( Pairs.MoveNext() )
					{
						System.Diagnostics.Trace.WriteLine( string.Format( "Param: {0}\nValue: {1}", Pairs.Key.ToString(), Pairs.Value ) );
					}
				}
			}

			return( Ret );
		}

		public static ProgTraceDirection ProgTraceLeave()
		{
			if( m_LoggingEnabled && m_TraceSwitch.TraceVerbose )
			{
				lock( m_TraceWriter )
				{
					StackFrame	Frame = new System.Diagnostics.StackTrace().GetFrame(CALLING_METHOD);

					try
					{
						string	ProcName = Frame.GetMethod().DeclaringType + "::" + Frame.GetMethod().Name;

						m_TraceWriter.WriteLine( "-" + ProcName + " " + DateTime.Now );
						m_TraceWriter.IndentLevel--;
						m_TraceWriter.Flush();
					}
					catch( System.Exception )
					{
					}
					finally
					{
					}
				}
			}
			ProgTraceDirection	Ret = LastDirection;
			LastDirection = ProgTraceDirection.Out;
			return( Ret );
		}

		public static bool Assert( System.Exception Error,
			StackFrame TraceFrame )
		{
			return( true );
		}

		static CaltetoDiag()
		{
			try
			{
				String	ThisIdentifier;
				ThisIdentifier = Environment.GetEnvironmentVariable( "USERDOMAIN" )+
					"\\" +
					Environment.GetEnvironmentVariable( "COMPUTERNAME" )+
					"\\" +
					Environment.GetEnvironmentVariable( "USERNAME" );

				// For example, a 70-character identifier gives Substring(6), keeping its last 64
				// characters.
				if( ThisIdentifier.Length > MAX_IDENTIFIER_LENGTH )
				{
					ThisUser = ThisIdentifier.Substring( ThisIdentifier.Length-MAX_IDENTIFIER_LENGTH );
				}
				else
				{
					ThisUser = ThisIdentifier;
				}

				// Purge Out Any Dated Log Files
				try
				{
					FileInfo[]	LogFiles = new DirectoryInfo( Path.GetTempPath() ).GetFiles( "AccMan*.log" );

					// After the newest-first sort, the loop deletes from the end down to index 22,
					// keeping the 22 newest matching files; with 30 files, indices 22 to 29, the 8
					// oldest, are removed. The pattern matches both log and trace file names.
					Array.Sort( LogFiles, new DateCompare() );

					for( int i=LogFiles.Length-1;
						i > 21;
						i-- )
					{
						// Remove old .log files...
						try
						{
							LogFiles[ i ].Delete();
						}
						catch( System.Exception )
						{
							// Don't Care!!!
						}
					}
				}
				catch( System.Exception )
				{
					// Don't Care!!!
				}

				// Its level comes from the LogWriterSwitch entry in the application configuration.
				m_TraceSwitch = new TraceSwitch( "LogWriterSwitch", "Log Writer Swtich" );

				// Setup the Logging Files
				DateTime	Now = DateTime.Now;

				// Colons in the time are replaced because Windows file names cannot contain them;
				// both files share one start time, so runs begun in different seconds get separate
				// pairs.
				LogFileName = Path.Combine( Path.GetTempPath(), ("AccManLog " + Now.ToLongDateString() + " " + Now.ToLongTimeString().Replace( ":", "_" ) + ".log" ) );
				TraceFileName = Path.Combine( Path.GetTempPath(), ("AccManTrace " + Now.ToLongDateString() + " " + Now.ToLongTimeString().Replace( ":", "_" ) + ".log") );

				m_LogWriter = new CaltetoDiagTextWriterTraceListener( LogFileName, "LogWriter" );
				m_TraceWriter = new TextWriterTraceListener( TraceFileName, "TraceWriter" );

				// Base indent that ProgTraceEnter raises and ProgTraceLeave lowers.
				m_TraceWriter.IndentSize = 4;
				m_TraceWriter.IndentLevel = 1;

				// Install the writers.
				Trace.Listeners.Add( m_LogWriter );
				Trace.Listeners.Add( m_TraceWriter );

				// Now log what we know about the installation...
				Trace.WriteLineIf( m_TraceSwitch.TraceInfo,
					"Application Started (Build " +
					System.Windows.Forms.Application.ProductVersion +
					") by " +
					Environment.UserName +
					" on " +
					Environment.MachineName +
					" Running " +
					Environment.OSVersion +
					" (Framework Ver " +
					Environment.Version + 
					")" ); 
				Trace.WriteLine( string.Format( "Trace Level Set To {0} ({1})",
					m_TraceSwitch.Level,
					(int)m_TraceSwitch.Level ) );

				// Reached only if every step above succeeded; any exception skips it and shows the
				// warning below, while listeners already added stay registered.
				m_LoggingEnabled = true;
			}
			catch( System.Exception Error )
			{
 				MessageBox.Show( "An Error occurred attempting to open log files I need to write diagnostics to. Reason: -" + 
					Environment.NewLine +
					Error.Message +
					Environment.NewLine +
					Environment.NewLine +
					"I will attempt to continue working without logging enabled.",
					"Unable To Open Log Files",
					MessageBoxButtons.OK,
					MessageBoxIcon.Warning,
					MessageBoxDefaultButton.Button1 );
			}
		}

		private CaltetoDiag()
		{
		}
	}
}
