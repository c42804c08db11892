/*
 * Takes one service object through install, stop, start and uninstall, and checks its installed
 * and running flags after each step.
 */
using System;
using Dotnet_Desktop.Classes;
using Xunit;

namespace Galvalor.Tests
{
    /// <summary>
    /// The service controls (job D9) on the stand-in service manager, which runs the service under
    /// mono-service.
    /// </summary>
    public class ServiceControlTests
    {
        [Fact]
        public void ServiceIsInstalledStartedStoppedAndUninstalled()
        {
            // The services folder variable is set to a new, empty folder before Configuration is
            // built, so the first checks can expect no installed service.
            Environment.SetEnvironmentVariable("GALVALOR_SERVICES_DIR", Install.NewFolder());
            Install.WriteSecureCfg("tester", Install.NewFolder());
            serviceControl service = new Configuration().service;
            Assert.False(service.serviceInstalled);
            Assert.False(service.serviceRunning);
            try
            {
                service.installService();
                Assert.True(service.serviceInstalled);
                Assert.True(service.serviceRunning);

                service.stopService();
                Assert.True(service.serviceInstalled);
                Assert.False(service.serviceRunning);

                service.startService();
                Assert.True(service.serviceRunning);
            }
            finally
            {
                // Uninstalling sits in finally so that a failed assert still removes the service
                // before later tests run; the closing checks run only when the try body passed.
                service.UninstallService();
            }
            Assert.False(service.serviceInstalled);
            Assert.False(service.serviceRunning);
        }
    }
}
