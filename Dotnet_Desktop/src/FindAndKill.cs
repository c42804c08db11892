/*
 * Scans all running processes and, for those whose name starts with one of several prefixes and
 * whose executable's file description contains a marker string, kills that process together with
 * its descendant java processes. KillPromed does the matching and passes each hit's id as a string
 * to KillPromedTree. KillPromedTree takes one process snapshot and uses GetProcessAndChildren to
 * gather the tree, walking parent links through the WMI-backed GetParentProcessId extension, then
 * kills every gathered process. Errors from reading modules, looking up ids or killing are
 * swallowed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Security.Principal;
using System.ServiceProcess;

namespace Dotnet_Desktop
{
    class FindAndKill
    {
        public static void KillPromed(string lockfile)
        {
            foreach (Process process in Process.GetProcesses())
            {
                // An "UpdateQ" name also starts with "Update", so such a process matches both
                // checks and its tree is killed twice. Reading the main module or its version info
                // throws for a process this account cannot open or one with no FileDescription;
                // such a process is skipped.
                try
                {
                    if (process.ProcessName.StartsWith("UpdateQ") && FileVersionInfo
                        .GetVersionInfo(process.MainModule.FileName).FileDescription
                        .Contains("LaunchAnywhere"))
                    {
                        KillPromedTree(process.Id.ToString());
                    }
                    if (process.ProcessName.StartsWith("Update") && FileVersionInfo
                        .GetVersionInfo(process.MainModule.FileName).FileDescription
                        .Contains("LaunchAnywhere"))
                    {
                        KillPromedTree(process.Id.ToString());
                    }
                    if (process.ProcessName.StartsWith("Wizard") && FileVersionInfo
                        .GetVersionInfo(process.MainModule.FileName).FileDescription
                        .Contains("LaunchAnywhere"))
                    {
                        KillPromedTree(process.Id.ToString());
                    }
                    if (process.ProcessName.StartsWith("SecureMailUpdated") && FileVersionInfo
                        .GetVersionInfo(process.MainModule.FileName).FileDescription
                        .Contains("LaunchAnywhere"))
                    {
                        KillPromedTree(process.Id.ToString());
                    }
                    // This prefix also covers "SecureMailUpdated", so such a process can be sent
                    // to KillPromedTree twice. The second call finds it gone and skips it. A null
                    // FileDescription throws here and lands in the catch below.
                    if (process.ProcessName.StartsWith("SecureMail"))
                    {

                        var description = FileVersionInfo
                        .GetVersionInfo(process.MainModule.FileName).FileDescription;
                        if (description.Contains("LaunchAnywhere") ||
                            description.Contains("GalvaLor"))
                        {
                            KillPromedTree(process.Id.ToString());
                        }
                    }
                    if (process.ProcessName.StartsWith("Config") && FileVersionInfo
                        .GetVersionInfo(process.MainModule.FileName).FileDescription
                        .Contains("GalvaLor"))
                    {
                        KillPromedTree(process.Id.ToString());
                    }
                }
                catch (System.Exception)
                {
                }
                // This sits inside the loop, so the delete is tried once per scanned process.
                // File.Delete does not throw for a missing file, so repeats after the first are
                // no-ops. Other failures, such as a locked file, are ignored.
                try
                {
                    System.IO.File.Delete(lockfile);
                }
                catch
                {

                }
            }
      }
      public static void KillPromedTree(string pid)
      {
        // Callers pass Process.Id.ToString(), so parsing round-trips to the same id.
        int id = int.Parse(pid);
        // GetProcessById throws when the process has already exited; such a process is skipped.
        Process process = null;
        try
        {
            process = Process.GetProcessById(id);
        }
        catch (ArgumentException)
        {
        }
        if (process != null)
        {
            List<Process> taskkill = new List<Process>();
            // Taking one snapshot means the whole recursive walk tests the same set of processes.
            Process[] plist = Process.GetProcesses();

            GetProcessAndChildren(plist, process, taskkill, 1);
            foreach (Process p in taskkill)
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
      }
      /// <summary>
      /// Depth-first walk that follows only children whose name starts with "java". Each child's
      /// subtree is added before its parent, so output lists descendants ahead of ancestors and the
      /// kill loop goes leaves-first. For example, A with java child B, which has java child C,
      /// gives [C, B, A]. The nested ifs query WMI only for java processes.
      /// </summary>
      private static void GetProcessAndChildren(Process[] plist, Process parent, 
        List<Process> output, int indent)
      {

            foreach (Process p in plist)
            {
                if (p.ProcessName.StartsWith("java"))
                    if (p.GetParentProcessId() == parent.Id)
                        GetProcessAndChildren(plist, p, output, indent + 1);
            }
            output.Add(parent);
         
      }
    }
}
