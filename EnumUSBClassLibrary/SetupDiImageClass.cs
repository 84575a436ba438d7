/*
 * Handles image-class devices. IsImageDevice marks a node as image-class when its instance ID
 * contains MI_01. ReenumrateDeviceInstance hands the vendor, product and driver names to
 * SetupDiCommon.ReenumrateDevice with the IMAGE class, the MI_01 filter and the USB enumerator.
 * IsTargetUSBDriver scans present USB devices of the image setup class. For each one it follows
 * the driver key under Control\Class and compares that key's FriendlyName with a scanner name.
 */
using System;
using System.Runtime.InteropServices;

namespace EnumUSBClassLibrary
{
    /// <summary>
    /// SetupDiImageClass
    /// </summary>
    public class SetupDiImageClass
    {
        private static class InConstants
        {
            public const string REG_KEY_CONTROL_CLASS = @"SYSTEM\CurrentControlSet\Control\Class";
        }

        public static bool IsImageDevice(uint devInst)
        {
            bool ret = false;
            string deviceId = SetupDiCommon.GetDeviceInstanceId(devInst);

            // Matches MI_01 anywhere in the ID, ignoring case; an ID that cannot be read gives
            // false.
            if (!string.IsNullOrEmpty(deviceId) && deviceId.IndexOf("MI_01", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                ret = true;
            }
            return ret;
        }

        public static bool ReenumrateDeviceInstance(string vendorId, string productId, string driverName)
        {
            return SetupDiCommon.ReenumrateDevice(vendorId, productId, driverName, SetupDiCommon.DeviceSetupClass.IMAGE, "MI_01", SetupDiCommon.SetupDiEnumrator.USB);
        }

        public static bool IsTargetUSBDriver(string scannerName)
        {
            bool ret = false;

            // Parses the IMAGE constant, so the set is limited to that setup class, the USB
            // enumerator and devices currently present.
            Guid classGuid = new Guid(SetupDiCommon.DeviceSetupClass.IMAGE);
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
                    // The driver property names a key such as "{class-guid}\0000", which is
                    // appended to Control\Class to reach the driver's settings.
                    string driver = SetupDiCommon.GetDeviceRegistryPropertyValue(RelatedinfoData.DevInst,
                                                            (uint)SetupDiCommon.SetupDiGetDeviceRegistryPropertyEnum.SPDRP_DRIVER,
                                                            (uint)SetupDiCommon.RegistryTypes.REG_SZ);
                    if (string.IsNullOrEmpty(driver))
                    {
                        continue;
                    }

                    string friendlyName = HandleRegistry.GetLocalMachineRegistryValue<string>(
                        InConstants.REG_KEY_CONTROL_CLASS + @"\" + driver, "FriendlyName");
                    // The comparison ignores case, and the first match ends the scan; the set is
                    // destroyed whether or not one was found.
                    if (string.Equals(friendlyName, scannerName, StringComparison.OrdinalIgnoreCase))
                    {
                        ret = true;
                        break;
                    }
                }
                SetupDiCommon.SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }
            return ret;
        }
    }
}
