/*
 * Checks that the books-in-use and DOS-session lock exceptions take their Message and Title from
 * the Calteto.Diagnostics.ExceptionStrings resources, so a renamed key or a changed format shows
 * up here.
 */
using System.Resources;
using Calteto.Diagnostics;
using Xunit;

namespace Calteto.EvviRio.Tests
{
	public class ExceptionStringsTests
	{
		[Fact]
		public void EvviRioExceptionTakesTitleAndTextFromExceptionStrings()
		{
			// Reads the same resource set the exceptions use, found through the assembly of
			// CaltetoDiag.
			ResourceManager Strings = new ResourceManager("Calteto.Diagnostics.ExceptionStrings", typeof(CaltetoDiag).Assembly);
			CaltetoBooksInUseException InUse = new CaltetoBooksInUseException("Main Company", "/data/root", "DOMAIN\\PC\\someone");
			Assert.Equal(string.Format(Strings.GetString("CaltetoBooksInUseException_ERROR_TEXT"), "Main Company", "/data/root", "DOMAIN\\PC\\someone"), InUse.Message);
			Assert.Equal(Strings.GetString("CaltetoBooksInUseException_ERROR_TITLE"), InUse.Title);

			// An empty third argument still gives a message that contains the company name.
			CaltetoLockedByDosSessionException ByDos = new CaltetoLockedByDosSessionException("Main Company", "/data/root", "");
			Assert.Contains("Main Company", ByDos.Message);
			Assert.Equal(Strings.GetString("CaltetoLockedByDosSessionException_ERROR_TITLE"), ByDos.Title);
			Assert.NotEqual(InUse.Title, ByDos.Title);
		}
	}
}
