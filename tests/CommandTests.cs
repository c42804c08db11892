/*
 * Runs the program's command classes directly, without the window, against an install folder
 * prepared through Install. Each test first puts the files it reads into a known state and runs
 * one command. It then checks the files that the command and the programs it launches leave
 * behind. Environment variables point the updater and the startup-shortcut code at a local HTTP
 * server and a temporary folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Dotnet_Desktop;
using Dotnet_Desktop.Classes;
using Xunit;

namespace Galvalor.Tests
{
    /// <summary>
    /// The window's commands: settings (D8), download (D4, D5), stop download (D7), updates (D11),
    /// start at logon (D10).
    /// </summary>
    public class CommandTests
    {
        [Fact]
        public void SavingSettingsSplitsThemOverBothFilesAndKeepsABackup()
        {
            // Starts from a known state: a secure.cfg for tester, no service.cfg and no earlier
            // secure.cfg-* backups, so Assert.Single below finds only the backup this save makes.
            Install.WriteSecureCfg("tester", "/old/reports");
            File.Delete(Install.File("service.cfg"));
            foreach (string old in Directory.GetFiles(Install.Folder, "secure.cfg-*")) File.Delete(old);
            // The settings are read before the append below, so the OutboundDir assertion requires
            // SaveConfig to keep lines written to secure.cfg after loading.
            ConfigParser settings = new Configuration().ExternalConfig;
            // The wizard writes to secure.cfg while the window is open.
            File.AppendAllText(Install.File("secure.cfg"), "OutboundDir=/wizard/outbound" + Environment.NewLine);

            settings.DotnetUsername = "alice";
            settings.ReportSavePath = "/new/reports";
            // 60000 ms is one minute, and the test expects it in service.cfg exactly as given.
            settings.DownloadInterval = 60000;
            settings.ApplicationMode = true;
            settings.SaveConfig();

            string secure = File.ReadAllText(Install.File("secure.cfg"));
            Assert.Contains("Username=alice", secure);
            Assert.Contains("SavePath=/new/reports", secure);
            Assert.Contains("OutboundDir=/wizard/outbound", secure);
            Assert.DoesNotContain("DownloadInterval", secure);
            string scheduler = File.ReadAllText(Install.File("service.cfg"));
            Assert.Contains("DownloadInterval=60000", scheduler);
            Assert.Contains("ApplicationMode=True", scheduler);
            Assert.DoesNotContain("Username", scheduler);
            // Exactly one secure.cfg-* file must exist, and it must still hold the username from
            // before the save.
            string backup = Assert.Single(Directory.GetFiles(Install.Folder, "secure.cfg-*"));
            Assert.Contains("Username=tester", File.ReadAllText(backup));
        }

        [Fact]
        public void DownloadRunsTheClientUpdaterToItsEndBeforeTheClient()
        {
            string reports = Install.NewFolder();
            Install.WriteSecureCfg("tester", reports);
            File.Delete(Install.File("vendor_programs.log"));

            // The log is read right after launchDownloader returns, with no wait, so the updater
            // must have finished by then; the report may come later and is polled for.
            new processHandler(new Configuration()).launchDownloader();

            Assert.Contains("CheckForUpdates.exe ran", File.ReadAllText(Install.File("vendor_programs.log")));
            Assert.True(Install.WaitFor(() => Directory.GetFiles(reports).Length == 1, 10), "no report was saved");
        }

        [Fact]
        public void StopDownloadGetsPastProcessesItCannotReadOrThatHaveExited()
        {
            // A running program named like the client's updater, with no version description.
            string updater = Path.Combine(Install.NewFolder(), "Updater");
            // Copied by cp, so no process that another test forks here holds the copy open for writing.
            Process.Start("cp", "/bin/sleep " + updater).WaitForExit();
            Process running = Process.Start(updater, "30");
            // A process that has already ended; its id is passed to KillPromedTree below.
            Process exited = Process.Start("true");
            exited.WaitForExit();
            Install.WriteSecureCfg("tester", Install.NewFolder());
            File.WriteAllText(Install.File("lockfile"), "");
            try
            {
                new processHandler(new Configuration()).killPromed();
                // Must not throw for the id of a process that has exited.
                FindAndKill.KillPromedTree(exited.Id.ToString());
            }
            finally
            {
                // Kills the copied sleep even if a call above throws, so it doesn't run on for 30
                // seconds.
                running.Kill();
            }
            // killPromed is expected to delete the lock file written above.
            Assert.False(File.Exists(Install.File("lockfile")));
        }

        [Fact]
        public void UpdateCheckAnswersFromTheLocalServer()
        {
            // A server version one above the program's means an update is available; an equal one
            // means none.
            Assert.True(UpdateAvailable(Configuration.CYMEVIA_VERSION_INFO + 1));
            Assert.False(UpdateAvailable(Configuration.CYMEVIA_VERSION_INFO));
        }

        /// <summary>
        /// Serves one update XML on 127.0.0.1 and asks the Updater against it.
        /// </summary>
        static bool UpdateAvailable(int latestVersion)
        {
            // Binding to port 0 lets the system pick a free port, and the probe is stopped so that
            // HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = "http://127.0.0.1:" + port + "/";
            Environment.SetEnvironmentVariable("GALVALOR_UPDATE_URL", url + "pmeupdate");
            // JavaAppVersion matches the 210 passed below, so the two calls differ only in
            // LatestVersion.
            string xml = "<?xml version=\"1.0\"?><Update><LatestVersion>" + latestVersion + "</LatestVersion>" +
                "<JavaAppVersion>210</JavaAppVersion><UpdateURL>" + url + "Patch.exe</UpdateURL>" +
                "<LatestSupported>30000</LatestSupported><ForceUpdate>no</ForceUpdate></Update>";

            using (HttpListener server = new HttpListener())
            {
                server.Prefixes.Add(url);
                server.Start();
                // GetContext blocks until one request arrives, so the single answer is served on a
                // pool thread while the updater asks from this one.
                Task serve = Task.Run(() =>
                {
                    HttpListenerContext request = server.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes(xml);
                    request.Response.OutputStream.Write(body, 0, body.Length);
                    request.Response.Close();
                });
                bool available = new Updater().CYMEVIA_UpdateAvalable(Configuration.CYMEVIA_VERSION_INFO, 210);
                // Fails the test if the server got no request within 5 seconds.
                Assert.True(serve.Wait(5000), "the update server was not asked");
                return available;
            }
        }

        [Fact]
        public void StartupShortcutIsWrittenForAllUsers()
        {
            string allUsers = Install.NewFolder();
            string startup = Path.Combine(allUsers, "Programs", "Startup");
            Directory.CreateDirectory(startup);
            // Points the all-users shortcut code at a temporary folder whose Programs/Startup
            // already exists, which is where the .lnk is expected.
            Environment.SetEnvironmentVariable("GALVALOR_ALLUSERS_DIR", allUsers);

            StatupShortcuts.CreateStartupFolderShortcut(false);

            Assert.Contains("Description=Galvalor Scheduler", File.ReadAllText(Path.Combine(startup, "Galvalor Scheduler.lnk")));
        }
    }
}
