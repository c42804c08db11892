/*
 * Builds a fixed-size notice in code: a running icon, one line of text and an OK button. The
 * window can't be resized, minimized or maximized.
 */
using System.Drawing;
using System.Windows.Forms;
using Dotnet_Desktop.Properties;

namespace SecurEmail
{
    /// <summary>
    /// Shown by a second copy of the scheduler before it asks the first one to come forward.
    /// </summary>
    public class ProgramAlreadyRunning : Form
    {
        public ProgramAlreadyRunning()
        {
            Text = "Galvalor Scheduler";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(420, 110);

            PictureBox picture = new PictureBox { Image = Resources.PROGRAM_RUNNING, Location = new Point(12, 12), Size = new Size(48, 48), SizeMode = PictureBoxSizeMode.Zoom };
            Label message = new Label { Text = "Galvalor Scheduler is already running.", Location = new Point(72, 28), AutoSize = true };
            // DialogResult OK closes a modal ShowDialog, and AcceptButton makes Enter do the same.
            // With the default 75 × 23 button size, x 333 = 420 − 75 − 12 and y 75 = 110 − 23 −
            // 12, which leaves a 12-pixel margin at the right and bottom.
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(333, 75) };
            AcceptButton = ok;
            Controls.AddRange(new Control[] { picture, message, ok });
        }
    }
}
