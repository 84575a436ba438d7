namespace DriverInstallHelper.ViewModel
{
    public enum OSArch
    {
        X86,
        X64,
        Unknow,
    }
}
