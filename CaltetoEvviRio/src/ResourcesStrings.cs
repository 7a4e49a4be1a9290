/*
 * Gives static access to the message-box strings held in the assembly's embedded resource table,
 * plus a diagnostic that renders any named assembly's resource table as HTML. The static
 * constructor creates the shared ResourceManager once, before first use, and GetString looks names
 * up in it for the current UI culture.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Resources;
using Calteto.Diagnostics;
using System.Reflection;

namespace Calteto.EvviRio
{
	internal sealed class ResourcesStrings
	{
		private const string RESOURCE_NAME = "EvviRio.MessageBoxTextStrings";
		private static ResourceManager _ResourceStrings = null;

		private ResourcesStrings()
		{
		}
		internal static string Dump(string name, string res)
		{
            Assembly.GetExecutingAssembly().GetManifestResourceNames();
            // Loads the assembly given by name and opens its embedded stream res + ".resources";
            // if that stream is missing, the reader's constructor throws.
            System.Resources.ResourceReader r = new System.Resources.ResourceReader(Assembly.Load(name).GetManifestResourceStream(res + ".resources"));
			System.Collections.IDictionaryEnumerator d = r.GetEnumerator();
			System.Text.StringBuilder sb = new System.Text.StringBuilder(string.Empty,1000);
            sb.Append("<html>" + Environment.NewLine);
            sb.Append("<head><title>" + res + "</title></head>");
            sb.Append("<body>" + Environment.NewLine);
            sb.Append("<table border='1'>" + Environment.NewLine);
            sb.Append("<tr><th>Key</th><th>Value</th></tr>" + Environment.NewLine);
            while (d.MoveNext())
            {
                sb.Append("<tr>" + Environment.NewLine);
                sb.Append("<td>" + Environment.NewLine);
                sb.Append(d.Key);
                sb.Append("</td>" + Environment.NewLine);
                sb.Append("<td>" + Environment.NewLine);
                sb.Append(d.Value);
                sb.Append("</td>" + Environment.NewLine);
                sb.Append("</tr>" + Environment.NewLine);
                sb.Append(Environment.NewLine);
            }
            r.Close();
            sb.Append(Environment.NewLine + "</table>");
            sb.Append(Environment.NewLine + "</body>" + Environment.NewLine + "</html>");
            // The HTML, one table row per key and value, is also put on the clipboard, and the
            // true argument keeps it there after the program exits.
            Clipboard.SetDataObject(sb.ToString(), true);

			return sb.ToString();
		}

		static ResourcesStrings()
		{
			try
			{
				_ResourceStrings = new ResourceManager(RESOURCE_NAME, Assembly.GetExecutingAssembly()); 
			}
			catch (Exception  e)
			{
				// On failure the error is reported and the manager is left null, after which every
				// GetString call throws.
				CaltetoDiag.ProcessTopLevelError(e);
				_ResourceStrings = null;
			}
		}
		internal static string GetString(string Name)
		{
			string val = string.Empty;
			Calteto.Diagnostics.CaltetoDiag.ProgTraceEnter();
			try
			{
				// A name missing from the table yields null rather than an exception.
				val = _ResourceStrings.GetString(Name);
			}
			finally
			{
				Calteto.Diagnostics.CaltetoDiag.ProgTraceLeave();
			}
			return val;
		}


	}
}
