/*
 * Loads the MessageBoxTextStrings resources of this assembly once, in the static constructor, and
 * returns strings from them by name; a load failure is reported there.
 */
using System;
using System.Reflection;
using System.Resources;
using Calteto.Diagnostics;

namespace Calteto.EvviRio.Admin
{
	/// <summary>
	/// Summary description for ResourcesStrings.
	/// </summary>
	internal	sealed	class	ResourcesStrings
	{
		private	static	ResourceManager	_ResourceStrings = null;
		
		/// <summary>
		/// A name that is missing from the resources yields null, as ResourceManager.GetString
		/// returns.
		/// </summary>
		internal static	string GetString(string Name)
		{
			string	Value = string.Empty;
			CaltetoDiag.ProgTraceEnter();
			try
			{
				Value = _ResourceStrings.GetString(Name);
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}
			return Value;
		}
		static ResourcesStrings()
		{
			try
			{
				_ResourceStrings = new ResourceManager("Calteto.EvviRio.Admin.MessageBoxTextStrings", Assembly.GetExecutingAssembly());
			}
			catch (Exception Err)
			{
				CaltetoDiag.ProcessTopLevelError(Err);
			}
		}
		private ResourcesStrings()
		{
		}
	}
}
