/*
 * Looks up localized strings for this assembly from the embedded resource set named in the static
 * constructor. That constructor builds one shared ResourceManager, and every GetString call reads
 * through it, with trace enter and leave calls around the lookup.
 */
using System;
using System.Reflection;
using System.Resources;
using Calteto.Diagnostics;

namespace Calteto.EvviRio.IO
{
  /// <summary>
  /// Resource string manager for the IO project. Returns strings
  /// for the current language.
  /// </summary>
  internal sealed class ResourcesStrings
  {
    private static ResourceManager _ResourceStrings=null;

    internal static string GetString(string Name)
    {
      string R=String.Empty;
      CaltetoDiag.ProgTraceEnter();
      try
      {
        R=_ResourceStrings.GetString(Name);
      }
      finally
      {
        CaltetoDiag.ProgTraceLeave();
      }
      return R;
    }

    static ResourcesStrings()
    {
      try
      {
        _ResourceStrings = new ResourceManager("Calteto.EvviRio.IO.ExceptionStrings", Assembly.GetExecutingAssembly());
      }
      catch ( Exception e )
      {
        // If creating the manager fails, the error goes to the top-level handler and
        // _ResourceStrings stays null.
        CaltetoDiag.ProcessTopLevelError(e);
      }
    }

    private ResourcesStrings()
    {
    }
  }
}
