/*
 * Exercises the SetupAPI wrapper classes against device trees written through UseDeviceTree and
 * against registry values written into the emptied HKEY_LOCAL_MACHINE. Each test builds its tree
 * first. It then sets any PortName or FriendlyName values under the keys that the tree's instance
 * and driver keys point to, and only then calls the class under test. Afterwards it checks the
 * returned records, or reads a device's description back to see whether a reinstall happened. The
 * shared CompositeDevice rows are copied with ToArray before any edit, so the static array reaches
 * every test unchanged.
 */
using System.Linq;
using EnumUSBClassLibrary;
using Xunit;

namespace DriverInstallHelper.Tests
{
    /// <summary>
    /// Inherits the registry wipe and the cleanup of the device tree file from RegistryTest; the
    /// assembly-wide setting that turns off parallel runs keeps tests from racing over the shared
    /// registry and the DEVICE_TREE variable.
    /// </summary>
    public class SetupDiTests : RegistryTest
    {
        /// <summary>
        /// Parent of the three MI_nn interfaces below; its last segment, E78123A4B, is what the
        /// enumeration test expects back as the serial number.
        /// </summary>
        internal const string Composite = @"USB\VID_04F9&PID_0123\E78123A4B";
        internal const string PrintInterface = @"USB\VID_04F9&PID_0123&MI_00\7&1A&0&0000";
        /// <summary>
        /// Child of PrintInterface rather than of Composite, so the printer node sits two levels
        /// below the USB device.
        /// </summary>
        internal const string Printer = @"USBPRINT\BROTHERDCP-L2550DW_SERIES\8&2B&0&USB001";
        internal const string ImageInterface = @"USB\VID_04F9&PID_0123&MI_01\7&1A&0&0001";
        internal const string PortInterface = @"USB\VID_04F9&PID_0123&MI_02\7&1A&0&0002";
        /// <summary>
        /// Per-device keys live under this prefix plus the instance ID; tests append \Device
        /// Parameters to it to write PortName.
        /// </summary>
        internal const string EnumKey = @"SYSTEM\CurrentControlSet\Enum\";

        /// <summary>
        /// A printer, scanner and port in one composite device; the scanner's driver is bound.
        /// </summary>
        internal static readonly string[] CompositeDevice =
        {
            Composite + "||usbccgp|USB|" + USB + @"|USB\VID_04F9&PID_0123&REV_0100,USB\VID_04F9&PID_0123|USB Composite Device||1",
            PrintInterface + "|" + Composite + "|usbprint|USB|" + USB + @"|USB\VID_04F9&PID_0123&MI_00|USB Printing Support||1",
            Printer + "|" + PrintInterface + "||Printer|" + PRINTER + @"|USBPRINT\BrotherDCP-L2550DW_seri5A9B,BrotherDCP-L2550DW_seri5A9B|Brother DCP-L2550DW series||1",
            ImageInterface + "|" + Composite + "|usbscan|Image|" + IMAGE + @"|USB\VID_04F9&PID_0123&MI_01|Brother DCP-L2550DW|" + IMAGE + @"\0001|1",
            PortInterface + "|" + Composite + "|usbser|Ports|" + PORTS + @"|USB\VID_04F9&PID_0123&MI_02|Brother Remote Setup Port||1",
        };

        [Fact]
        public void EnumrateUsbDeviceInfoDescribesCompositePlainAndBrDitPrinters()
        {
            const string plain = @"USB\VID_04F9&PID_0456\C5J123456";
            const string plainPrinter = @"USBPRINT\BROTHERHL-L2350DW_SERIES\8&3C&0&USB002";
            const string brDitDevice = @"USB\VID_04F9&PID_0789\U63215K9N";
            const string brDitInterface = @"USB\VID_04F9&PID_0789&MI_00\7&4D&0&0000";
            // This node sits between its USB interface and the MFC printer row, so that printer's
            // parent is a BRDITBF node rather than a USBPRINT interface; its class GUID field is
            // left empty.
            const string brDit = @"BRDITBF\VID_04F9&PID_0789\8&5E&0&0000";
            // The last row is a USB printing device marked not present (final field 0) with no
            // printer under it; it adds no entry, so the count stays at the three Printer-class
            // rows.
            UseDeviceTree(CompositeDevice.Concat(new[]
            {
                plain + "||usbprint|USB|" + USB + @"|USB\VID_04F9&PID_0456|USB Printing Support||1",
                plainPrinter + "|" + plain + "||Printer|" + PRINTER + @"|USBPRINT\BrotherHL-L2350DW_seri1F2E|Brother HL-L2350DW series||1",
                brDitDevice + "||usbccgp|USB|" + USB + @"|USB\VID_04F9&PID_0789|USB Composite Device||1",
                brDitInterface + "|" + brDitDevice + "|usbprint|USB|" + USB + @"|USB\VID_04F9&PID_0789&MI_00|USB Printing Support||1",
                brDit + "|" + brDitInterface + "|brditbf|BRDITBF||" + @"BRDITBF\VID_04F9&PID_0789|Brother DIT||1",
                @"USBPRINT\BROTHERMFC-L2710DW_SERIES\9&6F&0&USB003|" + brDit + "||Printer|" + PRINTER + @"|USBPRINT\BrotherMFC-L2710DW_seri3C4D|Brother MFC-L2710DW series||1",
                @"USB\VID_04F9&PID_0999\GONE||usbprint|USB|" + USB + @"|USB\VID_04F9&PID_0999|USB Printing Support||0",
            }).ToArray());
            HandleRegistry.SetLocalMachineRegistryValue(EnumKey + Printer + @"\Device Parameters", "PortName", "USB001");
            HandleRegistry.SetLocalMachineRegistryValue(EnumKey + plainPrinter + @"\Device Parameters", "PortName", "USB002");
            // For the DIT chain the port is written on the BRDITBF node, not on the MFC printer
            // row, yet the test expects USB003 for that printer.
            HandleRegistry.SetLocalMachineRegistryValue(EnumKey + brDit + @"\Device Parameters", "PortName", "USB003");

            var found = SetupDiRootClass.EnumrateUsbDeviceInfo();

            // The asserted order follows the order in which the three printers appear in the tree.
            Assert.Equal(3, found.Count);
            // The image interface's instance ID stands for the composite device.
            Assert.Equal(ImageInterface, found[0].deviceInstanceId);
            // The serial is the last segment of the USB device's instance ID, here the composite
            // parent's rather than the interface's 7&1A&0&0001.
            Assert.Equal("E78123A4B", found[0].serialNumber);
            Assert.Equal("USB001", found[0].printerPort);
            // Only the first of the printer row's comma-separated hardware IDs is expected.
            Assert.Equal(@"USBPRINT\BrotherDCP-L2550DW_seri5A9B", found[0].hardwareId);
            Assert.False(found[0].isBrDit);
            Assert.True(found[0].isCompositeDevice);

            Assert.Equal(plain, found[1].deviceInstanceId);
            Assert.Equal("C5J123456", found[1].serialNumber);
            Assert.Equal("USB002", found[1].printerPort);
            Assert.Equal(@"USBPRINT\BrotherHL-L2350DW_seri1F2E", found[1].hardwareId);
            Assert.False(found[1].isBrDit);
            Assert.False(found[1].isCompositeDevice);

            // Unlike the first entry, this composite device is reported by its own instance ID
            // rather than by an interface's.
            Assert.Equal(brDitDevice, found[2].deviceInstanceId);
            Assert.Equal("U63215K9N", found[2].serialNumber);
            Assert.Equal("USB003", found[2].printerPort);
            Assert.Equal(@"USBPRINT\BrotherMFC-L2710DW_seri3C4D", found[2].hardwareId);
            Assert.True(found[2].isBrDit);
            Assert.True(found[2].isCompositeDevice);
        }

        [Fact]
        public void EnumrateUsbDeviceInfoFindsNothingWithoutUsbDevices()
        {
            UseDeviceTree(@"ACPI\PNP0401\1||parport|Ports|" + PORTS + "|ACPI\\PNP0401|Printer Port||1");

            // With no USB rows at all, the method returns null rather than an empty list.
            Assert.Null(SetupDiRootClass.EnumrateUsbDeviceInfo());
        }

        [Fact]
        public void EnumrateLptDeviceInfoReadsPortAndHardwareId()
        {
            const string lpt = @"LPTENUM\BROTHERHL-5450DN\1&7D9B3F6&0&LPT1";
            // The composite USB tree is included so that the single result shows USB printers are
            // left out of the LPT enumeration.
            UseDeviceTree(CompositeDevice.Concat(new[]
            {
                lpt + @"|ACPI\PNP0401\1||Printer|" + PRINTER + @"|LPTENUM\BrotherHL-5450DN6A5F,BrotherHL-5450DN6A5F|Brother HL-5450DN series||1",
            }).ToArray());
            HandleRegistry.SetLocalMachineRegistryValue(EnumKey + lpt + @"\Device Parameters", "PortName", "LPT1");

            var found = SetupDiRootClass.EnumrateLptDeviceInfo();

            var info = Assert.Single(found);
            Assert.Equal("LPT1", info.printerPort);
            Assert.Equal(@"LPTENUM\BrotherHL-5450DN6A5F", info.hardwareId);
            Assert.False(info.isBrDit);
        }

        private static string DescriptionOf(string deviceInstanceId)
        {
            uint devInst = 0;
            // Zero is the success code of CM_Locate_DevNode; any other value fails the test before
            // the property is read.
            Assert.Equal(0, SetupDiCommon.CM_Locate_DevNode(ref devInst, deviceInstanceId, 0));
            // Reads the device description so the reenumerate tests can see whether a reinstall
            // replaced it.
            return SetupDiCommon.GetDeviceRegistryPropertyValue(devInst,
                (uint)SetupDiCommon.SetupDiGetDeviceRegistryPropertyEnum.SPDRP_DEVICEDESC,
                (uint)SetupDiCommon.RegistryTypes.REG_SZ);
        }

        [Fact]
        public void ImageReenumrateKeepsABoundDriverAndReinstallsAnother()
        {
            string[] tree = CompositeDevice.ToArray();
            // Row 3 is ImageInterface; the added tenth field is the description it gets if it is
            // installed again.
            tree[3] += "|Brother DCP-L2550DW LAN";
            UseDeviceTree(tree);

            // The name matches the description already bound, so the call succeeds and leaves that
            // description in place.
            Assert.True(SetupDiImageClass.ReenumrateDeviceInstance("VID_04F9", "PID_0123", "Brother DCP-L2550DW"));
            Assert.Equal("Brother DCP-L2550DW", DescriptionOf(ImageInterface));

            // A different name is expected to trigger the reinstall, after which the description
            // is the one appended above.
            Assert.True(SetupDiImageClass.ReenumrateDeviceInstance("VID_04F9", "PID_0123", "Brother DCP-L2550DW LAN"));
            Assert.Equal("Brother DCP-L2550DW LAN", DescriptionOf(ImageInterface));
        }

        [Fact]
        public void PrinterReenumrateReinstallsTheUsbprintPrinter()
        {
            string[] tree = CompositeDevice.ToArray();
            // Row 2 is the printer: its current description becomes USB Printer and the series
            // name moves to the reinstall field, so the later assertion passes only if the device
            // was reinstalled.
            tree[2] = tree[2].Replace("|Brother DCP-L2550DW series||1", "|USB Printer||1|Brother DCP-L2550DW series");
            UseDeviceTree(tree);

            Assert.True(SetupDiPrinterClass.ReenumrateDeviceInstance("BrotherDCP-L2550DW", "Brother DCP-L2550DW series"));
            Assert.Equal("Brother DCP-L2550DW series", DescriptionOf(Printer));
        }

        [Fact]
        public void GetComPortNumberPassesOverPortsThatAreNotComN()
        {
            // All three ports are top-level rows with hardware ID x, so VID_04F9 and PID_0123
            // appear only in their instance IDs.
            UseDeviceTree(
                PortInterface + "||usbser|Ports|" + PORTS + "|x|Port A||1",
                @"USB\VID_04F9&PID_0123&MI_02\7&2B&0&0002||usbser|Ports|" + PORTS + "|x|Port B||1",
                @"USB\VID_04F9&PID_0123&MI_02\7&3C&0&0002||usbser|Ports|" + PORTS + "|x|Port C||1");
            HandleRegistry.SetLocalMachineRegistryValue(EnumKey + PortInterface + @"\Device Parameters", "PortName", "LPT3");
            HandleRegistry.SetLocalMachineRegistryValue(EnumKey + @"USB\VID_04F9&PID_0123&MI_02\7&2B&0&0002\Device Parameters", "PortName", "COMA");
            // LPT3 is not a COM name and COMA has no number after COM, so only COM12 yields a
            // value.
            HandleRegistry.SetLocalMachineRegistryValue(EnumKey + @"USB\VID_04F9&PID_0123&MI_02\7&3C&0&0002\Device Parameters", "PortName", "COM12");

            Assert.Equal(12, SetupDiPortClass.GetComPortNumber("VID_04F9", "PID_0123"));
            // No port's instance ID holds PID_0456, and the result is 0 rather than an exception.
            Assert.Equal(0, SetupDiPortClass.GetComPortNumber("VID_04F9", "PID_0456"));
        }

        [Fact]
        public void IsTargetUSBDriverMatchesTheDriverKeysFriendlyName()
        {
            UseDeviceTree(CompositeDevice);
            // The key path matches the driver key field of the ImageInterface row, IMAGE\0001.
            HandleRegistry.SetLocalMachineRegistryValue(@"SYSTEM\CurrentControlSet\Control\Class\" + IMAGE + @"\0001", "FriendlyName", "Brother DCP-L2550DW");

            // Because the lower-case argument still matches, the comparison ignores case.
            Assert.True(SetupDiImageClass.IsTargetUSBDriver("brother dcp-l2550dw"));
            Assert.False(SetupDiImageClass.IsTargetUSBDriver("Brother MFC-L2710DW"));
        }
    }
}
