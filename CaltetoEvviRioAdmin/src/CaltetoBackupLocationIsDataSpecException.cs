using System.Windows.Forms;

using Calteto.Diagnostics;


namespace Calteto.EvviRio.Admin
{
	/// <summary>
	/// Exception indicating the backup location is the data spec location
	/// </summary>
	public class CaltetoBackupLocationIsDataSpecException : EvviRioExceptionBase
	{
		private static readonly string MESSAGE = ResourcesStrings.GetString("CaltetoBackupLocationIsDataSpecException_ERROR_TEXT");

		public readonly string Location;

		/// <summary>
		/// Set the exceptions title
		/// </summary>
		public override string Title
		{
			get { return ResourcesStrings.GetString("CaltetoBackupLocationIsDataSpecException_ERROR_TITLE"); }
		}

		/// <summary>
		/// Set the exceptions severity
		/// </summary>
		public override MessageBoxIcon Severity
		{ 
			get { return MessageBoxIcon.Warning; }
		}

		internal CaltetoBackupLocationIsDataSpecException(string Location) :
			base(string.Format(MESSAGE, Location))
		{
			this.Location = Location;
		}
	}
}
