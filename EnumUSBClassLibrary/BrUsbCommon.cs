using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace EnumUSBClassLibrary
{
    /// <summary>
    /// Model names and installed state of the USB devices that SetupDiRootClass finds.
    /// </summary>
    public static class BrUsbCommon
    {
        private static class InConstants
        {
            public const string REG_KEY_PRINTERS = @"SYSTEM\CurrentControlSet\Control\Print\Printers";
        }

        /// <summary>
        /// "USB\VID_04F9&amp;PID_0123&amp;MI_01\6&amp;2A&amp;0&amp;0001" gives vid "VID_04F9" and pid
        /// "PID_0123". Each is left as it is when the ID lacks it.
        /// </summary>
        public static void GetPIDVID(string deviceInstanceId, ref string pid, ref string vid)
        {
            if (string.IsNullOrEmpty(deviceInstanceId))
            {
                return;
            }

            Match vidMatch = Regex.Match(deviceInstanceId, @"VID_[0-9A-F]{4}", RegexOptions.IgnoreCase);
            if (vidMatch.Success)
            {
                vid = vidMatch.Value.ToUpper();
            }

            Match pidMatch = Regex.Match(deviceInstanceId, @"PID_[0-9A-F]{4}", RegexOptions.IgnoreCase);
            if (pidMatch.Success)
            {
                pid = pidMatch.Value.ToUpper();
            }
        }

        /// <summary>
        /// The device description of the present devnode whose first hardware ID is hardwareId,
        /// ignoring case; empty when there is none.
        /// </summary>
        public static string GetUSBPrinterModelName(string hardwareId)
        {
            string ret = string.Empty;
            if (string.IsNullOrEmpty(hardwareId))
            {
                return ret;
            }

            Guid classGuid = new Guid();
            IntPtr deviceInfoSet = SetupDiCommon.SetupDiGetClassDevs(ref classGuid,
                                                            null,
                                                            IntPtr.Zero,
                                                            (uint)(SetupDiCommon.DiGetClassFlags.DIGCF_PRESENT
                                                                    | SetupDiCommon.DiGetClassFlags.DIGCF_ALLCLASSES));
            if (deviceInfoSet != (IntPtr)SetupDiCommon.OpenConstants.INVALID_HANDLE_VALUE)
            {
                SetupDiCommon.SP_DEVINFO_DATA RelatedinfoData = new SetupDiCommon.SP_DEVINFO_DATA();
                RelatedinfoData.cbSize = (uint)Marshal.SizeOf(RelatedinfoData);

                for (UInt32 i = 0; SetupDiCommon.SetupDiEnumDeviceInfo(deviceInfoSet, i, ref RelatedinfoData); i++)
                {
                    string hardId = SetupDiCommon.GetDeviceRegistryPropertyValue(deviceInfoSet,
                                                            RelatedinfoData,
                                                            (uint)SetupDiCommon.SetupDiGetDeviceRegistryPropertyEnum.SPDRP_HARDWAREID,
                                                            (uint)SetupDiCommon.RegistryTypes.REG_SZ);
                    if (string.Equals(hardId, hardwareId, StringComparison.OrdinalIgnoreCase))
                    {
                        ret = SetupDiCommon.GetDeviceRegistryPropertyValue(deviceInfoSet,
                                                            RelatedinfoData,
                                                            (uint)SetupDiCommon.SetupDiGetDeviceRegistryPropertyEnum.SPDRP_DEVICEDESC,
                                                            (uint)SetupDiCommon.RegistryTypes.REG_SZ) ?? string.Empty;
                        break;
                    }
                }
                SetupDiCommon.SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }
            return ret;
        }

        /// <summary>
        /// True when a printer queue prints to printerPort, or was installed for hardwareId (its
        /// PnPData HardwareID), ignoring case. printerName is then the queue's name and
        /// defaultPortName is printerPort; otherwise both are left as they are.
        /// </summary>
        public static bool CheckPrinterInstall(string hardwareId, string printerPort, ref string printerName, ref string defaultPortName)
        {
            foreach (string queue in HandleRegistry.EnumrateLocalMachineSubKeyNames(InConstants.REG_KEY_PRINTERS))
            {
                string queueKey = InConstants.REG_KEY_PRINTERS + @"\" + queue;
                string port = HandleRegistry.GetLocalMachineRegistryValue<string>(queueKey, "Port");
                string pnpHardwareId = HandleRegistry.GetLocalMachineRegistryValue<string>(queueKey + @"\PnPData", "HardwareID");

                if ((!string.IsNullOrEmpty(port) && string.Equals(port, printerPort, StringComparison.OrdinalIgnoreCase))
                    || (!string.IsNullOrEmpty(pnpHardwareId) && string.Equals(pnpHardwareId, hardwareId, StringComparison.OrdinalIgnoreCase)))
                {
                    printerName = queue;
                    defaultPortName = printerPort;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The device description of the devnode with that instance ID; empty when the ID is empty
        /// or not found.
        /// </summary>
        public static string GetUSBScannerModelName(string deviceInstanceId, string serialNumber)
        {
            string ret = string.Empty;
            if (string.IsNullOrEmpty(deviceInstanceId))
            {
                return ret;
            }

            uint devInst = 0;
            if (SetupDiCommon.CM_Locate_DevNode(ref devInst, deviceInstanceId, 0) == (int)SetupDiCommon.CrPrefixedErrorCode.CR_SUCCESS)
            {
                ret = SetupDiCommon.GetDeviceRegistryPropertyValue(devInst,
                                                    (uint)SetupDiCommon.SetupDiGetDeviceRegistryPropertyEnum.SPDRP_DEVICEDESC,
                                                    (uint)SetupDiCommon.RegistryTypes.REG_SZ) ?? string.Empty;
            }
            return ret;
        }

        /// <summary>
        /// Whether a USB image driver named as the scanner's model is installed.
        /// </summary>
        public static bool CheckScannerInstall(string deviceInstanceId, string serialNumber)
        {
            string scannerName = GetUSBScannerModelName(deviceInstanceId, serialNumber);
            return !string.IsNullOrEmpty(scannerName) && SetupDiImageClass.IsTargetUSBDriver(scannerName);
        }
    }
}
