/*
 * Reads a product's locally stored <name>.xml into version, build, license and scanner-history
 * values. It also provides static helpers that turn dotted versions into comparable integers and
 * name the running Windows edition. The constructor leaves defaults in place when the file is
 * missing, and reports any read or parse failure through ErrorInfo instead of throwing. CurrentOS
 * and GetOSVersionFromCmdExe keep their results in static fields, so after a successful first call
 * later calls return the cached values.
 */
using System;
using System.Linq;
using AMS.Profile;


namespace ScannerSoftwareUpdater
{
    class Software
    {
        private const string Sc = "SCANNERS";
        private string[] scanners;
        private DateTime[] lastseen;
        private const string CurVer = "CurrentVersion";
        private const string CurBld = "CurrentBuild";
        private const string LicID = "LicenseID";
        private static string strOS = "NONE";
        private static string cmdVer = "";
        const string formatString = "yyyy-MM-dd HH:mm:ss";

        public Software(string name, string file = null)
        {
            if (file == null) file = name;
            Version = "0.0.0.0";
            iVersion = 0;
            Build = 0;
            LicenseID = 0;
            scanners = null;
            try
            {
                string datxml = System.IO.Path.Combine(Program.GetLocalFolder(), file + ".xml");
                if (!System.IO.File.Exists(datxml))
                {
                    return;
                }
                Program.TraceInfo("Read " + datxml);
                IProfile pfl = new MyXml(datxml){RootName = "Software"};
                // A nextimage5 section wins and ends the search. A nextimage32 section is taken
                // and sets LicenseID to 32 while the search goes on. If GetSectionNames gives
                // null, the loop throws and the catch below reports it.
                if (file.ToLower() == "nextimage")
                {
                    name = "";
                    foreach (var section in pfl.GetSectionNames())
                    {
                        if (section.ToLower() == "nextimage5")
                        {
                            name = section;
                            break;
                        }
                        if (section.ToLower() == "nextimage32")
                        {
                            name = section;
                            LicenseID = 32;
                        }
                    }
                }
                Version = pfl.GetValue(name, CurVer, "0.0.0.0");
                iVersion = GetVersionAsInt64(Version);
                Build = pfl.GetValue(name, CurBld, 0);
                // For nextimage32 the stored license id moves to the hundreds, e.g. a stored 7
                // gives 32 + 700 = 732.
                if (LicenseID == 0)
                {
                    LicenseID = pfl.GetValue(name, LicID, 0);
                }
                else
                {
                    LicenseID = LicenseID + pfl.GetValue(name, LicID, 0) * 100;
                }
                Program.TraceInfo("Version " + iVersion.ToString());
                Program.TraceInfo("Build " + Build.ToString());
                Program.TraceInfo("LicenseID " + LicenseID.ToString());
                // Scanner names are the entry names of the SCANNERS section, and their values are
                // last-seen times. An empty value counts as seen now. A value not matching
                // formatString makes ParseExact throw into the catch, leaving the fields read so
                // far set.
                scanners = pfl.GetEntryNames(Sc); // Also the environment scanners
                if (scanners != null)
                {
                    lastseen = new DateTime[scanners.Length];
                    for (int i = 0; i < scanners.Length; i++)
                    {
                        string values = pfl.GetValue(Sc, scanners[i], "");
                        if (values.Length == 0)
                        {
                            lastseen[i] = DateTime.Now;
                        }
                        else
                        {
                            lastseen[i] = DateTime.ParseExact(values, formatString, System.Globalization.CultureInfo.CurrentCulture);
                        }
                        Program.TraceInfo("Scanner " + scanners[i] + " " + lastseen[i].ToString(formatString));
                    }
                }
            }
            catch
            {
                Program.ErrorInfo("Exception in \"Software\"");
            }
        }

        public long iVersion
        {
            get;
            private set;
        }

        public string Version
        {
            get;
            private set;
        }

        public int Build
        {
            get;
            private set;
        }

        public int LicenseID
        {
            get;
            private set;
        }

        public static long GetVersionAsInt64(string value)
        {
            // Convert string in sgfgcc.xml to same 64 bit integer as present in InstallVersion in UnInstallInfo.xml
            string[] digits = value.Split(@".".ToCharArray());
            long v64 = 0;
            for (int i = 0; i < 4; i++)
            {
                v64 = v64 * 1000 + (i < digits.Length && digits[i].Length > 0 ? Convert.ToInt64(digits[i]) : 0);
            }
            return v64;
        }

        public string GetLastScanner()   // Select the last used scanner
        { 
            int isc = -1;  // no scanners registered return empty text

            if (lastseen != null && scanners != null)
            {
                // Only scanners seen within the last 365 days qualify. The newest one wins, and on
                // equal times the earlier index is kept; with none, an empty string is returned.
                DateTime lastDate = DateTime.Now - new TimeSpan(365, 0, 0, 0);  // Set "lastdate" to one year ago
                for (int i = 0; i < lastseen.Length; i++)
                {
                    if (lastseen[i] > lastDate)
                    {
                        lastDate = lastseen[i];
                        isc = i;
                    }
                }
            }
            string lastSC = isc >=0 ? scanners[isc] : "";
            Program.TraceInfo("Last Scanner " + lastSC);
            return lastSC;
        }

        /// <summary>
        /// Maps the OS version to a short code, using the full OS name to tell server editions
        /// apart, e.g. 6.1 with 2008 in the name gives WS2008; unknown versions are returned as
        /// their major.minor text.
        /// </summary>
        public static string CurrentOS()
        {
            if (strOS != "NONE")
            {
                return strOS;
            }
            Version v = Environment.OSVersion.Version;
            string os = v.Major.ToString() + "." + v.Minor.ToString();
            // For reported versions with major 6 or more and minor 2 or more, the version is taken
            // from cmd.exe instead; if that fails, os keeps the reported value.
            if (v.Major >= 6 && v.Minor >= 2)
            {
                GetOSVersionFromCmdExe(ref os);
            }
            Microsoft.VisualBasic.Devices.ComputerInfo computerInfo = new Microsoft.VisualBasic.Devices.ComputerInfo();
            switch(os)
            {
                case "5.1":
                    strOS = "XP";
                break;
                case "5.2":
                    strOS = computerInfo.OSFullName.IndexOf("x64") > 0 ? "XP64" : "WS2003";
                break;
                case "6.0":
                    strOS = computerInfo.OSFullName.IndexOf("2008") > 0 ? "WS2008" : "VISTA";
                break;
                case "6.1":
                    strOS = computerInfo.OSFullName.IndexOf("2008") > 0 ? "WS2008" : "W7";
                break;
                case "6.2":
                    strOS = computerInfo.OSFullName.IndexOf("2012") > 0 ? "WS2012" : "W80";
                break;
                case "6.3":
                    strOS = computerInfo.OSFullName.IndexOf("2012") > 0 ? "WS2012" : "W81";
                break;
                case "6.4":
                case "10.0":
                    strOS = "W10";
                break;
                default:
                    strOS = os;
                    break;
            }
            Program.TraceInfo("Current OS: " + strOS);
            return  strOS;
        }
      
        /// <summary>
        /// Looks through the detail columns of the system32 folder for the one titled Product
        /// version, reads it for cmd.exe and keeps major.minor, e.g. 10.0.19041.1 gives 10.0. The
        /// result is cached only when found; on an exception or when no such column exists, ver is
        /// left as passed in.
        /// </summary>
        static void GetOSVersionFromCmdExe(ref string ver)
        {
            // http://stackoverflow.com/questions/16788695/c-sharp-get-windows-version-with-product-detail-name-service-pack-and-edition
            if (cmdVer != "")
            {
                ver = cmdVer;
                return;
            }
            //should be System32 on x64
            var systemDir = System.IO.Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"), "system32");
            var fileName = "cmd.exe";

            try
            {
                //use the Shell API to get the cmd.exe properties for version
                Shell32.Shell shell = new Shell32.Shell();
                Shell32.Folder folder = shell.NameSpace(systemDir);
                Shell32.FolderItem folderItem = folder.ParseName(fileName);

                for (int i = 0; i < short.MaxValue; i++)
                {
                    if (folder.GetDetailsOf(folder.Items(), i) == "Product version")
                    {
                        string versionText = folder.GetDetailsOf(folderItem, i);
                        if (versionText.Length > 0)
                        {
                            string[] windows = versionText.Split(@".".ToCharArray());
                            if (windows.Count() > 1)
                            {
                                ver = cmdVer = windows[0] + "." + windows[1];
                            }
                        }
                        break;
                    }
                }
            }
            catch
            {
            }
        }
    }
}
