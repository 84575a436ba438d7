/*
 * Handles PJL devices. A node counts as PJL when its instance ID contains MI_00. Re-enumeration
 * goes through SetupDiCommon.ReenumrateDevice with the PJL class constant, which has the same
 * value as PORTS, and the MI_00 filter.
 */
using System;

namespace EnumUSBClassLibrary
{
    public class SetupDiPjlClass
    {
        private static class InConstants
        { 
            public const string REG_KEY_CONTROL_CLASS = @"SYSTEM\CurrentControlSet\Control\Class";
        }

        public static bool IsPjlDevice(uint devInst)
        {
            bool ret = false;
            string deviceId = SetupDiCommon.GetDeviceInstanceId(devInst);

            if (!string.IsNullOrEmpty(deviceId) && deviceId.IndexOf("MI_00", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                ret = true;
            }
            return ret;
        }

        public static bool ReenumrateDeviceInstance(string vendorId, string productId, string driverName)
        {
            return SetupDiCommon.ReenumrateDevice(vendorId, productId, driverName, 
                            SetupDiCommon.DeviceSetupClass.PJL, "MI_00", SetupDiCommon.SetupDiEnumrator.USB);
        }
    }
}
