/*
 * Gives a small tool window with fields for a server URL, a local folder, a file and a part size,
 * and three buttons that call Splitter and FileLoader directly and write the outcome into one
 * result label. Split cuts the file into parts of the chosen size in MB. Crc shows the file's CRC.
 * Download fetches the URL into the local folder and shows that file's CRC. The three text fields
 * start from the application settings and are saved back when the window closes; the split size is
 * not saved.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ScannerSoftwareUpdater.Properties;

namespace ScannerSoftwareUpdater
{
    /// <summary>
    /// The maker's test window (-BELMETOR): split a file into parts, compute a file's Crc and download a file
    /// </summary>
    class FormTest : Form
    {
        /// <summary>
        /// The controls carry Names so that the tests can reach them with Controls.Find.
        /// </summary>
        private TextBox remoteUrl = new TextBox() { Name = "RemoteUrl", Width = 500, Text = Settings.Default.RemoteUrl };
        private TextBox localFolder = new TextBox() { Name = "LocalFolder", Width = 500, Text = Settings.Default.LocalFolder };
        private TextBox crcFile = new TextBox() { Name = "CrcFile", Width = 500, Text = Settings.Default.CrcFile };
        /// <summary>
        /// The part size is limited to 1 to 1000 MB and is cast to int for SplitFile.
        /// </summary>
        private NumericUpDown splitSize = new NumericUpDown() { Name = "SplitSize", Minimum = 1, Maximum = 1000, Value = 1 };
        private Label result = new Label() { Name = "Result", AutoSize = true };

        public FormTest()
        {
            Text = "Scanner Software Updater test";
            Width = 540;
            Height = 420;
            FlowLayoutPanel panel = new FlowLayoutPanel() { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            panel.Controls.AddRange(new Control[] {
                new Label() { Text = "Remote url", AutoSize = true }, remoteUrl,
                new Label() { Text = "Local folder", AutoSize = true }, localFolder,
                new Label() { Text = "File", AutoSize = true }, crcFile,
                new Label() { Text = "Split size in MB", AutoSize = true }, splitSize,
                NewButton("Split", Split_Click), NewButton("Crc", Crc_Click), NewButton("Download", Download_Click),
                result });
            Controls.Add(panel);
            FormClosing += (sender, e) =>
            {
                Settings.Default.RemoteUrl = remoteUrl.Text;
                Settings.Default.LocalFolder = localFolder.Text;
                Settings.Default.CrcFile = crcFile.Text;
                Settings.Default.Save();
            };
        }

        private static Button NewButton(string text, EventHandler click)
        {
            Button button = new Button() { Name = text, Text = text };
            button.Click += click;
            return button;
        }

        private void Split_Click(object sender, EventArgs e)
        {
            string output = "";
            string message = "";
            // SplitFile fills output and message by ref, so both start empty; the label then reads
            // message: output, e.g. Ended successfully: and the index path.
            Splitter.SplitFile(crcFile.Text, ref output, ref message, (int)splitSize.Value);
            result.Text = message + ": " + output;
        }

        private void Crc_Click(object sender, EventArgs e)
        {
            result.Text = "Crc: " + Splitter.GetFileCrc(crcFile.Text);
        }

        private void Download_Click(object sender, EventArgs e)
        {
            string file = Path.Combine(localFolder.Text, Path.GetFileName(remoteUrl.Text));
            if (new FileLoader().DownloadFile(remoteUrl.Text, file))
            {
                result.Text = "Downloaded " + file + ", Crc: " + Splitter.GetFileCrc(file);
            }
            else
            {
                result.Text = "Download failed: " + remoteUrl.Text;
            }
        }
    }
}
