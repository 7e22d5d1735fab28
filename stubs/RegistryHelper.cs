// Stand-in for the maker's shared library helper Common.WinInterop.Helpers.RegistryHelper, which
// can't be had: the Microsoft.Win32 registry calls, answering null or false instead of throwing.
using System;
using Microsoft.Win32;

namespace Common.WinInterop.Helpers
{
    public static class RegistryHelper
    {
        public static RegistryKey SafeOpenSubKey(RegistryKey key, string name, bool writable)
        {
            try
            {
                return key?.OpenSubKey(name, writable);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static RegistryKey SafeCreateSubKey(RegistryKey key, string name)
        {
            try
            {
                return key?.CreateSubKey(name);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static object SafeGetValue(RegistryKey key, string name)
        {
            try
            {
                return key?.GetValue(name);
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
