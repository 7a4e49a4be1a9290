using System;
using System.Resources;
using System.Diagnostics;
using System.Windows.Forms;

namespace Calteto.Diagnostics
{
	public class CaltetoGeneralIOException : EvviRioExceptionBase
	{
		private string					m_Title = "Unexpected I/O Response";
		private MessageBoxIcon			m_Severity = MessageBoxIcon.Warning;

		public override string Title
		{
			get
			{
				return( m_Title );
			}
		}

		public override MessageBoxIcon Severity
		{
			get
			{
				return( m_Severity );
			}
		}

		/// <summary>
		/// Handler for any exceptions we don't have any other specific reason to give special
		/// attention to, but which need reporting to the user.
		/// Generates a warning dialog, with the error condition reported.
		/// </summary>
		/// <param name="IOError">The IO exception this exception is running to handle.</param>
		public CaltetoGeneralIOException( Exception IOError ) : base( IOError.Message, IOError )
		{
		}

		/// <summary>
		/// Handler for any exceptions we don't have any other specific reason to give special
		/// attention to, but which need reporting to the user.
		/// Generates a warning dialog, with the error condition reported.
		/// </summary>
		/// <param name="IOError">The IO exception this exception is running to handle.</param>
		/// <param name="Title">A non-standard title for the dialog.</param>
		public CaltetoGeneralIOException( Exception IOError, string Title)
			: base( IOError.Message, IOError )
		{
			m_Title = Title;
		}

		/// <summary>
		/// Handler for any exceptions we don't have any other specific reason to give special
		/// attention to, but which need reporting to the user.
		/// </summary>
		/// <param name="IOError">The IO exception this exception is running to handle.</param>
		/// <param name="Title">A non-standard title for the dialog.</param>
		/// <param name="Severity">The severity of error we are reporting.</param>
		public CaltetoGeneralIOException( Exception IOError, 
			string Title,
			MessageBoxIcon Severity ) : base( IOError.Message, IOError )
		{
			m_Title = Title;
			m_Severity = Severity;
		}
	}

	public class CaltetoRefreshMenuAlreadyInvokedException : EvviRioExceptionBase
	{
		public CaltetoRefreshMenuAlreadyInvokedException() : base( ErrorText( new StackFrame( true ).GetMethod().ReflectedType ) )
		{
		}
	}
}
