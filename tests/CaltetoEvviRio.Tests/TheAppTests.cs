using System;
using System.Reflection;
using Calteto.Diagnostics;
using Calteto.EvviRio.Admin;
using Xunit;

namespace Calteto.EvviRio.Tests
{
	/// <summary>The program's per-user settings, set up when TheApp is first used.</summary>
	public class TheAppTests
	{
		[Fact]
		public void WithoutAUserProfileTheSetUpShowsTheErrorAndCompletes()
		{
			FieldInfo DosFolder = typeof(TheApp).GetField("_UserAppRootFolderForDOS", BindingFlags.NonPublic | BindingFlags.Static);
			FieldInfo Key = typeof(TheApp).GetField("UserAppKey");
			object SavedFolder = DosFolder.GetValue(null);
			object SavedKey = Key.GetValue(null);
			string Profile = Environment.GetEnvironmentVariable("userprofile");
			try
			{
				// As at a first use: the folder is not set yet, and the profile folder is unknown.
				DosFolder.SetValue(null, null);
				Environment.SetEnvironmentVariable("userprofile", null);
				using (ModalDriver Driver = new ModalDriver())
				{
					typeof(TheApp).TypeInitializer.Invoke(null, null);
					Assert.IsType<frmUnexpectedErrorDialog>(Assert.Single(Driver.Dialogs));
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("userprofile", Profile);
				DosFolder.SetValue(null, SavedFolder);
				Key.SetValue(null, SavedKey);
			}
		}
	}
}
