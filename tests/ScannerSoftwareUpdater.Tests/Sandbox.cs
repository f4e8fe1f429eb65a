/*
 * Builds an isolated setup for the tests under a random temp folder. A local folder and a server
 * folder are copied from the test data, with port 8080 rewritten to a free port. A python
 * http.server serves the server folder, and Program's static fields point at both folders. Run
 * copies the built program beside an ini pointing at the same places, runs it under mono and polls
 * its standard error until a condition holds or about a minute passes, then kills it. Dispose
 * stops the server and deletes the whole folder. Parallel tests are turned off, since every
 * Sandbox rewrites the same static Program fields.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScannerSoftwareUpdater.Tests
{
    /// <summary>
    /// A software server on 127.0.0.1 serving a copy of data/server, a LocalFolder holding a copy of data/local,
    /// and the built program beside an ini pointing at both. Program's own state points at them too.
    /// </summary>
    class Sandbox : IDisposable
    {
        static readonly string Bin = Path.GetDirectoryName(typeof(Sandbox).Assembly.Location);
        public readonly string Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public readonly int Port;
        private readonly Process server;

        public string Server { get { return Path.Combine(Root, "server"); } }
        public string Local { get { return Path.Combine(Root, "local"); } }

        public Sandbox()
        {
            // Port 0 lets the system pick a free port; the listener stops at once so the HTTP
            // server can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            foreach (string dir in new[] { "server", "local" })
            {
                Directory.CreateDirectory(Path.Combine(Root, dir));
                foreach (string file in Directory.GetFiles(Path.Combine(Bin, "data", dir)))
                {
                    File.WriteAllText(Path.Combine(Root, dir, Path.GetFileName(file)), File.ReadAllText(file).Replace(":8080/", ":" + Port + "/"));
                }
            }
            // exec makes python replace the shell, so server.Kill ends the server itself rather
            // than only sh.
            server = Process.Start(new ProcessStartInfo("sh", "-c 'exec python3 -m http.server " + Port + " --bind 127.0.0.1 --directory " + Server + " >/dev/null 2>&1'") { UseShellExecute = false });
            // Waits up to 100 polls of 100 ms, 10 s in all, for the port to accept a connection;
            // the constructor goes on even if it never does.
            for (int i = 0; i < 100 && !Listening(); i++) Thread.Sleep(100);

            // LocalFolder is a non-public static field and is set by reflection; IndexFile and
            // Software are set directly.
            typeof(Program).GetField("LocalFolder", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Local);
            Program.IndexFile = "http://127.0.0.1:" + Port + "/Packages.xml";
            Program.Software.Clear();
            Program.Software.AddRange(new[] { "WIDEsystem", "NextImage" });
        }

        private bool Listening()
        {
            try
            {
                using (new TcpClient("127.0.0.1", Port)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Start the built program as its users do, until a condition on its standard error and files holds
        /// </summary>
        /// <returns>Its standard error</returns>
        public string Run(string argument, Func<string, bool> until)
        {
            string app = Directory.CreateDirectory(Path.Combine(Root, "app")).FullName;
            // These files are copied on every Run, overwriting copies from an earlier run.
            foreach (string name in new[] { "ScannerSoftwareUpdater.exe", "AMS.Profile.dll", "Shell32.dll", "libuser32.so" })
            {
                File.Copy(Path.Combine(Bin, name), Path.Combine(app, name), true);
            }
            // The ini gives the started program the same local folder, software list and server as
            // the in-process setup above.
            File.WriteAllText(Path.Combine(app, "ScannerSoftwareUpdater.ini"), "[General]\nIndexFile=Packages.xml\nLocalFolder=" + Local
                + "\nSoftware1=WIDEsystem\nSoftware2=NextImage\nUrl1=http://127.0.0.1:" + Port + "/\n");
            StringBuilder errors = new StringBuilder();
            using (Process program = Process.Start(new ProcessStartInfo("mono", Path.Combine(app, "ScannerSoftwareUpdater.exe") + " " + argument)
                { UseShellExecute = false, RedirectStandardError = true }))
            {
                // Lines arrive on another thread, hence the lock shared with Holds and the final
                // read.
                program.ErrorDataReceived += (sender, e) => { lock (errors) errors.AppendLine(e.Data); };
                program.BeginErrorReadLine();
                // 600 polls of 100 ms allow about 60 s; the program is killed either way, because
                // its background form keeps running after the job.
                for (int i = 0; i < 600 && !Holds(until, errors); i++) Thread.Sleep(100);
                program.Kill();
                program.WaitForExit();
            }
            lock (errors) return errors.ToString();
        }

        private static bool Holds(Func<string, bool> until, StringBuilder errors)
        {
            try
            {
                lock (errors) return until(errors.ToString());
            }
            catch (Exception)
            {
                return false; // A file that is being written
            }
        }

        public string Status(string section, string entry)
        {
            // The (string)null cast picks the string overload, so an absent entry gives null.
            return new MyXml(Program.GetStatusFile()) { RootName = "Software" }.GetValue(section, entry, (string)null);
        }

        /// <summary>
        /// An installation file of 2.5 MB that this machine can run: it leaves setup.sh.done beside itself
        /// </summary>
        public static string Installer(string folder)
        {
            string file = Path.Combine(Directory.CreateDirectory(folder).FullName, "setup.sh");
            // The script creates its own path plus .done and exits; the 2,500,000 # characters pad
            // it to about 2.5 MB on a comment line that the shell never reaches.
            File.WriteAllText(file, "#!/bin/sh\ntouch \"$0.done\"\nexit 0\n" + new string('#', 2500000) + "\n");
            // The execute bit lets the install job start the script directly.
            Process.Start("chmod", "+x " + file).WaitForExit();
            return file;
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            Directory.Delete(Root, true);
        }
    }
}
