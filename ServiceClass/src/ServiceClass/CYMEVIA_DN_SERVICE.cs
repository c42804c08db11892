/*
 * Runs an external download program on a schedule, and also on demand whenever a trigger file
 * appears. It also checks that the report save folder can be written to, and records the result as
 * a marker file. SetValues must run before StartTimer, because every path and the launcher's
 * FileName come from it. StartTimer reads the interval, starts a jittered schedule timer and a
 * 10-second trigger-file timer, then probes the save path once. Each scheduled tick probes the
 * save path again, then uses the lock file and ErrorCount to decide whether to skip the run,
 * launch, or kill the running client and relaunch.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Timers;

namespace ServiceClass
{
    public class CYMEVIA_DN_SERVICE
    {
        private bool RunningAsService = false;
        private bool FailedToSaveReports = false;
        /// <summary>
        /// Starts true so the save path is written to the event log only once, on the first
        /// CheckSavePath that finds it.
        /// </summary>
        private bool LogEventReportPath = true;
        private bool FirstRun = false;
        private bool Debug = false;
        /// <summary>
        /// Once set by a failed manual launch it is never cleared, so the trigger-file check stays
        /// off for the life of the object.
        /// </summary>
        private bool Error = false;
        /// <summary>
        /// Counts ticks that found the lock file; it is reset only after a forced restart, so the
        /// lock being seen on any two ticks triggers one.
        /// </summary>
        private int ErrorCount = 0;
        /// <summary>
        /// Static, so all instances share these timers, and each StartTimer call adds one more
        /// Elapsed handler to them.
        /// </summary>
        private static System.Timers.Timer downloadTimer = new System.Timers.Timer();
        private static System.Timers.Timer manualDownloadTimer = new System.Timers.Timer();

        private string PATHTO_CYMEVIA_UPDATE_EXE_FILE;
        private string PATHTO_CYMEVIA_LOCKFILE_FILE;
        private string PATHTO_SERVICE_CONFIG_FILE;
        private string PATHTO_CYMEVIA_SECURE_CFG_FILE;
        private string CYMEVIA_SERVICE_FAIL_FILE_PATH;
        private string CYMEVIA_REPORT_SAVE_PATH;
        private string CYMEVIA_MANUAL_DL_FILE;
        /// <summary>
        /// A single Process object is started again for every launch, scheduled or manual.
        /// </summary>
        private Process PROCESS_CYMEVIA_UPDATE = new Process();
        private static Random _random = new Random();
        /// <summary>
        /// Default of 3,000,000 ms, which is 50 minutes.
        /// </summary>
        private int TimerInt = 3000000;


        public void SetValues(string DownloadExe, string LockFilePath, string SecureCFG, string WritePathFailFile, string ServiceConfigFile, bool IsService, string ManualDLFile, string args)
        {
            PATHTO_CYMEVIA_UPDATE_EXE_FILE = DownloadExe;
            PATHTO_CYMEVIA_LOCKFILE_FILE = LockFilePath;
            PATHTO_CYMEVIA_SECURE_CFG_FILE = SecureCFG;
            CYMEVIA_SERVICE_FAIL_FILE_PATH = WritePathFailFile;
            PATHTO_SERVICE_CONFIG_FILE = ServiceConfigFile;
            RunningAsService = IsService;
            PROCESS_CYMEVIA_UPDATE.StartInfo.FileName = PATHTO_CYMEVIA_UPDATE_EXE_FILE;
            CYMEVIA_MANUAL_DL_FILE = ManualDLFile;
        }

        /// <summary>
        /// Writes to the Windows Application log only when running as a service; otherwise messages
        /// are dropped. Only the write itself is inside the try, so errors from checking or
        /// creating the source still propagate.
        /// </summary>
        private void LogEvent(string Message, EventLogEntryType type)
        {
            if (RunningAsService)
            {
                string eventSource = "Galvalor";

                string logName = "Application";

                if (!EventLog.SourceExists(eventSource))
                {
                    EventLog.CreateEventSource(eventSource, logName);
                } 
                
                try
                {
                    using (EventLog cymevia_log = new EventLog())
                    {
                        cymevia_log.Source = eventSource;
                        cymevia_log.WriteEntry(Message, type);
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Takes the report folder from the text after the last "SavePath=" in the last config line
        /// that contains it, then probes the folder by creating and deleting a file. While a probe
        /// fails, a fail-marker file exists; once a probe succeeds, the marker is removed.
        /// </summary>
        private void CheckSavePath()
        {
            string line;
            StreamReader sr = new StreamReader(this.PATHTO_CYMEVIA_SECURE_CFG_FILE);
            line = sr.ReadLine();
            while (line != null)
            {
                if (line.Contains("SavePath="))
                {
                    // For "SavePath=C:\Reports" the split gives "" and "C:\Reports", and the loop
                    // keeps the last part, so the field ends up as "C:\Reports".
                    string[] savePathParts = Regex.Split(line, "SavePath=");
                    foreach (string part in savePathParts)
                    {
                        this.CYMEVIA_REPORT_SAVE_PATH = part;
                    }
                    if (LogEventReportPath == true)
                    {
                        LogEvent("Saving Reports to: " + this.CYMEVIA_REPORT_SAVE_PATH, EventLogEntryType.Information);
                        LogEventReportPath = false;
                    }
                }
                line = sr.ReadLine();
            }
            sr.Close();

            // The probe name is made unique only by the current millisecond, 0–999, for example
            // "/savecheck417"; it is appended straight to the folder path.
            string PMEDNS = "/savecheck" + System.DateTime.Now.Millisecond.ToString();
            try
            {
                // With no save path the probe would land at the drive root, so that counts as a failure.
                if (string.IsNullOrEmpty(CYMEVIA_REPORT_SAVE_PATH))
                    throw new DirectoryNotFoundException("No SavePath in " + PATHTO_CYMEVIA_SECURE_CFG_FILE);
                //try to create a file in the report save location
                File.Create(CYMEVIA_REPORT_SAVE_PATH + PMEDNS).Close();
                FailedToSaveReports = false;

                //try to delete the saved fail file if it exists
                if (File.Exists(CYMEVIA_SERVICE_FAIL_FILE_PATH))
                {
                    try
                    {
                        File.Delete(CYMEVIA_SERVICE_FAIL_FILE_PATH);
                    }
                    catch
                    {
                        LogEvent("couldnt delete " + CYMEVIA_SERVICE_FAIL_FILE_PATH, EventLogEntryType.Information);
                    }
                }
            }
            //if the file can't be created
            catch
            {
                // Any failure lands here, whether it is a missing path or a denied or invalid
                // location.
                FailedToSaveReports = true;
                //create the failed service file
                try
                {
                    if (File.Exists(CYMEVIA_SERVICE_FAIL_FILE_PATH))
                    {
                        try
                        {
                            File.Delete(CYMEVIA_SERVICE_FAIL_FILE_PATH);
                        }
                        catch { }
                    }
                    File.Create(this.CYMEVIA_SERVICE_FAIL_FILE_PATH).Close();
                }
                catch { }
            }
            //delete the file we created after we determined that we created it
            try
            {
                // Runs on both outcomes; on failure the file usually does not exist, and the error
                // is ignored.
                File.Delete(CYMEVIA_REPORT_SAVE_PATH + PMEDNS);
            }
            catch { }
        }

        /// <summary>
        /// The first line of the service config file is read as a whole number of minutes. Because
        /// Convert.ToInt16 is used, values above 32767 or any non-numeric text fall back to 50
        /// minutes.
        /// </summary>
        public void StartTimer()
        {
            try//Load timer interval from config
            {
                StreamReader instream = new StreamReader(this.PATHTO_SERVICE_CONFIG_FILE);
                string minutes = instream.ReadLine();
                instream.Close();
                // For example, "30" gives 30 * 60 * 1000 = 1,800,000 ms.
                this.TimerInt = Convert.ToInt16(minutes) * 60 * 1000;
                LogEvent("Checking for results every " + minutes + " minutes", EventLogEntryType.Information);
            }
            catch//If it cant be loaded, use 50 minutes (3,000,000 miliseconds)
            {
                this.TimerInt = 3000000;
                LogEvent("Checking for results every 50 minutes", EventLogEntryType.Information);
            }

            // A one-minute setting runs without jitter. Every other setting adds 0 to 1,199,999 ms
            // to the first firing only; for 30 minutes the first tick falls between 1,800,000 and
            // 2,999,999 ms.
            if (TimerInt == 60000)
            {
                downloadTimer.Interval = TimerInt;
            }
            else
            {
                downloadTimer.Interval = TimerInt + _random.Next(1200000);
            }             
             downloadTimer.Enabled = true;            // Enable the timer
            downloadTimer.Elapsed += new System.Timers.ElapsedEventHandler(tmrSchfile_Tick);

            // Polls for the manual trigger file every 10 seconds.
            manualDownloadTimer.Interval = 10000;
            manualDownloadTimer.Enabled = true;
            manualDownloadTimer.Elapsed += new System.Timers.ElapsedEventHandler(tmrManualDLCheck);
            // Probes the save path once at startup, so the fail marker is current before the first
            // download.
            CheckSavePath();
        }

        /// <summary>
        /// Launches at most once per trigger file, because the file is deleted after a successful
        /// start. If the start or the delete throws, Error is set and manual launches stop.
        /// </summary>
        private void tmrManualDLCheck(object sender, System.EventArgs e)
        {
            if (Error == false)
            {
                if (File.Exists(CYMEVIA_MANUAL_DL_FILE))
                {
                    try
                    {
                        this.PROCESS_CYMEVIA_UPDATE.Start();
                        LogEvent("Forced: Launching Result Downloads", EventLogEntryType.Information);
                        File.Delete(CYMEVIA_MANUAL_DL_FILE);
                    }
                    catch (Exception ex)
                    {
                        Error = true;
                        LogEvent(ex.Message, EventLogEntryType.Error);
                    }
                }
            }
        }

        //if this timer tick expires, start download.exe
        private void tmrSchfile_Tick(object sender, System.EventArgs e)
        {
            // Drops the random jitter added in StartTimer, so later ticks come exactly TimerInt
            // apart.
            downloadTimer.Interval = this.TimerInt;

            if (File.Exists(this.PATHTO_CYMEVIA_UPDATE_EXE_FILE))
            {
                CheckSavePath();

                //if lock file exists already, log warning msg
                if (File.Exists(this.PATHTO_CYMEVIA_LOCKFILE_FILE))
                {
                    // The first tick that finds the lock only counts and skips. A later tick that
                    // still finds it deletes the lock, kills the client processes and relaunches.
                    if (ErrorCount > 0)
                    {
                        File.Delete(this.PATHTO_CYMEVIA_LOCKFILE_FILE);
                        FindAndKill.KillCaltevia();
                        LogEvent("Warning: SecureMail Client still running, automatically restarting it", EventLogEntryType.Warning);
                        this.PROCESS_CYMEVIA_UPDATE.Start();
                        ErrorCount = 0;
                    }
                    else
                    {
                        ErrorCount++;
                        LogEvent("Warning: SecureMail Client already running, skipping download", EventLogEntryType.Warning);
                    }
                }
                else
                {
                    // Even without a lock, any matching client processes left running are killed
                    // before a fresh launch.
                    FindAndKill.KillCaltevia();
                    this.PROCESS_CYMEVIA_UPDATE.Start();
                    LogEvent("Launching Result Downloads", EventLogEntryType.Information);
                }

            }
            //if update.exe does not exist, log error msg
            else
            {
                LogEvent("Critical Error: Unable to find: " + this.PATHTO_CYMEVIA_UPDATE_EXE_FILE + " Please Reinstall the Program", EventLogEntryType.Error);
            }
        }
    }
}
