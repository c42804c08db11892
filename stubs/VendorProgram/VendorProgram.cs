// Stand-in for the vendor's programs that can't be had here. The build copies it into the app
// folder as Config.exe (the configuration wizard), CheckForUpdates.exe (the client updater) and
// TeamViewerQS-VI-branded.exe (remote support), and into the update server's folder as the update
// patch. Each copy takes a moment, as the real program does, then notes in the install folder's
// vendor_programs.log that it ran, under its own file name.
using System;
using System.IO;
using System.Reflection;
using System.Threading;

static class VendorProgram
{
    static void Main(string[] args)
    {
        Thread.Sleep(1000);
        string exe = Assembly.GetEntryAssembly().Location;
        File.AppendAllText(Path.Combine(Path.GetDirectoryName(exe), "..", "vendor_programs.log"),
            DateTime.Now + " " + Path.GetFileName(exe) + " ran " + string.Join(" ", args) + Environment.NewLine);
    }
}
