// Stand-in for the outside AMS.Profile library (not served by any package registry):
// a small working replacement with only the members that the updater calls.
// Xml keeps <RootName><section name="S"><entry name="E">value</entry></section></RootName>,
// Ini reads [Section] and Key=Value lines, Registry reads root\subKey\section's values.
using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace AMS.Profile
{
  public interface IProfile
  {
    object GetValue(string section, string entry);
    string GetValue(string section, string entry, string defaultValue);
    int GetValue(string section, string entry, int defaultValue);
    void SetValue(string section, string entry, object value);
    void RemoveEntry(string section, string entry);
    string[] GetSectionNames();
    string[] GetEntryNames(string section);
    bool HasSection(string section);
  }

  public abstract class Profile : IProfile
  {
    protected Profile(string name)
    {
      Name = name;
    }

    public string Name { get; private set; }

    /// <summary>The entry's value, or null where it is absent.</summary>
    public abstract object GetValue(string section, string entry);

    public string GetValue(string section, string entry, string defaultValue)
    {
      object value = GetValue(section, entry);
      return value == null ? defaultValue : value.ToString();
    }

    public int GetValue(string section, string entry, int defaultValue)
    {
      int value;
      return int.TryParse(GetValue(section, entry, ""), out value) ? value : defaultValue;
    }

    /// <summary>
    /// Ini and Registry do not override this or RemoveEntry, so in this stub writing to them throws
    /// NotSupportedException, unlike AMS.Profile, whose Ini and Registry write the value.
    /// </summary>
    public virtual void SetValue(string section, string entry, object value)
    {
      throw new NotSupportedException(GetType().Name + " is read only");
    }

    public virtual void RemoveEntry(string section, string entry)
    {
      throw new NotSupportedException(GetType().Name + " is read only");
    }

    /// <summary>
    /// Only Xml overrides this and GetEntryNames; for Ini and Registry both throw here, and
    /// HasSection with them, unlike AMS.Profile, where those classes list their sections and
    /// entries.
    /// </summary>
    public virtual string[] GetSectionNames()
    {
      throw new NotSupportedException();
    }

    public virtual string[] GetEntryNames(string section)
    {
      throw new NotSupportedException();
    }

    public bool HasSection(string section)
    {
      string[] sections = GetSectionNames();
      return sections != null && sections.Contains(section);
    }
  }

  public class Xml : Profile
  {
    public Xml(string fileName) : base(fileName)
    {
      RootName = "profile";
    }

    public string RootName { get; set; }

    private XmlDocument Load()
    {
      if (!File.Exists(Name)) return null;
      XmlDocument doc = new XmlDocument();
      doc.Load(Name);
      return doc;
    }

    private static XmlElement Child(XmlNode parent, string tag, string name)
    {
      return parent == null ? null : parent.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == tag && e.GetAttribute("name") == name);
    }

    private static XmlElement ChildOrNew(XmlNode parent, string tag, string name)
    {
      XmlElement element = Child(parent, tag, name);
      if (element == null)
      {
        element = parent.OwnerDocument.CreateElement(tag);
        element.SetAttribute("name", name);
        parent.AppendChild(element);
      }
      return element;
    }

    private static string[] Names(XmlNode parent)
    {
      return parent == null ? null : parent.ChildNodes.OfType<XmlElement>().Select(e => e.GetAttribute("name")).ToArray();
    }

    private static XmlElement Section(XmlDocument doc, string section)
    {
      return doc == null ? null : Child(doc.DocumentElement, "section", section);
    }

    public override object GetValue(string section, string entry)
    {
      XmlElement element = Child(Section(Load(), section), "entry", entry);
      return element == null ? null : element.InnerText;
    }

    public override void SetValue(string section, string entry, object value)
    {
      XmlDocument doc = Load();
      if (doc == null)
      {
        doc = new XmlDocument();
        doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
        doc.AppendChild(doc.CreateElement(RootName));
      }
      XmlElement entryElement = ChildOrNew(ChildOrNew(doc.DocumentElement, "section", section), "entry", entry);
      entryElement.InnerText = value == null ? "" : value.ToString();
      doc.Save(Name);
    }

    public override void RemoveEntry(string section, string entry)
    {
      XmlDocument doc = Load();
      XmlElement element = Child(Section(doc, section), "entry", entry);
      if (element == null) return;
      element.ParentNode.RemoveChild(element);
      doc.Save(Name);
    }

    public override string[] GetSectionNames()
    {
      XmlDocument doc = Load();
      return doc == null ? null : Names(doc.DocumentElement);
    }

    public override string[] GetEntryNames(string section)
    {
      return Names(Section(Load(), section));
    }
  }

  public class Ini : Profile
  {
    public Ini(string fileName) : base(fileName)
    {
    }

    public override object GetValue(string section, string entry)
    {
      if (!File.Exists(Name)) return null;
      string current = null;
      foreach (string raw in File.ReadAllLines(Name))
      {
        string line = raw.Trim();
        if (line.StartsWith("[") && line.EndsWith("]"))
        {
          current = line.Substring(1, line.Length - 2).Trim();
        }
        else if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase) && line.IndexOf('=') > 0
          && string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), entry, StringComparison.OrdinalIgnoreCase))
        {
          return line.Substring(line.IndexOf('=') + 1).Trim();
        }
      }
      return null;
    }
  }

  public class Registry : Profile
  {
    private Microsoft.Win32.RegistryKey root;

    public Registry(Microsoft.Win32.RegistryKey root, string subKey) : base(subKey)
    {
      this.root = root;
    }

    public override object GetValue(string section, string entry)
    {
      using (Microsoft.Win32.RegistryKey key = root.OpenSubKey(Name + "\\" + section))
      {
        return key == null ? null : key.GetValue(entry);
      }
    }
  }
}
