namespace DriverInstallHelper.ViewModel
{
    /// <summary>
    /// The supported systems. The names are matched against the system elements of device.xml.
    /// </summary>
    public enum OSID
    {
        win_7,
        win_10,
    }
}
