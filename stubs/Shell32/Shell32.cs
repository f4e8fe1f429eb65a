// Stand-in for Windows' Shell32 COM interop assembly: there is no Windows shell and no COM here,
// so a folder has no details to tell (GetDetailsOf gives "").
namespace Shell32
{
    public class Shell
    {
        public Folder NameSpace(object dir)
        {
            return new Folder();
        }
    }

    public class Folder
    {
        public FolderItem ParseName(string name)
        {
            return new FolderItem();
        }

        public FolderItems Items()
        {
            return new FolderItems();
        }

        public string GetDetailsOf(object item, int column)
        {
            return "";
        }
    }

    public class FolderItem
    {
    }

    public class FolderItems
    {
    }
}
