using System;
using AMS.Profile;

namespace ScannerSoftwareUpdater
{
	class SoftwareInfo
	{
    public string Version { get; private set; }

    public long iVersion { get; private set; }

    public int Build { get; private set; }

    public int LicenseID { get; private set; }

    public string Scanners { get; private set; }

    public string OS { get; private set; }

    public string Note { get; private set; }

    public SoftwareInfo(string name)
		{
      // Package.xml holds the merged package that SoftwareStatus.DownLoadSubPackage writes under
      // the "Packages" root, with one section per software name.
      MyXml Package = new MyXml(System.IO.Path.Combine(Program.GetLocalFolder(), "Package.xml"))
      {
        RootName = "Packages"
      };


      Version = Package.GetValue(name, "Version", "0.0.0.0");
      // The numeric form lets SoftwareStatus.DetermineStatus compare this version with the
      // installed one using plain integer comparison.
      iVersion = Software.GetVersionAsInt64(Version);

      Build = Convert.ToInt32(Package.GetValue(name, "Build", "0"));
      LicenseID = Convert.ToInt32(Package.GetValue(name, "LicenseID", "0"));
      Scanners = Package.GetValue(name, "Scanners", "");
      OS = Package.GetValue(name,"OS", "ALL");
      string s = Package.GetValue(name, "Note", "");
      // Only the file name of the remote note is kept and rebased onto the local folder, because
      // DownLoadReleaseNotes saves each note there under that same file name.
      if(s != "")
        Note = System.IO.Path.Combine(Program.GetLocalFolder(), System.IO.Path.GetFileName(s));
			else
        Note = "";

      // Just for traceinformation
      Program.TraceInfo("Package : " + name);
      Program.TraceInfo("Version " + Version);
      Program.TraceInfo("Build " + Build.ToString());
      Program.TraceInfo("LicenseID " + LicenseID.ToString());
      Program.TraceInfo("Scanners " + Scanners);
      Program.TraceInfo("OS " + OS);
      Program.TraceInfo("Note " + s);
    }

	}
}
