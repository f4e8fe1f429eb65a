/*
 * Tests the command-line jobs end to end: each starts the built program in a Sandbox with a job
 * argument, then reads the status file it leaves. Most tests wait for a line naming
 * BroadcastSystemMessage on the program's standard error and check its lParam. The failed
 * download, which calls InformTheWorld(true), shows lParam=1. Status entries are prepared
 * in-process before each run, so every job starts from a known state.
 */
using System.IO;
using AMS.Profile;
using Xunit;

namespace ScannerSoftwareUpdater.Tests
{
    /// <summary>
    /// The command-line jobs, started as users start them against a local software server
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void CheckWritesStatusFromTheNewestPackageThisMachineTakes()
        {
            using (Sandbox box = new Sandbox())
            {
                // The failing download further down gives lParam=1, so lParam=0 here marks a check
                // that reported no error.
                string errors = box.Run("-check", e => e.Contains("BroadcastSystemMessage"));

                Assert.Contains("lParam=0", errors);
                // Section 2 asks for a newer SSU: section 1 and its Sub1.xml are used
                Assert.Equal("5.1.0.0", box.Status("WIDEsystem", "CurrentVersion"));
                Assert.Equal("5.2.0.0", box.Status("WIDEsystem", "LatestVersion"));
                Assert.Equal("DOWNLOAD", box.Status("WIDEsystem", "Status"));
                Assert.Equal("OK", box.Status("NextImage", "Status"));
                Assert.StartsWith("Last updated: ", box.Status("SSU", "Package"));
                Assert.Equal("setup.sh", new MyXml(Path.Combine(box.Local, "Package.xml")) { RootName = "Packages" }.GetValue("SSU", "File", ""));
                Assert.True(File.Exists(Path.Combine(box.Local, "WIDEsystem.htm")));
            }
        }

        /// <summary>
        /// Splits the server's 2.5 MB setup.sh into 1 MB parts beside it, names it in Package.xml
        /// as the file to fetch and puts WIDEsystem in DOWNLOAD, the state DownloadTask.Run looks
        /// for; it returns the whole file's CRC for comparison.
        /// </summary>
        private static string PrepareDownload(Sandbox box)
        {
            string index = "";
            string message = "";
            Assert.True(Splitter.SplitFile(Sandbox.Installer(box.Server), ref index, ref message, 1));
            new MyXml(Path.Combine(box.Local, "Package.xml")) { RootName = "Packages" }.SetValue("SSU", "File", "setup.sh");
            SoftwareStatus.SetPackageStatus("WIDEsystem", SoftwareStates.DOWNLOAD);
            return Splitter.GetFileCrc(Path.Combine(box.Server, "setup.sh"));
        }

        [Fact]
        public void DownloadJoinsThePartsIntoWorkFolder()
        {
            using (Sandbox box = new Sandbox())
            {
                string crc = PrepareDownload(box);

                box.Run("-download", e => e.Contains("BroadcastSystemMessage"));

                Assert.Equal("INSTALL", box.Status("SSU", "Status"));
                Assert.Equal("setup.sh", box.Status("SSU", "File"));
                Assert.Equal(crc, box.Status("SSU", "Crc"));
                // Run moves only SSU on after success; the software it set to LOADING stays so
                // until the install job.
                Assert.Equal("LOADING", box.Status("WIDEsystem", "Status"));
                // Only the joined file is left in WorkFolder, since the index and parts were
                // erased.
                Assert.Equal(new[] { Path.Combine(Program.WorkFolder, "setup.sh") }, Directory.GetFiles(Program.WorkFolder));
                Assert.Equal(crc, Splitter.GetFileCrc(Path.Combine(Program.WorkFolder, "setup.sh")));
            }
        }

        [Fact]
        public void DownloadWithADamagedPartSetsErrorAndResetClearsIt()
        {
            using (Sandbox box = new Sandbox())
            {
                PrepareDownload(box);
                string part = Path.Combine(box.Server, "setup_002.bin");
                byte[] bytes = File.ReadAllBytes(part);
                // Flipping one bit in the second part makes the gathered file fail its CRC check.
                bytes[10] ^= 1;
                File.WriteAllBytes(part, bytes);

                string errors = box.Run("-download", e => e.Contains("BroadcastSystemMessage"));

                Assert.Contains("lParam=1", errors);
                Assert.Equal("ERROR", box.Status("SSU", "Status"));
                Assert.NotEmpty(box.Status("SSU", "Error"));
                // The failure's ResetDownload turns WIDEsystem from LOADING back to DOWNLOAD.
                Assert.Equal("DOWNLOAD", box.Status("WIDEsystem", "Status"));

                // Reset sends no broadcast, so this run waits on the status file itself; Holds
                // treats a read that throws while the file is written as not yet.
                box.Run("-reset", e => box.Status("SSU", "Status") == "DOWNLOAD");

                Assert.Equal("DOWNLOAD", box.Status("SSU", "Status"));
                // ResetErrors removed the Error entry, so the lookup with a null default gives
                // null.
                Assert.Null(box.Status("SSU", "Error"));
            }
        }

        [Fact]
        public void InstallSavesVersionsAndStartsTheFile()
        {
            using (Sandbox box = new Sandbox())
            {
                string file = Sandbox.Installer(Program.WorkFolder);
                SoftwareStatus.SetPackageStatus("SSU", SoftwareStates.INSTALL, "setup.sh", null, Splitter.GetFileCrc(file));
                SoftwareStatus.SetPackageStatus("WIDEsystem", SoftwareStates.LOADING);

                // The wait also needs setup.sh.done, which the installer script creates when it
                // runs.
                box.Run("-install", e => e.Contains("BroadcastSystemMessage") && File.Exists(file + ".done"));

                Assert.True(File.Exists(file + ".done"));
                Assert.Equal("5.1.0.0", new MyXml(Path.Combine(box.Local, "Downgrade.xml")) { RootName = "Software" }.GetValue("WIDEsystem", "CurrentVersion", ""));
                Assert.Equal("UNDETERMINED", box.Status("WIDEsystem", "Status"));
                // After the install the SSU entry's Status is gone, so the lookup gives null.
                Assert.Null(box.Status("SSU", "Status"));
            }
        }
    }
}
