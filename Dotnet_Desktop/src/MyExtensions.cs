/*
 * Adds a Process extension that reads the parent process id from WMI, returning 0 when it cannot.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Security.Principal;
using System.ServiceProcess;
namespace Dotnet_Desktop
{
    public static class MyExtensions
    {
        public static int GetParentProcessId(this Process p)
        {
            int parentId = 0;
            try
            {
                // Win32_Process is keyed by Handle, which holds the process id as a string. Get()
                // loads the instance's properties.
                using (ManagementObject mo = new ManagementObject("win32_process.handle='" + p.Id.ToString() + "'"))
                {
                    mo.Get();
                    parentId = Convert.ToInt32(mo["ParentProcessId"]);
                }
            }
            catch
            {
                // A process that has exited, or a WMI error, yields 0 instead of an exception.
                parentId = 0;
            }
            return parentId;
        }
    }
}
