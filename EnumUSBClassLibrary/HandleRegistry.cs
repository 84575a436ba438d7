using Microsoft.Win32;

namespace EnumUSBClassLibrary
{
    /// <summary>
    /// Reads and writes keys and values under HKEY_LOCAL_MACHINE.
    /// </summary>
    public static class HandleRegistry
    {
        public static bool CheckLocalMachineRegistryKeyExist(string subKey)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subKey))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Returns default(T) when the key or the value is missing, or when the value is not a T.
        /// </summary>
        public static T GetLocalMachineRegistryValue<T>(string subKey, string valueName)
        {
            T ret = default(T);
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subKey))
            {
                if (key != null)
                {
                    object value = key.GetValue(valueName);
                    if (value is T)
                    {
                        ret = (T)value;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Creates the key when it is missing. An int is stored as a DWORD.
        /// </summary>
        public static void SetLocalMachineRegistryValue<T>(string subKey, string valueName, T value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(subKey))
            {
                key.SetValue(valueName, value);
            }
        }

        public static string[] EnumrateLocalMachineSubKeyNames(string subKey)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subKey))
            {
                if (key == null)
                {
                    return new string[0];
                }
                return key.GetSubKeyNames();
            }
        }
    }
}
