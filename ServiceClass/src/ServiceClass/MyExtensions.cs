/*
 * Gets a process's parent PID from WMI Win32_Process. Any failure is written to the console and
 * returns 0, which no real child lookup will match.
 */
using System;
using System.Management;
using System.Diagnostics;

namespace ServiceClass
{
    public static class MyExtensions
    {
        public static int GetParentProcessId(this Process p)
        {
            int parentId = 0;
            try
            {
                ManagementObject mo = new ManagementObject("win32_process.handle='" + p.Id + "'");
                mo.Get();
                parentId = Convert.ToInt32(mo["ParentProcessId"]);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                parentId = 0;
            }
            return parentId;
        }
    }
}
