/*
 * Identifies the USB composite interface that carries a serial port, reads the COM number Windows
 * assigned to a matching port-class device, and reinstalls that interface's driver. IsPortDevice
 * decides membership only by the "MI_02" text in the instance ID, and SetupDiCommon uses it when
 * ReenumrateDevice is asked for the PORTS class. GetComPortNumber builds its own set of present
 * USB devices in the ports setup class, matches each instance ID against the vendor and product
 * text, then reads PortName from that device's hardware key in the registry.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace EnumUSBClassLibrary
{
    public class SetupDiPortClass
    {
        /// <summary>
        /// Root of the per-device hardware keys under HKEY_LOCAL_MACHINE, to which an instance ID
        /// is appended as a relative key path.
        /// </summary>
        private static class InConstants
        { 
            /// <summary>
            /// REG_KEY_CURRENTCONTROLSET_ENUM
            /// </summary>
            public const string REG_KEY_CURRENTCONTROLSET_ENUM = @"SYSTEM\CurrentControlSet\Enum";
        }

        /// <summary>
        /// Treats USB composite interface 02 as the port interface. Any instance ID containing
        /// "MI_02" matches.
        /// </summary>
        public static bool IsPortDevice(uint devInst)
        {
            bool ret = false;
            string deviceId = SetupDiCommon.GetDeviceInstanceId(devInst);

            if (!string.IsNullOrEmpty(deviceId) && deviceId.IndexOf("MI_02", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Returns the COM number of the first present USB port-class device whose instance ID
        /// contains the vendor and product text. Returns 0 when none is found.
        /// </summary>
        public static int GetComPortNumber(string vendorId, string productId)
        {
            int ret = 0;
            // Built once, before the loop, since it does not depend on the device being scanned.
            string finder =
                   string.IsNullOrEmpty(vendorId) ? productId : vendorId + @"&" + productId;

            Guid classGuid = new Guid(SetupDiCommon.DeviceSetupClass.PORTS);
            // The GUID is a setup class GUID, not an interface GUID, because DIGCF_DEVICEINTERFACE
            // is not set; the USB enumerator narrows the set further.
            IntPtr deviceInfoSet = SetupDiCommon.SetupDiGetClassDevs(ref classGuid,
                                                            SetupDiCommon.SetupDiEnumrator.USB,
                                                            IntPtr.Zero,
                                                            (uint)SetupDiCommon.DiGetClassFlags.DIGCF_PRESENT);

            if (deviceInfoSet != (IntPtr)SetupDiCommon.OpenConstants.INVALID_HANDLE_VALUE)
            {
                SetupDiCommon.SP_DEVINFO_DATA RelatedinfoData = new SetupDiCommon.SP_DEVINFO_DATA();
                RelatedinfoData.cbSize = (uint)Marshal.SizeOf(RelatedinfoData);

                for (UInt32 i = 0; SetupDiCommon.SetupDiEnumDeviceInfo(deviceInfoSet, i, ref RelatedinfoData); i++)
                {
                    string deviceId = SetupDiCommon.GetDeviceInstanceId(deviceInfoSet, ref RelatedinfoData);
                    if (deviceId.IndexOf(finder, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // The instance ID holds backslashes, so Path.Combine turns it into nested
                        // subkeys ending in "Device Parameters".
                        string portName = HandleRegistry.GetLocalMachineRegistryValue<string>(
                            Path.Combine(InConstants.REG_KEY_CURRENTCONTROLSET_ENUM, deviceId, "Device Parameters"), "PortName");
                        if (!string.IsNullOrEmpty(portName) && portName.StartsWith("COM"))
                        {
                            // "COM12" gives "12", which parses to 12. The StartsWith check is
                            // case-sensitive.
                            string numberText = portName.Substring(3); // COMn
                            try
                            {
                                ret = int.Parse(numberText);
                                // Leaves the loop at the first port number that parses, and the
                                // set is still destroyed below.
                                break;
                            }
                            catch
                            {
                                // A non-numeric suffix moves the search on to the next device
                                // instead of failing.
                                continue;
                            }
                        }
                    }
                }
                SetupDiCommon.SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }
            return ret;
        }
        public static bool ReenumrateDeviceInstance(string vendorId, string productId, string driverName)
        {
            // The "MI_02" argument picks which child of the parent is checked for a device
            // description equal to driverName.
            return SetupDiCommon.ReenumrateDevice(vendorId, productId, driverName, SetupDiCommon.DeviceSetupClass.PORTS, "MI_02", SetupDiCommon.SetupDiEnumrator.USB);
        }
    }
}
