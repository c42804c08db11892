using System.Drawing;
using System.Windows.Forms;
using Dotnet_Desktop.Classes;
using Dotnet_Desktop.Properties;

namespace SecurEmail
{
    /// <summary>
    /// The scheduler's main window.
    /// </summary>
    public class Main : Form
    {
        public Main(bool CymeviaIsUpdated)
        {
            Text = "Galvalor Scheduler " + Configuration.STR_CYMEVIA_VERSION_INFO;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(640, 480);
            Controls.Add(new PictureBox { Image = Resources.CYMEVIA_LOGO, Location = new Point(12, 12), SizeMode = PictureBoxSizeMode.AutoSize });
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
