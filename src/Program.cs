/*
 * Entry point and shared services of the updater. Main reads the ini settings, which also makes
 * the local folder the current directory, and then decodes the mode from the command line.
 * Protection files in the local folder act as single-instance locks. The instance holding
 * Running.tmp resolves the fastest server URL and runs the hidden background form, while any later
 * instance broadcasts its mode to the prior process and exits. An instance with admin rights that
 * gets Admin.tmp relaunches the executable through explorer.exe. The static helpers supply paths,
 * tracing, error logging, CRC checks, broadcasts, privilege checks and file deletion to the rest
 * of the program.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using AMS.Profile;
using Microsoft.Win32;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.InteropServices;
using ScannerSoftwareUpdater.PInvoke;
using System.Linq;

namespace ScannerSoftwareUpdater
{
    static class Program
    {
        public const int MyVersion = 1;            // Version of SSU
        public const string IndexExtension = "_index.txt";

        /// <summary>
        /// Set by DecodeCommandLine. Its integer value is sent as both message parameters when a
        /// later instance notifies the prior one, so the order of the members is part of that
        /// message.
        /// </summary>
        internal enum ApplicationModes
        {
            Null,
            Monitor,    // Starting from taskbar or Autorun
            DownLoad,   // Started from admin task 
            Install,    // Started by operator or maintance person
            Starting,   // Start only ??
            Check,      // Check only for availability 
            Stop,       // Stop Operations during Install
            Reset,      // Close Packages if open
            Clear,      // Close background Process
            Show,       // open SoftwareStatus
        }

        /// <summary>
        /// Overwritten by ParseIni, where a missing or zero ini value becomes 60; GetUpdateInterval
        /// turns it into a TimeSpan.
        /// </summary>
        private static int UpdateFrequency = 1;         // In minutes  Background + Foreground delay between checks
        /// <summary>
        /// Default location, expanded and created by ParseIni unless the ini names another folder;
        /// relative file names used by SafeDelete, tracing and status files resolve against it.
        /// </summary>
        private static string LocalFolder = @"%ProgramData%\Ctx\SSU";
        private static string StatusFile = "SoftwareStatus.xml";
        /// <summary>
        /// Process id of this instance, set first in Main and written as the prefix of every trace
        /// line.
        /// </summary>
        private static int myID = 0;
        /// <summary>
        /// Ini value [General] Argument; the value -BELMETOR replaces the real command line in
        /// DecodeCommandLine.
        /// </summary>
        private static string Argument = "";
                
        public static List<string> Urls = new List<string>();           //  Url's on software server
        public static int NetworkTimeout = 100;                         // WebRequest Timeout in seconds
        public static int StatusTimeout = 10;                           // WebResponse Timeout in seconds
        /// <summary>
        /// Holds the relative index name from the ini until ResolveUrlToUse prefixes it with the
        /// chosen server URL; GetFullUrl relies on that prefixed form.
        /// </summary>
        public static string IndexFile = "";                            // Name of Index on software server
        public static List<string> Software = new List<string>();       // Software supported (webkatalog)
        public static uint MyBroadcastMessage = 0;                      // Communication with RespondWindow
        public static uint MyBroadcastSsuUserMessage = 0;               // Communication with GUI (left click at tray icon) 

        public static ApplicationModes CurrentMode = ApplicationModes.Null;
        public static bool StopOperation = false;
        /// <summary>
        /// Limits ErrorInfo to two entries in the shared error log per process run; later errors
        /// only reach the trace.
        /// </summary>
        static int MaxErrors = 2;   // Maximeret antal fejlmeldinger
        
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            myID = Process.GetCurrentProcess().Id;
            // Register our message Broadcast message
            MyBroadcastMessage = User32.RegisterWindowMessage("{BB416F28-DE25-44D5-91DF-46D3AAFB6C75}");
            MyBroadcastSsuUserMessage = User32.RegisterWindowMessage("{1EDE71C6-EFFF-4737-8174-52B98EB42373}");

            // Must run before the first TraceInfo call. Tracing is switched on or off once, by
            // looking for SSU.log in the local folder, and only ParseIni sets that folder and the
            // current directory.
            ParseIni();         // Read parameters

            TraceInfo("--------------------------------------------");
            TraceInfo("Scanner Software Updater started " + DateTime.Now.ToString());
            TraceInfo("Version " + MyVersion.ToString());
            TraceInfo("UpdateFrequency " + UpdateFrequency.ToString());
            TraceInfo("IndexFile " + IndexFile);
            TraceInfo("LocalFolder " + LocalFolder);
            TraceInfo("StatusFile " + StatusFile);
            for (int i = 0; i < Software.Count; i++) TraceInfo("Software" + i.ToString() + " " + Software[i]);
            for (int i = 0; i < Urls.Count; i++) TraceInfo("Url" + i.ToString() + " " + Urls[i]);
            TraceInfo("Program is running in " + (HasAdminRights()? "Administrator" : "User") + " mode");
            
            // Runs after ParseIni because the ini Argument can replace args. With -BELMETOR this
            // never returns, and -CLEAR kills a prior background process here, before the lock
            // files are tried.
            DecodeCommandLine(args);

            FileStream fsadmin = null;
            FileStream fsrun = null;
            
            if (HasAdminRights())
            {
                // CreateProtectionFile returns null while another instance holds the file open, so
                // keeping the returned stream open is what holds the lock.
                fsadmin = CreateProtectionFile("Admin.tmp");
                if (fsadmin != null) // This is the first instance of Administrator
                {
                    // The first admin instance launches a further copy and leaves fsrun null, so
                    // it continues into the notify branch below instead of running the background
                    // task itself.
                    StartAnotherInstance();
                }
                else
                {
                    // An admin instance that finds Admin.tmp taken competes for Running.tmp like a
                    // normal instance.
                    fsrun = CreateProtectionFile("Running.tmp");
                }
            }
            else
            {
                fsrun = CreateProtectionFile("Running.tmp");
            }

            // Only the holder of Running.tmp gets here. The stream stays open for the whole
            // message loop and is closed and deleted after the hidden form ends.
            if (fsrun != null) // This is the first instance not administrator
            {
                TraceInfo("Starting Background Task");
                ResolveUrlToUse();  // First check the web locations
                Application.Run(new BackGroundForm());  // This form is never shown
                TraceInfo("Application ended.");
                fsrun.Close();
                // fsrun.Name is an absolute path, so the Path.Combine inside SafeDelete leaves it
                // unchanged.
                SafeDelete(fsrun.Name);
            }
            else
            {
                // Having neither Running.tmp nor another copy of this executable in the session
                // means no background process is available; this is written to SSU.err and the
                // exit code is set.
                if (PriorProcess() == null)
                {
                    try
                    {
                        // SafeDelete receives an already rooted path and uses it as is; deleting
                        // before appending leaves SSU.err holding only this latest line when the
                        // delete succeeds.
                        SafeDelete(Path.Combine(GetLocalFolder(), "SSU.err"));
                        using (StreamWriter sr = new StreamWriter(Path.Combine(GetLocalFolder(), "SSU.err"), true))
                        {
                            sr.WriteLine(DateTime.Now.ToString() + " : Unable to run on " + ScannerSoftwareUpdater.Software.CurrentOS());
                        }
                    }
                    catch { }
                    Environment.ExitCode = 4711;
                    ErrorInfo("Program exit due to missing background process.");
                }
                else
                {
                    TraceInfo("Already running. New mode is " + CurrentMode.ToString());
                    // Hands the requested mode to the running background instance. The broadcast
                    // goes to applications other than this one, and both parameters carry the
                    // mode's integer value.
                    User32.MessageBroadcastRecipients recipients = User32.MessageBroadcastRecipients.BSM_APPLICATIONS;
                    User32.BroadcastSystemMessage(
                        User32.MessageBroadcastFlags.BSF_QUERY |
                        User32.MessageBroadcastFlags.BSF_IGNORECURRENTTASK |
                        User32.MessageBroadcastFlags.BSF_FORCEIFHUNG, ref recipients, MyBroadcastMessage, (IntPtr)(int)CurrentMode, (IntPtr)(int)CurrentMode);
                    Environment.ExitCode = 0;
                    // Admin.tmp is released only on this path, which the first admin instance
                    // reaches after starting the other copy.
                    if (fsadmin != null)
                    {
                        fsadmin.Close();
                        SafeDelete(fsadmin.Name);
                    }
                    TraceInfo("Normal program exit");
                }
            }
        }

        /// <summary>
        /// Starts from Monitor and applies each argument in order, ignoring case, so the last
        /// recognised argument decides the mode and unknown arguments change nothing.
        /// </summary>
        static void DecodeCommandLine(string[] args)
        {
            // With the ini override, the real arguments are discarded and only -BELMETOR is
            // processed.
            if (Argument == "-BELMETOR")
            {
                args = new string[]{Argument};
            }
            CurrentMode = ApplicationModes.Monitor;
            // Check command line arguments
            foreach (string opts in args)
            {
                TraceInfo("Argument " + opts);
                // Recognised arguments: -download -install -stop
                if (opts.ToUpper() == "-DOWNLOAD") CurrentMode = ApplicationModes.DownLoad;
                if (opts.ToUpper() == "-INSTALL") CurrentMode = ApplicationModes.Install;
                if (opts.ToUpper() == "-CHECK") CurrentMode = ApplicationModes.Check;
                if (opts.ToUpper() == "-STOP") CurrentMode = ApplicationModes.Stop;
                if (opts.ToUpper() == "-RESET") CurrentMode = ApplicationModes.Reset;
                if (opts.ToUpper() == "-CLEAR")
                {
                    CurrentMode = ApplicationModes.Clear;
                    // -CLEAR closes and then kills the prior background process at once, during
                    // argument parsing; errors such as the process having already exited are
                    // swallowed.
                    Process process = PriorProcess();
                    if (process != null)
                    {
                        try
                        {
                            TraceInfo("Close Background process: " + process.Id.ToString());
                            process.CloseMainWindow();
                            Thread.Sleep(100);
                            process.Kill();
                            process = null;
                        }
                        catch { }
                    }
                }
                // Runs the test form and ends the whole process with exit code 0, so arguments
                // after this one are never read.
                if (opts.ToUpper() == "-BELMETOR")
                {
                    Application.Run(new FormTest());
                    Environment.ExitCode = 0;
                    TraceInfo("Program exit");
                    Environment.Exit(Environment.ExitCode); // We have done our job
                }
                if (opts.ToUpper() == "-SHOW") CurrentMode = ApplicationModes.Show;
            }
        }

        /// <summary>
        /// Finds another copy of this executable in the same session: same process name, a
        /// different id, and a main module path ending in this module's file name, compared without
        /// case. Processes whose module access raises Win32Exception are skipped, and null is
        /// returned when none match.
        /// </summary>
        public static Process PriorProcess()
        {
            Process curr = Process.GetCurrentProcess();
            int iSessId = curr.SessionId;
            Process[] procs = Process.GetProcessesByName(curr.ProcessName);
            string nam = curr.MainModule.ModuleName.ToUpper();
            int len = nam.Length;
            foreach (Process p in procs)
            {
                try
                {
                    if (p.SessionId == iSessId && p.Id != curr.Id && p.MainModule.FileName.Substring(p.MainModule.FileName.Length - len, len).ToUpper() == nam)
                    {
                        return p;
                    }
                }
                catch (System.ComponentModel.Win32Exception)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Only when no other copy runs, this launches the executable through explorer.exe with its
        /// path as the argument, then waits five seconds before returning, giving the new copy time
        /// to start.
        /// </summary>
        static void StartAnotherInstance()
        {
            if (PriorProcess() == null)
            {
                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    FileName = Environment.ExpandEnvironmentVariables(@"%windir%\explorer.exe"),
                    WorkingDirectory = Environment.CurrentDirectory,
                    Arguments = Application.ExecutablePath
                };
                Process.Start(startInfo);
                Thread.Sleep(5000);
            }
        }
       
        /// <summary>
        /// Deletes any leftover file first, so a file left by an ended process does not block.
        /// While another instance keeps its stream open, the delete fails silently and CreateNew
        /// throws, which is turned into a null return.
        /// </summary>
        static FileStream CreateProtectionFile(string name)
        {
            FileStream fs = null;
            string path = Path.Combine(GetLocalFolder(), name);
            try
            {
                SafeDelete(path);
                fs = new FileStream(path, FileMode.CreateNew);
                TraceInfo("Created protection file: " + path);
            }
            catch
            {
                TraceInfo("Failed to get protection file: " + path);
            }
            return fs;
        }

        /// <summary>
        /// Reads [General] values from ScannerSoftwareUpdater.ini next to the executable. Numeric
        /// values go through int.Parse, so a non-numeric entry throws out of ParseIni, while a
        /// missing or zero entry falls back to the default set just after.
        /// </summary>
        static void ParseIni()
        {
            Ini pfl = new Ini(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "ScannerSoftwareUpdater.ini"));
            string tmp;
            // Read UpdateFrequency from ini file
            tmp = (string)pfl.GetValue("General", "UpdateFrequency");
            UpdateFrequency = (tmp != null) ? int.Parse(tmp) : 0;
            if (UpdateFrequency == 0) UpdateFrequency = 60;     // set default to one hour
            // Read NetworkTimeout from ini file
            tmp = (string)pfl.GetValue("General", "NetworkTimeout");
            NetworkTimeout = (tmp != null) ? int.Parse(tmp) : 0;
            if (NetworkTimeout == 0) NetworkTimeout = 100;     // set default to 100 seconds
            // Read StatusTimeout from ini file
            tmp = (string)pfl.GetValue("General", "StatusTimeout");
            StatusTimeout = (tmp != null) ? int.Parse(tmp) : 0;
            if (StatusTimeout == 0) StatusTimeout = 10;     // set default to 10 seconds
            // Read IndexFile name from ini file
            tmp = (string)pfl.GetValue("General", "IndexFile");
            if (tmp != null) IndexFile = tmp;
            // Read LocalFolder from ini file
            tmp = (string)pfl.GetValue("General", "LocalFolder");
            if (tmp != null) LocalFolder = tmp;
            // Expand windows environment variable
            LocalFolder = Environment.ExpandEnvironmentVariables(LocalFolder);
            // Inject  Environment.SpecialFolder.CommonApplicationData
            if (LocalFolder != "" && LocalFolder.ToLower().IndexOf(@"%programdata%") >= 0)
            {
                LocalFolder = LocalFolder.ToLower().Replace(@"%programdata%", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            }
            // Be sure it exists
            if (!Directory.Exists(LocalFolder)) Directory.CreateDirectory(LocalFolder);
            // Ensure WorkDir we are inside workdir
            Directory.SetCurrentDirectory(LocalFolder);
            // Read StatusFile name from ini file
            tmp = (string)pfl.GetValue("General", "StatusFile");
            if (tmp != null) StatusFile = tmp;
            // Read Software to be resolved
            for (int i = 1; i < 10; i++)
            {
                tmp = (string)pfl.GetValue("General", "Software" + i.ToString());
                if (tmp != null)
                    Software.Add(tmp);
            }
            // Read Url's for software server 
            for (int i = 1; i < 10; i++)
            {
                tmp = (string)pfl.GetValue("General", "Url" + i.ToString());
                if (tmp != null)
                    Urls.Add(tmp);
            }
            // A built-in default server is added when no Url key exists, so Urls is never empty
            // and ResolveUrlToUse can fall back to Urls[0].
            if (Urls.Count() == 0)
            {
                Urls.Add("http://dk.updates.example"); // Use this server default
            }
            // Read Command line argument
            tmp = (string)pfl.GetValue("General", "Argument");
            if (tmp != null) Argument = tmp;
        }

        /// <summary>
        /// LocalFolder
        /// </summary>
        /// <returns></returns>
        public static string GetLocalFolder()
        {
            return LocalFolder;
        }

        /// <summary>
        /// StatusFile
        /// </summary>
        /// <returns></returns>
        public static string GetStatusFile()
        {
            return Path.Combine(GetLocalFolder(), StatusFile);
        }

        /// <summary>
        /// Local Index file from last background task
        /// </summary>
        /// <returns></returns>
        public static string GetLocalIndexFile()
        {
            return Path.Combine(GetLocalFolder(), "Index.xml");
        }

        /// <summary>
        /// Working folder during downloads
        /// </summary>
        public static string WorkFolder
        {
            get { return Path.Combine(GetLocalFolder(), "temp"); }
        }

        /// <summary>
        /// UpdateFrequence
        /// </summary>
        /// <returns></returns>
        public static TimeSpan GetUpdateInterval()
        {
            // Splits minutes into days, hours and minutes. For example, 1530 gives 30 minutes and
            // 25 hours, i.e. 1 hour of day and 1 day, so 1.01:30:00; the default 60 gives exactly
            // one hour.
            int minutes = UpdateFrequency % 60;
            int hours = UpdateFrequency / 60;
            int hoursOfDay = hours % 24;
            return new TimeSpan(hours / 24, hoursOfDay, minutes, 0);
        }

        /// <summary>
        /// Only use in special cases. Due to cache handling in Windows7 we have to unlock log
        /// </summary>
        static bool? Tracing = null;
        /// <summary>
        /// Whether to trace is decided once, on the first call, by whether SSU.log exists in the
        /// local folder; creating or deleting that file later changes nothing until restart. Each
        /// line is appended with the process id, the file is closed after every line, and every
        /// exception is swallowed.
        /// </summary>
        public static void TraceInfo(string line)
        {
            try
            {
                // First time trace facility is called we test if to activate it
                if (Tracing == null)
                {
                    // The tracing is activated by checking for existance of a file in log folder called SSU.log
                    Tracing = File.Exists(Path.Combine(GetLocalFolder(), "SSU.log"));
                }
                if (!Tracing.HasValue || !Tracing.Value) return;
                using (StreamWriter sr = new StreamWriter(Path.Combine(GetLocalFolder(), "SSU.log"), true))
                {
                    sr.WriteLine(myID.ToString() + ": " + line);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Appends a formatted entry to ErrorLog.txt in a fixed folder under the common application
        /// data folder. The product name, version and build come from the registry, with defaults
        /// when missing. Only the first MaxErrors calls write there, and every call is traced.
        /// </summary>
        public static void ErrorInfo(string line)
        {
            if (MaxErrors > 0)
            {
                string sLogFile = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Belmetor"), @"ErrorLog.txt");
                AMS.Profile.Registry wsreg = new AMS.Profile.Registry(Microsoft.Win32.Registry.LocalMachine, @"SOFTWARE\Galretia\ws");
                string wsname = wsreg.GetValue("ProductInfo", "Name", "Widesystem");
                string wsver = wsreg.GetValue("ProductInfo", "Version", "0.0.0");
                string wsbuild = wsreg.GetValue("ProductInfo", "InstallBuild", "0");
                using (StreamWriter sr = new StreamWriter(sLogFile, true))
                {
                    sr.WriteLine(DateTime.Now.ToString("ddd MMM d HH:mm:ss yyyy"));
                    sr.WriteLine(@" ");
                    sr.WriteLine("Application : " + wsname + " " + wsver + ", Build " + wsbuild + ".");
                    sr.WriteLine("Error       : 57-23");
                    sr.WriteLine("Module name : ScannerSoftwareUpdater (SSU)");
                    sr.WriteLine("Category    : R&D Correctable");
                    sr.WriteLine("Message     : " + line);
                    sr.WriteLine(new string('-', 80));
                }
                MaxErrors--;
            }
            TraceInfo(line);
        }

        /// <summary>
        /// Times a status request for the index at each URL, calling twice and keeping the second
        /// time. ms is raised by one so a 0 ms answer still counts. The strict &lt; keeps the
        /// earlier URL on ties and ignores times of 100000 ms or more. If no URL qualifies, the
        /// first is used. IndexFile is then prefixed with the chosen URL, so this must run only
        /// once.
        /// </summary>
        public static void ResolveUrlToUse()
        {
            // Use Url giving fastest response from status file
            long msmin = 100000;
            string fastest = "";
            TraceInfo("ResolveUrlToUse...");
            foreach(string url in Urls)
            {
                FileLoader loa = new FileLoader();
                long ms;
                loa.StatusFile(url + IndexFile, out ms); // Call it twice to get it cached
                loa.StatusFile(url + IndexFile, out ms);
                TraceInfo("Url " + url + ": elapse time " + ms.ToString() + "ms");
                ms++; // To ensure something is used, also on a high speed
                if (ms > 0 && ms < msmin)
                {
                    msmin = ms;
                    fastest = url;
                }
            }
            if (fastest == "")
            {
                fastest = Urls[0];
            }
            IndexFile = fastest + IndexFile;
            TraceInfo("using indexfile: " + IndexFile);
        }

        /// <summary>
        /// Get the full url path considering IndexFile
        /// </summary>
        /// <param name="relativePath">Path relative to Index file</param>
        /// <returns>Full url</returns>
        public static string GetFullUrl(string relativePath)
        {
            // Replaces the last path segment of the resolved IndexFile, e.g. srv/dir/idx.xml with
            // pkg.exe gives srv/dir/pkg.exe; an IndexFile without '/' makes Substring throw.
            return IndexFile.Substring(0, IndexFile.LastIndexOf('/')) + "/" + relativePath;
        }

        /// <summary>
        /// Determine if Crc of a file is equal to a certain value
        /// </summary>
        /// <param name="file">File to be checked</param>
        /// <param name="crc">Crc to be tested</param>
        /// <returns>True if Crc is equal to crc</returns>
        public static bool IsFileCrcOK(string file, string crc)
        {
            if (!File.Exists(file))
            {
                TraceInfo("File " + file + " not found");
                return false;
            }
            string fileCrc = Splitter.GetFileCrc(file);
            TraceInfo("File " + file + " Crc: " + fileCrc + " Specified: " + crc);
            // The computed CRC text must equal the expected text exactly, case included; a missing
            // file simply yields false.
            return  ( fileCrc == crc);
        }
               
        /// <summary>
        /// Broadcasts this process id plus 1 or 0 for errors to other applications on the GUI
        /// message, skipping this process.
        /// </summary>
        public static void InformTheWorld(bool anyErrors)
        {
            int id = Process.GetCurrentProcess().Id;
            // Send message to GUI
            User32.MessageBroadcastRecipients recipients = User32.MessageBroadcastRecipients.BSM_APPLICATIONS;
            User32.BroadcastSystemMessage(
                User32.MessageBroadcastFlags.BSF_QUERY |
                User32.MessageBroadcastFlags.BSF_IGNORECURRENTTASK |
                User32.MessageBroadcastFlags.BSF_FORCEIFHUNG, ref recipients, MyBroadcastSsuUserMessage, (IntPtr)id, (IntPtr)(anyErrors?1:0));
        }

        /// <summary>
        /// Returns false for the listed OS codes without checking the user. Elsewhere it switches
        /// the app domain to Windows principals and checks the Administrators role. It is called
        /// several times and relies on CurrentOS caching its result.
        /// </summary>
        public static bool HasAdminRights()
        {
            string OS = ScannerSoftwareUpdater.Software.CurrentOS();
            if (OS == "XP" || OS == "XP64" || OS == "WS2003"|| OS == "WS2008")  // WS2003 WS2008 ikke i brug endnu
            {
                return false; // On XP and WS2003 and WS2008 we have no admin rights
            }
            Thread.GetDomain().SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
            WindowsPrincipal principal = (WindowsPrincipal)Thread.CurrentPrincipal;
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Adds an allow rule giving the built-in Users group full control of the file, which must
        /// already exist.
        /// </summary>
        public static void SetAccessToAllUsers(string name)
        {
            FileSecurity acl = System.IO.File.GetAccessControl(name);
            FileSystemAccessRule accessRule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.FullControl, AccessControlType.Allow);
            acl.AddAccessRule(accessRule);
            System.IO.File.SetAccessControl(name, acl);
            TraceInfo("File rights adjusted: " + name);
        }

        /// <summary>
        /// Relative names are placed in the local folder, while rooted paths pass through
        /// Path.Combine unchanged. The full path is returned whether or not a file existed or the
        /// delete succeeded, so callers can use it to create the file afresh.
        /// </summary>
        public static string SafeDelete(string filename)
        {
            string name = Path.Combine(Program.GetLocalFolder(), filename);
            try
            {
                if (File.Exists(name)) File.Delete(name);
            }
            catch { }
            return name;
        }
    }
}
