/*
 * Drives USBClass.ProcessWindowsMessage with hand-built WM_DEVICECHANGE messages and counts the
 * attach and remove events it raises. Each header is an unmanaged buffer in which only the type
 * field at offset 4 is written. One header is typed as a device interface and the other as a
 * volume, and both are freed in the finally block even when an assertion fails.
 */
using System;
using System.Runtime.InteropServices;
using USBClassLibrary;
using Xunit;

namespace DriverInstallHelper.Tests
{
    public class USBClassTests
    {
        private const int WM_DEVICECHANGE = 0x0219;

        [Fact]
        public void DeviceInterfaceArrivalAndRemovalRaiseTheirEventsAndNothingElseDoes()
        {
            var usb = new USBClass();
            int attached = 0;
            int removed = 0;
            usb.USBDeviceAttached += (sender, e) => attached++;
            usb.USBDeviceRemoved += (sender, e) => removed++;

            // DEV_BROADCAST_HDR: dbch_size, dbch_devicetype, dbch_reserved.
            IntPtr deviceInterface = Marshal.AllocHGlobal(12);
            IntPtr volume = Marshal.AllocHGlobal(12);
            // This buffer's type field gets 5 and the volume buffer's gets 2; only the first is
            // expected to raise events.
            Marshal.WriteInt32(deviceInterface, 4, 5);
            Marshal.WriteInt32(volume, 4, 2);
            try
            {
                bool handled = false;
                // Arrival code 0x8000 with the device interface header raises USBDeviceAttached
                // once and sets handled.
                usb.ProcessWindowsMessage(WM_DEVICECHANGE, (IntPtr)0x8000, deviceInterface, ref handled);
                Assert.Equal(1, attached);
                Assert.True(handled);
                // handled is still true from the previous call; 0x8004 is expected to raise
                // USBDeviceRemoved.
                usb.ProcessWindowsMessage(WM_DEVICECHANGE, (IntPtr)0x8004, deviceInterface, ref handled);
                Assert.Equal(1, removed);

                // Reset so that the final assertion shows none of the next three calls sets
                // handled.
                handled = false;
                // A code that is neither arrival nor removal and carries no header, an arrival
                // with the volume header, and a message other than WM_DEVICECHANGE are each
                // expected to raise nothing.
                usb.ProcessWindowsMessage(WM_DEVICECHANGE, (IntPtr)0x0007, IntPtr.Zero, ref handled);
                usb.ProcessWindowsMessage(WM_DEVICECHANGE, (IntPtr)0x8000, volume, ref handled);
                usb.ProcessWindowsMessage(0x0001, (IntPtr)0x8000, deviceInterface, ref handled);
                Assert.Equal(1, attached);
                Assert.Equal(1, removed);
                Assert.False(handled);
            }
            finally
            {
                Marshal.FreeHGlobal(deviceInterface);
                Marshal.FreeHGlobal(volume);
            }
        }
    }
}
