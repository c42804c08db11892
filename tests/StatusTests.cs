using System.Drawing;
using System.IO;
using Dotnet_Desktop.Classes;
using SecurEmail;
using Xunit;

namespace Galvalor.Tests
{
    /// <summary>
    /// The status that the window shows (job D3), from StatusHandler's checks.
    /// </summary>
    public class StatusTests
    {
        /// <summary>
        /// In application mode, so that the service's state does not hide the error.
        /// </summary>
        static string ShownStatus(string lastrunLog)
        {
            Install.WriteSecureCfg("tester", Install.NewFolder());
            File.WriteAllLines(Install.File("service.cfg"), new[] { "DownloadInterval=3000000", "Installed=false", "ApplicationMode=true" });
            File.WriteAllText(Install.File("lastrun.log"), lastrunLog);
            StatusHandler status = new StatusHandler(new Configuration());
            status.updateStatus();
            // The handler's timers would go on checking (and stopping the service) during later tests.
            status.UpdateStatusTimer(int.MaxValue);
            status.UpdateErrorTimer(int.MaxValue);
            Image picture;
            return Main.DescribeStatus(status.currentStatus, status.currentErrors, status.decryptionErrors, out picture);
        }

        [Fact]
        public void FailedLoginInTheLogShowsTheLoginStatus()
        {
            Assert.StartsWith("Login failed", ShownStatus("12/14/2026 09:00:00 Can not authenticate: no username"));
        }

        [Fact]
        public void MissingDownloadClientShowsMissingFiles()
        {
            string client = Path.Combine(Install.Folder, "app", "SecureMailQ.exe");
            File.Move(client, client + ".away");
            try
            {
                Assert.StartsWith("Program files are missing", ShownStatus(""));
            }
            finally
            {
                File.Move(client + ".away", client);
            }
        }
    }
}
