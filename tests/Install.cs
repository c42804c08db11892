using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

// The tests share one install folder, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galvalor.Tests
{
    /// <summary>
    /// The install folder around the tests' app folder, laid out as Configuration.SetFilePaths expects.
    /// </summary>
    static class Install
    {
        public static readonly string Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));

        public static string File(string name)
        {
            return Path.Combine(Folder, name);
        }

        public static void WriteSecureCfg(string username, string savePath)
        {
            System.IO.File.WriteAllLines(File("secure.cfg"), new[] { "Username=" + username, "Version=2.1.0", "SavePath=" + savePath });
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "galvalor-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds) return false;
                Thread.Sleep(200);
            }
            return true;
        }
    }
}
