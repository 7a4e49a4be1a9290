/*
 * Turns a CaltetoProcess, whether finished or still running, into an error report. The constructor
 * copies the session, process ID, package, books suffix and menu path into readonly fields.
 * Message, Title and Severity then supply the text, the caption and the Stop icon for display.
 */
using System;
using Calteto.Diagnostics;
using System.Windows.Forms;
using System.Text;

namespace Calteto.EvviRio
{
	internal class CaltetoProcessExitException : EvviRioExceptionBase
	{
		private static readonly string NOT_SET_STRING = string.Empty;
		private const int NOT_SET_INT = -1;
        public const int PROCESS_STILL_RUNNING = -1 ;
        public readonly string Package;
		public readonly string Books;
		public readonly string MenuStructure;
		public readonly int ProcessID;
        public readonly int ExitCode;
		public readonly int SessionID;

		public CaltetoProcessExitException(CaltetoProcess p) : base(string.Empty)
		{
			Calteto.Diagnostics.CaltetoDiag.ProgTraceEnter();
			try
			{
				if (p!=null)
				{
					// Books stays null when the process has no books, and then prints as empty
					// text in Message.
					if (p.Books!=null)
					{
						this.Books= p.Books.Suffix;
					}
					this.Package= p.Package;
					this.MenuStructure=p.NodeText;
					this.ProcessID=p.ProcessID;
					this.SessionID=p.SessionID;
					// The exit code is read only after the process has exited; otherwise -1 is
					// stored, which Message's hex format shows as 0xFFFFFFFF.
					if (p.HasExited) 
					{
						this.ExitCode=p.ExitCode;
					} 
					else 
					{
						this.ExitCode=PROCESS_STILL_RUNNING;
					}
				} 
				else 
				{
					// Without a process, every text field is empty and every number is -1.
					this.Package=NOT_SET_STRING;
					this.Books= NOT_SET_STRING;
					this.MenuStructure=NOT_SET_STRING;
					this.ProcessID=NOT_SET_INT;
					this.SessionID=NOT_SET_INT;
					this.ExitCode=NOT_SET_INT;
				}
			}
			finally
			{
				Calteto.Diagnostics.CaltetoDiag.ProgTraceLeave();
			}
		}		
		public override string Message
		{
			get
			{
                StringBuilder sb = new StringBuilder(500);
				sb.AppendFormat("Session {0}, (Process ID={1}, has ended with an Exit Code of 0x{2:X}." + Environment.NewLine + "The session was for Package {3}, Books {4} and the Menu Option called was :-" + Environment.NewLine + "{5}" ,
					this.SessionID,this.ProcessID,this.ExitCode,this.Package,this.Books,this.MenuStructure);
				return sb.ToString();
			}
		}
        public override string Title
        {
            get
            {
                return ResourcesStrings.GetString("CaltetoProcessExitException_ERROR_TITLE");
            }
        }
		public override MessageBoxIcon Severity
		{
			get
			{
				return MessageBoxIcon.Stop;
			}
		}
	}
}
