/*
 * Loads settings from two key=value files into one dictionary, offers typed accessors over it, and
 * writes it back split between the two files after a timestamped backup. Configuration builds
 * every file path from the application folder, then creates one ConfigParser and one
 * serviceControl from those paths. StatusHandler polls on two timers: one checks the lock file,
 * the download marker and running processes to set a status code, the other reads the last-run
 * logs, service state and the update executable to set an error code. processHandler calls
 * KillPromed with the lock-file path, then starts the downloader or the wizard.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace Dotnet_Desktop.Classes
{
    /// <summary>
    /// The two files are merged into one flat key space. A key found in both ends up with the
    /// scheduler file's value, because that file is read second.
    /// </summary>
    public class ConfigParser
    {
        /// <summary>
        /// Keys are never removed, only added or overwritten, so a key deleted from a file stays
        /// here until the object is discarded.
        /// </summary>
        Dictionary<string, string> _dictConfiguration = new Dictionary<string, string>();
        string securemailConfig;
        string schedulerConfig;
        /// <summary>
        /// On save, only keys in this list go to the scheduler file. Every other key, including one
        /// first read from the scheduler file, is written to the secure-mail file.
        /// </summary>
        static string[] _schedulerOnlySettings = { "DownloadInterval", "ApplicationMode", "Installed" };
        /// <summary>
        /// Only the public ChangeSetting records keys here, so values loaded from disk are never
        /// counted as changes. SaveConfig reads this set and then clears it.
        /// </summary>
        HashSet<string> _changedSettings = new HashSet<string>();

        /// <summary>
        /// RefreshConfig runs at once, so the secure-mail file must already exist; File.ReadLines
        /// throws FileNotFoundException otherwise. The scheduler file is created with defaults if
        /// it is missing.
        /// </summary>
        public ConfigParser(string securemailConfig, string schedulerConfig)
        {
            this.securemailConfig = securemailConfig;
            this.schedulerConfig = schedulerConfig;
            RefreshConfig();
        }

        /// <summary>
        /// A missing key gives null rather than an exception, which the accessors below rely on for
        /// their ?? and Convert defaults.
        /// </summary>
        public String GetSetting(string setting)
        {
            try
            {
                return _dictConfiguration[setting];
            }
            catch (KeyNotFoundException) {
                return null;
            }

        }

        /// <summary>
        /// Works as an upsert that does not mark the key as changed. RefreshConfig uses it for
        /// loading, and SaveConfig uses it to restore values.
        /// </summary>
        private void _ChangeSetting(string setting, string value)
        {
            if (_dictConfiguration.ContainsKey(setting))
            {
                _dictConfiguration[setting] = value;
            }
            else
            {
                _dictConfiguration.Add(setting, value);
            }
        }

        /// <summary>
        /// The key is remembered, so SaveConfig re-applies this value over whatever the secure-mail
        /// file holds at save time.
        /// </summary>
        public void ChangeSetting(string setting, string value)
        {
            _ChangeSetting(setting, value);
            _changedSettings.Add(setting);
        }

        public string DotnetUsername
        {
            get
            {
                return (GetSetting("Username") ?? "unknown");
            }
            set
            {
                ChangeSetting("Username", value);
            }
        }

        public string JavaAppVersionStr
        {
            get
            {
                return GetSetting("Version") ?? "Unknown";
            }
        }

        public string ReportSavePath
        {
            get
            {
                return GetSetting("SavePath");
            }
            set
            {
                ChangeSetting("SavePath", value);
            }
        }

        /// <summary>
        /// Reads the dictionary directly, not through GetSetting, so a missing key reaches the
        /// catch and returns 3000000. That equals the default RefreshConfig writes into a new
        /// scheduler file.
        /// </summary>
        public int DownloadInterval
        {
            get {
                try
                {
                    return Convert.ToInt32(_dictConfiguration["DownloadInterval"]);
                }
                catch (System.Collections.Generic.KeyNotFoundException)
                {
                    return 3000000;
                }
            }
            set
            {
                ChangeSetting("DownloadInterval", value.ToString());
            }
        }

        /// <summary>
        /// Convert.ToBoolean on a null string gives false, so a missing key already yields false
        /// without an exception. Text other than "true" or "false" (any case) throws
        /// FormatException and also gives false.
        /// </summary>
        public bool ServiceInstalled
        {
            get
            {
                try
                {
                    return Convert.ToBoolean(GetSetting("Installed"));
                }
                catch (KeyNotFoundException)
                {
                    return false;
                }
                catch (FormatException)
                {
                    return false;
                }
            }
            set
            {
                // bool.ToString writes "True" or "False", which Convert.ToBoolean reads back
                // regardless of case.
                ChangeSetting("Installed", value.ToString());
            }
        }

        public bool ApplicationMode
        {
            get
            {
                try
                {
                    return Convert.ToBoolean(GetSetting("ApplicationMode"));
                }
                catch (System.Collections.Generic.KeyNotFoundException)
                {
                    return false;
                }
                catch (FormatException)
                {
                    return false;
                }
            }
            set {
                ChangeSetting("ApplicationMode", value.ToString());
            }
        }

        public int JavaAppVersion
        {
            get
            {
                int version = 0;

                string verString = GetSetting("Version");
                if (verString != null)
                {
                    verString = verString.Replace(".", string.Empty);
                    try
                    {
                        version = Convert.ToInt32(verString);
                    }
                    catch { }
                }

                return version;
            }
        }

        /// <summary>
        /// Each line is split at its first '=' only, so "Dir=a=b" gives key "Dir" and value "a=b".
        /// Keys and values are not trimmed. Passing javaAppOnly re-reads only the secure-mail file,
        /// which is what SaveConfig needs.
        /// </summary>
        public void RefreshConfig(bool javaAppOnly = false)
        {
            // Creates the scheduler file with the three scheduler-only defaults the first time, so
            // the read below does not fail.
            if (!File.Exists(schedulerConfig))
            {
                using (StreamWriter writer = new StreamWriter(schedulerConfig))
                {
                    writer.WriteLine("DownloadInterval=3000000");
                    writer.WriteLine("Installed=false");
                    writer.WriteLine("ApplicationMode=false");
                }
            }

            foreach (string line in File.ReadLines(securemailConfig))
            {
                string[] keyAndValue = line.Split(new char[] { '=' }, 2);
                try
                {
                    // A line with no '=' (a blank line or a comment header) yields one element, so
                    // keyAndValue[1] throws and the line is skipped.
                    _ChangeSetting(keyAndValue[0], keyAndValue[1]);
                }
                catch (IndexOutOfRangeException) { }
            }

            if (!javaAppOnly)
            {
                // Runs after the secure-mail loop, so scheduler values override secure-mail values
                // for the same key.
                foreach (string line in File.ReadLines(schedulerConfig))
                {
                    // Parsed the same way as the secure-mail lines, so lines without '=' are
                    // skipped here too.
                    string[] keyAndValue = line.Split(new char[] { '=' }, 2);
                    try
                    {
                        _ChangeSetting(keyAndValue[0], keyAndValue[1]);
                    }
                    catch (IndexOutOfRangeException) { }

                }
            }
        }

        public void SaveConfig()
        {
            // Reloads only the secure-mail file, so what another program wrote there is kept, then
            // puts back the settings changed since the last save. The scheduler file is not re-read.
            Dictionary<string, string> changed = _changedSettings.ToDictionary(setting => setting, setting => _dictConfiguration[setting]);
            RefreshConfig(true);
            foreach (KeyValuePair<string, string> entry in changed)
            {
                _ChangeSetting(entry.Key, entry.Value);
            }
            // Cleared before writing, so if a write below throws, these keys are no longer marked
            // as changed even though the dictionary still holds their values.
            _changedSettings.Clear();
            // The backup copies the secure-mail file as it is before the writers below truncate
            // it.
            BackupConfigFile();

            // Both StreamWriters open their files for overwrite, so each file ends up holding only
            // what this loop writes. The header lines contain no '=', which lets RefreshConfig
            // skip them on the next load.
            using (StreamWriter javaCfgWriter = new StreamWriter(securemailConfig))
            using (StreamWriter csCfgWriter = new StreamWriter(schedulerConfig))
            {
                javaCfgWriter.WriteLine("# Galvalor.Net Secure Email Configuration");
                javaCfgWriter.WriteLine("# Last Updated: " + DateTime.Now.ToString("f"));
                javaCfgWriter.WriteLine("");
                // Lines come out in dictionary enumeration order. Each key goes to exactly one of
                // the two files.
                foreach (KeyValuePair<string, string> entry in _dictConfiguration)
                {
                    if (_schedulerOnlySettings.Contains(entry.Key))
                    {
                        csCfgWriter.WriteLine(string.Format("{0}={1}", entry.Key, entry.Value));
                    }
                    else
                    {
                        String value = entry.Value;

                        String key = entry.Key;
                        // Path-valued keys go through uncpath.GetUniversalName before they are
                        // written. If that throws, the stored value is written unchanged. The
                        // dictionary itself keeps the unconverted value.
                        if (key.StartsWith("SavePath") || key == "HL7AckDir" || key == "OutboundDir" || key == "SentDir")
                        {
                            try
                            {
                                value = uncpath.GetUniversalName(value);
                            }
                            catch { }
                        }
                        
                        javaCfgWriter.WriteLine(string.Format("{0}={1}", entry.Key, value));
                    }
                }
                javaCfgWriter.WriteLine("");
            }
        }

        /// <summary>
        /// The backup name is the file path plus "-" and whole seconds since the Unix epoch in UTC,
        /// for example "secure.cfg-1600000000". A second call in the same second finds that name
        /// already taken and makes no copy. Nothing is done if the source file is absent.
        /// </summary>
        public void BackupConfigFile()
        {
            int utcTimestamp = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            if (File.Exists(securemailConfig) && !File.Exists(securemailConfig + "-" + utcTimestamp.ToString()))
            {
                File.Copy(securemailConfig, securemailConfig + "-" + utcTimestamp.ToString());
            }
        }
    }

    /// <summary>
    /// Holds fixed product details as static values, plus file paths that are built only when an
    /// instance is constructed.
    /// </summary>
    public class Configuration
    {
        public static readonly int CYMEVIA_VERSION_INFO = 30002;
        public static readonly string STR_CYMEVIA_VERSION_INFO = "3.0.0.2";
        public static readonly string CYMEVIA_SUPPORT_PHONE_NUMBER = "(03) 5550 0100";
        public static readonly string CYMEVIA_COMPANY_NAME = "Northwind Imaging";
        public static readonly string CYMEVIA_SUPPORT_EMAIL = "support@northwind.example";
        public static readonly string CYMEVIA_WEBSITE_URL = "www.northwind.example";
        public static readonly string CYMEVIA_COPYRIGHT_INFO = "Copyright © 2001-2020 Northwind Imaging Ltd";
        public static readonly string CYMEVIA_SUPPORT_TIME_MIN = "8:30am";
        public static readonly string CYMEVIA_SUPPORT_TIME_MAX = "5:30pm";
        public static readonly string CYMEVIA_SUPPORT_TIMEZONE = "AEST";
        public static readonly string CYMEVIA_SUPPORT_DAYS = "Mon-Fri";
        public static readonly string CYMEVIA_SERVICE_NAME = "Galvalor Scheduler";
        /// <summary>
        /// These path fields are static, but only the instance constructor fills them. Every new
        /// Configuration overwrites them for all instances, and the setters below change them
        /// process-wide.
        /// </summary>
        private static string _PATHTO_CYMEVIA_WIZARD_EXE_FILE;
        private static string _PATHTO_CYMEVIA_UPDATE_EXE_FILE;
        private static string _PATHTO_CYMEVIA_LOCKFILE_FILE;
        private static string _PATHTO_SUPPORT_TEAMVIEWER_EXE_FILE;
        private static string _PATHTO_IFINSTALLED_FILE;
        private static string _PATHTO_CYMEVIA_SERVICE_EXE_FILE;
        private static string _PATHTO_SERVICE_CONFIG_FILE;
        private static string _PATHTO_CYMEVIA_SECURE_CFG_FILE;
        private static string _PATHTO_CYMEVIA_UNC_CFG_FILE;
        private static string _PATHTO_RUNNOSERVIEMODE_FILE;
        private static string _CYMEVIA_SERVICE_FAIL_FILE_PATH;
        private static string _PATHTO_CYMEVIA_LASTRUN_LOG_FILE;
        private static string _PATHTO_CYMEVIA_LASTRUN_SERVICE_LOG_FILE;
        private static string _CYMEVIA_SERVICE_MANUAL_DL;
        private static string _PATHTO_SERVICE_NOTIFICATIONS;
        private static string _PATHTO_REPORT_LOG;
        private static string _PATHTO_JAVA_BIN;
        private static string _PATHTO_SERVICE_DL_FILE;
        private static string _PATH_TO_GUI_UPDATER;

        /// <summary>
        /// Static as well, so each constructor call replaces the serviceControl returned by every
        /// instance's service property.
        /// </summary>
        private static serviceControl _srv;
        /// <summary>
        /// Created once per instance with the paths as they stood at construction. Changing the
        /// secure-cfg or service-cfg path properties later does not move this parser.
        /// </summary>
        private ConfigParser _ConfigLoader;

        /// <summary>
        /// BaseDirectory is given a closing path separator where its host leaves it off (mono-service
        /// does), so plain concatenation is enough. A "..\\" prefix places the file in the parent of
        /// the application folder.
        /// </summary>
        private void SetFilePaths()
        {
            string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            _PATHTO_CYMEVIA_UPDATE_EXE_FILE = BaseDirectory + "SecureMailQ.exe";
            _PATH_TO_GUI_UPDATER = BaseDirectory + "CheckForUpdates.exe";
            _PATHTO_CYMEVIA_WIZARD_EXE_FILE = BaseDirectory + "Config.exe";
            _PATHTO_CYMEVIA_LOCKFILE_FILE = BaseDirectory + "..\\lockfile";
            _PATHTO_SERVICE_CONFIG_FILE = BaseDirectory + "..\\service.cfg";
            _PATHTO_IFINSTALLED_FILE = BaseDirectory + "servchk.niffs";
            _PATHTO_SUPPORT_TEAMVIEWER_EXE_FILE = BaseDirectory + "TeamViewerQS-VI-branded.exe";
            _PATHTO_CYMEVIA_SERVICE_EXE_FILE = BaseDirectory + "CYMEVIA_DNservice.exe";
            _PATHTO_CYMEVIA_SECURE_CFG_FILE = BaseDirectory + "..\\secure.cfg";
            _PATHTO_CYMEVIA_UNC_CFG_FILE = BaseDirectory + "..\\unc.cfg";
            _PATHTO_RUNNOSERVIEMODE_FILE = BaseDirectory + "appmode";
            _CYMEVIA_SERVICE_FAIL_FILE_PATH = BaseDirectory + "..\\svf.deleteme";
            _PATHTO_CYMEVIA_LASTRUN_LOG_FILE = BaseDirectory + "..\\lastrun.log";
            _PATHTO_CYMEVIA_LASTRUN_SERVICE_LOG_FILE = BaseDirectory + "..\\lastrun_service.log";
            _CYMEVIA_SERVICE_MANUAL_DL = BaseDirectory + @"..\DELETEME";
            _PATHTO_SERVICE_NOTIFICATIONS = BaseDirectory + @"..\service_notifictations.log";
            _PATHTO_REPORT_LOG = BaseDirectory + @"..\report.log";
            _PATHTO_SERVICE_DL_FILE = BaseDirectory + @"..\service_downloading";
            _PATHTO_JAVA_BIN = BaseDirectory + @"..\jre\bin\javaw.exe";
        }

        /// <summary>
        /// SetFilePaths must run first, because the parser and the service controller are built
        /// from the paths it sets.
        /// </summary>
        public Configuration ()
        {
            SetFilePaths();
            _ConfigLoader = new ConfigParser(PATHTO_CYMEVIA_SECURE_CFG_FILE, PATHTO_SERVICE_CONFIG_FILE);
            _srv = new serviceControl(PATHTO_CYMEVIA_SERVICE_EXE_FILE);
        }

        /// <summary>
        /// Returns the shared static serviceControl, so every Configuration hands out the most
        /// recently constructed one.
        /// </summary>
        public serviceControl service
        {
            get { return _srv; }
        }

        public ConfigParser ExternalConfig
        {
            get { return _ConfigLoader; }
        }

        public string PATHTO_JAVA_BIN
        {
            get
            {
                return _PATHTO_JAVA_BIN;
            }
        }

        public string PATHTO_CYMEVIA_REPORT_LOG
        {
            get
            {
                return _PATHTO_REPORT_LOG;
            }
        }

        public string PATHTO_CYMEVIA_WIZARD_EXE_FILE
        {
            get
            {
                return _PATHTO_CYMEVIA_WIZARD_EXE_FILE;
            }
        }

        public string PATHTO_CYMEVIA_GUI_UPDATER_EXE_FILE
        {
            get
            {
                return _PATH_TO_GUI_UPDATER;
            }
        }

        public string PATHTO_SERVICE_DL_FILE
        {
            get
            {
                return _PATHTO_SERVICE_DL_FILE;
            }
            set
            {
                _PATHTO_SERVICE_DL_FILE = value;
            }
        }

        public string PATHTO_CYMEVIA_UPDATE_EXE_FILE
        {
            get
            {
                return _PATHTO_CYMEVIA_UPDATE_EXE_FILE;
            }
            set
            {
                _PATHTO_CYMEVIA_UPDATE_EXE_FILE = value;
            }
        }

        public string PATHTO_CYMEVIA_LOCKFILE_FILE
        {
            get
            {
                return _PATHTO_CYMEVIA_LOCKFILE_FILE;
            }
            set
            {
                _PATHTO_CYMEVIA_LOCKFILE_FILE = value;
            }
        }

        public string PATHTO_SUPPORT_TEAMVIEWER_EXE_FILE
        {
            get
            {
                return _PATHTO_SUPPORT_TEAMVIEWER_EXE_FILE;
            }
            set
            {
                _PATHTO_SUPPORT_TEAMVIEWER_EXE_FILE = value;
            }
        }

        public string PATHTO_IFINSTALLED_FILE
        {
            get
            {
                return _PATHTO_IFINSTALLED_FILE;
            }
            set
            {
                _PATHTO_IFINSTALLED_FILE = value;
            }
        }

        public string PATHTO_CYMEVIA_SERVICE_EXE_FILE
        {
            get
            {
                return _PATHTO_CYMEVIA_SERVICE_EXE_FILE;
            }
            set
            {
                _PATHTO_CYMEVIA_SERVICE_EXE_FILE = value;
            }
        }

        public string PATHTO_SERVICE_CONFIG_FILE
        {
            get
            {
                return _PATHTO_SERVICE_CONFIG_FILE;
            }
            set
            {
                _PATHTO_SERVICE_CONFIG_FILE = value;
            }
        }

        public string PATHTO_CYMEVIA_SECURE_CFG_FILE
        {
            get
            {
                return _PATHTO_CYMEVIA_SECURE_CFG_FILE;
            }
            set
            {
                _PATHTO_CYMEVIA_SECURE_CFG_FILE = value;
            }
        }

        public string PATHTO_CYMEVIA_UNC_CFG_FILE
        {
            get
            {
                return _PATHTO_CYMEVIA_UNC_CFG_FILE;
            }
            set
            {
                _PATHTO_CYMEVIA_UNC_CFG_FILE = value;
            }
        }

        public string PATHTO_RUNNOSERVIEMODE_FILE
        {
            get
            {
                return _PATHTO_RUNNOSERVIEMODE_FILE;
            }
            set
            {
                _PATHTO_RUNNOSERVIEMODE_FILE = value;
            }
        }

        public string CYMEVIA_SERVICE_FAIL_FILE_PATH
        {
            get
            {
                return _CYMEVIA_SERVICE_FAIL_FILE_PATH;
            }
            set
            {
                _CYMEVIA_SERVICE_FAIL_FILE_PATH = value;
            }
        }

        public string PATHTO_CYMEVIA_LASTRUN_LOG_FILE
        {
            get
            {
                return _PATHTO_CYMEVIA_LASTRUN_LOG_FILE;
            }
            set
            {
                _PATHTO_CYMEVIA_LASTRUN_LOG_FILE = value;
            }
        }

        public string PATHTO_CYMEVIA_LASTRUN_SERVICE_LOG_FILE
        {
            get
            {
                return _PATHTO_CYMEVIA_LASTRUN_SERVICE_LOG_FILE;
            }
            set
            {
                _PATHTO_CYMEVIA_LASTRUN_SERVICE_LOG_FILE = value;
            }
        }

        public string CYMEVIA_SERVICE_MANUAL_DL
        {
            get
            {
                return _CYMEVIA_SERVICE_MANUAL_DL;
            }
            set
            {
                _CYMEVIA_SERVICE_MANUAL_DL = value;
            }
        }

        public string PATHTO_SERVICE_NOTIFICATIONS
        {
            get
            {
                return _PATHTO_SERVICE_NOTIFICATIONS;
            }
            set
            {
                _PATHTO_SERVICE_NOTIFICATIONS = value;
            }
        }
    }
    
    /// <summary>
    /// The ER_ codes and the ST_ codes are two separate families that reuse the same numbers.
    /// currentErrors holds an ER_ value and currentStatus an ST_ value, and both start at 0, the OK
    /// code of each family.
    /// </summary>
    class StatusHandler
    {
        public const int
            ER_OK = 0,
            ER_FAILEDLOGIN = 1,
            ER_DECRYPTION = 2,
            ER_SERVICE_SAVEFAIL = 3,
            ER_SERVICE_NOTRUNNING = 4,
            ER_SERVICE_NOTINSTALLED = 5,
            ER_MISSINGFILES = 6,
            ER_PROXY_ERROR = 7,
            ER_SAVE_ERROR = 8,
            ST_OK = 0,
            ST_DOWNLOADING = 1,
            ST_WIZARD = 2,
            ST_LOCKFILE = 3,
            ST_SERVICE_DOWNLOADING = 4;

        /// <summary>
        /// Only the last check to run decides this value. Each check assigns a single code, so one
        /// error can hide another.
        /// </summary>
        private int _ERRORS;
        private int _STATUS;
        static int _errorTimerInt = 30000;  // 30 seconds in ms
        static int _statusTimerInt = 3000;  // 3 seconds in ms
        /// <summary>
        /// Paths, the service controller and the external config are all read through this object
        /// on every tick.
        /// </summary>
        Configuration config;

        private System.Timers.Timer _errorTimer;
        private System.Timers.Timer _statusTimer;
        private int _decryptErrors;

        /// <summary>
        /// Both timers start immediately. Their Elapsed handlers run on thread-pool threads, not on
        /// the constructing thread.
        /// </summary>
        public StatusHandler(Configuration config)
        {
            this.config = config;
            startTimer();
        }

        private void startTimer()
        {
            _errorTimer = new System.Timers.Timer(_errorTimerInt);
            _errorTimer.Elapsed += new System.Timers.ElapsedEventHandler(tmr_checkLogs);
            _errorTimer.Enabled = true;

            _statusTimer = new System.Timers.Timer(_statusTimerInt);
            _statusTimer.Elapsed += new System.Timers.ElapsedEventHandler(tmr_getApplicationStatus);
            _statusTimer.Enabled = true;

        }

        /// <summary>
        /// Stop and Start around the change make the new interval count from now.
        /// ResetTimersToDefaults restores 3000 ms for status and 30000 ms for errors.
        /// </summary>
        public void UpdateStatusTimer(int time)
        {
            _statusTimer.Stop();
            _statusTimer.Interval = time;
            _statusTimer.Start();
        }
        
        public void UpdateErrorTimer(int time)
        {
            _errorTimer.Stop();
            _errorTimer.Interval = time;
            _errorTimer.Start();
        }

        public void ResetTimersToDefaults()
        {
            UpdateStatusTimer(_statusTimerInt);
            UpdateErrorTimer(_errorTimerInt);
        }

        public int currentErrors
        {
            get
            {
                return _ERRORS;
            }
        }

        public int currentStatus
        {
            get
            {
                return _STATUS;
            }
        }

        public int decryptionErrors
        {
            get
            {
                return _decryptErrors;
            }
        }

        /// <summary>
        /// The codes are reset only after the file has been read. If the read fails, the catch
        /// leaves the previous counts and code in place.
        /// </summary>
        private void readLogFile(bool isService = false)
        {
            try
            {
                string[] _logLines;
                if (isService)
                {
                    _logLines = System.IO.File.ReadAllLines(config.PATHTO_CYMEVIA_LASTRUN_SERVICE_LOG_FILE);
                }
                else {
                    _logLines = System.IO.File.ReadAllLines(config.PATHTO_CYMEVIA_LASTRUN_LOG_FILE);
                }
                _decryptErrors = 0;
                _ERRORS = 0;
                // Every matching line is counted toward _decryptErrors, but _ERRORS keeps only the
                // last match. For example, a decryption line followed by an authentication line
                // ends with ER_FAILEDLOGIN and _decryptErrors at 1. Within one line, a later test
                // overrides an earlier one.
                foreach (string logLine in _logLines)
                {
                    if (logLine.Contains("failed decryption"))
                    {
                        _decryptErrors++;
                        _ERRORS = ER_DECRYPTION;
                    }

                    if (logLine.Contains("Can not authenticate"))
                    {
                        _ERRORS = ER_FAILEDLOGIN;
                    }

                    if (logLine.Contains("You either have no access to your proxy server or an application error has occurred"))
                    {
                        _ERRORS = ER_PROXY_ERROR;
                    }
                    
                    if (logLine.Contains("can't write to save path"))
                    {
                        _ERRORS = ER_SAVE_ERROR;
                    }

                }
            }
            catch { }
        }

        /// <summary>
        /// Clears only its own ER_MISSINGFILES code once the update executable reappears, so any
        /// other error code is left untouched.
        /// </summary>
        private void checkForFiles()
        {
            if (!System.IO.File.Exists(config.PATHTO_CYMEVIA_UPDATE_EXE_FILE))
            {
                _ERRORS = ER_MISSINGFILES;
            }
            else if (_ERRORS == ER_MISSINGFILES)
            {
                _ERRORS = 0;
            }
        }

        /// <summary>
        /// The three tests run in order and a later match overwrites an earlier one. The
        /// not-running code needs the service installed and the not-installed code needs it absent,
        /// so those two never both apply. All three tests are skipped in application mode.
        /// </summary>
        private void checkServiceStatus()
        {
            if ((config.service.serviceInstalled == true) && (config.service.serviceRunning == false) && (config.ExternalConfig.ApplicationMode == false))
            {
                _ERRORS = ER_SERVICE_NOTRUNNING;
            }

            if ((config.ExternalConfig.ApplicationMode == false) && (config.service.serviceRunning == true) && System.IO.File.Exists(config.CYMEVIA_SERVICE_FAIL_FILE_PATH))
            {
                _ERRORS = ER_SERVICE_SAVEFAIL;
            }

            if ((config.ExternalConfig.ApplicationMode == false) && (config.service.serviceInstalled == false))
            {
                _ERRORS = ER_SERVICE_NOTINSTALLED;
            }
        }

        /// <summary>
        /// When the lock file exists, the status becomes ST_DOWNLOADING or ST_WIZARD only if a
        /// matching process is found, and ST_LOCKFILE otherwise. The lock file takes precedence
        /// over the download marker.
        /// </summary>
        private void getProcessStatus()
        {
            if (System.IO.File.Exists(config.PATHTO_CYMEVIA_LOCKFILE_FILE))
            {
                System.Diagnostics.Process[] processlist = System.Diagnostics.Process.GetProcesses();
                foreach (System.Diagnostics.Process theprocess in processlist)
                {
                    // Any exception while inspecting a process, such as a module that cannot be
                    // read or a null file description, skips that process and the scan continues.
                    try
                    {
                        if (theprocess.ProcessName.StartsWith("Update") ||
                            theprocess.ProcessName.StartsWith("UpdateQ") ||
                            theprocess.ProcessName.StartsWith("Wizard") ||
                            theprocess.ProcessName.StartsWith("Config") ||
                            theprocess.ProcessName.StartsWith("SecureMail")
                            ) {

                            // A process is accepted if its file description contains either of two
                            // marker strings. The first marker counts only for names not starting
                            // with "Config".
                            if (
                                (
                                    (System.Diagnostics.FileVersionInfo.GetVersionInfo(theprocess.MainModule.FileName).FileDescription.Contains("LaunchAnywhere")) &&
                                    !(theprocess.ProcessName.StartsWith("Config"))
                                ) ||
                                ((System.Diagnostics.FileVersionInfo.GetVersionInfo(theprocess.MainModule.FileName).FileDescription.Contains("Northwind Imaging")))
                                ) {

                                if (theprocess.ProcessName.StartsWith("Wizard") || theprocess.ProcessName.StartsWith("Config"))
                                {
                                    _STATUS = ST_WIZARD;
                                }
                                else
                                {
                                    _STATUS = ST_DOWNLOADING;
                                }
                                // Returns on the first accepted process, so ST_LOCKFILE below is
                                // set only when none is found.
                                return;
                            }
                        }
                    }
                    catch { }
                }
                _STATUS = ST_LOCKFILE;
            }
            else if (System.IO.File.Exists(config.PATHTO_SERVICE_DL_FILE))
            {
                _STATUS = ST_SERVICE_DOWNLOADING;
            }
            else
            {
                // These actions run on the tick that first sees no lock file and no marker,
                // because _STATUS still holds the previous tick's value. Leaving the wizard backs
                // up the config. Leaving a download refreshes the errors from the matching log,
                // the service log if the service marker was the source.
                if (_STATUS == ST_WIZARD)
                {
                    config.ExternalConfig.BackupConfigFile();
                }
                if (_STATUS == ST_DOWNLOADING || _STATUS == ST_SERVICE_DOWNLOADING)
                {
                    updateStatus(_STATUS == ST_SERVICE_DOWNLOADING);
                }
                
                
                
                _STATUS = ST_OK;
            }
        }

        /// <summary>
        /// In application mode, a running service is stopped. Any exception from the service calls
        /// is swallowed, so a failure here never ends the timer tick.
        /// </summary>
        private void changeMode()
        {
            try
            {
                if ((config.ExternalConfig.ApplicationMode && config.service.serviceRunning))
                {
                    config.service.stopService();
                }
                if((!config.ExternalConfig.ApplicationMode && !config.service.serviceRunning))
                {
                    if (config.service.serviceInstalled)
                    {
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The status timer's tick. It derives the status first, then applies the configured mode
        /// to the service.
        /// </summary>
        private void tmr_getApplicationStatus(object sender, System.Timers.ElapsedEventArgs e)
        {   
            getProcessStatus();
            changeMode();
        }

        /// <summary>
        /// The order matters. The log scan resets _ERRORS, then the service checks may replace it,
        /// and the file check runs last so a missing update executable takes precedence.
        /// </summary>
        public void updateStatus(bool isService = false)
        {
            readLogFile(isService);
            checkServiceStatus();
            checkForFiles();
        }

        /// <summary>
        /// The desktop log is always scanned. The service log is scanned as well only when no
        /// download, wizard or lock is active, and its result replaces the first, because
        /// readLogFile resets both counters.
        /// </summary>
        private void tmr_checkLogs(object sender, System.Timers.ElapsedEventArgs e)
        {
            updateStatus();
            if (_STATUS == ST_OK)
            {
                updateStatus(true);
            }
        }

    }
    
    class processHandler : FindAndKill
    {
        Configuration config;

        public processHandler(Configuration config)
        {
            this.config = config;
        }
        private void launchApp(string exe)
        {
            launchApp(exe, false);
        }

        /// <summary>
        /// KillPromed runs with the lock-file path first, and its failures are ignored. With
        /// runUpdate, the GUI updater must exit before the target starts. A missing executable
        /// makes Start throw to the caller.
        /// </summary>
        private void launchApp(string exe, bool runUpdate)
        {
            System.Diagnostics.Process launcher = new System.Diagnostics.Process();
            launcher.StartInfo.FileName = exe;

            try
            {
                KillPromed(config.PATHTO_CYMEVIA_LOCKFILE_FILE);
            }
            catch { }

            if (runUpdate)
            {
                System.Diagnostics.Process guiUpdater = new System.Diagnostics.Process();
                guiUpdater.StartInfo.FileName = config.PATHTO_CYMEVIA_GUI_UPDATER_EXE_FILE;
                guiUpdater.Start();
                guiUpdater.WaitForExit();
            }

            launcher.Start();

        }

        /// <summary>
        /// The downloader is the only launch that runs the GUI updater first.
        /// </summary>
        public void launchDownloader()
        {
            launchApp(config.PATHTO_CYMEVIA_UPDATE_EXE_FILE, true);
        }

        public void launchWizard()
        {
            launchApp(config.PATHTO_CYMEVIA_WIZARD_EXE_FILE);
        }

        /// <summary>
        /// Unlike launchApp, this call lets exceptions from KillPromed reach the caller.
        /// </summary>
        public void killPromed()
        {
            KillPromed(config.PATHTO_CYMEVIA_LOCKFILE_FILE);
        }
    }
}
