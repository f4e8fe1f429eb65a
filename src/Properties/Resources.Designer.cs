namespace ScannerSoftwareUpdater.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("ScannerSoftwareUpdater.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string Unable_To_Determine
        {
            get { return ResourceManager.GetString("Unable_To_Determine"); }
        }
    }
}
