// Stand-in for the vendor's download client SecureMailQ.exe, which can't be had here. Like the
// client it holds ..\lockfile while it runs, logs in as Username from ..\secure.cfg (an empty one
// can't authenticate), saves a report into SavePath, and writes the outcome to ..\lastrun.log.
using System;
using System.IO;
using System.Threading;

static class SecureMailQ
{
    static void Main()
    {
        string install = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..");
        string lockfile = Path.Combine(install, "lockfile");
        File.WriteAllText(lockfile, "");

        string username = null, savePath = null;
        foreach (string line in File.ReadAllLines(Path.Combine(install, "secure.cfg")))
        {
            if (line.StartsWith("Username=")) username = line.Substring("Username=".Length);
            if (line.StartsWith("SavePath=")) savePath = line.Substring("SavePath=".Length);
        }

        string result;
        if (string.IsNullOrEmpty(username))
        {
            result = "Can not authenticate: no username";
        }
        else
        {
            try
            {
                string report = Path.Combine(savePath, "report-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".txt");
                File.WriteAllText(report, "Results for " + username + Environment.NewLine);
                result = "Saved " + report;
            }
            catch (Exception)
            {
                result = "Error: can't write to save path " + savePath;
            }
        }
        File.WriteAllText(Path.Combine(install, "lastrun.log"), DateTime.Now + " " + result + Environment.NewLine);

        // A real download takes a while; the lock file stays until it ends.
        Thread.Sleep(3000);
        File.Delete(lockfile);
    }
}
