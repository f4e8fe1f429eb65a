namespace ScannerSoftwareUpdater
{
    /// <summary>
    /// Status of a software or package in SoftwareStatus.xml
    /// </summary>
    public enum SoftwareStates
    {
        UNDETERMINED,
        OK,
        BLOCK,
        DOWNLOAD,
        LOADING,
        INSTALL,
        ERROR,
    }
}
