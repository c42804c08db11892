/*
 * Wraps the Win32 service control manager to install and remove one service by name. Each public
 * method opens the manager, opens or creates the service, acts on it, and then closes both handles
 * in nested finally blocks, the service's first. Failing to open the manager, to open or create
 * the service, or to delete it throws a Win32Exception with the error that SetLastError captured.
 * The results of StartService and ControlService are not checked, so a service that is already
 * running or already stopped does not halt installing or removing.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Dotnet_Desktop
{
    /// <summary>
    /// Installs, starts and removes a Windows service through the service manager API (advapi32).
    /// </summary>
    public static class PMServiceInstaller
    {
        /// <summary>
        /// Standard advapi32 access rights, service type and stop control code.
        /// </summary>
        const uint SC_MANAGER_ALL_ACCESS = 0xF003F;
        const uint SERVICE_ALL_ACCESS = 0xF01FF;
        const uint SERVICE_WIN32_OWN_PROCESS = 0x00000010;
        const uint SERVICE_CONTROL_STOP = 0x00000001;

        /// <summary>
        /// Seven sequential uints match the native SERVICE_STATUS that ControlService fills in; its
        /// contents are not read afterwards.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct SERVICE_STATUS
        {
            public uint dwServiceType, dwCurrentState, dwControlsAccepted, dwWin32ExitCode,
                dwServiceSpecificExitCode, dwCheckPoint, dwWaitHint;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern IntPtr OpenSCManager(string machineName, string databaseName, uint access);
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern IntPtr OpenService(IntPtr scManager, string serviceName, uint access);
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern IntPtr CreateService(IntPtr scManager, string serviceName, string displayName, uint access, uint serviceType,
            ServiceBootFlag startType, ServiceError errorControl, string binaryPathName, string loadOrderGroup, IntPtr tagId,
            string dependencies, string serviceStartName, string password);
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool StartService(IntPtr service, int argc, string[] argv);
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool ControlService(IntPtr service, uint control, ref SERVICE_STATUS status);
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool DeleteService(IntPtr service);
        [DllImport("advapi32.dll")]
        static extern bool CloseServiceHandle(IntPtr handle);

        /// <summary>
        /// Creates the service, set to start automatically, unless it already exists, then starts it.
        /// </summary>
        public static void InstallAndStart(string serviceName, string displayName, string fileName)
        {
            IntPtr scm = OpenManager();
            try
            {
                // Opening first makes installing repeatable: an existing service is reused as it
                // is, and its display name and binary path are not updated.
                IntPtr service = OpenService(scm, serviceName, SERVICE_ALL_ACCESS);
                if (service == IntPtr.Zero)
                {
                    service = CreateService(scm, serviceName, displayName, SERVICE_ALL_ACCESS, SERVICE_WIN32_OWN_PROCESS,
                        ServiceBootFlag.AutoStart, ServiceError.Normal, fileName, null, IntPtr.Zero, null, null, null);
                }
                // Covers both a failed open of an existing service and a failed create.
                // GetLastWin32Error then holds the error of whichever of the two calls ran last.
                if (service == IntPtr.Zero) throw new Win32Exception(Marshal.GetLastWin32Error());
                try
                {
                    // A false result, such as for a service that is already running, is ignored.
                    StartService(service, 0, null);
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(scm);
            }
        }

        /// <summary>
        /// Stops the service if it runs, then removes it.
        /// </summary>
        public static void Uninstall(string serviceName)
        {
            IntPtr scm = OpenManager();
            try
            {
                IntPtr service = OpenService(scm, serviceName, SERVICE_ALL_ACCESS);
                if (service == IntPtr.Zero) throw new Win32Exception(Marshal.GetLastWin32Error());
                try
                {
                    SERVICE_STATUS status = new SERVICE_STATUS();
                    // A stop that fails, for example because the service is not running, is
                    // ignored. DeleteService only marks the service for deletion, and Windows
                    // removes it once it has stopped and all handles to it are closed.
                    ControlService(service, SERVICE_CONTROL_STOP, ref status);
                    if (!DeleteService(service)) throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(scm);
            }
        }

        /// <summary>
        /// Full access to the manager normally needs administrator rights; without them, this
        /// throws before any service is touched.
        /// </summary>
        static IntPtr OpenManager()
        {
            IntPtr scm = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
            if (scm == IntPtr.Zero) throw new Win32Exception(Marshal.GetLastWin32Error());
            return scm;
        }
    }
}
