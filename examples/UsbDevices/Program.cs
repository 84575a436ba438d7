using System;
using EnumUSBClassLibrary;
using USBClassLibrary;

namespace UsbDevices
{
    /// <summary>
    /// Lists what the program's USB tab is built from: each USB device found, with the model name
    /// and installed state that BrUsbCommon gives it. Given an address, also prints the Standard
    /// TCP/IP port that is set up for it.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            var found = SetupDiRootClass.EnumrateUsbDeviceInfo();
            if (found == null)
            {
                Console.WriteLine("No USB device found.");
            }
            else
            {
                foreach (SetupDiRootClass.FoundUsbDeviceInfo info in found)
                {
                    Console.WriteLine(info.ToString());
                    // A device with a printer port is a printer, as the program decides.
                    if (string.IsNullOrEmpty(info.printerPort))
                    {
                        Console.WriteLine("scanner:{0}", BrUsbCommon.GetUSBScannerModelName(info.deviceInstanceId, info.serialNumber));
                        Console.WriteLine("installed:{0}", BrUsbCommon.CheckScannerInstall(info.deviceInstanceId, info.serialNumber));
                    }
                    else
                    {
                        string printerName = string.Empty;
                        string defaultPortName = string.Empty;
                        bool installed = BrUsbCommon.CheckPrinterInstall(info.hardwareId, info.printerPort, ref printerName, ref defaultPortName);
                        Console.WriteLine("printer:{0}", BrUsbCommon.GetUSBPrinterModelName(info.hardwareId));
                        Console.WriteLine("installed:{0} queue:{1} port:{2}", installed, printerName, defaultPortName);
                    }
                    Console.WriteLine();
                }
            }

            if (args.Length > 0)
            {
                Console.WriteLine("Standard TCP/IP port for {0}: {1}", args[0], new RegistryOperation().GetPortNameByAddr(args[0]));
            }
        }
    }
}
