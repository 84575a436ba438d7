/*
 * Reads the Windows registry under HKEY_LOCAL_MACHINE to tie a USB printer's hardware ID to its
 * device container, its USB printing node and the print queues and ports built on it.
 * GetPrinterInfo chains three private scans that share the properties dictionary. GetContainerID
 * stores a ContainerID, GetHardwareId reads it and stores HardWareID, DeviceName and
 * DefaultPortName, and GetPortName reads both to collect queue names and ports. The public lookups
 * for TCP/IP ports and for a queue's vendor/product ID stand alone and use only the two private
 * helpers, which turn missing keys and values into null or string.Empty rather than exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using static USBClassLibrary.USBClass;
using Microsoft.Win32;

namespace USBClassLibrary
{
    /// <summary>
    /// 注册表相关读取操作
    /// </summary>
    public class RegistryOperation
    {
        /// <summary>
        /// The keys and value types listed here are replaced by the constructor's empty dictionary,
        /// so each key exists only once a scan has written it.
        /// </summary>
        private Dictionary<string, object> properties = new Dictionary<string, object>() { { "DeviceName", "" },
            { "PrinterName",new List<string>()},{ "PortName",new List<string>()} ,{ "DefaultPortName",""},
            { "PID",""},{ "VID",""},{ "ContainerID",""},{ "HardWareID",new string[] { }} };

        public RegistryOperation()
        {
            properties = new Dictionary<string, object>();
        }

        #region 公共方法
        /// <summary>
		/// 获取打印机基本信息
		/// </summary>
		/// <param name="entityInfo">设备信息实体</param>
		/// <param name="result">结果</param>
		public Dictionary<string, object> GetPrinterInfo(DeviceProperties entityInfo, ref bool result)
        {
            /*必须按顺序执行 1->2->3*/
            if (GetContainerID(entityInfo.HardwareId) && GetHardwareId())
            {
                // Returns the saved properties even when no queue matched; result then holds
                // false.
                result = GetPortName();//3 ！！！
                // For a hardware ID shaped like USB\VID_04F9&PID_ABCD, index 4 starts after the
                // four-character "USB\" prefix, so this takes "VID_04F9" and the next line takes
                // "PID_ABCD" from index 13. An ID shorter than 21 characters throws here.
                properties["VID"] = entityInfo.HardwareId.Substring(4, 8).ToUpper();//注意VID/PID 的Value值
                properties["PID"] = entityInfo.HardwareId.Substring(13, 8).ToUpper();
                return properties;
            }
            // On failure an empty dictionary is returned and result is left unchanged, so callers
            // should check the count rather than rely on result alone.
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// 获取设备硬件ID(型号、端口)
        /// </summary>
        private bool GetHardwareId()
        {
            // Each device under USBPRINT is checked through its first instance subkey only; the
            // first instance whose ContainerID equals the stored one and whose Device Parameters
            // has a non-empty PortName ends the scan with true.
            using (RegistryKey regKey = OpenKey(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Enum\USBPRINT"))
            {
                foreach (var name in regKey.GetSubKeyNames())
                {
                    using (RegistryKey key = OpenKey(regKey, name))
                    {
                        // A device key that cannot be opened ends the whole scan with false rather
                        // than skipping to the next device.
                        if (key == null)
                            return false;
                        // DeviceName is rewritten for every device visited, so after a true return
                        // it holds the matching device's name, e.g. "Brother_XYZ" becomes "Brother
                        // XYZ" because the underscore also becomes a space.
                        properties["DeviceName"] = name.Replace("Brother", "Brother ").Replace("_", " ");
                        using (RegistryKey key2 = OpenKey(key, key.GetSubKeyNames().FirstOrDefault()))
                        {
                            if (key2 == null)
                                continue;
                            if (GetRegValue(key2, "ContainerID").ToString() == properties["ContainerID"].ToString())
                            {
                                // GetRegValue returns string.Empty when the value is missing, so
                                // the cast gives null and the test below skips the instance; a
                                // multi-string value arrives as string[].
                                var hardwareIds = GetRegValue(key2, "HardwareID") as string[];
                                if (hardwareIds is string[])
                                {
                                    properties["HardWareID"] = hardwareIds;                                           

                                    using (RegistryKey key3 = OpenKey(key2, "Device Parameters"))
                                    {
                                        var port = GetRegValue(key3, "PortName").ToString();
                                        if (port != string.Empty)
                                        {
                                            properties["DefaultPortName"] = port;
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;

        }
        /// <summary>
        /// 获取安装在设备上的打印机端口
        /// </summary>
        private bool GetPortName()
        {
            // The two lists grow together, so ports[i] is the port of the queue named printers[i].
            List<string> ports = new List<string>();
            List<string> printers = new List<string>();

            using (RegistryKey regKey = OpenKey(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Print\Printers"))
            {
                // Each print queue is matched in one of two ways: through the device node named by
                // PnPData's DeviceInstanceId, compared by ContainerID, or, when that value is
                // absent, by PnPData's HardwareID against the IDs saved by GetHardwareId.
                foreach (var key in regKey.GetSubKeyNames())
                {
                    using (RegistryKey key2 = OpenKey(regKey, key))
                    {
                        using (RegistryKey key3 = OpenKey(key2, "PnPData"))
                        {
                            if (key3 == null)
                                continue;
                            if (key3.GetValueNames().Contains("DeviceInstanceId"))
                            {
                                var peripheral_id = GetRegValue(key3, "DeviceInstanceId").ToString();
                                var peripheral_path = @"SYSTEM\CurrentControlSet\Enum\" + peripheral_id;
                                using (RegistryKey peripheral_key = OpenKey(Registry.LocalMachine, peripheral_path))
                                {
                                    // Queues whose PnPData HardwareID contains "brotherpc-fax", in
                                    // any letter case, are not collected.
                                    if (peripheral_key != null && !GetRegValue(key3, "HardwareID").ToString().ToLower().Contains("brotherpc-fax"))
                                    {
                                        if (properties["ContainerID"].ToString() == GetRegValue(peripheral_key, "ContainerID").ToString())  //针对蓝牙设备和虚拟端口
                                        {
                                            ports.Add(GetRegValue(key2, "Port").ToString());
                                            printers.Add(key);
                                        }
                                    }
                                }
                            }
                            else if ((properties["HardWareID"] as string[]).Any(n => n.ToLower() == GetRegValue(key3, "HardwareID").ToString().ToLower()))
                            {
                                ports.Add(GetRegValue(key2, "Port").ToString());
                                printers.Add(key);
                            }
                        }
                    }

                }

                // PortName and PrinterName are written only when at least one queue matched;
                // otherwise this call leaves those keys as they were.
                if (ports.Count != 0 && printers.Count != 0)
                {
                    properties["PortName"] = ports;
                    properties["PrinterName"] = printers;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 获取设备在系统中唯一标识符-ContainerID(序列号相关)
        /// </summary>
        private bool GetContainerID(string hardwareId)
        {
            string rootPath = @"SYSTEM\CurrentControlSet\Enum\USB";
            // Only the first instance subkey of each USB device is examined, and the first whose
            // HardwareID list contains hardwareId, compared without letter case, and that has a
            // non-empty ContainerID wins.
            using (RegistryKey lm = Registry.LocalMachine)
            {
                using (RegistryKey key1 = OpenKey(lm, rootPath))
                {
                    foreach (var item in key1.GetSubKeyNames())
                    {
                        using (RegistryKey key2 = OpenKey(key1, item))
                        {
                            // FirstOrDefault gives null for a device without instances; OpenKey
                            // turns that into a null key, which the check below skips.
                            using (RegistryKey key3 = OpenKey(key2, key2.GetSubKeyNames().FirstOrDefault()))
                            {
                                if (key3 != null)
                                {
                                    var hardwareIds = GetRegValue(key3, "HardwareID");
                                    if (hardwareIds is string[])
                                    {
                                        var _containerId = GetRegValue(key3, "ContainerID").ToString();
                                        if ((hardwareIds as string[]).Any(n => n.ToLower() == hardwareId.ToLower()) && !string.IsNullOrEmpty(_containerId))
                                        {
                                            properties["ContainerID"] = _containerId;
                                            return true;
                                        }
                                    }
                                }
                            }

                        }
                    }

                }
            }

            return false;
        }

        /// <summary>
        /// 获取端口名称
        /// </summary>
        public string GetPortNameByAddr(string ip, string nodename = "")
        {
            // Looks up the Standard TCP/IP port whose HostName equals ip or nodename and returns
            // the port's key name, or string.Empty when none matches.
            string rootPath = @"SYSTEM\CurrentControlSet\Control\Print\Monitors\Standard TCP/IP Port\Ports";

            using (RegistryKey regKey = OpenKey(Registry.LocalMachine, rootPath))
            {
                foreach (var key in regKey.GetSubKeyNames())
                {
                    using (RegistryKey key2 = OpenKey(regKey, key))
                    {
                        if (key2 != null)
                        {
                            var ipAdd = GetRegValue(key2, "HostName").ToString();
                            // The empty-string test stops a port with no HostName from matching
                            // the default empty nodename.
                            if (ipAdd != string.Empty && (ipAdd == ip || ipAdd == nodename))
                            {
                                return key;
                            }
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 根据打印机名称获取设备PID
        /// </summary>
        public string GetV_PidByPrinterName(string printerName,ref string defaultPort)
        {
            try
            {
                // Follows printer queue to PnPData DeviceInstanceId to the device node's
                // ContainerID, then finds a USB device with the same ContainerID and returns
                // "VID_xxxx&PID_xxxx" from its first hardware ID.
                string rootPath = @"SYSTEM\CurrentControlSet\Control\Print\Printers";
                string hardWarePnpPrefix = "VID_04F9";

                using (RegistryKey rootKey = OpenKey(Registry.LocalMachine, rootPath))
                {
                    using (RegistryKey printerKey = OpenKey(rootKey, printerName))
                    {
                        if (printerKey == null) return string.Empty;
                        using (RegistryKey pnpDataKey = OpenKey(printerKey, "PnPData"))
                        {
                            if (pnpDataKey == null) return string.Empty;
                            // A missing DeviceInstanceId makes GetValue return null, so ToString
                            // throws and the catch below turns it into string.Empty.
                            var peripheral_id = pnpDataKey.GetValue("DeviceInstanceId").ToString();
                            var peripheral_path = @"SYSTEM\CurrentControlSet\Enum\" + peripheral_id;

                            using (RegistryKey deviceKey = OpenKey(Registry.LocalMachine, peripheral_path))
                            {
                                using (RegistryKey deviceKey1 = OpenKey(deviceKey, "Device Parameters"))
                                {
                                    // The default port comes from the queue's own device node,
                                    // read before the USB scan; it is empty when the node has none.
                                    defaultPort = GetRegValue(deviceKey1, "PortName").ToString(); //获取默认端口
                                }

                                // When the device node is missing, OpenKey above already returned
                                // null for Device Parameters, so defaultPort was set to
                                // string.Empty before this return.
                                if (deviceKey == null) return string.Empty;
                                var containerId = GetRegValue(deviceKey, "ContainerID").ToString();

                                using (RegistryKey usbKey = OpenKey(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Enum\USB"))
                                {
                                    // Only USB device keys that start with VID_04F9 and do not
                                    // contain "MI_" are compared, and only through each one's
                                    // first instance subkey.
                                    foreach (var key in usbKey.GetSubKeyNames().Where(n => n.StartsWith(hardWarePnpPrefix) && (!n.Contains("MI_"))).ToList())
                                    {
                                        using (RegistryKey usbSubKey = OpenKey(usbKey, key))
                                        {
                                            if (usbSubKey.GetSubKeyNames().Length > 0)
                                            {
                                                using (RegistryKey hardwarekey = OpenKey(usbSubKey, usbSubKey.GetSubKeyNames().First()))
                                                {
                                                    var _containerId = GetRegValue(hardwarekey, "ContainerID").ToString();
                                                    if (_containerId == containerId)
                                                    {
                                                        var hardwares = GetRegValue(hardwarekey, "HardwareID");
                                                        if (hardwares is string[] && (hardwares as string[]).Length != 0)
                                                        {
                                                            // Characters 4 to 20 of an ID such as
                                                            // USB\VID_04F9&PID_ABCD&REV_0100 give
                                                            // "VID_04F9&PID_ABCD".
                                                            return (hardwares as string[]).First().Substring(4, 17);
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            // Reached when no USB device matched or any exception was swallowed; defaultPort may
            // still have been set.
            return string.Empty;
        }

        /// <summary>
        /// 获取端口地址
        /// </summary>
        public string GetPortAddrByName(string port)
        {
            // Returns the HostName of the named Standard TCP/IP port; an empty or unknown port
            // name gives string.Empty through OpenKey's null result.
            string rootPath = @"SYSTEM\CurrentControlSet\Control\Print\Monitors\Standard TCP/IP Port\Ports";

            using (RegistryKey regKey = OpenKey(Registry.LocalMachine, rootPath))
            {
                using (RegistryKey key = OpenKey(regKey, port))
                {
                    if (key != null)
                    {
                        return GetRegValue(key, "HostName").ToString();
                    }
                }
            }
            return string.Empty;
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// Gives string.Empty for a null key, an empty name or a missing value, so callers can call
        /// ToString without null checks; a value that exists comes back as stored, with
        /// multi-string values as string[].
        /// </summary>
        private object GetRegValue(RegistryKey parentKey, string valueName)
        {
            if (string.IsNullOrEmpty(valueName) || parentKey == null)
            {
                return string.Empty;
            }
            if (parentKey.GetValueNames().Contains(valueName))
            {
                return parentKey.GetValue(valueName);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns null for an empty name, such as FirstOrDefault on a key with no subkeys, and for
        /// any exception, including a null parentKey; OpenSubKey itself returns null for a missing
        /// key and opens it read-only.
        /// </summary>
        private RegistryKey OpenKey(RegistryKey parentKey, string keyName)
        {
            if (string.IsNullOrEmpty(keyName))
                return null;
            try //这里没有对OpenSubKey参数修改，不可改，可能会导致名称失效
            {
                return parentKey.OpenSubKey(keyName);
            }
            catch { return null; }
        }
        #endregion
    }
}
