using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnumUSBClassLibrary;
using USBClassLibrary;
using Xunit;

namespace DriverInstallHelper.Tests
{
    public class RegistryOperationTests : RegistryTest
    {
        private const string Enum = @"SYSTEM\CurrentControlSet\Enum\";
        private const string Printers = @"SYSTEM\CurrentControlSet\Control\Print\Printers\";
        private const string Ports = @"SYSTEM\CurrentControlSet\Control\Print\Monitors\Standard TCP/IP Port\Ports\";
        private const string Container = "{5c0f7a3e-2d1b-4c8e-9f60-1a2b3c4d5e6f}";
        private const string DcpPrint = @"USBPRINT\BrotherDCP-L2550DW_series\8&2B&0&USB001";
        private const string HlPrint = @"USBPRINT\BrotherHL-L2350DW_series\8&3C&0&USB002";

        public RegistryOperationTests()
        {
            HandleRegistry.SetLocalMachineRegistryValue(Enum + @"USB\VID_04F9&PID_0456\C5J123456", "HardwareID", new[] { @"USB\VID_04F9&PID_0456" });
            HandleRegistry.SetLocalMachineRegistryValue(Enum + @"USB\VID_04F9&PID_0456\C5J123456", "ContainerID", "{other}");
            HandleRegistry.SetLocalMachineRegistryValue(Enum + @"USB\VID_04F9&PID_0123\E78123A4B", "HardwareID", new[] { @"USB\VID_04F9&PID_0123&REV_0100", @"USB\VID_04F9&PID_0123" });
            HandleRegistry.SetLocalMachineRegistryValue(Enum + @"USB\VID_04F9&PID_0123\E78123A4B", "ContainerID", Container);

            HandleRegistry.SetLocalMachineRegistryValue(Enum + HlPrint, "ContainerID", "{other}");
            HandleRegistry.SetLocalMachineRegistryValue(Enum + HlPrint, "HardwareID", new[] { @"USBPRINT\BrotherHL-L2350DW_seri1F2E" });
            HandleRegistry.SetLocalMachineRegistryValue(Enum + HlPrint + @"\Device Parameters", "PortName", "USB002");
            HandleRegistry.SetLocalMachineRegistryValue(Enum + DcpPrint, "ContainerID", Container);
            HandleRegistry.SetLocalMachineRegistryValue(Enum + DcpPrint, "HardwareID", new[] { @"USBPRINT\BrotherDCP-L2550DW_seri5A9B", "BrotherDCP-L2550DW_seri5A9B" });
            HandleRegistry.SetLocalMachineRegistryValue(Enum + DcpPrint + @"\Device Parameters", "PortName", "USB001");

            AddQueue("Brother DCP-L2550DW series", "USB001", DcpPrint, @"USBPRINT\BrotherDCP-L2550DW_seri5A9B");
            AddQueue("Brother DCP-L2550DW series (copy 1)", "USB001", null, "brotherdcp-l2550dw_seri5a9b");
            AddQueue("Brother PC-FAX v.2.2", "BRPCFAX:", DcpPrint, "BrotherPC-FAX_v.2.2");
            AddQueue("Brother HL-L2350DW series", "USB002", HlPrint, @"USBPRINT\BrotherHL-L2350DW_seri1F2E");

            HandleRegistry.SetLocalMachineRegistryValue(Ports + "IP_192.0.2.15", "HostName", "192.0.2.15");
            HandleRegistry.SetLocalMachineRegistryValue(Ports + "BRN_NODE", "HostName", "BRN001BA9123456");
            HandleRegistry.SetLocalMachineRegistryValue(Ports + "NO_HOST", "PortNumber", 9100);
        }

        private static void AddQueue(string name, string port, string deviceInstanceId, string hardwareId)
        {
            HandleRegistry.SetLocalMachineRegistryValue(Printers + name, "Port", port);
            if (deviceInstanceId != null)
            {
                HandleRegistry.SetLocalMachineRegistryValue(Printers + name + @"\PnPData", "DeviceInstanceId", deviceInstanceId);
            }
            HandleRegistry.SetLocalMachineRegistryValue(Printers + name + @"\PnPData", "HardwareID", hardwareId);
        }

        private static IEnumerable<string> Sorted(object names)
        {
            return ((List<string>)names).Select(n => n.ToLower()).OrderBy(n => n);
        }

        [Fact]
        public void GetPrinterInfoFollowsTheContainerToTheDeviceAndItsQueues()
        {
            bool result = false;
            var info = new RegistryOperation().GetPrinterInfo(new USBClass.DeviceProperties { HardwareId = @"USB\VID_04F9&PID_0123" }, ref result);

            Assert.True(result);
            Assert.Equal(Container, info["ContainerID"]);
            // The model comes from the USBPRINT key's name, which Mono's registry keeps in lower case.
            Assert.EndsWith("DCP-L2550DW series", (string)info["DeviceName"], StringComparison.OrdinalIgnoreCase);
            Assert.Equal(new[] { @"USBPRINT\BrotherDCP-L2550DW_seri5A9B", "BrotherDCP-L2550DW_seri5A9B" }, info["HardWareID"]);
            Assert.Equal("USB001", info["DefaultPortName"]);
            Assert.Equal(new[] { "brother dcp-l2550dw series", "brother dcp-l2550dw series (copy 1)" }, Sorted(info["PrinterName"]));
            Assert.Equal(new[] { "usb001", "usb001" }, Sorted(info["PortName"]));
            Assert.Equal("VID_04F9", info["VID"]);
            Assert.Equal("PID_0123", info["PID"]);

            result = false;
            Assert.Empty(new RegistryOperation().GetPrinterInfo(new USBClass.DeviceProperties { HardwareId = @"USB\VID_04F9&PID_0999" }, ref result));
            Assert.False(result);
        }

        [Fact]
        public void PortsAreFoundByAddressOrNodeNameAndAddressesByPort()
        {
            var registry = new RegistryOperation();

            Assert.Equal("ip_192.0.2.15", registry.GetPortNameByAddr("192.0.2.15").ToLower());
            Assert.Equal("brn_node", registry.GetPortNameByAddr("192.0.2.99", "BRN001BA9123456").ToLower());
            Assert.Equal(string.Empty, registry.GetPortNameByAddr("198.51.100.7"));

            Assert.Equal("192.0.2.15", registry.GetPortAddrByName("IP_192.0.2.15"));
            Assert.Equal(string.Empty, registry.GetPortAddrByName("IP_198.51.100.7"));
        }

        [Fact]
        public void GetV_PidByPrinterNameReadsTheQueuesDefaultPortAndDevice()
        {
            // Mono's registry keeps key names in lower case and lists its folders' names; a folder
            // named as Windows names the key lets the listing show it so, and opens the same key.
            string windowsName = Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"),
                @"LocalMachine/system/currentcontrolset/enum/usb/VID_04F9&PID_0456");
            Directory.CreateDirectory(windowsName);
            string defaultPort = string.Empty;
            try
            {
                Assert.Equal("VID_04F9&PID_0456", new RegistryOperation().GetV_PidByPrinterName("Brother HL-L2350DW series", ref defaultPort));
                Assert.Equal("USB002", defaultPort);

                // A queue's device without Device Parameters has no default port, but its device is
                // still found.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(Enum + HlPrint + @"\Device Parameters");
                Assert.Equal("VID_04F9&PID_0456", new RegistryOperation().GetV_PidByPrinterName("Brother HL-L2350DW series", ref defaultPort));
                Assert.Equal(string.Empty, defaultPort);
            }
            finally
            {
                Directory.Delete(windowsName);
            }

            defaultPort = string.Empty;
            Assert.Equal(string.Empty, new RegistryOperation().GetV_PidByPrinterName("Brother MFC-L2710DW series", ref defaultPort));
            Assert.Equal(string.Empty, defaultPort);
        }
    }
}
