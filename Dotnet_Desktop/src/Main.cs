/*
 * Builds the scheduler's main window entirely in code and wires each button to the configuration,
 * process, service and updater helpers created in the constructor. Settings are copied from
 * config.ExternalConfig into the controls once. SaveSettings writes them back, turning minutes on
 * screen into milliseconds in the configuration, and then rearms the download timer. A download
 * goes one of two ways by ApplicationMode: the window runs the client itself, from the button or
 * from downloadTimer, or it leaves a request file for the service. A one-second timer redraws the
 * status line through DescribeStatus, and WndProc answers WM_SHOWME by restoring and raising the
 * window.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Dotnet_Desktop;
using Dotnet_Desktop.Classes;
using Dotnet_Desktop.Properties;

namespace SecurEmail
{
    /// <summary>
    /// The scheduler's main window: the live status, the downloads, the settings, the service, the
    /// start at logon, the updates and the support contacts.
    /// </summary>
    public class Main : Form
    {
        /// <summary>
        /// Shared by every handler: ExternalConfig supplies and receives the settings, service
        /// backs the Service buttons, and its paths feed the other commands.
        /// </summary>
        Configuration config;
        /// <summary>
        /// Built over the same config. ShowStatus reads its currentStatus, currentErrors and
        /// decryptionErrors fields, and only the Load handler calls updateStatus.
        /// </summary>
        StatusHandler status;
        processHandler processes;
        Updater updater;
        PictureBox statusPicture;
        Label statusText;
        TextBox username;
        TextBox savePath;
        NumericUpDown interval;
        CheckBox applicationMode;
        /// <summary>
        /// Runs the download client from this window; SetDownloadTimer keeps it enabled only in
        /// application mode.
        /// </summary>
        Timer downloadTimer;

        /// <summary>
        /// CymeviaIsUpdated only decides whether a version notice appears once the window is first
        /// shown.
        /// </summary>
        public Main(bool CymeviaIsUpdated)
        {
            config = new Configuration();
            status = new StatusHandler(config);
            processes = new processHandler(config);
            updater = new Updater();

            Text = "Galvalor Scheduler " + Configuration.STR_CYMEVIA_VERSION_INFO;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(640, 570);
            Controls.Add(new PictureBox { Image = Resources.CYMEVIA_LOGO, Location = new Point(12, 12), SizeMode = PictureBoxSizeMode.AutoSize });
            statusPicture = new PictureBox { Location = new Point(190, 18), Size = new Size(48, 48), SizeMode = PictureBoxSizeMode.Zoom };
            statusText = new Label { Location = new Point(250, 18), Size = new Size(378, 48), TextAlign = ContentAlignment.MiddleLeft };
            Controls.Add(statusPicture);
            Controls.Add(statusText);

            FlowLayoutPanel downloads = AddGroup("Downloads", 12, 84, 616, 60);
            AddButton(downloads, "Download now", delegate { DownloadNow(); });
            AddButton(downloads, "Stop download", delegate { processes.killPromed(); });
            AddButton(downloads, "Configure", delegate { processes.launchWizard(); });
            AddButton(downloads, "Check for updates", delegate { CheckForUpdates(); });

            GroupBox settings = new GroupBox { Text = "Settings", Location = new Point(12, 150), Size = new Size(616, 130) };
            username = AddSetting(settings, "Username", 0, new TextBox());
            savePath = AddSetting(settings, "Report save path", 1, new TextBox());
            // Minimum 1 keeps the saved interval at 60000 ms or more. At the maximum, 35791 ×
            // 60000 = 2,147,460,000 still fits an int, while 35792 × 60000 = 2,147,520,000 would
            // pass int.MaxValue.
            interval = AddSetting(settings, "Download interval (minutes)", 2, new NumericUpDown { Minimum = 1, Maximum = 35791 });
            applicationMode = new CheckBox { Text = "Application mode (download from this window, not the service)", Location = new Point(10, 100), AutoSize = true };
            settings.Controls.Add(applicationMode);
            Button save = new Button { Text = "Save", Location = new Point(530, 96) };
            save.Click += delegate { SaveSettings(); };
            settings.Controls.Add(save);
            Controls.Add(settings);
            username.Text = config.ExternalConfig.DotnetUsername;
            savePath.Text = config.ExternalConfig.ReportSavePath;
            // Setting Value outside Minimum..Maximum throws, so the stored milliseconds become
            // whole minutes by integer division and are clamped: 90000 gives 1, and 0 gives 0,
            // which is raised to 1.
            interval.Value = Math.Max(interval.Minimum, Math.Min(interval.Maximum, config.ExternalConfig.DownloadInterval / 60000));
            applicationMode.Checked = config.ExternalConfig.ApplicationMode;

            FlowLayoutPanel service = AddGroup("Service", 12, 286, 616, 60);
            AddButton(service, "Install Service", delegate
            {
                // The flag is set and saved only after installService returns, so if that call
                // throws, the configuration keeps its old value.
                config.service.installService();
                config.ExternalConfig.ServiceInstalled = true;
                config.ExternalConfig.SaveConfig();
            });
            AddButton(service, "Uninstall Service", delegate
            {
                config.service.UninstallService();
                config.ExternalConfig.ServiceInstalled = false;
                config.ExternalConfig.SaveConfig();
            });
            AddButton(service, "Start Service", delegate { config.service.startService(); });
            AddButton(service, "Stop Service", delegate { config.service.stopService(); });

            FlowLayoutPanel logon = AddGroup("Start at logon", 12, 352, 616, 60);
            AddButton(logon, "For this user", delegate { StatupShortcuts.CreateStartupFolderShortcut(true); });
            AddButton(logon, "For all users", delegate { StatupShortcuts.CreateStartupFolderShortcut(false); });

            GroupBox support = new GroupBox { Text = "Support", Location = new Point(12, 418), Size = new Size(616, 140) };
            support.Controls.Add(new Label
            {
                Location = new Point(10, 20),
                Size = new Size(470, 112),
                Text = Configuration.CYMEVIA_COMPANY_NAME + Environment.NewLine +
                    "Phone: " + Configuration.CYMEVIA_SUPPORT_PHONE_NUMBER + Environment.NewLine +
                    "E-mail: " + Configuration.CYMEVIA_SUPPORT_EMAIL + Environment.NewLine +
                    "Web: " + Configuration.CYMEVIA_WEBSITE_URL + Environment.NewLine +
                    Configuration.CYMEVIA_SUPPORT_DAYS + ", " + Configuration.CYMEVIA_SUPPORT_TIME_MIN + " - " +
                    Configuration.CYMEVIA_SUPPORT_TIME_MAX + " " + Configuration.CYMEVIA_SUPPORT_TIMEZONE + Environment.NewLine +
                    Configuration.CYMEVIA_COPYRIGHT_INFO + Environment.NewLine +
                    "Client version: " + config.ExternalConfig.JavaAppVersionStr
            });
            Button remoteSupport = new Button { Text = "Remote Support", Location = new Point(490, 20), AutoSize = true };
            remoteSupport.Click += delegate { Process.Start(config.PATHTO_SUPPORT_TEAMVIEWER_EXE_FILE); };
            support.Controls.Add(remoteSupport);
            Controls.Add(support);

            downloadTimer = new Timer();
            // A WinForms Timer ticks on the UI thread, so launchDownloader runs there and the
            // window can't respond until it returns.
            downloadTimer.Tick += delegate { processes.launchDownloader(); };
            // Requires DownloadInterval to be at least 1, since a WinForms Timer throws for a
            // smaller Interval.
            SetDownloadTimer();

            // Redraws the status every second from the fields StatusHandler already holds; this
            // timer never calls updateStatus itself.
            Timer refresh = new Timer { Interval = 1000 };
            refresh.Tick += delegate { ShowStatus(); };
            refresh.Start();
            Load += delegate
            {
                // Load runs before the window first appears, so the status is read and drawn at
                // once rather than after the first one-second tick.
                status.updateStatus();
                ShowStatus();
            };
            if (CymeviaIsUpdated)
            {
                // Shown fires after the window is visible, so the notice opens on top of it with
                // the window as its owner.
                Shown += delegate { MessageBox.Show(this, "Galvalor Scheduler was updated to version " + Configuration.STR_CYMEVIA_VERSION_INFO + ".", Text); };
            }
        }

        /// <summary>
        /// In application mode the download client runs from here; otherwise the request file asks
        /// the service for a download.
        /// </summary>
        void DownloadNow()
        {
            // Reads the saved ApplicationMode, not the check box, so a change counts only after
            // Save.
            if (config.ExternalConfig.ApplicationMode)
            {
                processes.launchDownloader();
            }
            else
            {
                // File.Create returns an open stream. Closing it at once leaves an empty file with
                // its handle released, and an existing request file is just truncated.
                File.Create(config.CYMEVIA_SERVICE_MANUAL_DL).Close();
            }
        }

        /// <summary>
        /// In application mode this window downloads every DownloadInterval milliseconds.
        /// </summary>
        void SetDownloadTimer()
        {
            // Interval is applied even while the timer stays disabled, so turning application mode
            // on later starts it with the saved value.
            downloadTimer.Interval = config.ExternalConfig.DownloadInterval;
            downloadTimer.Enabled = config.ExternalConfig.ApplicationMode;
        }

        void SaveSettings()
        {
            config.ExternalConfig.DotnetUsername = username.Text;
            config.ExternalConfig.ReportSavePath = savePath.Text;
            // Minutes become milliseconds, so 5 is stored as 300000. The decimal is cast to int
            // before the multiplication, which stays in range because of the Maximum.
            config.ExternalConfig.DownloadInterval = (int)interval.Value * 60000;
            config.ExternalConfig.ApplicationMode = applicationMode.Checked;
            // Saved first, so the timer is rearmed from the same values that are now on disk.
            config.ExternalConfig.SaveConfig();
            SetDownloadTimer();
        }

        void CheckForUpdates()
        {
            // Only asks whether an update exists. The download and install happen in
            // CheckForUpdates with true, and only after the user answers Yes.
            if (updater.CYMEVIA_UpdateAvalable(Configuration.CYMEVIA_VERSION_INFO, config.ExternalConfig.JavaAppVersion))
            {
                if (MessageBox.Show(this, "An update is available. Download and install it now?", Text, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    updater.CheckForUpdates(Configuration.CYMEVIA_VERSION_INFO, config.ExternalConfig.JavaAppVersion, true);
                }
            }
            else
            {
                MessageBox.Show(this, "No update is available.", Text);
            }
        }

        /// <summary>
        /// Rows are 25 pixels apart, and the label sits 4 pixels below the box so their text lines
        /// up: row 2 puts the label at y 74 and the box at y 70. Returning T keeps the caller's
        /// exact control type.
        /// </summary>
        static T AddSetting<T>(GroupBox group, string label, int row, T box) where T : Control
        {
            group.Controls.Add(new Label { Text = label, Location = new Point(10, 24 + row * 25), AutoSize = true });
            box.Location = new Point(200, 20 + row * 25);
            box.Width = 400;
            group.Controls.Add(box);
            return box;
        }

        /// <summary>
        /// Wraps a docked FlowLayoutPanel in a titled GroupBox on the form, so buttons added with
        /// AddButton line up left to right inside the group.
        /// </summary>
        FlowLayoutPanel AddGroup(string title, int x, int y, int width, int height)
        {
            GroupBox group = new GroupBox { Text = title, Location = new Point(x, y), Size = new Size(width, height) };
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
            group.Controls.Add(panel);
            Controls.Add(group);
            return panel;
        }

        static Button AddButton(Control parent, string text, EventHandler click)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            parent.Controls.Add(button);
            return button;
        }

        void ShowStatus()
        {
            Image picture;
            // DescribeStatus sets both the text and the icon, so the two always match.
            statusText.Text = DescribeStatus(status.currentStatus, status.currentErrors, status.decryptionErrors, out picture);
            statusPicture.Image = picture;
        }

        /// <summary>
        /// What the window shows: the activity first, then the error, else that all is well.
        /// </summary>
        internal static string DescribeStatus(int activity, int error, int decryptionErrors, out Image picture)
        {
            picture = Resources.PROGRAM_RUNNING;
            switch (activity)
            {
                case StatusHandler.ST_DOWNLOADING: return "Downloading results...";
                case StatusHandler.ST_SERVICE_DOWNLOADING: return "The service is downloading results...";
                case StatusHandler.ST_WIZARD:
                    picture = Resources.building;
                    return "The configuration wizard is running.";
                case StatusHandler.ST_LOCKFILE:
                    picture = Resources.question;
                    return "A download lock file remains, but no download seems to run. Stop the download to clear it.";
            }
            picture = Resources.RepairIcon;
            switch (error)
            {
                case StatusHandler.ER_FAILEDLOGIN: return "Login failed: check the username and password in Configure.";
                // Shows the count as given, so 3 reads "3 result(s) failed decryption."
                case StatusHandler.ER_DECRYPTION: return decryptionErrors + " result(s) failed decryption.";
                case StatusHandler.ER_SERVICE_SAVEFAIL: return "The service can't write reports to the report save path.";
                case StatusHandler.ER_SERVICE_NOTRUNNING: return "The service is installed but not running.";
                case StatusHandler.ER_SERVICE_NOTINSTALLED: return "The service is not installed.";
                case StatusHandler.ER_MISSINGFILES: return "Program files are missing: please reinstall the program.";
                case StatusHandler.ER_PROXY_ERROR: return "No access to the proxy server, or an application error occurred.";
                case StatusHandler.ER_SAVE_ERROR: return "Reports can't be written to the report save path.";
            }
            picture = Resources.CYMEVIA_LOGO;
            return "All is well.";
        }

        /// <summary>
        /// A second copy broadcasts WM_SHOWME: the window is restored and raised.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == NativeMethods.WM_SHOWME)
            {
                if (WindowState == FormWindowState.Minimized)
                {
                    WindowState = FormWindowState.Normal;
                }
                // Turning TopMost on and then back to its earlier value brings the window in front
                // of the others without leaving it always on top.
                bool topMost = TopMost;
                TopMost = true;
                TopMost = topMost;
            }
            base.WndProc(ref m);
        }
    }
}
