// Stand-in for Windows Script Host's COM types (IWshRuntimeLibrary), which Linux lacks: only the
// shortcut members StatupShortcuts uses. Save writes the shortcut as a small text file.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        string Description { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new Shortcut { FullName = pathLink };
        }

        class Shortcut : IWshShortcut
        {
            public string FullName;
            public string TargetPath { get; set; }
            public string WorkingDirectory { get; set; }
            public string Description { get; set; }

            public void Save()
            {
                File.WriteAllLines(FullName, new[] { "Target=" + TargetPath, "WorkingDirectory=" + WorkingDirectory, "Description=" + Description });
            }
        }
    }
}
