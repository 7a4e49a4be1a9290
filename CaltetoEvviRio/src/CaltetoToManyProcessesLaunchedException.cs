/*
 * Exception that the CaltetoProcess constructor throws once the shared launch counter reaches its
 * limit; it carries a fixed title, a warning icon and a message telling the user to end all
 * sessions and restart.
 */
using Calteto.Diagnostics;
using System.Windows.Forms;

namespace Calteto.EvviRio
{
	internal class CaltetoToManyProcessesLaunchedException : EvviRioExceptionBase
	{
		private readonly string m_Title = "Too many DOS Sessions";
		public override string Title
		{
			get { return m_Title; }
		}
		private readonly MessageBoxIcon m_Severity=MessageBoxIcon.Warning;
		public override MessageBoxIcon Severity
		{
			get{return m_Severity;}
		}
		public CaltetoToManyProcessesLaunchedException()
			:base("Too many DOS Sessions have been started. You will need to end all DOS Sessions and restart Evvirioager.")
		{
		}
	}
}
