/*
 * Wraps the Windows SetupAPI and configuration-manager calls used to find devices, read their
 * properties, and remove and re-enumerate them so a driver gets reinstalled. It has string
 * constants for GUIDs and enumerators, flag and result-code enums, marshalled structures, and
 * P/Invoke imports, plus static helpers built on them. ReenumrateDevice and
 * ReenumrateDevicePrinter share one pattern. Each opens a device information set with
 * SetupDiGetClassDevs and walks it with SetupDiEnumDeviceInfo, checking each entry by instance ID
 * or property text. When a match lacks the wanted driver, it removes the device, asks the parent
 * node to re-enumerate, and polls the parent's children once a second. The helpers report failure
 * as null, 0 or false instead of throwing. Each helper destroys the information set it opened
 * before it returns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace EnumUSBClassLibrary
{
    /// <summary>
    /// SetupDiCommon Class
    /// </summary>
    public class SetupDiCommon
    {
        #region DeviceInterfaceClass

        /// <summary>
        /// Device General GUID/Class GUID
        /// </summary>
        public static class DeviceInterfaceClass
        {
            /// <summary>
            /// GUID_DEVINTERFACE_USB_DEVICE
            /// {A5DCBF10-6530-11D2-901F-00C04FB951ED}
            /// </summary>
            public const string USBDEVICE = @"{A5DCBF10-6530-11D2-901F-00C04FB951ED}";

            public const string PARALLEL = @"{97F76EF0-F883-11D0-AF1F-0000F800845C}";
        }
        #endregion

        #region DeviceSetupClass

        /// <summary>
        /// Device Setup Class
        /// </summary>
        public static class DeviceSetupClass
        {
            /// <summary>
            /// GUID_DEVCLASS_PRINTER
            /// {4d36e979-e325-11ce-bfc1-08002be10318}
            /// </summary>
            public const string PRINTER = @"{4d36e979-e325-11ce-bfc1-08002be10318}";

            /// <summary>
            /// GUID_DEVCLASS_IMAGE
            /// {6bdd1fc6-810f-11d0-bec7-08002be2092f}
            /// </summary>
            public const string IMAGE = @"{6bdd1fc6-810f-11d0-bec7-08002be2092f}";

            /// <summary>
            /// GUID_DEVCLASS_PORTS
            /// {4d36e978-e325-11ce-bfc1-08002be10318}
            /// </summary>
            public const string PORTS = @"{4d36e978-e325-11ce-bfc1-08002be10318}";

            /// <summary>
            /// GUID_DEVCLASS_PORTS,Reuse GUID_DEVCLASS_PORTS
            /// </summary>
            public const string PJL = PORTS;
        }
        #endregion

        #region SetupDiEnumrator

        /// <summary>
        /// SetupDiGetClassDevs Enumrator
        /// </summary>
        public static class SetupDiEnumrator
        {
            /// <summary>
            /// USB
            /// </summary>
            public const string USB = @"USB";

            /// <summary>
            /// LPTENUM
            /// </summary>
            public const string LPTENUM = @"LPTENUM";
        }
        #endregion

        #region OpenConstants

        /// <summary>
        /// Constants used across the helpers: the failure sentinel for SetupDiGetClassDevs and one
        /// shared buffer size.
        /// </summary>
        public static class OpenConstants
        {
            /// <summary>
            /// Cast to IntPtr, -1 becomes the all-bits-set handle that SetupDiGetClassDevs returns
            /// on failure; each enumeration below compares against it before using the set.
            /// </summary>
            public const int INVALID_HANDLE_VALUE = -1;
            /// <summary>
            /// 1 * 1024 = 1024. GetDeviceInstanceId(IntPtr, ...) uses it as a StringBuilder
            /// character capacity. GetDeviceInstanceId(uint) and the registry-property reader use
            /// it as a byte count for AllocHGlobal.
            /// </summary>
            public const int MAX_SIZE = 1 * 1024;
        }
        #endregion
        #region DiGetClassFlags

        /// <summary>
        /// Setup API Flag
        /// </summary>
        [Flags]
        public enum DiGetClassFlags : uint
        {
            /// <summary>
            /// Return a list of installed devices for all device setup classes or all device interface classes.
            /// </summary>
            DIGCF_DEFAULT = 0x00000001,  // only valid with DIGCF_DEVICEINTERFACE
            /// <summary>
            /// Return only devices that are currently present in a system.
            /// </summary>
            DIGCF_PRESENT = 0x00000002,
            /// <summary>
            /// Return a list of all installed devices for all device setup classes or all device interface classes.
            /// If set, the ClassGuid and Enumerator parameters are ignored.
            /// </summary>
            DIGCF_ALLCLASSES = 0x00000004,
            /// <summary>
            /// Return only devices that are a part of the current hardware profile.
            /// </summary>
            DIGCF_PROFILE = 0x00000008,
            /// <summary>
            ///  Return devices that support device interfaces for the specified device interface classes.
            ///  This flag must be set in the Flags parameter if the Enumerator parameter
            ///  specifies a device instance ID.
            /// </summary>
            DIGCF_DEVICEINTERFACE = 0x00000010,
        }
        #endregion

        #region SetupDiGetDeviceRegistryProperty
        /// <summary>
        /// SetupDiGetDeviceRegistryProperty Enum
        /// </summary>
        public enum SetupDiGetDeviceRegistryPropertyEnum : uint
        {
            /// <summary>
            /// device_description
            /// </summary>
            SPDRP_DEVICEDESC = 0x00000000, 
            /// <summary>
            /// hardware_ID
            /// </summary>
            SPDRP_HARDWAREID = 0x00000001, 
            /// <summary>
            /// compatible_IDs
            /// </summary>
            SPDRP_COMPATIBLEIDS = 0x00000002, 
            SPDRP_UNUSED0 = 0x00000003, 
            /// <summary>
            /// IsMatchService reads this property and compares it, ignoring case, with a service
            /// name such as usbprint or usbccgp.
            /// </summary>
            SPDRP_SERVICE = 0x00000004, 
            SPDRP_UNUSED1 = 0x00000005, 
            SPDRP_UNUSED2 = 0x00000006, 
            /// <summary>
            /// IsMatchClass reads this property to compare the device's setup-class name.
            /// </summary>
            SPDRP_CLASS = 0x00000007, 
            SPDRP_CLASSGUID = 0x00000008, 
            /// <summary>
            /// SetupDiImageClass.IsTargetUSBDriver reads this and appends the value to the
            /// Control\Class registry path to reach the driver key.
            /// </summary>
            SPDRP_DRIVER = 0x00000009, 
            SPDRP_CONFIGFLAGS = 0x0000000A, 
            /// <summary>
            /// manufacturer_name
            /// </summary>
            SPDRP_MFG = 0x0000000B, 
            SPDRP_FRIENDLYNAME = 0x0000000C, 
            SPDRP_LOCATION_INFORMATION = 0x0000000D, 
            SPDRP_PHYSICAL_DEVICE_OBJECT_NAME = 0x0000000E, 
            SPDRP_CAPABILITIES = 0x0000000F, 
            SPDRP_UI_NUMBER = 0x00000010, 
            SPDRP_UPPERFILTERS = 0x00000011, 
            SPDRP_LOWERFILTERS = 0x00000012, 
            SPDRP_BUSTYPEGUID = 0x00000013, 
            SPDRP_LEGACYBUSTYPE = 0x00000014, 
            SPDRP_BUSNUMBER = 0x00000015, 
            /// <summary>
            /// ReenumrateDevicePrinter compares this value with USBPRINT or LPTENUM to pair the
            /// enumerator with the hardware-ID prefix.
            /// </summary>
            SPDRP_ENUMERATOR_NAME = 0x00000016, 
            SPDRP_SECURITY = 0x00000017, 
            SPDRP_SECURITY_SDS = 0x00000018, 
            SPDRP_DEVTYPE = 0x00000019, 
            SPDRP_EXCLUSIVE = 0x0000001A, 
            SPDRP_CHARACTERISTICS = 0x0000001B, 
            SPDRP_ADDRESS = 0x0000001C, 
            SPDRP_UI_NUMBER_DESC_FORMAT = 0X0000001D, 
            SPDRP_DEVICE_POWER_DATA = 0x0000001E, 
            SPDRP_REMOVAL_POLICY = 0x0000001F, 
            SPDRP_REMOVAL_POLICY_HW_DEFAULT = 0x00000020, 
            SPDRP_REMOVAL_POLICY_OVERRIDE = 0x00000021, 
            SPDRP_INSTALL_STATE = 0x00000022, 
            SPDRP_LOCATION_PATHS = 0x00000023, 
            SPDRP_BASE_CONTAINERID = 0x00000024, 
        }
        #endregion

        #region RegistryTypes
        /// <summary>
        /// Registry Types
        /// </summary>
        public enum RegistryTypes
        {
            /// <summary>
            /// Callers pass these as the regType argument, but the property reader always decodes
            /// the returned buffer as a string, whatever type the API reports.
            /// </summary>
            REG_NONE = 0,  // No value type
            REG_SZ = 1,  // Unicode nul terminated string
            REG_EXPAND_SZ = 2,  // Unicode nul terminated string
            REG_BINARY = 3,  // Free form binary

            REG_DWORD = 4,  // 32-bit number
            /// <summary>
            /// Shares value 4 with REG_DWORD, so Enum.ToString on 4 may give either name; compare
            /// by value, not by name.
            /// </summary>
            REG_DWORD_LITTLE_ENDIAN = 4,  // 32-bit number (same as REG_DWORD)
            REG_DWORD_BIG_ENDIAN = 5,  // 32-bit number

            REG_LINK = 6,  // Symbolic Link (unicode)

            REG_MULTI_SZ = 7,  // Multiple Unicode strings

            REG_RESOURCE_LIST = 8,  // Resource list in the resource map
            REG_FULL_RESOURCE_DESCRIPTOR = 9,  // Resource list in the hardware description
            REG_RESOURCE_REQUIREMENTS_LIST = 10,

            REG_QWORD = 11,  // 64-bit number
            REG_QWORD_LITTLE_ENDIAN = 11,  // 64-bit number (same as REG_QWORD)
        }
        #endregion
        #region CrPrefixedErrorCode

        /// <summary>
        /// CrPrefixedErrorCode
        /// </summary>
        public enum CrPrefixedErrorCode
        {
            /// <summary>
            /// The CM_* imports return int, and the helpers cast this member to int to test
            /// success; any other code counts as failure and yields 0 or null.
            /// </summary>
            CR_SUCCESS = 0x00000000,

            CR_DEFAULT = 0x00000001,
            CR_OUT_OF_MEMORY = 0x00000002,
            CR_INVALID_POINTER = 0x00000003,
            CR_INVALID_FLAG = 0x00000004,
            CR_INVALID_DEVNODE = 0x00000005,
            /// <summary>
            /// Alias with the same numeric value as CR_INVALID_DEVNODE, so the two cannot be told
            /// apart at run time.
            /// </summary>
            CR_INVALID_DEVINST = CR_INVALID_DEVNODE,
            CR_INVALID_RES_DES = 0x00000006,
            CR_INVALID_LOG_CONF = 0x00000007,
            CR_INVALID_ARBITRATOR = 0x00000008,
            CR_INVALID_NODELIST = 0x00000009,
            CR_DEVNODE_HAS_REQS = 0x0000000A,
            CR_DEVINST_HAS_REQS = CR_DEVNODE_HAS_REQS,
            CR_INVALID_RESOURCEID = 0x0000000B,
            CR_DLVXD_NOT_FOUND = 0x0000000C,
            CR_NO_SUCH_DEVNODE = 0x0000000D,
            CR_NO_SUCH_DEVINST = CR_NO_SUCH_DEVNODE,
            CR_NO_MORE_LOG_CONF = 0x0000000E,
            CR_NO_MORE_RES_DES = 0x0000000F,
            CR_ALREADY_SUCH_DEVNODE = 0x00000010, 
            /// <summary>
            /// Same value as CR_ALREADY_SUCH_DEVNODE, written as a literal rather than as an alias.
            /// </summary>
            CR_ALREADY_SUCH_DEVINST = 0x00000010, 
            CR_INVALID_RANGE_LIST = 0x00000011,
            CR_INVALID_RANGE = 0x00000012,
            CR_FAILURE = 0x00000013,
            CR_NO_SUCH_LOGICAL_DEV = 0x00000014, 
            CR_CREATE_BLOCKED = 0x00000015,
            CR_NOT_SYSTEM_VM = 0x00000016,  /* not used by CONFIGMG */
            CR_REMOVE_VETOED = 0x00000017,
            CR_APM_VETOED = 0x00000018, 
            CR_INVALID_LOAD_TYPE = 0x00000019, 
            /// <summary>
            /// GetDeviceInstanceId(uint) treats this like any other failure and returns null; it
            /// does not retry with a larger buffer.
            /// </summary>
            CR_BUFFER_SMALL = 0x0000001A,
            CR_NO_ARBITRATOR = 0x0000001B,
            CR_NO_REGISTRY_HANDLE = 0x0000001C,  /* not used by CONFIGMG */
            CR_REGISTRY_ERROR = 0x0000001D, /* not used by CONFIGMG */
            CR_INVALID_DEVICE_ID = 0x0000001E,
            CR_INVALID_DATA = 0x0000001F,
            CR_INVALID_API = 0x00000020,
            CR_DEVLOADER_NOT_READY = 0x00000021,  /* not used by CONFIGMG */
            CR_NEED_RESTART = 0x00000022,  /* not used by CONFIGMG */
            CR_NO_MORE_HW_PROFILES = 0x00000023,  /* not used by CONFIGMG */
            CR_DEVICE_NOT_THERE = 0x00000024, 
            CR_NO_SUCH_VALUE = 0x00000025,
            CR_WRONG_TYPE = 0x00000026,
            CR_INVALID_PRIORITY = 0x00000027,  /* not used by CONFIGMG */
            CR_NOT_DISABLEABLE = 0x00000028,
            CR_FREE_RESOURCES = 0x00000029,
            CR_QUERY_VETOED = 0x0000002A,
            CR_CANT_SHARE_IRQ = 0x0000002B,
            CR_NO_DEPENDENT = 0x0000002C,
            CR_SAME_RESOURCES = 0x0000002D,
            CR_NO_SUCH_REGISTRY_KEY = 0x0000002E,
            CR_INVALID_MACHINENAME = 0x0000002F,  /* not used by CONFIGMG */
            CR_REMOTE_COMM_FAILURE = 0x00000030,  /* not used by CONFIGMG */
            CR_MACHINE_UNAVAILABLE = 0x00000031,  /* not used by CONFIGMG */
            CR_NO_CM_SERVICES = 0x00000032,  /* not used by CONFIGMG */
            CR_ACCESS_DENIED = 0x00000033, 
            CR_CALL_NOT_IMPLEMENTED = 0x00000034,
            CR_INVALID_PROPERTY = 0x00000035,
            CR_DEVICE_INTERFACE_ACTIVE = 0x00000036,
            CR_NO_SUCH_DEVICE_INTERFACE = 0x00000037,
            CR_INVALID_REFERENCE_STRING = 0x00000038,
            CR_INVALID_CONFLICT_LIST = 0x00000039,
            CR_INVALID_INDEX = 0x0000003A,
            CR_INVALID_STRUCTURE_SIZE = 0x0000003B,
        }
        #endregion

        #region Struct

        /// <summary>
        /// SP_DEVINFO_DATA Structure
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SP_DEVINFO_DATA
        {
            /// <summary>
            /// Callers set this to Marshal.SizeOf of the struct before the first
            /// SetupDiEnumDeviceInfo call; the native side checks it against its own structure
            /// size.
            /// </summary>
            public uint cbSize;
            public Guid ClassGuid;
            /// <summary>
            /// Device-node handle that the CM_* imports and the uint-based helpers take; the
            /// lookups below find a set entry by comparing this field.
            /// </summary>
            public uint DevInst;
            /// <summary>
            /// The IntPtr makes the size depend on bitness: 4+16+4+4 = 28 bytes in a 32-bit
            /// process, and 24 plus an 8-aligned pointer = 32 in a 64-bit one.
            /// </summary>
            public IntPtr Reserved;
        }

        /// <summary>
        /// SP_DEVICE_INTERFACE_DATA Structure
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SP_DEVICE_INTERFACE_DATA
        {
            /// <summary>
            /// As with SP_DEVINFO_DATA, the native side expects cbSize to hold the marshalled size
            /// of this struct.
            /// </summary>
            public uint cbSize;
            public Guid InterfaceClassGuid;
            public uint Flags;
            public IntPtr Reserved;
        }

        /// <summary>
        /// SP_DEVICE_INTERFACE_DETAIL_DATA Structure
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SP_DEVICE_INTERFACE_DETAIL_DATA
        {
            public uint cbSize;
            /// <summary>
            /// DevicePath is marshalled inline as a fixed 256-character field, not as a pointer, so
            /// longer paths do not fit.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string DevicePath;
        }
        #endregion

        #region Function

        /// <summary>
        /// Returns a handle to a device information set that contains requested device information elements for a local computer.
        /// </summary>
        /// <param name="ClassGuid">
        /// The GUID by Const API.
        /// </param>
        /// <param name="Enumerator">Instance</param>
        /// <param name="hwndParent">Window</param>
        /// <param name="Flags">One or more Flags.</param>
        /// <returns>
        /// If the operation succeeds... returns a handle to a device information set that contains all installed devices that matched the specified parameters.
        /// </returns>
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr SetupDiGetClassDevs(ref Guid ClassGuid,
                                                        [MarshalAs(UnmanagedType.LPTStr)] string Enumerator,
                                                        IntPtr hwndParent,
                                                        uint Flags);

        ///Overloading
        /// <summary>
        /// Returns a handle to a device information set that contains requested device information elements for a local computer.
        /// </summary>
        /// <param name="ClassGuid">
        /// The "IntPtr"  by Const Api.
        /// </param>
        /// <param name="Enumerator">Instance</param>
        /// <param name="hwndParent">Window</param>
        /// <param name="Flags">One or more Flags.</param>
        /// <returns>
        /// If the operation succeeds... returns a handle to a device information set that contains all installed devices that matched the specified parameters.
        /// </returns>
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr SetupDiGetClassDevs(
                                                        IntPtr ClassGuid,
                                                        [MarshalAs(UnmanagedType.LPTStr)] string Enumerator,
                                                        IntPtr hwndParent,
                                                        uint Flags);

        /// <summary>
        /// Returns false once MemberIndex passes the last entry. Every loop here uses that false
        /// return as its end condition and reuses one struct that each call overwrites.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetupDiEnumDeviceInfo(
                        IntPtr deviceInfoSet,
                        uint MemberIndex,
                        ref SP_DEVINFO_DATA deviceInfoData
                        );

        /// <summary>
        /// Fills the StringBuilder up to DeviceInstanceIdSize characters; RequiredSize reports the
        /// length the full ID needs.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetupDiGetDeviceInstanceId(
                IntPtr DeviceInfoSet,
                ref SP_DEVINFO_DATA DeviceInfoData,
                StringBuilder DeviceInstanceId,
                int DeviceInstanceIdSize,
                out int RequiredSize
            );


        /// <summary>
        /// propertyBuffer is raw unmanaged memory that the caller allocates and frees; the API
        /// writes the value's registry type to propertyRegDataType.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetupDiGetDeviceRegistryProperty(
                        IntPtr deviceInfoSet,
                        ref SP_DEVINFO_DATA deviceInfoData,
                        uint property,
                        out uint propertyRegDataType,
                        IntPtr propertyBuffer,
                        uint propertyBufferSize,
                        out uint requiredSize
                        );

        /// <summary>
        /// Frees a device information set that SetupDiGetClassDevs returned. Each caller destroys
        /// its set once its enumeration is done.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        /// <summary>
        /// Both re-enumeration paths call this before CM_Reenumerate_DevNode_Ex, so the device
        /// comes back as a new node and its driver is installed again.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetupDiRemoveDevice(
                        IntPtr deviceInfoSet,
                        ref SP_DEVINFO_DATA deviceInfoData
                        );

        /// <summary>
        /// Returns a CONFIGRET code as int, checked against CR_SUCCESS; only the first child comes
        /// back, and the rest are reached through CM_Get_Sibling.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int CM_Get_Child(out UInt32 pdnDevInst, UInt32 dnDevInst, int ulFlags);

        /// <summary>
        /// Callers always pass 0 for ulFlags; a non-success return leaves the out value unused by
        /// the helpers.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int CM_Get_Parent(out UInt32 pdnDevInst, UInt32 dnDevInst, int ulFlags);

        /// <summary>
        /// Each call yields the next node at the same level. EnumrateChildDeviceInstanceHandle
        /// chains these calls until one fails, which marks the end of the sibling list.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int CM_Get_Sibling(out UInt32 pdnDevInst, UInt32 dnDevInst, int ulFlags);

        /// <summary>
        /// Writes the instance ID into the caller's unmanaged Buffer, limited to BufferLen.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int CM_Get_Device_ID(
            uint dnDevInst,
            IntPtr Buffer,
            int BufferLen,
            int ulFlags
            );

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int CM_Locate_DevNode(
                ref UInt32 pdnDevInst,
                string pDeviceID,
                int ulFlags);

        /// <summary>
        /// hMachine is passed as IntPtr.Zero here, which targets the local machine.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int CM_Reenumerate_DevNode_Ex(
                uint dnDevInst,
                uint ulFlags,
                IntPtr hMachine);
        #endregion

        #region Util

        /// <summary>
        /// CM_REENUMERATE_*
        /// </summary>
        public enum ReenumrateFlags:uint
        {
            CM_REENUMERATE_NORMAL = 0x00000000,
            /// <summary>
            /// Neither re-enumeration path uses this flag; both poll instead, because they pass
            /// only RETRY_INSTALLATION.
            /// </summary>
            CM_REENUMERATE_SYNCHRONOUS = 0x00000001,
            /// <summary>
            /// Both re-enumeration paths pass only this flag, so the call can return before the new
            /// child nodes exist; the one-second polling loops make up for that.
            /// </summary>
            CM_REENUMERATE_RETRY_INSTALLATION = 0x00000002,
            CM_REENUMERATE_ASYNCHRONOUS = 0x00000004,
        }

        /// <summary>
        /// Returns 0 when CM_Get_Parent fails. Callers treat 0 as "no device", and a later lookup
        /// by 0 finds nothing and yields null or false.
        /// </summary>
        public static uint GetParentDeviceInstanceHandle(uint devInst)
        {
            uint ret = 0;
            uint parent = 0;
            if (CM_Get_Parent(out parent, devInst, 0) == (int)CrPrefixedErrorCode.CR_SUCCESS)
            {
                ret = parent;
            }
            return ret;
        }

        /// <summary>
        /// Returns only the first child, or 0 when there is none or the call fails.
        /// </summary>
        public static uint GetChildDeviceInstanceHandle(uint devInst)
        {
            uint ret = 0;
            uint childDevinst = 0;
            if (CM_Get_Child(out childDevinst, devInst, 0) == (int)CrPrefixedErrorCode.CR_SUCCESS)
            {
                ret = childDevinst;
            }
            return ret;
        }

        /// <summary>
        /// Builds the list of a node's direct children: the first child, then each sibling in turn.
        /// For children A, B and C it adds A, then B as A's sibling, then C as B's sibling. The
        /// sibling call on C fails and the result is [A, B, C]. The list stays null when no first
        /// child is found, so callers test for null before iterating.
        /// </summary>
        public static List<uint> EnumrateChildDeviceInstanceHandle(uint devInst)
        {
            List<uint> ret = null;

            UInt32 childDevinst = GetChildDeviceInstanceHandle(devInst);
            if (childDevinst != 0)
            {
                if (ret == null)
                    ret = new List<uint>();
                ret.Add(childDevinst);
            }

            bool bNoMoreSibling = false;
            while (!bNoMoreSibling)
            {
                UInt32 nextDevInst = 0;
                // Each call asks for the sibling of the node added last; a non-success result ends
                // the walk.
                if (CM_Get_Sibling(out nextDevInst, childDevinst, 0) == (int)CrPrefixedErrorCode.CR_SUCCESS)
                {
                    ret.Add(nextDevInst);
                }
                else
                {
                    bNoMoreSibling = true;
                }
                // Moves the cursor to the node just added so the next call returns the one after
                // it.
                childDevinst = nextDevInst;
            }
            return ret;
        }

        /// <summary>
        /// SetupDiGetDeviceInstanceId 
        /// </summary>
        /// <param name="deviceInfoSet"></param>
        /// <param name="deviceInfoData"></param>
        /// <returns></returns>
        public static string GetDeviceInstanceId(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData)
        {
            string ret = null;

            int DeviceInstanceIdSize = OpenConstants.MAX_SIZE;

            int RequiredSize = 0;
            StringBuilder DeviceInstanceId = new StringBuilder(DeviceInstanceIdSize);

            if (SetupDiGetDeviceInstanceId(deviceInfoSet,
                ref deviceInfoData,
                DeviceInstanceId,
                DeviceInstanceIdSize,
                out RequiredSize))
            {
                ret = DeviceInstanceId.ToString();
            }
            return ret;
        }

        /// <summary>
        /// CM_Get_Device_ID
        /// </summary>
        /// <param name="devInst"></param>
        /// <returns></returns>
        public static string GetDeviceInstanceId(uint devInst)
        {
            string ret = null;
            int deviceInstanceIdSize = OpenConstants.MAX_SIZE;

            IntPtr buffer = Marshal.AllocHGlobal(deviceInstanceIdSize);
            int CM_RET = CM_Get_Device_ID(
                devInst,
                buffer,
                deviceInstanceIdSize,
                0);

            if (CM_RET == (int)CrPrefixedErrorCode.CR_SUCCESS)
            {
                ret = Marshal.PtrToStringAuto(buffer);
            }
            Marshal.FreeHGlobal(buffer);
            return ret;
        }

        /// <summary>
        /// Maps a devnode handle to a property value by opening a fresh all-classes set and
        /// scanning it for the entry whose DevInst matches. Each call therefore costs a full device
        /// enumeration, and the callers that loop over children repeat that cost on every poll.
        /// Returns null when no entry matches or the property read fails.
        /// </summary>
        public static string GetDeviceRegistryPropertyValue(uint devInst, uint property, uint regType)
        {
            string ret = null;

            // An empty GUID is passed by ref because this overload needs a reference;
            // DIGCF_ALLCLASSES leaves the class unused. DIGCF_PRESENT is not set, so the set also
            // holds devices that are installed but not present.
            Guid classGuid = new Guid();
            IntPtr deviceInfoSet = SetupDiGetClassDevs(ref classGuid,
                                                            null,
                                                            IntPtr.Zero,
                                                            (uint)DiGetClassFlags.DIGCF_ALLCLASSES
                                                            );
            if (deviceInfoSet != (IntPtr)OpenConstants.INVALID_HANDLE_VALUE)
            {
                SP_DEVINFO_DATA RelatedinfoData = new SP_DEVINFO_DATA();
                RelatedinfoData.cbSize = (uint)Marshal.SizeOf(RelatedinfoData);

                for (UInt32 i = 0; SetupDiEnumDeviceInfo(deviceInfoSet, i, ref RelatedinfoData); i++)
                {
                    // Stops at the first entry with the same devnode handle and reads the property
                    // through the set-based overload below.
                    if (devInst == RelatedinfoData.DevInst)
                    {
                        ret = GetDeviceRegistryPropertyValue(deviceInfoSet, RelatedinfoData, property, regType);
                        break;
                    }
                }
                // The set is destroyed whether or not a matching entry was found.
                SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }
            return ret;
        }

        /// <summary>
        /// Reads one property into a 1024-byte unmanaged buffer and decodes it with
        /// PtrToStringAuto, which stops at the first null. For a multi-string value such as the
        /// hardware IDs, only the first string is returned. The call writes its reported type into
        /// the local regType copy, so the caller never sees it. Returns null when the read fails.
        /// </summary>
        public static string GetDeviceRegistryPropertyValue(IntPtr deviceInfoSet, SP_DEVINFO_DATA deviceInfoData, uint property, uint regType)
        {
            string ret = null;

            uint DataBufferSize = OpenConstants.MAX_SIZE;
            IntPtr DataBuffer = Marshal.AllocHGlobal((int)DataBufferSize);
            uint RequiredSize1 = 0;
            if (SetupDiGetDeviceRegistryProperty(deviceInfoSet,
                ref deviceInfoData,
                property,
                out regType,
                DataBuffer,
                DataBufferSize,
                out RequiredSize1))
            {
                ret = Marshal.PtrToStringAuto(DataBuffer);
            }
            // The buffer is freed on both the success and failure paths.
            Marshal.FreeHGlobal(DataBuffer);
            return ret;
        }

        /// <summary>
        /// True only when the device's service property equals usbccgp, ignoring case.
        /// </summary>
        public static bool IsCompositeDevice(uint devInst)
        {
            return IsMatchService(devInst, "usbccgp");
        }

        public static bool IsBrditDevice(uint devInst)
        {
            return IsMatchClass(devInst, "BRDITBF");
        }

        /// <summary>
        /// A null or empty service, including the null from a failed lookup, always gives false,
        /// even if serviceName is empty.
        /// </summary>
        public static bool IsMatchService(uint devInst, string serviceName)
        {
            bool ret = false;
            string service = GetDeviceRegistryPropertyValue(devInst, (uint)SetupDiGetDeviceRegistryPropertyEnum.SPDRP_SERVICE, (uint)RegistryTypes.REG_SZ);
            if (!string.IsNullOrEmpty(service)
                && string.Equals(service, serviceName, StringComparison.OrdinalIgnoreCase))
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Same pattern as IsMatchService, applied to the setup-class name.
        /// </summary>
        public static bool IsMatchClass(uint devInst, string className)
        {
            bool ret = false;
            string clazz = GetDeviceRegistryPropertyValue(devInst,
                (uint)SetupDiGetDeviceRegistryPropertyEnum.SPDRP_CLASS,
                (uint)RegistryTypes.REG_SZ);
            if (!string.IsNullOrEmpty(clazz) && string.Equals(clazz, className, StringComparison.OrdinalIgnoreCase))
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Returns the text after the last backslash. For "USB\VID_1234&amp;PID_5678\ABC123" the
        /// result is "ABC123". With no backslash, LastIndexOf gives -1 and +1 gives 0, so the whole
        /// string comes back. A trailing backslash gives an empty string, which is returned as
        /// null. deviceInstanceId must not be null.
        /// </summary>
        public static string GetSerialNumber(string deviceInstanceId)
        {
            string ret = null;
            string serial = deviceInstanceId.Substring(deviceInstanceId.LastIndexOf('\\') + 1);
            if (!string.IsNullOrEmpty(serial))
            {
                ret = serial;
            }
            return ret;
        }

        /// <summary>
        /// Finds present devices whose instance ID contains the vendor and product text and that
        /// pass the class check in IsTargetDeviceInstance. It looks under each match's parent for a
        /// child whose description equals driverName. If none is found, it removes the device,
        /// re-enumerates the parent, and polls for up to about 300 seconds. Returns true as soon as
        /// one device has the driver, whether it was already there or appeared during polling. The
        /// calling thread blocks for the whole wait.
        /// </summary>
        public static bool ReenumrateDevice(
                    string vendorId,
                    string productId,
                    string driverName,
                    string deviceClass,
                    string interfaceID,
                    string enumrator = SetupDiCommon.SetupDiEnumrator.USB
                    )
        {
            bool ret = false;

            Guid classGuid = new Guid();

            // The enumerator argument defaults to USB; DIGCF_PRESENT keeps only devices that are
            // currently attached.
            IntPtr deviceInfoSet = SetupDiGetClassDevs(ref classGuid,
                                                                enumrator,
                                                                IntPtr.Zero,
                                                                (uint)(SetupDiCommon.DiGetClassFlags.DIGCF_PRESENT
                                                                        | SetupDiCommon.DiGetClassFlags.DIGCF_ALLCLASSES)
                                                            );


            if (deviceInfoSet != (IntPtr)SetupDiCommon.OpenConstants.INVALID_HANDLE_VALUE)
            {
                SP_DEVINFO_DATA RelatedinfoData = new SP_DEVINFO_DATA();
                RelatedinfoData.cbSize = (uint)Marshal.SizeOf(RelatedinfoData);

                for (UInt32 i = 0; SetupDiEnumDeviceInfo(deviceInfoSet, i, ref RelatedinfoData); i++)
                {
                    // For vendorId "VID_1234" and productId "PID_5678" the search text is
                    // "VID_1234&PID_5678"; a null or empty vendorId leaves just the productId.
                    string finder = (string.IsNullOrEmpty(vendorId) ? productId : vendorId + @"&" + productId);
                    if (GetDeviceInstanceId(deviceInfoSet, ref RelatedinfoData).IndexOf(finder, StringComparison.OrdinalIgnoreCase) >= 0
                        && IsTargetDeviceInstance(RelatedinfoData.DevInst, deviceClass))
                    {
                        // The parent is taken before any removal because the driver check and the
                        // re-enumeration both work from the parent's children, not from the
                        // matched node.
                        UInt32 parentDevInst = GetParentDeviceInstanceHandle(RelatedinfoData.DevInst);

                        // A device whose driver already shows under the parent counts as success
                        // without being removed.
                        if (!IsDriverInstalled(driverName, parentDevInst, deviceClass, interfaceID))
                        {
                            if (SetupDiRemoveDevice(deviceInfoSet, ref RelatedinfoData))
                            {
                                // The return code is not checked; the polling loop below is what
                                // decides success.
                                CM_Reenumerate_DevNode_Ex(parentDevInst,
                                    (uint)ReenumrateFlags.CM_REENUMERATE_RETRY_INSTALLATION,
                                    IntPtr.Zero);
                                // 300 one-second sleeps: the check runs up to 300 times, about
                                // five minutes, before this device counts as failed.
                                int TimeOutSeconds = 300;
                                while (TimeOutSeconds > 0)
                                {
                                    System.Threading.Thread.Sleep(1000);
                                    TimeOutSeconds--;
                                    if (IsDriverInstalled(driverName, parentDevInst, deviceClass, interfaceID))
                                    {
                                        ret = true;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            ret = true;
                        }
                    }
                    // The first success ends the scan; after a failed device the loop moves on to
                    // the next entry in the set.
                    if (ret)
                    {
                        break;
                    }
                }
                // The set is destroyed on every path that opened it.
                SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }
            return ret;
        }

        /// <summary>
        /// Printer variant. It matches present devices of all classes by a substring of the first
        /// hardware ID. It then requires USBPRINT with a USB-prefixed ID, or LPTENUM with an
        /// LPT-prefixed ID. Returns true at once if the device description already equals
        /// driverName on a usbprint-service node. Otherwise it removes the device, re-enumerates
        /// its parent, and polls the parent's children for up to 300 seconds for that description.
        /// </summary>
        public static bool ReenumrateDevicePrinter(
                    string deviceId,
                    string driverName
                    )
        {
            bool ret = false;
            string deviceKind = "";

            Guid classGuid = new Guid();

            IntPtr deviceInfoSet = SetupDiGetClassDevs(ref classGuid,
                                                                null,
                                                                IntPtr.Zero,
                                                                (uint)(SetupDiCommon.DiGetClassFlags.DIGCF_PRESENT
                                                                        | SetupDiCommon.DiGetClassFlags.DIGCF_ALLCLASSES)
                                                            );
            if (deviceInfoSet != (IntPtr)SetupDiCommon.OpenConstants.INVALID_HANDLE_VALUE)
            {
                SP_DEVINFO_DATA RelatedinfoData = new SP_DEVINFO_DATA();
                RelatedinfoData.cbSize = (uint)Marshal.SizeOf(RelatedinfoData);

                for (UInt32 i = 0; SetupDiEnumDeviceInfo(deviceInfoSet, i, ref RelatedinfoData); i++)
                {
                    string hardId = GetDeviceRegistryPropertyValue(deviceInfoSet,
                                                                    RelatedinfoData,
                                                                    (uint)SetupDiGetDeviceRegistryPropertyEnum.SPDRP_HARDWAREID,
                                                                    (uint)RegistryTypes.REG_SZ);

                    // The property read returns only the first hardware ID, so deviceId must
                    // appear in that first string to match.
                    if (hardId != null && hardId.IndexOf(deviceId, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        deviceKind = hardId;
                        string enumName = GetDeviceRegistryPropertyValue(deviceInfoSet,
                                                                        RelatedinfoData,
                                                                        (uint)SetupDiGetDeviceRegistryPropertyEnum.SPDRP_ENUMERATOR_NAME,
                                                                        (uint)RegistryTypes.REG_SZ);

                        // An ID such as "USBPRINT\..." passes the USB prefix check because
                        // "USBPRINT" starts with "USB"; an LPTENUM device needs an ID starting
                        // with "LPT".
                        if ((string.Equals(enumName, "USBPRINT", StringComparison.OrdinalIgnoreCase)
                                && deviceKind.StartsWith("USB", StringComparison.OrdinalIgnoreCase))
                            || (string.Equals(enumName, SetupDiCommon.SetupDiEnumrator.LPTENUM, StringComparison.OrdinalIgnoreCase)
                                && deviceKind.StartsWith("LPT", StringComparison.OrdinalIgnoreCase)))
                        {
                            // Despite the variable name, this holds the device description, which
                            // is what gets compared with driverName.
                            string service = GetDeviceRegistryPropertyValue(deviceInfoSet,
                                                                            RelatedinfoData,
                                                                            (uint)SetupDiGetDeviceRegistryPropertyEnum.SPDRP_DEVICEDESC,
                                                                            (uint)RegistryTypes.REG_SZ);
                            // Both conditions must hold: the description already equals driverName
                            // and the node's service is usbprint. IsPrinterDevice scans the device
                            // list again for this devnode.
                            if (string.Equals(service, driverName, StringComparison.OrdinalIgnoreCase)
                                && SetupDiPrinterClass.IsPrinterDevice(RelatedinfoData.DevInst))
                            {
                                ret = true;
                                break;
                            }

                            // Taken before SetupDiRemoveDevice so the parent can still be found
                            // and re-enumerated once the node is gone.
                            uint parentDevInst = GetParentDeviceInstanceHandle(RelatedinfoData.DevInst);
                            if (SetupDiRemoveDevice(deviceInfoSet, ref RelatedinfoData))
                            {
                                CM_Reenumerate_DevNode_Ex(parentDevInst,
                                    (uint)ReenumrateFlags.CM_REENUMERATE_RETRY_INSTALLATION,
                                    IntPtr.Zero);
                                int TimeOutSeconds = 300;
                                while (TimeOutSeconds > 0)
                                {
                                    System.Threading.Thread.Sleep(1000);
                                    TimeOutSeconds--;

                                    // The child list is read again on every poll because
                                    // re-enumeration creates new nodes; it is null until the
                                    // parent has a child.
                                    List<uint> ChildDevInstList = EnumrateChildDeviceInstanceHandle(parentDevInst);
                                    if (ChildDevInstList == null)
                                    {
                                        continue;
                                    }
                                    foreach (UInt32 RelatedDevinst in ChildDevInstList)
                                    {
                                        // Each lookup by devnode runs a full device enumeration,
                                        // so each poll costs one scan per child.
                                        string driver = GetDeviceRegistryPropertyValue(RelatedDevinst,
                                                                                        (uint)SetupDiGetDeviceRegistryPropertyEnum.SPDRP_DEVICEDESC,
                                                                                        (uint)RegistryTypes.REG_SZ);
                                        if (string.Equals(driver, driverName, StringComparison.OrdinalIgnoreCase))
                                        {
                                            ret = true;
                                            break;
                                        }
                                    }
                                    // Ends the wait once a child with the wanted description has
                                    // appeared.
                                    if (ret)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }
            return ret;
        }

        /// <summary>
        /// Looks at the parent's direct children whose instance ID contains interfaceID. For a
        /// child with the usbprint service, it compares the description of that child's first
        /// child. For any other child, it compares the child's own description. Returns true on the
        /// first description equal to driverName, ignoring case.
        /// </summary>
        static bool IsDriverInstalled(string driverName, uint parentDevInst, string deviceClass, string interfaceID)
        {
            bool ret = false;
            List<uint> ChildDevInstList = EnumrateChildDeviceInstanceHandle(parentDevInst);

            if (ChildDevInstList != null)
            {
                foreach (uint RelatedDevinst in ChildDevInstList)
                {
                    string ChildDevinstId = GetDeviceInstanceId(RelatedDevinst);

                    // Children whose ID cannot be read are skipped, not counted as failures.
                    if (string.IsNullOrEmpty(ChildDevinstId))
                    {
                        continue;
                    }
                    if (ChildDevinstId.IndexOf(interfaceID, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        continue;
                    }

                    if (SetupDiPrinterClass.IsPrinterDevice(RelatedDevinst))
                    {
                        // Returns 0 if the printer node has no child yet; the lookup by 0 then
                        // yields null, which never equals a non-null driverName.
                        uint childDevinst = GetChildDeviceInstanceHandle(RelatedDevinst);
                        string service = GetDeviceRegistryPropertyValue(childDevinst,
                                                                        (uint)SetupDiGetDeviceRegistryPropertyEnum.SPDRP_DEVICEDESC,
                                                                        (uint)RegistryTypes.REG_SZ);
                        if (string.Equals(service, driverName, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }

                    }
                    else
                    {
                        string service = GetDeviceRegistryPropertyValue(RelatedDevinst,
                                                                        (uint)SetupDiGetDeviceRegistryPropertyEnum.SPDRP_DEVICEDESC,
                                                                        (uint)RegistryTypes.REG_SZ);
                        if (string.Equals(service, driverName, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Pairs each device predicate with one setup-class constant. PJL equals PORTS, so a
        /// deviceClass of PORTS or PJL accepts a node that passes either IsPortDevice or
        /// IsPjlDevice. The GUID strings are compared ignoring case.
        /// </summary>
        static bool IsTargetDeviceInstance(uint devInst, string deviceClass)
        {
            bool ret = false;
            if ((SetupDiPrinterClass.IsPrinterDevice(devInst) && string.Equals(deviceClass, SetupDiCommon.DeviceSetupClass.PRINTER, StringComparison.OrdinalIgnoreCase))
                || SetupDiImageClass.IsImageDevice(devInst) && string.Equals(deviceClass, SetupDiCommon.DeviceSetupClass.IMAGE, StringComparison.OrdinalIgnoreCase)
                || SetupDiPortClass.IsPortDevice(devInst) && string.Equals(deviceClass, SetupDiCommon.DeviceSetupClass.PORTS, StringComparison.OrdinalIgnoreCase)
                || SetupDiPjlClass.IsPjlDevice(devInst) && string.Equals(deviceClass, SetupDiCommon.DeviceSetupClass.PJL, StringComparison.OrdinalIgnoreCase)
            )
            {
                ret = true;
            }
            return ret;
        }
        #endregion

    }
}
