/*
 * Exception for a restore where the package prefix stored in the current books record differs from
 * the one in the restored copy. Its message fills a resource format string with the location and
 * both prefixes, and the three values stay readable as public fields.
 */
using Calteto.Diagnostics;

namespace Calteto.EvviRio.Admin
{
	public class CaltetoPackageMismatchException : EvviRioExceptionBase
	{
		static readonly string MESSAGE = ResourcesStrings.GetString("CaltetoPackageMismatchException_ERROR_TEXT");

		public readonly string Location;
		public readonly string ExpectedPackage;
		public readonly string ErrorPackage;

		public override string Title
		{
			get
			{
				return ResourcesStrings.GetString("CaltetoNoBackupFilesException_ERROR_TITLE");
			}
		}
		public override System.Windows.Forms.MessageBoxIcon Severity
		{
			get{return System.Windows.Forms.MessageBoxIcon.Warning;}
		}

		/// <summary>
		/// The format string gets the location as {0}, the expected package as {1} and the package
		/// found as {2}.
		/// </summary>
		internal CaltetoPackageMismatchException(string Location, string ExpectedPackage, string ErrorPackage)
			:base(
			string.Format(
			MESSAGE,
			Location, ExpectedPackage, ErrorPackage
			)
			)
		{
			this.Location = Location;
			this.ExpectedPackage = ExpectedPackage;
			this.ErrorPackage = ErrorPackage;
		}
	}
}
