using System;
using System.Drawing;
using System.Windows.Forms;
using Dotnet_Desktop.Classes;
using Dotnet_Desktop.Properties;

namespace SecurEmail
{
    /// <summary>
    /// The scheduler's main window: the live status, and the controls of the service.
    /// </summary>
    public class Main : Form
    {
        Configuration config;
        StatusHandler status;
        PictureBox statusPicture;
        Label statusText;

        public Main(bool CymeviaIsUpdated)
        {
            config = new Configuration();
            status = new StatusHandler(config);

            Text = "Galvalor Scheduler " + Configuration.STR_CYMEVIA_VERSION_INFO;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(640, 480);
            Controls.Add(new PictureBox { Image = Resources.CYMEVIA_LOGO, Location = new Point(12, 12), SizeMode = PictureBoxSizeMode.AutoSize });
            statusPicture = new PictureBox { Location = new Point(190, 18), Size = new Size(48, 48), SizeMode = PictureBoxSizeMode.Zoom };
            statusText = new Label { Location = new Point(250, 18), Size = new Size(378, 48), TextAlign = ContentAlignment.MiddleLeft };
            Controls.Add(statusPicture);
            Controls.Add(statusText);

            FlowLayoutPanel service = AddGroup("Service", 12, 84, 616, 60);
            AddButton(service, "Install Service", delegate
            {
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

            Timer refresh = new Timer { Interval = 1000 };
            refresh.Tick += delegate { ShowStatus(); };
            refresh.Start();
            Load += delegate
            {
                status.updateStatus();
                ShowStatus();
            };
        }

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
                bool topMost = TopMost;
                TopMost = true;
                TopMost = topMost;
            }
            base.WndProc(ref m);
        }
    }
}
