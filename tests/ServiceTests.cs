/*
 * Runs the service's start-up against a secure.cfg that names a save path, then checks the files
 * that the service consumes or leaves in the install folder: a DELETEME request that should
 * disappear and yield one report, and the svf.deleteme marker.
 */
using System.IO;
using System.Reflection;
using ServiceClass;
using Xunit;

namespace Galvalor.Tests
{
    /// <summary>
    /// The service's jobs, through its own start (OnStart, as the service manager calls it).
    /// </summary>
    public class ServiceTests
    {
        static void StartService(string savePath)
        {
            Install.WriteSecureCfg("tester", savePath);
            CYMEVIA_DNservice service = new CYMEVIA_DNservice();
            // OnStart is non-public, so reflection calls it with an empty argument array.
            typeof(CYMEVIA_DNservice).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(service, new object[] { new string[0] });
        }

        [Fact]
        public void DownloadRequestStartsTheClientAndIsDeleted()
        {
            string reports = Install.NewFolder();
            StartService(reports);
            string request = Install.File("DELETEME");
            File.WriteAllText(request, "");

            Assert.True(Install.WaitFor(() => !File.Exists(request), 20), "the request was not consumed");
            // Exactly one file is expected because the save folder was created empty for this
            // test.
            Assert.True(Install.WaitFor(() => Directory.GetFiles(reports).Length == 1, 10), "no report was saved");
        }

        [Fact]
        public void SavePathCheckMakesTheFailMarkerAndRemovesIt()
        {
            string marker = Install.File("svf.deleteme");
            StartService(Path.Combine(Install.NewFolder(), "missing"));
            Assert.True(File.Exists(marker));

            StartService(Install.NewFolder());
            Assert.False(File.Exists(marker));
        }
    }
}
