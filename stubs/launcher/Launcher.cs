// Stands in for the package launcher {PFX}plnch.Exe, a DOS program not rebuilt here.
// make-sample.sh copies this exe to {root}/programs/{PFX}plnch.Exe; the manager starts it in the portfolio folder.
// It appends one line to launcher.log there (arguments, working folder, EVVIRIO-* and CALTETO-VERSION),
// stays up LAUNCHER_SECONDS seconds (default 5) and exits with LAUNCHER_EXIT_CODE (default 0).
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;

static class Launcher
{
    static int Main(string[] args)
    {
        StringBuilder line = new StringBuilder();
        line.AppendFormat("{0:yyyy-MM-dd HH:mm:ss} args=[{1}] cwd={2}",
            DateTime.Now, string.Join(" ", args), Environment.CurrentDirectory);
        ArrayList names = new ArrayList();
        foreach (DictionaryEntry e in Environment.GetEnvironmentVariables())
        {
            string name = (string)e.Key;
            if (name.StartsWith("EVVIRIO-") || name == "CALTETO-VERSION")
                names.Add(name + "=" + e.Value);
        }
        names.Sort();
        foreach (string n in names)
            line.Append(' ').Append(n);
        File.AppendAllText("launcher.log", line + Environment.NewLine);
        Thread.Sleep(Setting("LAUNCHER_SECONDS", 5) * 1000);
        return Setting("LAUNCHER_EXIT_CODE", 0);
    }

    static int Setting(string name, int fallback)
    {
        int value;
        return int.TryParse(Environment.GetEnvironmentVariable(name), out value) ? value : fallback;
    }
}
