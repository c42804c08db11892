/*
 * Appends one timestamped line to a per-mode log file in the given directory. The directory string
 * is joined directly to the file name, so it must end with a separator. Once the file's creation
 * time is more than a day old, it is renamed to a single ".1" backup, replacing any older backup,
 * and a new file is started.
 */
using System;
using System.IO;

namespace ServiceClass
{
    class Logger
    {
        public void LogEvent(bool IsService, string Directory, string Event)
        {
            string FilePath;
            if (IsService)
            {
                FilePath = Directory + @"PMEDNService.log";
            }
            else
            {
                FilePath = Directory + @"CYMEVIAScheduler.log";
            }
            FileInfo logFile = new FileInfo(FilePath);

            if (logFile.Exists && logFile.CreationTime < DateTime.Now.AddDays(-1))
            {
                if (File.Exists(FilePath + ".1"))
                {
                    File.Delete(FilePath + ".1");
                }
                File.Move(FilePath, FilePath + ".1");
            }
            if (!File.Exists(FilePath))
            {
                File.Create(FilePath).Close();
            }
            using (StreamWriter w = File.AppendText(FilePath))
            {
                
                     Log(Event, w);
                     w.Close();
                
            }
        }
        private static void Log(string logMessage, TextWriter w)
        {
            // Lines come out as the current local time, then "   :  ", then the message.
            w.Write("{0} ",

                DateTime.Now);
            w.Write("  :");
            w.WriteLine("  {0}", logMessage);
            w.Flush();
        }
    }
}
