/*
 * Downloads the package's installation file as parts listed in an index, then joins and CRC-checks
 * them in Program.WorkFolder. Run acts only when some software is in DOWNLOAD and marks those
 * LOADING. It then fetches the index and each part. On success it sets the SSU package to INSTALL
 * with the file name and the index's CRC. Any failure sets SSU to ERROR, resets the download and
 * informs the world with the error flag; a Stop resets the download without an error.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ScannerSoftwareUpdater
{
    /// <summary>
    /// Download the installation file in CRC checked parts into WorkFolder
    /// </summary>
    class DownloadTask
    {
        public DownloadTask()
        {
        }

        public bool Run()
        {
            string[] loading = Program.Software.Where(nam => SoftwareStatus.GetPackageStatus(nam) == SoftwareStates.DOWNLOAD.ToString()).ToArray();
            if (loading.Length == 0)
            {
                Program.TraceInfo("Nothing to download");
                return false;
            }
            // Package.xml in the local folder names the file to fetch; the index name is that
            // file's base name plus IndexExtension, e.g. setup.sh gives setup followed by
            // Program.IndexExtension.
            string file = new MyXml(Path.Combine(Program.GetLocalFolder(), "Package.xml")) { RootName = "Packages" }.GetValue("SSU", "File", "");
            string indexName = Path.GetFileNameWithoutExtension(file) + Program.IndexExtension;
            string index = Path.Combine(Program.WorkFolder, indexName);
            Program.TraceInfo("Starting download of " + file);
            Directory.CreateDirectory(Program.WorkFolder);
            foreach (string nam in loading) SoftwareStatus.SetPackageStatus(nam, SoftwareStates.LOADING);

            FileLoader FL = new FileLoader();
            string error = null;
            string[] lines = null;
            if (!FL.DownloadFile(Program.GetFullUrl(indexName), index))
            {
                error = "Failed to download " + indexName;
            }
            else
            {
                // The index holds the file name and CRC, then each part's name and CRC
                lines = File.ReadAllLines(index);
                for (int i = 2; i < lines.Length && lines[i] != "" && error == null; i += 2)
                {
                    Application.DoEvents(); // Let a Stop reach the background
                    if (Program.StopOperation)
                    {
                        Program.TraceInfo("Download stopped");
                        Program.StopOperation = false;
                        SoftwareStatus.ResetDownload();
                        return false;
                    }
                    if (!FL.DownloadFile(Program.GetFullUrl(lines[i]), Path.Combine(Program.WorkFolder, lines[i])))
                    {
                        error = "Failed to download " + lines[i];
                    }
                }
                // Only when every part has arrived does GatherFile rebuild the file from the
                // index; a false result is reported as a CRC error.
                if (error == null && !Splitter.GatherFile(index, "")) error = "Crc error in " + file;
            }
            if (error != null)
            {
                Program.ErrorInfo(error);
                SoftwareStatus.SetPackageStatus("SSU", SoftwareStates.ERROR, null, error);
                SoftwareStatus.ResetDownload();
                Program.InformTheWorld(true);
                return false;
            }
            // lines is set here because error stays null only when the index came down; lines[1],
            // the whole file's CRC, is stored for the install step.
            SoftwareStatus.SetPackageStatus("SSU", SoftwareStates.INSTALL, file, null, lines[1]);
            // The erase clears the index and parts; the download test expects only the joined file
            // left in WorkFolder.
            Splitter.EraseSplitFiles(index);
            Program.InformTheWorld(false);
            return true;
        }
    }
}
