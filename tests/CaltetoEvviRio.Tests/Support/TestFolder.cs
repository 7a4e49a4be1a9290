/*
 * Gives each test a folder of its own under the temp folder, named with a new GUID, and deletes it
 * with all its contents on Dispose, ignoring an IOException. Parallel test runs are turned off for
 * the whole assembly, because the tests share the program's static state and user folders.
 */
using System;
using System.IO;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Calteto.EvviRio.Tests
{
	/// <summary>A fresh folder under the temp folder, removed on Dispose.</summary>
	public sealed class TestFolder : IDisposable
	{
		public readonly string Path;

		public TestFolder()
		{
			Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "calteto-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path);
		}

		public string Combine(params string[] Parts)
		{
			string Result = Path;
			foreach (string Part in Parts)
			{
				Result = System.IO.Path.Combine(Result, Part);
			}
			return Result;
		}

		public void Dispose()
		{
			try { Directory.Delete(Path, true); } catch (IOException) { }
		}
	}
}
