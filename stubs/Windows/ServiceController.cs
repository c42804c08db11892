// Stand-in for System.ServiceProcess.ServiceController on Linux, where Mono's throws
// NotImplementedException. It has only the members serviceControl uses, and works over the
// advapi32 stand-in (advapi32.c), as the framework's class works over the real service manager.
using System.Runtime.InteropServices;
using System.Text;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController
    {
        const uint SC_MANAGER_CONNECT = 0x0001;
        const uint SERVICE_ALL_ACCESS = 0xF01FF;
        const uint SERVICE_CONTROL_STOP = 0x00000001;

        [StructLayout(LayoutKind.Sequential)]
        struct SERVICE_STATUS
        {
            public uint dwServiceType, dwCurrentState, dwControlsAccepted, dwWin32ExitCode,
                dwServiceSpecificExitCode, dwCheckPoint, dwWaitHint;
        }

        [DllImport("advapi32.dll")]
        static extern IntPtr OpenSCManager(string machineName, string databaseName, uint access);
        [DllImport("advapi32.dll")]
        static extern IntPtr OpenService(IntPtr scManager, string serviceName, uint access);
        [DllImport("advapi32.dll")]
        static extern bool GetServiceDisplayName(IntPtr scManager, string serviceName, StringBuilder displayName, ref uint size);
        [DllImport("advapi32.dll")]
        static extern bool QueryServiceStatus(IntPtr service, ref SERVICE_STATUS status);
        [DllImport("advapi32.dll")]
        static extern bool StartService(IntPtr service, int argc, string[] argv);
        [DllImport("advapi32.dll")]
        static extern bool ControlService(IntPtr service, uint control, ref SERVICE_STATUS status);
        [DllImport("advapi32.dll")]
        static extern bool CloseServiceHandle(IntPtr handle);

        /// <summary>
        /// The framework's setter throws an ArgumentException for a name that is not a valid
        /// service name. This one takes any string, so a bad name only shows up later, as the
        /// not-found InvalidOperationException.
        /// </summary>
        public string ServiceName { get; set; }

        public string DisplayName
        {
            get
            {
                IntPtr scm = OpenManager();
                try
                {
                    uint size = 256;
                    StringBuilder name = new StringBuilder((int)size);
                    if (!GetServiceDisplayName(scm, ServiceName, name, ref size)) throw NotFound();
                    return name.ToString();
                }
                finally { CloseServiceHandle(scm); }
            }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                SERVICE_STATUS status = new SERVICE_STATUS();
                Call(service => QueryServiceStatus(service, ref status), "read the status of");
                return (ServiceControllerStatus)status.dwCurrentState;
            }
        }

        /// <summary>Every member reads the service manager afresh, so there is nothing to refresh.</summary>
        public void Refresh() { }

        public void Start()
        {
            Call(service => StartService(service, 0, null), "start");
        }

        /// <summary>
        /// Unlike the framework's Stop, which first stops any running services that depend on this
        /// one, this stub sends the stop control to the named service alone.
        /// </summary>
        public void Stop()
        {
            SERVICE_STATUS status = new SERVICE_STATUS();
            Call(service => ControlService(service, SERVICE_CONTROL_STOP, ref status), "stop");
        }

        IntPtr OpenManager()
        {
            IntPtr scm = OpenSCManager(null, null, SC_MANAGER_CONNECT);
            if (scm == IntPtr.Zero) throw new InvalidOperationException("Cannot open the service manager.");
            return scm;
        }

        InvalidOperationException NotFound()
        {
            return new InvalidOperationException("Service " + ServiceName + " was not found on this computer.");
        }

        delegate bool ServiceCall(IntPtr service);

        void Call(ServiceCall call, string what)
        {
            IntPtr scm = OpenManager();
            try
            {
                IntPtr service = OpenService(scm, ServiceName, SERVICE_ALL_ACCESS);
                if (service == IntPtr.Zero) throw NotFound();
                try
                {
                    if (!call(service)) throw new InvalidOperationException("Cannot " + what + " service " + ServiceName + ".");
                }
                finally { CloseServiceHandle(service); }
            }
            finally { CloseServiceHandle(scm); }
        }
    }
}
