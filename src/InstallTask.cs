/*
 * Carries out a pending self-update. It runs only when the status store marks the SSU package for
 * installation and the downloaded file in the work folder passes its CRC check. In that case it
 * records each configured product's current version and build in Downgrade.xml, stops that
 * product, marks it UNDETERMINED, and then launches the downloaded installer. Run drives the whole
 * sequence. StopWIDEsystem and StopNextimage launch each product's own executable with a stop
 * argument, found through a registry path, and IsProcessOpen lets them skip this when no process
 * of that name runs. Run returns true only when the installer process is still running right after
 * it starts.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.IO;
using AMS.Profile;

namespace ScannerSoftwareUpdater
{
    class InstallTask
    {
        public InstallTask()
        {
        }

        /// <summary>
        /// Returns false without touching any product unless three things hold: the SSU status
        /// entry is INSTALL, its file name and CRC can be read, and the file matches that CRC. A
        /// CRC mismatch returns false with only a trace line. Once the check passes, every product
        /// is handled before the SSU entry is removed and the installer started.
        /// </summary>
        public bool Run()
        {
            Program.TraceInfo("Starting installation...");
            // SafeDelete removes any earlier Downgrade.xml and returns its full path in the local
            // folder, so the downgrade record always starts empty and holds only the versions
            // saved below.
            IProfile pfl = new MyXml(Program.SafeDelete("Downgrade.xml")){RootName = "Software"};
            string file = "";
            string crc = "";
            if (SoftwareStatus.GetPackageStatus("SSU") == SoftwareStates.INSTALL.ToString())
            {
                if (SoftwareStatus.GetPackageFile("SSU", ref file, ref crc))
                {
                    // The status store holds a name relative to WorkFolder, e.g. a stored pkg.exe
                    // becomes <local folder>\temp\pkg.exe.
                    file = Path.Combine(Program.WorkFolder, file);
                    Program.TraceInfo("Installation file: " + file);
                    if (Program.IsFileCrcOK(file, crc))
                    {
                        Program.TraceInfo("CRC is OK");
                        //Save all relevant software version informations as last downgrade
						foreach (string nam in Program.Software)
                        {
                            // Software is built before the product's XML is deleted below, so the
                            // version and build written to Downgrade.xml come from that file as it
                            // was before installation.
                            Software software = new Software(nam);
                            pfl.SetValue(nam, "CurrentVersion", software.Version);
                            pfl.SetValue(nam, "CurrentBuild", software.Build);
							// Only the two names matched here get their XML deleted and their
							// process stopped; any other name is still recorded and set to
							// UNDETERMINED, but is only reported as unknown.
							switch(nam.ToLower())
							{
								case "widesystem":
									Program.SafeDelete(nam + ".xml"); // fore forige version WS til at skabe en ny file
									StopWIDEsystem();
								break;
								case "nextimage":
									Program.SafeDelete(nam + ".xml"); // fore forige version NI til at skabe en ny file
									StopNextimage();
								break;
								default:
									Program.ErrorInfo("Unknown software '" + nam + "' in InstallTask");
								break;
							}
							// Set new status to UNDETERMINED to detect version change really will happen                          
							SoftwareStatus.SetPackageStatus(nam, SoftwareStates.UNDETERMINED, null, null, null);
							// Wait some time to allow WIDEsystem and NextImage to get new version informations
							Thread.Sleep(1000);
						}
						// Remove SSU installation file informations
                        SoftwareStatus.RemovePackageStatus("SSU");
                        // Start Installation file
                        return StartInstallFile(file);
                    }
                }
                else
                {
                    Program.ErrorInfo("Failed to read info on Installation file");
                }
            }
            else
            {
                Program.ErrorInfo("SSU section has not INSTALL status");
            }
            return false;
        }

        /// <summary>
        /// Launches the product's own WS.exe with /KILL from the folder in the registry value. When
        /// that value is missing, '.' is used, which resolves against the current directory that
        /// ParseIni set to the local folder. Any exception is traced and swallowed so Run goes on
        /// with the next product.
        /// </summary>
        private void StopWIDEsystem()
        {
            try
            {
                if (!IsProcessOpen("ws"))
                {
                    Program.TraceInfo("WIDEsystem is  not running.");
                    return;
                }
                string wsdir = new Registry(Microsoft.Win32.Registry.LocalMachine, @"SOFTWARE\Galretia").GetValue("Ws", "Path", ".");
                string wsexe = Path.Combine(wsdir, "WS.exe");
                Program.TraceInfo("WIDEsystem path: " + wsexe);
                Process proc = Process.Start(wsexe, "/KILL");
                // Process.Start returns as soon as the process is launched, so HasExited only
                // tells whether the helper had already ended at that instant; both outcomes are
                // just traced.
                if (proc.HasExited)
                {
                    Program.TraceInfo("WIDEsystem stop failed? Exitcode=" + proc.ExitCode.ToString());
                }
                else
                {
                    Program.TraceInfo("WIDEsystem stopped.");
                }
            }
            catch
            {
                Program.TraceInfo("*** Exception in StopWIDEsystem");
            }
        }

        /// <summary>
        /// Same pattern as StopWIDEsystem, launching NextImage.exe with -nrt when a nextimage
        /// process is running.
        /// </summary>
        private void StopNextimage()
        {
            try
            {
                if (!IsProcessOpen("nextimage"))
                {
                    Program.TraceInfo("Nextimage is  not running.");
                    return;
                }
                string nidir = new Registry(Microsoft.Win32.Registry.LocalMachine, @"SOFTWARE\Galretia").GetValue("Ni", "Path", ".");
                string niexe = Path.Combine(nidir, "NextImage.exe");
                Program.TraceInfo("Nextimage path: " + niexe);
                Process proc = Process.Start(niexe, "-nrt");
                if (proc.HasExited)
                {
                    Program.TraceInfo("Nextimage stop failed? Exitcode=" + proc.ExitCode.ToString());
                }
                else
                {
                    Program.TraceInfo("Nextimage stopped.");
                }
            }
            catch
            {
                Program.TraceInfo("*** Exception in StopNextimage");
            }
        }

        /// <summary>
        /// The single-space argument string starts the installer with no real arguments. True means
        /// the process was still running right after launch; an immediate exit or any exception
        /// returns false, which Run passes on.
        /// </summary>
        private bool StartInstallFile(string file)
        {
            try
            {
                Process proc = Process.Start(file, " ");
                if (proc.HasExited)
                {
                    Program.TraceInfo("Installation program failed to start. Exitcode=" + proc.ExitCode.ToString());
                    return false;
                }
                else
                {
                    Program.TraceInfo("Installation program started successfully.");
                    return true;
                }
            }
            catch
            {
                Program.TraceInfo("Exception in start of Installation program.");
                return false;
            }
        }

        // Test if a Process with the given name is open
        public bool IsProcessOpen(string name)
        {
            // ProcessName has no .exe extension and is lowercased here, but name is compared as
            // given, so callers must pass a lowercase name without extension, as "ws" and
            // "nextimage" are.
            foreach (Process clsProcess in Process.GetProcesses())
            {
                if (clsProcess.ProcessName.ToLower() == name)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
