/*
 * Finds running processes by name prefix and by the "LaunchAnywhere" text in their executable's
 * file description, and kills each one along with all its descendant processes. Child processes
 * are found through GetParentProcessId, which makes one WMI query per process checked. Failures
 * for single processes are swallowed, so one process that cannot be read or killed does not stop
 * the scan.
 */
using System.Management;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

namespace ServiceClass
{
    class FindAndKill
    {      
        /// <summary>
        /// Same matching as the parameterless overload, but it also tries to delete the lock file
        /// on each pass of the loop. That delete is inside the outer try, so on a pass where an
        /// earlier step threw it is skipped, and it is tried again on the next pass.
        /// </summary>
        public static void KillCaltevia(string lockfile)
        {
            Process[] processlist = Process.GetProcesses();
            for (int i = 0; i < processlist.Length; i++)
            {
                Process p = processlist[i];
                try
                {
                    // A name starting with "UpdateQ" also passes the "Update" test, and
                    // "SecureMailUpdated" also passes "SecureMail", so one process can be targeted
                    // twice. Looking up a process that has already exited throws, and the catch
                    // below handles it.
                    if (p.ProcessName.StartsWith("UpdateQ"))
                    {
                        // MainModule can throw for processes of other users or sessions, and
                        // FileDescription can be null. Either way the catch skips that process.
                        string fileDescription = FileVersionInfo.GetVersionInfo(p.MainModule.FileName).FileDescription;
                        if (fileDescription.Contains("LaunchAnywhere"))
                        {
                            KillCalteviaTree(p.Id.ToString());
                        }
                    }
                    if (p.ProcessName.StartsWith("Update"))
                    {
                        string fileDescription = FileVersionInfo.GetVersionInfo(p.MainModule.FileName).FileDescription;
                        if (fileDescription.Contains("LaunchAnywhere"))
                        {
                            KillCalteviaTree(p.Id.ToString());
                        }
                    }
                    if (p.ProcessName.StartsWith("Wizard"))
                    {
                        string fileDescription = FileVersionInfo.GetVersionInfo(p.MainModule.FileName).FileDescription;
                        if (fileDescription.Contains("LaunchAnywhere"))
                        {
                            KillCalteviaTree(p.Id.ToString());
                        }
                    }
                    if (p.ProcessName.StartsWith("SecureMailUpdated"))
                    {
                        string fileDescription = FileVersionInfo.GetVersionInfo(p.MainModule.FileName).FileDescription;
                        if (fileDescription.Contains("LaunchAnywhere"))
                        {
                            KillCalteviaTree(p.Id.ToString());
                        }
                    }
                    if (p.ProcessName.StartsWith("SecureMail"))
                    {
                        string fileDescription = FileVersionInfo.GetVersionInfo(p.MainModule.FileName).FileDescription;
                        if (fileDescription.Contains("LaunchAnywhere"))
                        {
                            KillCalteviaTree(p.Id.ToString());
                        }
                    }
                    try
                    {
                        File.Delete(lockfile);
                    }
                    catch 
                    { }
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Takes the PID as text, collects the process and its descendants, and kills them. Each
        /// kill failure is ignored so the rest still run. GetProcessById throws for a PID that is
        /// no longer running.
        /// </summary>
        public static void KillCalteviaTree(string pid)
        {
            int parentpid = int.Parse(pid);

            Process parent = Process.GetProcessById(parentpid);

            if (parent != null)
            {
                var output = new List<Process>();
                // A fresh snapshot of all processes is passed in, so descendants started after
                // this call are not seen.
                GetProcessAndChildren(Process.GetProcesses(), parent, output, 1);
                foreach (var p in output)
                {
                    try
                    {
                        p.Kill();
                    }
                    catch
                    {

                    }
                }
            }
            else
            {

            }
        }

        public static void KillCaltevia()
        {
            Process[] processlist = Process.GetProcesses();
            for (int i = 0; i < processlist.Length; i++)
            {
                Process p = processlist[i];
                try
                {
                    if (p.ProcessName.StartsWith("UpdateQ"))
                    {
                        string fileDescription = FileVersionInfo.GetVersionInfo(p.MainModule.FileName).FileDescription;
                        if (fileDescription.Contains("LaunchAnywhere"))
                        {
                            KillCalteviaTree(p.Id.ToString());
                        }
                    }
                    if (p.ProcessName.StartsWith("Update"))
                    {
                        string fileDescription = FileVersionInfo.GetVersionInfo(p.MainModule.FileName).FileDescription;
                        if (fileDescription.Contains("LaunchAnywhere"))
                        {
                            KillCalteviaTree(p.Id.ToString());
                        }
                    }
                    if (p.ProcessName.StartsWith("Wizard"))
                    {
                        string fileDescription = FileVersionInfo.GetVersionInfo(p.MainModule.FileName).FileDescription;
                        if (fileDescription.Contains("LaunchAnywhere"))
                        {
                            KillCalteviaTree(p.Id.ToString());
                        }
                    }
                    if (p.ProcessName.StartsWith("SecureMailUpdated"))
                    {
                        string fileDescription = FileVersionInfo.GetVersionInfo(p.MainModule.FileName).FileDescription;
                        if (fileDescription.Contains("LaunchAnywhere"))
                        {
                            KillCalteviaTree(p.Id.ToString());
                        }
                    }
                    if (p.ProcessName.StartsWith("SecureMail"))
                    {
                        string fileDescription = FileVersionInfo.GetVersionInfo(p.MainModule.FileName).FileDescription;
                        if (fileDescription.Contains("LaunchAnywhere"))
                        {
                            KillCalteviaTree(p.Id.ToString());
                        }
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Walks depth-first through one process snapshot, adding children before their parent. If
        /// A has child B and B has child C, output is C, B, A, so descendants are killed before
        /// their ancestors.
        /// </summary>
        private static void GetProcessAndChildren(Process[] plist, Process parent, List<Process> output, int indent)
        {
            foreach (var p in plist)
            {
                // GetParentProcessId returns 0 when the lookup fails, so such processes are never
                // matched as children.
                if (p.GetParentProcessId() == parent.Id)
                {
                    GetProcessAndChildren(plist, p, output, indent+1);
                }
            }
            output.Add(parent);
        }


    }
}
