/*
 * Looks up message text by name in this assembly's ExceptionStrings resources, through one
 * ResourceManager made by the static constructor, with each lookup bracketed by entry and exit
 * tracing.
 */
namespace Calteto.Diagnostics
{
	using System.Resources;


	
	internal sealed class ResourcesStrings
	{
		
		private static System.Resources.ResourceManager _ResourceStrings = null;

		static ResourcesStrings()
		{
			try
			{
				_ResourceStrings = new System.Resources.ResourceManager( "Calteto.Diagnostics.ExceptionStrings", System.Reflection.Assembly.GetExecutingAssembly() );
			}
			catch( System.Exception Error )
			{
				CaltetoDiag.ProcessTopLevelError( Error );
			}
		}

		private ResourcesStrings()
		{
		}
		
		internal static string GetString( string Name )
		{
			string Result = string.Empty;

			CaltetoDiag.ProgTraceEnter();
			try
			{
				// A name with no resource gives null.
				Result = _ResourceStrings.GetString( Name ); 
			}
			finally
			{
				CaltetoDiag.ProgTraceLeave();
			}

			return( Result );
		}

	}
}
