/*
 * Runs the updater's current job from a form that is never seen, and takes job changes from other
 * instances through a registered broadcast window message. The timer's first tick runs RunMode at
 * once and then re-arms it every minute. WndProc runs RunMode as soon as a broadcast arrives. Both
 * paths read and write the shared Program.CurrentMode. RunMode sets it back to Monitor after every
 * mode except Clear, so a one-off job such as DownLoad runs once and later ticks only monitor.
 */
using System.Windows.Forms;

namespace ScannerSoftwareUpdater
{
    /// <summary>
    /// The background task. It is never shown: a timer runs the work of Program.CurrentMode,
    /// first right after start, then every minute
    /// </summary>
    class BackGroundForm : Form
    {
        /// <summary>
        /// An interval of 1 ms makes the first tick come as soon as the message loop runs; the tick
        /// handler then switches it to 60000 ms.
        /// </summary>
        private Timer timer = new Timer() { Interval = 1 };

        public BackGroundForm()
        {
            // Never shown: it hides once it has its window handle for the broadcast messages
            ShowInTaskbar = false;
            WindowState = FormWindowState.Minimized;
            Shown += (sender, e) => Hide();
            timer.Tick += (sender, e) =>
            {
                // Stopping first keeps a tick from re-entering RunMode while a job pumps messages
                // (DownloadTask calls Application.DoEvents), and restarting afterwards counts the
                // minute from the end of the job.
                timer.Stop();
                RunMode();
                timer.Interval = 60000;
                timer.Start();
            };
            timer.Start();
        }

        protected override void WndProc(ref Message m)
        {
            // A second start hands its mode on to us
            if (m.Msg == (int)Program.MyBroadcastMessage)
            {
                // WParam carries the ApplicationModes value as an integer; a number with no case
                // in RunMode's switch just falls back to Monitor.
                Program.CurrentMode = (Program.ApplicationModes)(int)m.WParam;
                // Stop has no case in RunMode; it acts only through StopOperation, which a running
                // DownloadTask polls between parts.
                if (Program.CurrentMode == Program.ApplicationModes.Stop) Program.StopOperation = true;
                Program.TraceInfo("Received mode " + Program.CurrentMode.ToString());
                RunMode();
            }
            base.WndProc(ref m);
        }

        private void RunMode()
        {
            Program.TraceInfo("Running mode " + Program.CurrentMode.ToString());
            switch (Program.CurrentMode)
            {
                case Program.ApplicationModes.Monitor:
                    CheckPackages(false);
                    break;
                case Program.ApplicationModes.Check:
                    CheckPackages(true);
                    break;
                case Program.ApplicationModes.DownLoad:
                    new DownloadTask().Run();
                    break;
                case Program.ApplicationModes.Reset:
                    SoftwareStatus.ResetErrors();
                    SoftwareStatus.ResetDownload();
                    break;
                case Program.ApplicationModes.Install:
                    new InstallTask().Run();
                    Program.InformTheWorld(SoftwareStatus.AnyErrors());
                    break;
                case Program.ApplicationModes.Show:
                    Program.InformTheWorld(SoftwareStatus.AnyErrors());
                    break;
                case Program.ApplicationModes.Clear:
                    Close();
                    return;
            }
            // Clear returns above and closes the form; every other mode, Stop included, falls back
            // to Monitor for the next tick.
            Program.CurrentMode = Program.ApplicationModes.Monitor;
        }

        /// <summary>
        /// With always false (Monitor) the host package is fetched only when IsHostPackageUpdated
        /// reports a change; with always true (Check) it is fetched every time, and the world is
        /// informed only after a fetch that found something to report or an error.
        /// </summary>
        private void CheckPackages(bool always)
        {
            SoftwareStatus status = new SoftwareStatus();
            // IsHostPackageUpdated stands left of the ||, so it is called even when always is
            // true.
            bool checkRan = status.IsHostPackageUpdated() || always;
            if (checkRan) status.DownLoadHostPackage();
            // Take a version changed on this machine into account
            SoftwareStatus.UpdateSoftwareStatus();
            if (checkRan && (SoftwareStatus.InformAny() || SoftwareStatus.AnyErrors()))
            {
                Program.InformTheWorld(SoftwareStatus.AnyErrors());
            }
        }
    }
}
