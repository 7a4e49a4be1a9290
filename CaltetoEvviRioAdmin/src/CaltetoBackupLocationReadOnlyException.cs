using System.Windows.Forms;

using Calteto.Diagnostics;

namespace Calteto.EvviRio.Admin
{
	/// <summary>
	/// Exception indicating the current location is read only
	/// </summary>
	public class CaltetoBackupLocationReadOnlyException : EvviRioExceptionBase
	{
		private static readonly string MESSAGE = ResourcesStrings.GetString("CaltetoBackupLocationReadOnlyException_ERROR_TEXT");
		
		public readonly string Location;

		/// <summary>
		/// Set the exceptions title
		/// </summary>
		public override string Title
		{
			get { return ResourcesStrings.GetString("CaltetoBackupLocationReadOnlyException_ERROR_TITLE"); }
		}

		/// <summary>
		/// Set the exceptions severity
		/// </summary>
		public override MessageBoxIcon Severity
		{ 
			get { return MessageBoxIcon.Warning; }
		}

		internal CaltetoBackupLocationReadOnlyException(string Location) :
			base(string.Format(MESSAGE, Location))
		{
			this.Location = Location;
		}
	}
}
