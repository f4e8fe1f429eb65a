/***************************************************** 
 *
 * Names of files that might be overwritten needs to
 * be unique
 * Package.xml is overwritten if an update is found
 * Packages.xml is the package on remote storage
 * SubPackage.xml is overwritten
 * _index contains the names of splitted files
 * 
 *****************************************************/
using System;
using System.Collections.Generic;
using System.Linq;
using AMS.Profile;
using System.IO;

namespace ScannerSoftwareUpdater
{
	/// <summary>
	/// Keeps the per-software status file in step with the remote package index. It decides when to
	/// poll, downloads and merges a compatible package into Package.xml, and rebuilds each
	/// software's Status. The static helpers let other code read and change single status entries.
	/// </summary>
	class SoftwareStatus
  {
    /// <summary>
    /// Round-trip format for LastTest, so that ParseExact in IsHostPackageUpdated can read back
    /// what UpdateSsuInSoftwareStatus wrote.
    /// </summary>
    private const string formatString = "yyyy-MM-dd HH:mm:ss";
    private const string ssuSection = "SSU";
    private const string ssRoot = "Software";

    /// <summary>
    /// Static, so the "next test" trace in IsHostPackageUpdated is written once per process rather
    /// than once per instance or per call.
    /// </summary>
    private static bool bOnlyOnce = true;

    public string LastTest { get; private set; }
    public int Version { get; private set; }
    public string PackageStamp {get; private set;}


    /// <summary>
    /// Index section currently being tried; -1 makes DownLoadSubPackage start from the highest
    /// section number in the index.
    /// </summary>
    private int iSection = -1;
    /// <summary>
    /// Remote stamp fetched by IsHostPackageUpdated; BuildSoftwareStatus stores it as the "Package"
    /// entry, so the next poll can tell whether the remote index has changed.
    /// </summary>
    private string LastPackageTimeStamp = "";
    /// <summary>
    /// Reads and writes the status file on every access instead of caching the value, so it always
    /// reflects what is on disk, including changes made by other instances.
    /// </summary>
    public bool NewestPackage
    {
      get
      {
        MyXml pI = new MyXml(Program.GetStatusFile()) { RootName = ssRoot };
        return (pI.GetValue(ssuSection, "NewestPackage", "FALSE")=="TRUE");
      }

      set
      {
        MyXml pI = new MyXml(Program.GetStatusFile()) { RootName = ssRoot };
        pI.SetValue(ssuSection, "NewestPackage", value ? "TRUE" : "FALSE");
        Program.TraceInfo("NewestPackage " + value.ToString());
      }
    }
    
    /// <summary>
    /// The defaults hold when the status file has no SSU section, for example on first run, when
    /// LastTest stays empty.
    /// </summary>
    public SoftwareStatus()
    {
      Version = Program.MyVersion;
      LastTest = "";
      PackageStamp = "";
      ReadSoftwareStatusXml();
    }
    
    /// <summary>
    /// Returns false and leaves the constructor defaults in place when the SSU section is missing.
    /// </summary>
    private bool ReadSoftwareStatusXml()
    {
      MyXml pI = new MyXml(Program.GetStatusFile()) { RootName = ssRoot };
      if (pI.HasSection(ssuSection))
      {
        LastTest = pI.GetValue(ssuSection, "LastTest", "");
        Version = pI.GetValue(ssuSection, "Version", Program.MyVersion);
        PackageStamp = pI.GetValue(ssuSection, "Package", "");
        return true;
      }
      return false;
    }

	  /// <summary>
	  /// A null Version or Package leaves that stored entry as it is; only LastTest is written on
	  /// every call.
	  /// </summary>
	  private void UpdateSsuInSoftwareStatus(DateTime LastTest, string Version, string Package)
    {
      MyXml pI = new MyXml(Program.GetStatusFile()) { RootName = ssRoot };
      pI.SetValue(ssuSection, "LastTest", LastTest.ToString(formatString));
      Program.TraceInfo("SSU set LastTest " + LastTest.ToString(formatString));
      if (Version != null) {
        pI.SetValue(ssuSection, "Version", Version);
      }
      if (Package != null) {
        pI.SetValue(ssuSection, "Package", Package);
        Program.TraceInfo("SSU Package " + Package);

      }
    }

    /// <summary>
    /// Returns true when a new package should be downloaded. A check is due when LastTest is older
    /// than the update interval or cannot be parsed. Once due, it forces an update if the last
    /// download did not use the newest package or if Package.xml is over 30 days old. Otherwise it
    /// compares the stored stamp with the remote one.
    /// </summary>
    public bool IsHostPackageUpdated()
    {
      // Will automatically create status file with "LastTest" 
      bool bNeedToCheck = false;
      DateTime dt;
      try
      {
        // An empty or malformed LastTest throws here, and the catch treats that as a due check, so
        // a fresh status file always triggers a poll.
        dt = DateTime.ParseExact(LastTest, formatString, null);
        if (DateTime.Now > dt + Program.GetUpdateInterval())
        {
          bNeedToCheck = true;
        } else
        {
					if(bOnlyOnce)
					{
            Program.TraceInfo("Next test for Packages.xml on " + (dt + Program.GetUpdateInterval()).ToLongDateString());
            bOnlyOnce = false;
          }
        }
      }
      catch
      {
        bNeedToCheck = true;
      }
      // Example: with a one-day interval and LastTest at 10:00 yesterday, the check is due from
      // 10:00 today; before then this returns false without touching the network.
      if (!bNeedToCheck) return false;

      // LastTest is stamped before any download, so a failed or negative check still waits a full
      // interval before the next poll.
      UpdateSsuInSoftwareStatus(DateTime.Now, Program.MyVersion.ToString(), null);

      LastPackageTimeStamp = GetStatusFileStamp();
      // A package chosen after falling back to an older index section is replaced at every due
      // check until the newest one is accepted.
      if (!NewestPackage)
      {
        Program.TraceInfo("Update required - not using newest package");
        return true;
      }

      // make sure Package.xml is 30 days old
      DateTime packageTime = System.IO.File.GetLastWriteTime( System.IO.Path.Combine(Program.GetLocalFolder(),"Package.xml"));
      // A missing Package.xml makes GetLastWriteTime report a very early time, so that case also
      // counts as too old and forces an update.
      if (DateTime.Now > packageTime + new TimeSpan(30, 0, 0, 0)) {
        Program.TraceInfo("Update required - package file is too old");
        return true;
      }

      // Determine if remote Package stamp is newer than our local copy
      if (LastPackageTimeStamp.IndexOf("Last updated:") < 0)
      {
        // Without the marker, the remote stamp is treated as unusable and no update is attempted.
        Program.ErrorInfo("Unable to update: Error in status file timestamp"); 
        return false;

      }
      // Substring(13) drops the first 13 characters, the length of "Last updated:", for the trace
      // text.
      if (PackageStamp != LastPackageTimeStamp) Program.TraceInfo("Update required - new package : " + LastPackageTimeStamp.Substring(13));
      else Program.TraceInfo("No update required");

      return (PackageStamp != LastPackageTimeStamp);
    }

    /// <summary>
    /// Fetches the remote index's status text through FileLoader; the size output is not used.
    /// </summary>
    public string GetStatusFileStamp()
    {
      FileLoader FL = new FileLoader();
      return FL.StatusFile(Program.IndexFile, out long size);
    }


    /// <summary>
    /// Downloads the remote index and walks its sections from the highest number down until one
    /// gives a compatible package, release notes and a rebuilt status file. Returns false only when
    /// no section is usable; the local index copy is deleted on both paths.
    /// </summary>
    public bool DownLoadHostPackage()
    {
      // Delete local HTMRELEASENOTESxxx files
      foreach (var file in Directory.GetFiles(Program.GetLocalFolder()))
      {
        // Old release notes are removed first, so only the notes of the package accepted below
        // remain in the local folder.
        if (Path.GetExtension(file).ToUpper().StartsWith(".HTM"))
        {
          File.Delete(Path.Combine(Program.GetLocalFolder(), file));
        }
      }
      // Use tmp files to avoid overwrite running the file
      FileLoader FL = new FileLoader();

      FL.DownloadFile(Program.IndexFile, Program.GetLocalIndexFile());

      if (!File.Exists(Program.GetLocalIndexFile())) return false;

      bool bSucceeded = false;
      // Reset so every download starts again from the newest index section.
      iSection = -1;

      // Set optimistically; it is cleared below when a section is rejected for scanner, OS or
      // SSU-version reasons, but not when the only failure is a license mismatch.
      NewestPackage = true;
      while (bSucceeded == false)
      {
        bool versionFailed = false;
        // On failure the section is stepped down by one. Example: with sections 3, 2 and 1, a
        // rejection of 3 retries 2 and then 1; a rejection of 1 ends the download with false.
        while (!DownLoadSubPackage(ref iSection, ref versionFailed))
        {
          if (iSection > 1)
          {
            if (!versionFailed) NewestPackage = false;
            iSection--;
          }
          else
          {
            File.Delete(Program.GetLocalIndexFile());
            return false;
          }
        }

        // A release-note failure also moves to the next lower section, then the outer loop tries
        // that section again.
        if (DownLoadReleaseNotes())
        {
          if (BuildSoftwareStatus())
            bSucceeded = true;
          else
          {
            // BuildSoftwareStatus always returns true, so this branch is only taken if that method
            // changes.
            if (iSection >= 0) iSection--;
          }
        }
        else if (iSection >= 0) iSection--;
      }
      File.Delete(Program.GetLocalIndexFile());
      return true;
    }

    /// <summary>
    /// True when the software has no recorded scanner or its scanner appears in the comma-separated
    /// supported list, compared without regard to case.
    /// </summary>
    private bool VerifyScannerSupport(string softwareName, string scannersSupported)
    {
      Software sw = new Software(softwareName);
      string scannerRequired = sw.GetLastScanner();

      if (scannerRequired == "") return true;
      else
      {
        // surround scanning software names with , to make it easier to search
        scannerRequired = "," + scannerRequired.ToUpper() + ",";
        // Example: supported "A,B" becomes ",,A,B," and required "a" becomes ",A,", found at index
        // 1. The doubled leading comma lets a match on the first name still pass the "> 0" test,
        // and the wrapping commas stop "A" from matching inside "AB".
        return ((",," + scannersSupported.ToUpper() + ",").IndexOf(scannerRequired) > 0);
      }
    }

    /// <summary>
    /// A package is accepted only when its LicenseID equals the installed software's license
    /// exactly.
    /// </summary>
    private bool VerifyLicenseSupport(string softwareName, int packageID)
    {
      Software sw = new Software(softwareName);
      return (sw.LicenseID == packageID);
    }

    /// <summary>
    /// "ALL" accepts any OS; otherwise the current OS must be one whole entry of the
    /// comma-separated list.
    /// </summary>
    private bool VerifyOSSupport(string osSupported)
    {
      if (osSupported.ToUpper() == "ALL") return true;  // No special support needed

      string cOs = "," + Software.CurrentOS() + ",";
      // The index default "-" can never contain a wrapped OS name, so a section without an OS
      // entry is rejected.
      return (("," + osSupported.ToUpper() + ",").IndexOf(cOs) >= 0);

    }

    /// <summary>
    /// Builds Package.xml from one index section: it checks the SSU version, scanner and OS
    /// support, then copies plain entries into the SSU section and merges every "sub" entry's
    /// downloaded subpackage. It sets versionFailed when a license check fails after the merge, and
    /// returns false on any rejection or exception.
    /// </summary>
    private bool DownLoadSubPackage(ref int section, ref bool versionFailed)
    {
      bool bSucceeded = true;
      string tmpPackage = Path.Combine(Program.GetLocalFolder(), "SubPackage.xml");
      try
      {
        FileLoader FL = new FileLoader();
        MyXml Index = new MyXml(Program.GetLocalIndexFile())
        {
          RootName = "Packages"
        };
        int[] sectionList;
        try
        {
          // Section names must all be integers; one non-numeric name rejects the whole index.
          sectionList = Index.GetSectionNames().Select(x => int.Parse(x)).OrderByDescending(x => x).ToArray();
        }
        catch
        {
          Program.ErrorInfo("Error in load of " + Program.GetLocalIndexFile());
          return false;
        }
        if (sectionList.Length == 0) return false;

        // Just start or start from previous
        if (section == -1) section = sectionList[0];
        // Section -1 is replaced by the highest section number, and the choice reaches the caller
        // through ref; 0 means the fallback has run out.
        if (section == 0) return false; // all done

        // A section that needs a newer updater than this one is rejected before anything is
        // downloaded.
        if (Convert.ToInt32(Index.GetValue(section.ToString(), "SsuVersion", "0")) > Program.MyVersion)
        {
          Program.ErrorInfo("SSU Version in package file is " + Index.GetValue(section.ToString(), "SsuVersion", "0"));
          return false;
        }
        Program.TraceInfo("SSU version ok");

        // Are all software supporting the scanners in the packages?
        for (int i = 0; i < Program.Software.Count; i++)
        {
          string softwareName = Program.Software[i];
          // Every installed software must accept the section's scanner list; the first one that
          // does not rejects the section.
          if (!VerifyScannerSupport(softwareName, Index.GetValue(section.ToString(), "Scanners", ",")))
          {
            Program.TraceInfo("*** " + softwareName + " does not support a scanner");
            return false;
          }
        }
        Program.TraceInfo("Scanner support ok");
        if (!VerifyOSSupport(Index.GetValue(section.ToString(), "OS", "-")))
        {
          Program.TraceInfo("*** The OS is not supported: " + Software.CurrentOS());
          return false;
        }
        Program.TraceInfo("OS support ok");

        // Accept this package if this far: it replaces what Package.xml held
        File.Delete(Path.Combine(Program.GetLocalFolder(), "Package.xml"));
        // Package.xml was deleted just before, so the merge starts empty and no entries from an
        // earlier package survive.
        AMS.Profile.IProfile Package = new MyXml(Path.Combine(Program.GetLocalFolder(), "Package.xml"))
        {
          RootName = "Packages"
        };

        foreach (string element in Index.GetEntryNames(section.ToString()))
        {
          // Entries whose names start with "sub" (in any case) and are longer than three
          // characters are subpackage URLs; all others are copied as SSU settings.
          if ((element.Length > 3) && (element.Substring(0, 3).ToLower() == "sub"))
          {
            // subPackage
            string subPackageUrl = Index.GetValue(section.ToString(), element, "");
            FL.DownloadFile(subPackageUrl, tmpPackage);
            AMS.Profile.IProfile Subpackage = new MyXml(tmpPackage)
            {
              RootName = "Package"
            };
            // Each subpackage is downloaded to the same temporary file, and its sections overwrite
            // same-named entries, so a later "sub" entry wins over an earlier one.
            bSucceeded &= MergePackages(ref Package, ref Subpackage);

          }
          else
          {
            // SSU settings
            string settingValue = Index.GetValue(section.ToString(), element, "");
            Package.SetValue(ssuSection, element, settingValue);
          }
        }
        Program.TraceInfo("Combined package ok");

        // Are all software compatible with the version of the package?
        for (int i = 0; i < Program.Software.Count; i++)
        {
          string softwareName = Program.Software[i];
          // The license is read from the merged package, so it can only be checked after all
          // subpackages are in.
          versionFailed = !VerifyLicenseSupport(softwareName, Package.GetValue(softwareName, "LicenseID", 0));
          if (versionFailed)
          {
            bSucceeded = false;
            break;
          }
        }
        Program.TraceInfo("License is " + (bSucceeded ? "ok" : "not ok"));

      }
      catch
      {
        Program.ErrorInfo("Exception in DownLoadSubPackage");
        return false;
      }
      // Reached only without an exception, so on a caught exception the temporary SubPackage.xml
      // may be left in place.
      File.Delete(tmpPackage);
      return bSucceeded;
    }

    /// <summary>
    /// Copies every entry of Source into Target, overwriting same-named entries. An exception part
    /// way leaves the entries already copied in Target and returns false.
    /// </summary>
    private bool MergePackages(ref AMS.Profile.IProfile Target, ref AMS.Profile.IProfile Source)
    {
      // Merge source into target - replace elements
      try
      {
        foreach (string sect in Source.GetSectionNames())
        {
          foreach (string element in Source.GetEntryNames(sect))
          {
            string sValue = Source.GetValue(sect, element, "");
            Target.SetValue(sect, element, sValue);
          }

        }
      }
      catch
      {
        return false;
      }

      return true;
    }
    
    /// <summary>
    /// Downloads each "Note" named in any section of Package.xml into the local folder under its
    /// file name; the first failure returns false.
    /// </summary>
    private bool DownLoadReleaseNotes()
    {

      FileLoader FL = new FileLoader();

      try
      {
        MyXml Package = new MyXml(Path.Combine(Program.GetLocalFolder(), "Package.xml"));
        Package.RootName = "Packages";

        foreach (string sectionName in Package.GetSectionNames())
        {
          string note = Package.GetValue(sectionName, "Note", "");
          if (note != "")
          {
            string localPath = Path.Combine(Program.GetLocalFolder(), Path.GetFileName(note));
            FL.DownloadFile(note, localPath);
          }
        }
      }
      catch
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Recreates the status file from scratch: for each software it records the installed and
    /// latest version and build, the note path and the Status from DetermineStatus, then stamps the
    /// SSU section with the remote package stamp.
    /// </summary>
    public bool BuildSoftwareStatus()
    {
      // NewestPackage lives in the status file deleted on the next line, so it is saved here and
      // written back at the end.
      bool bNewestFlag = NewestPackage;

      File.Delete(Program.GetStatusFile());
      MyXml pI = new MyXml(Program.GetStatusFile())
      {
        RootName = ssRoot
      };


      for (int i = 0; i < Program.Software.Count; i++)
      {
        // repeat for every software supported

        string softwareName = Program.Software[i];
			 SoftwareInfo SWI = new SoftwareInfo(softwareName);
        Software sw = new Software(softwareName);

        // Status0 if newer or equal version on local machine - compare build if same version
        SetCurrent(softwareName, sw, pI);
        pI.SetValue(softwareName, "LatestVersion", SWI.Version);
        pI.SetValue(softwareName, "LatestBuild", SWI.Build);
        pI.SetValue(softwareName, "Note", SWI.Note);

        string statusNow = DetermineStatus(sw.iVersion, SWI.iVersion, sw.Build, SWI.Build).ToString();

        pI.SetValue(softwareName, "Status", statusNow);

				// Insert errortext if no other indication
        if(statusNow == SoftwareStates.ERROR.ToString()) pI.SetValue(softwareName, "Error", Properties.Resources.Unable_To_Determine);

        Program.TraceInfo(softwareName + " has status " + statusNow);

			}
      // Storing LastPackageTimeStamp as "Package" is what lets IsHostPackageUpdated report no
      // update until the remote stamp changes.
      UpdateSsuInSoftwareStatus(DateTime.Now, Program.MyVersion.ToString(), LastPackageTimeStamp);

      NewestPackage = bNewestFlag;

      return true;
    }
    
    /// <summary>
    /// UNDETERMINED clears the error and current version entries and ignores file, error and crc.
    /// Any other state writes file when it is given, and sets or removes Error and Crc according to
    /// whether they are null.
    /// </summary>
    public static void SetPackageStatus(string package, SoftwareStates newStatus, string file = null, string error=null, string crc=null)
    {
      MyXml pI = new MyXml(Program.GetStatusFile())
      {
        RootName = ssRoot
      };

      pI.SetValue(package, "Status", newStatus.ToString());
      if (newStatus == SoftwareStates.UNDETERMINED)
      {
        pI.RemoveEntry(package, "Error");
        pI.RemoveEntry(package, "CurrentVersion");
        pI.RemoveEntry(package, "CurrentBuild");
      } else
      {
        if (file != null) pI.SetValue(package, "File", file);
        if (error == null) pI.RemoveEntry(package, "Error");
        else pI.SetValue(package, "Error", error);

        if (crc == null) pI.RemoveEntry(package, "Crc");
        else pI.SetValue(package, "Crc", crc);
      }
    }

    public static string GetPackageStatus(string Package)
    {
      MyXml pI = new MyXml(Program.GetStatusFile())
      {
        RootName = ssRoot
      };

      // A package with no Status entry is reported as UNDETERMINED.
      return pI.GetValue(Package, "Status", SoftwareStates.UNDETERMINED.ToString());
    }

    public static void RemovePackageStatus(string Package)
    {
      MyXml pI = new MyXml(Program.GetStatusFile())
      {
        RootName = ssRoot
      };
      pI.RemoveEntry(Package, "Status");
      Program.TraceInfo("Remove " + Package + " Status");
    }

    public static bool GetPackageFile(string Package, ref string file, ref string crc)
    {
      MyXml pI = new MyXml(Program.GetStatusFile())
      {
        RootName = ssRoot
      };
      file = pI.GetValue(Package, "File", "");
      crc = pI.GetValue(Package, "Crc", "");

      // True only when both File and Crc entries are present and non-empty.
      return (file != "" && crc != "");
    }

    public static bool AnyPendingDownload()
    {
      return PendingAction(new List<SoftwareStates> { SoftwareStates.LOADING });

    }

    public static bool AnyUndetermined()
    {
      return PendingAction(new List<SoftwareStates> { SoftwareStates.UNDETERMINED });
    }

		public static bool AnyUndeterminedOrBlock()
		{
      return PendingAction(new List<SoftwareStates> { SoftwareStates.UNDETERMINED, SoftwareStates.BLOCK});
		}

    public static bool AnyErrors()
    {
      return PendingAction(new List<SoftwareStates> { SoftwareStates.ERROR });
    }

    public static bool InformAny()
    {
      return PendingAction(new List<SoftwareStates> { SoftwareStates.INSTALL, SoftwareStates.DOWNLOAD  });
    }
    /// <summary>
    /// True as soon as any section's Status matches one of the listed states. Sections without a
    /// Status, such as the SSU section, read "?" and match none.
    /// </summary>
    private static bool PendingAction(List<SoftwareStates> requiredStates)
    {
      MyXml pI = new MyXml(Program.GetStatusFile())
      {
        RootName = ssRoot
      };

      string[] status = pI.GetSectionNames();
      if (status != null)
      {
        foreach (string package in status)
        {
          string state = pI.GetValue(package, "Status", "?");
          if (state != null)
          {
            foreach (var s in requiredStates)
            {
              if (state == s.ToString()) return true;
            }

          }
        }
      }
      return false;
    }
    /// <summary>
    /// True when every section that has a Status is OK or BLOCK; sections without a Status are
    /// skipped, so an empty status file also gives true.
    /// </summary>
    public static bool AllSoftwareOk()
    {
      MyXml pI = new MyXml(Program.GetStatusFile())
      {
        RootName = ssRoot
      };

      bool bOkFlag = true;
      string[] status = pI.GetSectionNames();
      if (status != null)
      {
        foreach (string package in status)
        {
          string state = pI.GetValue(package, "Status", (string)null);
          if (state != null) bOkFlag &= ((state == SoftwareStates.OK.ToString()) || (state==SoftwareStates.BLOCK.ToString()));
        }
      }
      return bOkFlag;
    }

    /// <summary>
    /// Puts every LOADING package back to DOWNLOAD so its download is offered again.
    /// </summary>
    public static void ResetDownload()
    {
      MyXml pI = new MyXml(Program.GetStatusFile())
      {
        RootName = ssRoot
      };

      string[] status = pI.GetSectionNames();
      if (status != null)
      {
        foreach (string package in status)
        {
          string state = pI.GetValue(package, "Status", "?");
          if (state != null)
          {
            if (state == SoftwareStates.LOADING.ToString())
              pI.SetValue(package, "Status", SoftwareStates.DOWNLOAD.ToString());
          }
        }
      }
    }


    /// <summary>
    /// Puts every ERROR package back to DOWNLOAD and drops its error text, so it is tried again.
    /// </summary>
    public static void ResetErrors()
    {
      MyXml pI = new MyXml(Program.GetStatusFile())
      {
        RootName = ssRoot
      };

      string[] status = pI.GetSectionNames();
      if (status != null)
      {
        foreach (string package in status)
        {
          string state = pI.GetValue(package, "Status", "?");
          if (state != null)
          {
            if (state == SoftwareStates.ERROR.ToString())
            {
              pI.SetValue(package, "Status", SoftwareStates.DOWNLOAD.ToString());
              pI.RemoveEntry(package, "Error");
            }
          }
        }
      }
    }

    /// <summary>
    /// Recomputes each software's Status from the installed version and the LatestVersion and
    /// LatestBuild already stored, without contacting the remote side. Returns false if an
    /// exception occurs.
    /// </summary>
    public static bool UpdateSoftwareStatus()
    {
      // updating the package.xml in order to take a versionchange into account

      try
      {
        MyXml pI = new MyXml(Program.GetStatusFile())
        {
          RootName = ssRoot
        };
        for (int i = 0; i < Program.Software.Count; i++)
        {
          // repeat for every software supported

          string softwareName = Program.Software[i];
          Software sw = new Software(softwareName);

          // Status0 if newer or equal version on local machine - compare build if same version
          SetCurrent(softwareName, sw, pI);

          // Read the just added
          long latestVersion = Software.GetVersionAsInt64(pI.GetValue(softwareName, "LatestVersion", "0.0.0.0"));
          int latestBuild = pI.GetValue(softwareName, "LatestBuild", 0);

          string statusNow = DetermineStatus(sw.iVersion, latestVersion, sw.Build, latestBuild).ToString();
          // Obs only set if this software is not just loaded
          if (pI.GetValue(softwareName, "Status", "") != SoftwareStates.LOADING.ToString())
          {
            pI.SetValue(softwareName, "Status", statusNow);
            Program.TraceInfo(softwareName + " has status " + statusNow);
          }
          else Program.TraceInfo(softwareName + " has status " + "LOADING");
        }
        return true;
      }
      catch
      {
        Program.ErrorInfo("Exception in UpdateSoftwareStatus.");
        return false;
      }
    }

    private static void SetCurrent(string softwareName, Software local, AMS.Profile.IProfile status)
    {
      // Status0 if newer or equal version on local machine - compare build if same version
      if (local.Version == "0.0.0.0")
      {
        status.RemoveEntry(softwareName, "CurrentVersion");
      }
      else
      {
        status.SetValue(softwareName, "CurrentVersion", local.Version);
      }
      if (local.Build == 0)
      {
        status.RemoveEntry(softwareName, "CurrentBuild");
      }
      else
      {
        status.SetValue(softwareName, "CurrentBuild", local.Build);
      }

    }

    /// <summary>
    /// Compares version first, then build. Installed newer gives BLOCK, equal gives OK and older
    /// gives DOWNLOAD. Example: equal versions with installed build 5 and latest build 7 give
    /// DOWNLOAD.
    /// </summary>
    private static SoftwareStates DetermineStatus(long localVersion, long version, int localBuild, int build)
    {
      SoftwareStates ret = SoftwareStates.ERROR;
      if (localVersion > version) ret = SoftwareStates.BLOCK;
      else if (localVersion == version)
      {
        if (localBuild > build) ret = SoftwareStates.BLOCK;
        else if (localBuild == build) ret = SoftwareStates.OK;
        else ret = SoftwareStates.DOWNLOAD;

      }
      else ret = SoftwareStates.DOWNLOAD;

      // An installed version of 0 overrides every comparison, so software that is not installed is
      // always UNDETERMINED.
      if (localVersion == 0) ret = SoftwareStates.UNDETERMINED;
      return ret;
    }

  }
}
