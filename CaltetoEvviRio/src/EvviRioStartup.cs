namespace Calteto.EvviRio
{
	/// <summary>
	/// Start-up values shared with the DOS packages.
	/// </summary>
	public class EvviRioStartup
	{
		/// <summary>
		/// Values of a books' MenuRefresh.
		/// </summary>
		public class Refresh
		{
			/// <summary>
			/// The menus must be refreshed: the next launch passes <code>menus</code>.
			/// </summary>
			public const byte delta = 1;
		}
	}
}
