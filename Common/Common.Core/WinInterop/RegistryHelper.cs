using System;
using Microsoft.Win32;

namespace Common.WinInterop.Helpers
{
    /// <summary>
    /// Registry access that never throws: a key or value that cannot be read gives null (or the default).
    /// </summary>
    public static class RegistryHelper
    {
        public static RegistryKey SafeOpenSubKey(RegistryKey root, string path, bool writable = false)
        {
            try
            {
                return root == null ? null : root.OpenSubKey(path, writable);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static object SafeGetValue(RegistryKey key, string name, object defaultValue = null, RegistryValueOptions options = RegistryValueOptions.None)
        {
            try
            {
                return key == null ? defaultValue : key.GetValue(name, defaultValue, options);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public static RegistryKey SafeCreateSubKey(RegistryKey root, string path)
        {
            try
            {
                return root == null ? null : root.CreateSubKey(path);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool SafeSetValue(RegistryKey key, string name, object value)
        {
            try
            {
                if (key == null)
                    return false;
                key.SetValue(name, value);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
