using System.IO;

namespace ScannerSoftwareUpdater
{
  using AMS.Profile;

  /// <summary>
  /// Xml profile that recovers once from an unreadable file by deleting it and writing again.
  /// </summary>
  public class MyXml : Xml
  {
    private string name;

    public MyXml(string fileName) : base(fileName)
    {
      // Xml constructor does nothing but store fileName
      name = fileName;
    }
    
    public override void SetValue(string section, string entry, object value)
    {
      // If running with admin rights and we are creating this file just adjust  access rights
      bool setAccess = false;
      // Existence is checked before writing because the write itself creates the file; only a file
      // this process creates gets the wider access rights.
      if(Program.HasAdminRights() && !System.IO.File.Exists(name))
      {
        setAccess = true;
      }
      try
      {
        base.SetValue(section, entry, value);
      }
      catch
      {
        Program.TraceInfo("*** Xml file bad: " + name);
        // Deleting drops every other entry in the file; if the second write fails too, the value
        // is lost and only logged.
        System.IO.File.Delete(name);
        // If running with admin rights and we are creating this file just adjust  access rights
        if(Program.HasAdminRights() && !System.IO.File.Exists(name))
        {
          setAccess = true;
        }
        try
        {
          base.SetValue(section, entry, value);
        }
        catch
        {
          Program.ErrorInfo("Xml file in error - unable to continue: " + name);
        }
      }
      if(setAccess)
      {
        Program.SetAccessToAllUsers(name);
      }
    }

    /// <summary>  
    /// Get the names of all the sections in the file.  
    /// </summary>  
    /// <returns>An array containing all the section names.  
    /// A typical implementation either creates an <see cref="Array"/> of <see cref= "string"/>  
    /// or returns <c>null</c> if there are no sections. 
    /// </returns> 
    public override string[] GetSectionNames()
    {
      // Returns null on a read error; Software iterates this result, and a null there ends in its
      // catch block.
      try
      {
        return base.GetSectionNames();
      }
      catch
      {
        return null;
      }
    }
  }
}
