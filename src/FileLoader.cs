using System;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace ScannerSoftwareUpdater
{
    /// <summary>
    /// Access to the files on the software server
    /// </summary>
    class FileLoader
    {
        /// <summary>
        /// Ask the server for the headers of a file
        /// </summary>
        /// <param name="url">File on the server</param>
        /// <param name="ms">Elapsed milliseconds, -1 when it failed</param>
        /// <returns>"Last updated: " and the file's Last-Modified time, "" when it failed</returns>
        public string StatusFile(string url, out long ms)
        {
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                request.Timeout = Program.StatusTimeout * 1000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    ms = watch.ElapsedMilliseconds;
                    return "Last updated: " + response.LastModified.ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
            catch (Exception e)
            {
                Program.TraceInfo("StatusFile " + url + " failed: " + e.Message);
                ms = -1;
                return "";
            }
        }

        /// <summary>
        /// Fetch a file from the server
        /// </summary>
        /// <param name="url">File on the server</param>
        /// <param name="localFile">Where to put it</param>
        /// <returns>True when the file came; else no file is left</returns>
        public bool DownloadFile(string url, string localFile)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = request.ReadWriteTimeout = Program.NetworkTimeout * 1000;
                using (WebResponse response = request.GetResponse())
                using (Stream remote = response.GetResponseStream())
                using (FileStream local = new FileStream(localFile, FileMode.Create, FileAccess.Write))
                {
                    remote.CopyTo(local);
                }
                Program.TraceInfo("Downloaded " + url + " to " + localFile);
                return true;
            }
            catch (Exception e)
            {
                Program.TraceInfo("Download of " + url + " failed: " + e.Message);
                try
                {
                    File.Delete(localFile);
                }
                catch { }
                return false;
            }
        }
    }
}
