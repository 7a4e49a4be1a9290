using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Calteto.EvviRio.Admin;
using Calteto.EvviRio.IO;

namespace Calteto.EvviRio.Tests
{
	/// <summary>
	/// The state the program starts from: the sample data root copied into a test folder, the
	/// user's own folders emptied, and the data root the program selected at start.
	/// </summary>
	internal static class Sandbox
	{
		private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

		public static string RepositoryFolder
		{
			get
			{
				DirectoryInfo Folder = new FileInfo(typeof(Sandbox).Assembly.Location).Directory;
				while (!Directory.Exists(Path.Combine(Folder.FullName, "stubs")))
				{
					Folder = Folder.Parent;
				}
				return Folder.FullName;
			}
		}

		/// <summary>A copy of stubs/sample-root in Folder, as Folder/sample.</summary>
		public static string SampleRoot(TestFolder Folder)
		{
			string Root = Folder.Combine("sample");
			Copy(new DirectoryInfo(Path.Combine(RepositoryFolder, "stubs", "sample-root")), Root);
			return Root;
		}

		/// <summary>
		/// The launcher stand-in, built with the tests, as {Root}/programs/{PFX}plnch.Exe for each
		/// package of the root, as stubs/make-sample.sh places it.
		/// </summary>
		public static void PlaceLaunchers(string Root)
		{
			string Programs = Path.Combine(Root, "programs");
			Directory.CreateDirectory(Programs);
			foreach (string Prefix in PackagesFile.GetPackagesAsHashTable(Root).Keys)
			{
				File.Copy(Path.Combine(Path.GetDirectoryName(typeof(Sandbox).Assembly.Location), "launcher.exe"), Path.Combine(Programs, Prefix + "plnch.Exe"));
			}
		}

		private static void Copy(DirectoryInfo From, string To)
		{
			Directory.CreateDirectory(To);
			foreach (FileInfo File in From.GetFiles())
			{
				File.CopyTo(Path.Combine(To, File.Name));
			}
			foreach (DirectoryInfo Child in From.GetDirectories())
			{
				Copy(Child, Path.Combine(To, Child.Name));
			}
		}

		/// <summary>Empties the user's folders, as for a user who never ran the program.</summary>
		public static void NewUser()
		{
			foreach (string Folder in new string[] { TheApp.UserAppRootFolderForWindows, TheApp.UserAppRootFolderForDOS })
			{
				if (Directory.Exists(Folder))
				{
					Directory.Delete(Folder, true);
				}
				Directory.CreateDirectory(Folder);
			}
			TheApp.GroupLevel = 0;
			TheApp.UserType = ' ';
		}

		/// <summary>The data root the program works on, as SelectDataRoot leaves it at the start.</summary>
		public static MasterDataSpec.MasterDriveSpecRow SelectRoot(string Root, string Title)
		{
			MasterDataSpec Spec = new MasterDataSpec();
			MasterDataSpec.MasterDriveSpecRow Row = Spec.MasterDriveSpec.NewMasterDriveSpecRow();
			Row.Title = Title;
			Row.NetworkHome = Root;
			Row.LocalHome = Path.Combine(TheApp.UserAppRootFolderForDOS, Title);
			Spec.MasterDriveSpec.Rows.Add(Row);
			typeof(frmMDIMain).GetField("_SelecteDataSpec", Hidden).SetValue(null, Row);
			Call(typeof(frmMDIMain), "CheckForRecentFolder");
			return Row;
		}

		public static object Call(object Target, string Method, params object[] Arguments)
		{
			Type Type = Target as Type ?? Target.GetType();
			MethodInfo Found = null;
			for (; Found == null && Type != null; Type = Type.BaseType)
			{
				Found = Type.GetMethod(Method, Hidden | BindingFlags.Public | BindingFlags.DeclaredOnly);
			}
			try
			{
				return Found.Invoke(Target is Type ? null : Target, Arguments);
			}
			catch (TargetInvocationException Error)
			{
				throw Error.InnerException;
			}
		}

		public static T Field<T>(object Target, string Name)
		{
			Type Type = Target.GetType();
			FieldInfo Found = null;
			for (; Found == null && Type != null; Type = Type.BaseType)
			{
				Found = Type.GetField(Name, Hidden | BindingFlags.Public | BindingFlags.DeclaredOnly);
			}
			return (T)Found.GetValue(Target);
		}

		/// <summary>Clicks a button or menu item of a form, by its field name.</summary>
		public static void Click(object Target, string Name)
		{
			object Control = Field<object>(Target, Name);
			if (Control is Button)
			{
				((Button)Control).PerformClick();
			}
			else
			{
				((MenuItem)Control).PerformClick();
			}
		}
	}
}
