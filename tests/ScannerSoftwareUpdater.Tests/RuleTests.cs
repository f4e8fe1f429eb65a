/*
 * Tests the rules the jobs rest on by calling the updater's classes inside the test process, not
 * by starting the program. They cover the status from versions and builds, fallback between
 * package sections, the CRC value, the install's CRC guard and the test window's buttons. Each
 * test builds a fresh Sandbox, whose constructor points Program's static fields at its own folder
 * and server.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace ScannerSoftwareUpdater.Tests
{
    /// <summary>
    /// The rules that the jobs rest on, run in this process against the sandbox's LocalFolder and server
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Against the installed version: an older latest version or a lower build blocks, an equal
        /// build is OK, a higher build or newer version asks for DOWNLOAD, and without
        /// WIDEsystem.xml the status stays UNDETERMINED whatever the server offers.
        /// </summary>
        [Theory]
        [InlineData(true, "5.0.0.0", 100, "BLOCK")]
        [InlineData(true, "5.1.0.0", 99, "BLOCK")]
        [InlineData(true, "5.1.0.0", 100, "OK")]
        [InlineData(true, "5.1.0.0", 101, "DOWNLOAD")]
        [InlineData(true, "5.2.0.0", 1, "DOWNLOAD")]
        [InlineData(false, "5.2.0.0", 1, "UNDETERMINED")]
        public void StatusComesFromVersionsAndBuilds(bool installed, string latestVersion, int latestBuild, string expected)
        {
            using (Sandbox box = new Sandbox())
            {
                // This machine has WIDEsystem 5.1.0.0 build 100
                if (!installed) File.Delete(Path.Combine(box.Local, "WIDEsystem.xml"));
                MyXml status = new MyXml(Program.GetStatusFile()) { RootName = "Software" };
                status.SetValue("WIDEsystem", "LatestVersion", latestVersion);
                status.SetValue("WIDEsystem", "LatestBuild", latestBuild);

                Assert.True(SoftwareStatus.UpdateSoftwareStatus());

                Assert.Equal(expected, box.Status("WIDEsystem", "Status"));
            }
        }

        [Fact]
        public void PackageForAScannerThisMachineLacksFallsBackToTheNextSection()
        {
            using (Sandbox box = new Sandbox())
            {
                string packages = Path.Combine(box.Server, "Packages.xml");
                // Both edits work on the server's Packages.xml as text: every >2< becomes >1< and
                // the list SC1,SC3 becomes SC3; the package must still be found, giving
                // LatestVersion 5.2.0.0.
                File.WriteAllText(packages, File.ReadAllText(packages).Replace(">2<", ">1<").Replace("SC1,SC3", "SC3"));

                Assert.True(new SoftwareStatus().DownLoadHostPackage());

                Assert.Equal("5.2.0.0", box.Status("WIDEsystem", "LatestVersion"));
                Assert.Equal("FALSE", box.Status("SSU", "NewestPackage"));
            }
        }

        [Fact]
        public void CrcIsTheStandardCrc32()
        {
            using (Sandbox box = new Sandbox())
            {
                string file = Path.Combine(box.Root, "check.txt");
                File.WriteAllText(file, "123456789");

                // 0XCBF43926 is the CRC-32 check value for the ASCII text 123456789, written in
                // the upper-case 0X hex form that GetFileCrc returns.
                Assert.Equal("0XCBF43926", Splitter.GetFileCrc(file));
            }
        }

        [Fact]
        public void InstallDoesNotStartAFileWithAnotherCrc()
        {
            using (Sandbox box = new Sandbox())
            {
                string file = Sandbox.Installer(Program.WorkFolder);
                // 0X1234 is not the installer's CRC, so Run must refuse: it returns false, the
                // script leaves no .done file and SSU stays INSTALL.
                SoftwareStatus.SetPackageStatus("SSU", SoftwareStates.INSTALL, "setup.sh", null, "0X1234");

                Assert.False(new InstallTask().Run());

                Assert.False(File.Exists(file + ".done"));
                Assert.Equal("INSTALL", box.Status("SSU", "Status"));
            }
        }

        [Fact]
        public void FormTestSplitsComputesCrcAndDownloads()
        {
            using (Sandbox box = new Sandbox())
            using (FormTest form = new FormTest())
            {
                form.Show();
                // Find with true searches nested controls, here the FlowLayoutPanel's children,
                // and takes the first with that Name.
                Control Find(string name) => form.Controls.Find(name, true)[0];
                string file = Sandbox.Installer(Path.Combine(box.Root, "split"));
                Find("CrcFile").Text = file;
                Find("LocalFolder").Text = box.Root;
                Control result = Find("Result");

                ((Button)Find("Split")).PerformClick();
                Assert.Contains("Ended successfully", result.Text);
                // 1 MB parts of the 2.5 MB installer give three parts, and with the index that
                // makes four setup_* files.
                Assert.Equal(4, Directory.GetFiles(Path.GetDirectoryName(file), "setup_*").Length);

                ((Button)Find("Crc")).PerformClick();
                Assert.Equal("Crc: " + Splitter.GetFileCrc(file), result.Text);

                // A file with no extension gives setup_index.txt and its parts too
                string bare = Path.ChangeExtension(Sandbox.Installer(Path.Combine(box.Root, "bare")), null);
                File.Move(bare + ".sh", bare);
                Find("CrcFile").Text = bare;
                ((Button)Find("Split")).PerformClick();
                Assert.Contains("Ended successfully: " + bare + "_index.txt", result.Text);

                // The sandbox's HTTP server serves the Server folder at its root, so /Sub1.xml is
                // that folder's Sub1.xml.
                Find("RemoteUrl").Text = "http://127.0.0.1:" + box.Port + "/Sub1.xml";
                ((Button)Find("Download")).PerformClick();
                Assert.Contains("Crc: " + Splitter.GetFileCrc(Path.Combine(box.Server, "Sub1.xml")), result.Text);
                Assert.True(File.Exists(Path.Combine(box.Root, "Sub1.xml")));

                // A file the server lacks makes DownloadFile return false.
                Find("RemoteUrl").Text = "http://127.0.0.1:" + box.Port + "/Missing.xml";
                ((Button)Find("Download")).PerformClick();
                Assert.StartsWith("Download failed", result.Text);
            }
        }
    }
}
