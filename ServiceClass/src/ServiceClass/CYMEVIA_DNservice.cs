using System.ServiceProcess;
using Dotnet_Desktop.Classes;

namespace ServiceClass
{
    /// <summary>
    /// The Windows service: on start it hands the install paths to the download scheduler and starts
    /// its timers.
    /// </summary>
    public class CYMEVIA_DNservice : ServiceBase
    {
        public CYMEVIA_DNservice()
        {
            ServiceName = Configuration.CYMEVIA_SERVICE_NAME;
        }

        protected override void OnStart(string[] args)
        {
            Configuration config = new Configuration();
            CYMEVIA_DN_SERVICE scheduler = new CYMEVIA_DN_SERVICE();
            scheduler.SetValues(config.PATHTO_CYMEVIA_UPDATE_EXE_FILE, config.PATHTO_CYMEVIA_LOCKFILE_FILE,
                config.PATHTO_CYMEVIA_SECURE_CFG_FILE, config.CYMEVIA_SERVICE_FAIL_FILE_PATH,
                config.PATHTO_SERVICE_CONFIG_FILE, true, config.CYMEVIA_SERVICE_MANUAL_DL, string.Join(" ", args));
            scheduler.StartTimer();
        }

        static void Main()
        {
            ServiceBase.Run(new CYMEVIA_DNservice());
        }
    }
}
