/*
 * Installs, uninstalls, starts and stops one Windows service, named by Configuration, with each
 * action checking the service's current state first. Every read of _svr builds a new
 * ServiceController, so each status check queries the service afresh.
 */
using System;
using System.ServiceProcess;

namespace Dotnet_Desktop
{
    public enum ServiceBootFlag
    {
        /// <summary>
        /// These values match the Win32 service start type codes.
        /// </summary>
        Start = 0x00000000,
        SystemStart = 0x00000001,
        AutoStart = 0x00000002,
        DemandStart = 0x00000003,
        Disabled = 0x00000004
    }

    public enum ServiceError
    {
        /// <summary>
        /// These values match the Win32 service error control codes.
        /// </summary>
        Ignore = 0x00000000,
        Normal = 0x00000001,
        Severe = 0x00000002,
        Critical = 0x00000003
    }
}

namespace Dotnet_Desktop.Classes
{
    public class serviceControl
    {
        string servicePath;
        ServiceController _svr
        {
            get { return new ServiceController() { ServiceName = Configuration.CYMEVIA_SERVICE_NAME }; }
        }

        public bool serviceRunning
        {
            get
            {
                _svr.Refresh();
                try
                {
                    // Only the exact Running state counts, so pending states such as StartPending
                    // return false.
                    if (_svr.Status.ToString().ToLower() == "running") { return true; }
                }
                catch (System.InvalidOperationException) { return false; }
                return false;
            }
        }

        public bool serviceInstalled
        {
            get
            {
                _svr.Refresh();
                try
                {
                    // Reading DisplayName works as an existence probe, because ServiceController
                    // throws InvalidOperationException for a service that isn't registered.
                    string d = _svr.DisplayName;
                    return true;
                }
                catch (System.InvalidOperationException) { return false; }
            }
        }

        public serviceControl(string serviceExePath)
        {
            servicePath = serviceExePath;
        }

        public void startService()
        {
            if (serviceRunning) { return; }
            _svr.Start();
        }

        public void stopService()
        {
            // A service that is stopped or still pending is left as it is.
            if (serviceRunning) { _svr.Stop(); return; }
        }

        void _UninstallService()
        {
            PMServiceInstaller.Uninstall(Configuration.CYMEVIA_SERVICE_NAME);
        }

        void _InstallService()
        {
            // The service name is used as the display name too, and the executable path stored at
            // construction is passed along.
            PMServiceInstaller.InstallAndStart(Configuration.CYMEVIA_SERVICE_NAME, Configuration.CYMEVIA_SERVICE_NAME, servicePath);
        }

        public void installService()
        {
            if (serviceInstalled) { return; }
            _InstallService();
        }

        public void UninstallService()
        {
            if (!serviceInstalled) { return; }
            _UninstallService();
        }
    }
}
