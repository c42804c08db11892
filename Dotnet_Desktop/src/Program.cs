/*
 * Entry point that can attach a debugger, reads a launch flag, and grants write access to the
 * folder above the application when running as administrator. It then runs the main form only if
 * no other instance holds the named mutex. A second instance instead shows a notice and broadcasts
 * a message asking the running window to show itself.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using SecurEmail;

namespace Dotnet_Desktop
{
    static class Program
    {

        /// <summary>
        /// Created already owned when the name is new; a process that finds the mutex existing gets
        /// a handle without owning it.
        /// </summary>
        private static Mutex mutex = new Mutex(true, "{8F6F0AC4-B9A1-1337-A8CF-72F04E6BDE8F}");
        [STAThreadAttribute]
        static void Main(string[] args)
        {
            if (File.Exists("DEBUG")) {
                Debugger.Launch();
            }
            bool CymeviaIsUpdated = false;
            foreach (string s in args)
            {
                // Any argument containing -i, not only an exact match, sets the flag passed to the
                // main form.
                if (s.Contains("-i"))
                {
                    CymeviaIsUpdated = true;
                    break;
                }
            }
            try
            {
                // Failures here are swallowed so startup continues without the permission change.
                if (IsAdministrator()) Dotnet_Desktop.Classes.UserPermissions.AllowWriteAccess(AppDomain.CurrentDomain.BaseDirectory + @"..\");
            }
            catch
            {
            }
            

            // A zero timeout makes this a non-blocking test that fails at once while another
            // process owns the mutex.
            if (mutex.WaitOne(TimeSpan.Zero, true))
            {
                Application.EnableVisualStyles();               
              Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Main(CymeviaIsUpdated));
            }
            else
            {
                ProgramAlreadyRunning alreadyRunning = new ProgramAlreadyRunning();
                alreadyRunning.ShowDialog();
                NativeMethods.PostMessage((IntPtr)NativeMethods.HWND_BROADCAST, NativeMethods.WM_SHOWME, IntPtr.Zero, IntPtr.Zero);
            }
        }
        public static bool IsAdministrator()
        {
            var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            var principal = new System.Security.Principal.WindowsPrincipal(identity);
            return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }
    

    }
}
