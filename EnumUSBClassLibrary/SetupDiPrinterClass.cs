/*
 * Handles printer devices. A node counts as a printer when its service property is usbprint. Its
 * port name is read from the Device Parameters key under its Enum registry entry. Re-enumeration
 * goes to SetupDiCommon.ReenumrateDevicePrinter.
 */
using System;

namespace EnumUSBClassLibrary
{
    public class SetupDiPrinterClass
    {
        private static class InConstants
        { 
            public const string REG_KEY_CURRENTCONTROLSET_ENUM = @"SYSTEM\CurrentControlSet\Enum";
        }

        public static bool IsPrinterDevice(uint devInst)
        {
            return SetupDiCommon.IsMatchService(devInst, "usbprint");
        }

        public static string GetPrinterPort(uint devInst)
        {
            string ret = null;

            string deviceId = SetupDiCommon.GetDeviceInstanceId(devInst);
            if (!string.IsNullOrEmpty(deviceId))
            {
                // Builds a path such as SYSTEM\CurrentControlSet\Enum\<instance ID>\Device
                // Parameters; an empty port name is returned as null.
                String portName = HandleRegistry.GetLocalMachineRegistryValue<String>(
                    System.IO.Path.Combine(InConstants.REG_KEY_CURRENTCONTROLSET_ENUM, deviceId, "Device Parameters"), "PortName");
                if (!string.IsNullOrEmpty(portName))
                {
                    ret = portName;
                }
            }
            return ret;
        }

        public static bool ReenumrateDeviceInstance(string deviceId, string driverName)
        {
            return SetupDiCommon.ReenumrateDevicePrinter(deviceId, driverName);
        }
    }
}
