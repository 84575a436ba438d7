using EnumUSBClassLibrary;
using Xunit;

namespace DriverInstallHelper.Tests
{
    public class BrUsbCommonTests : RegistryTest
    {
        private const string Printers = @"SYSTEM\CurrentControlSet\Control\Print\Printers\";

        [Fact]
        public void GetPIDVIDReadsTheIdOrLeavesBothAlone()
        {
            string pid = string.Empty;
            string vid = string.Empty;
            BrUsbCommon.GetPIDVID(@"USB\vid_04f9&pid_0123&MI_01\6&2A&0&0001", ref pid, ref vid);
            Assert.Equal("VID_04F9", vid);
            Assert.Equal("PID_0123", pid);

            BrUsbCommon.GetPIDVID(@"ACPI\PNP0401\1", ref pid, ref vid);
            BrUsbCommon.GetPIDVID(null, ref pid, ref vid);
            Assert.Equal("VID_04F9", vid);
            Assert.Equal("PID_0123", pid);
        }

        [Fact]
        public void GetUSBPrinterModelNameMatchesTheFirstHardwareIdOnly()
        {
            UseDeviceTree(SetupDiTests.CompositeDevice);

            Assert.Equal("Brother DCP-L2550DW series", BrUsbCommon.GetUSBPrinterModelName(@"usbprint\brotherdcp-l2550dw_seri5a9b"));
            Assert.Equal(string.Empty, BrUsbCommon.GetUSBPrinterModelName("BrotherDCP-L2550DW_seri5A9B"));
            Assert.Equal(string.Empty, BrUsbCommon.GetUSBPrinterModelName(null));
        }

        [Fact]
        public void CheckPrinterInstallFindsTheQueueByPortOrByHardwareId()
        {
            HandleRegistry.SetLocalMachineRegistryValue(Printers + "Brother DCP-L2550DW series", "Port", "USB001");
            HandleRegistry.SetLocalMachineRegistryValue(Printers + "Brother HL-L2350DW series", "Port", "USB009");
            HandleRegistry.SetLocalMachineRegistryValue(Printers + @"Brother HL-L2350DW series\PnPData", "HardwareID", @"USBPRINT\BrotherHL-L2350DW_seri1F2E");

            string printerName = "unset";
            string defaultPortName = "unset";
            Assert.True(BrUsbCommon.CheckPrinterInstall(@"USBPRINT\Other", "usb001", ref printerName, ref defaultPortName));
            // Mono's registry keeps key names in lower case.
            Assert.Equal("Brother DCP-L2550DW series", printerName, ignoreCase: true);
            Assert.Equal("usb001", defaultPortName);

            Assert.True(BrUsbCommon.CheckPrinterInstall(@"usbprint\brotherhl-l2350dw_seri1f2e", "USB002", ref printerName, ref defaultPortName));
            Assert.Equal("Brother HL-L2350DW series", printerName, ignoreCase: true);
            Assert.Equal("USB002", defaultPortName);

            printerName = "unset";
            defaultPortName = "unset";
            Assert.False(BrUsbCommon.CheckPrinterInstall(null, "USB003", ref printerName, ref defaultPortName));
            Assert.Equal("unset", printerName);
            Assert.Equal("unset", defaultPortName);
        }

        [Fact]
        public void ScannerModelAndInstalledStateComeFromTheInstanceId()
        {
            UseDeviceTree(SetupDiTests.CompositeDevice);

            Assert.Equal("Brother DCP-L2550DW", BrUsbCommon.GetUSBScannerModelName(SetupDiTests.ImageInterface, "E78123A4B"));
            Assert.Equal(string.Empty, BrUsbCommon.GetUSBScannerModelName(@"USB\VID_04F9&PID_0999\NONE", null));
            Assert.Equal(string.Empty, BrUsbCommon.GetUSBScannerModelName(string.Empty, null));

            Assert.False(BrUsbCommon.CheckScannerInstall(SetupDiTests.ImageInterface, "E78123A4B"));
            HandleRegistry.SetLocalMachineRegistryValue(@"SYSTEM\CurrentControlSet\Control\Class\" + IMAGE + @"\0001", "FriendlyName", "Brother DCP-L2550DW");
            Assert.True(BrUsbCommon.CheckScannerInstall(SetupDiTests.ImageInterface, "E78123A4B"));
            Assert.False(BrUsbCommon.CheckScannerInstall(string.Empty, null));
        }
    }
}
