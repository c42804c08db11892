/*
 * Creates a shortcut to the running executable in either the current user's Startup folder or the
 * all-users one, so the program starts at logon. The all-users path is built from shell32's common
 * Start Menu folder plus Programs\Startup. The shortcut itself is made through the Windows Script
 * Host COM object and written by Save.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;
namespace Dotnet_Desktop
{
    class StatupShortcuts
    {
        const int CSIDL_COMMON_STARTMENU = 0x16;

        [DllImport("shell32.dll")]
        private static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] System.Text.StringBuilder lpszPath, int nFolder, bool fCreate);

        public static string GetAllUsersPath()
        {
            // 260 characters is the Windows MAX_PATH buffer size the shell call writes into. The
            // call's return value is not checked.
            var stringBuilder = new System.Text.StringBuilder(260);

            SHGetSpecialFolderPath(IntPtr.Zero, stringBuilder, CSIDL_COMMON_STARTMENU, false);

            return stringBuilder.ToString() + "\\Programs\\Startup\\";
        }

        public static string GetCurrentUserPath()
        {
            return System.Environment.GetFolderPath(Environment.SpecialFolder.Startup) + "\\";
        }

        public static void CreateStartupFolderShortcut(bool CurrentUser)
        {
            IWshRuntimeLibrary.WshShell wsh = new IWshRuntimeLibrary.WshShell();
            IWshRuntimeLibrary.IWshShortcut shortcut;
            string location;
            if (CurrentUser)
            {
                location = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            }
            else
            {
                location = GetAllUsersPath();
            }
            shortcut = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(
                location + "\\Galvalor Scheduler.lnk");

            // The target is this process's executable, and the working directory is its base
            // directory.
            shortcut.TargetPath = System.Windows.Forms.Application.ExecutablePath; 
            shortcut.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory; 
            shortcut.Description = "Galvalor Scheduler";
            shortcut.Save(); 
        }
    }
}
