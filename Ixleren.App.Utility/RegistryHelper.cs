/*
 * Reads, writes and deletes registry values and subkeys. Overloads without a parent key use the
 * public DefaultKey, which starts as the current user's hive. AddAutoStart and DeleteAutoStart
 * apply WriteValue and DeleteValue to the Run key, whose values name the programs Windows starts
 * at logon for that hive.
 */
using Microsoft.Win32;

namespace Ixleren.App.Utility
{
    /// <summary>
    /// Helpers over the registry hive in DefaultKey. Keys opened here are closed before they
    /// return.
    /// </summary>
    public static class RegistryHelper
    {
        private static string AutoStartKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// DefaultKey is public and settable, so assigning another hive redirects every short
        /// overload, including the auto-start methods.
        /// </summary>
        public static RegistryKey DefaultKey = Registry.CurrentUser;
        public static string GetValue(string keyPath, string name)
        {
            return GetValue(DefaultKey, keyPath, name);
        }
        public static string GetValue(RegistryKey parentKey, string keyPath, string name)
        {
            // A missing key path or value name gives null, not an empty string.
            RegistryKey theKey = parentKey.OpenSubKey(keyPath, false);
            if (theKey == null) { return null; }
            // The value is fetched twice. A value of any registry kind is turned into text with
            // ToString, so a DWORD of 1 returns "1".
            string value = theKey.GetValue(name) == null ? null : theKey.GetValue(name).ToString();
            theKey.Close();
            return value;
        }
        public static void WriteValue(string keyPath, string name, string value)
        {
            WriteValue(DefaultKey, keyPath, name, value);
        }
        public static void WriteValue(RegistryKey parentKey, string keyPath, string name, string value)
        {
            // CreateSubKey opens the path if it exists or creates every missing level, and returns
            // it writable. SetValue with a string stores a string value, replacing any existing
            // value of the same name.
            RegistryKey theKey = parentKey.CreateSubKey(keyPath);

            if (theKey != null)
            {
                theKey.SetValue(name, value);
                theKey.Close();
            }
        }
        public static void DeleteKey(string keyPath, string name)
        {
            DeleteKey(DefaultKey, keyPath, name);
        }
        /// <summary>
        /// Deletes the named subkey and everything below it. If there is no subkey of that name,
        /// or no key at keyPath, nothing happens.
        /// </summary>
        public static void DeleteKey(RegistryKey parentKey, string keyPath, string subKeyName)
        {
            RegistryKey theKey = parentKey.OpenSubKey(keyPath, true);
            if (theKey == null) { return; }
            // Names are matched with ==, which is case-sensitive, so a subkey stored as App is not
            // found by app even though the registry itself ignores case.
            var subKeyNames = theKey.GetSubKeyNames();
            foreach (var name in subKeyNames)
            {
                if (name == subKeyName)
                {
                    theKey.DeleteSubKeyTree(subKeyName);
                    break;
                }
            }
            theKey.Close();
        }
        public static bool ExistsValue(string keyPath, string valueName) { return ExistsValue(DefaultKey, keyPath, valueName); }
        public static bool ExistsValue(RegistryKey parentKey, string keyPath, string valueName)
        {
            bool result = false;

            // Returns false both when keyPath is missing and when the value is absent. The same
            // case-sensitive match applies, and a set default value is listed under an empty name.
            RegistryKey theKey = parentKey.OpenSubKey(keyPath, true);
            if (theKey == null) { return false; }
            var valueNames = theKey.GetValueNames();
            foreach (var name in valueNames)
            {
                if (name == valueName)
                {
                    result = true;

                    break;
                }
            }
            theKey.Close();

            return result;
        }

        /// <summary>
        /// 删除Key中Value名称
        /// </summary>
        /// <param name="keyPath">Key路径</param>
        /// <param name="valueName">Value名称</param>
        public static void DeleteValue(string keyPath, string valueName) { DeleteValue(DefaultKey, keyPath, valueName); }
        public static void DeleteValue(RegistryKey parentKey, string keyPath, string valueName)
        {
            RegistryKey theKey = parentKey.OpenSubKey(keyPath, true);
            var valueNames = theKey.GetValueNames();
            // Only a value whose name matches exactly is deleted; if no name matches, the key is
            // left unchanged.
            foreach (var name in valueNames)
            {
                if (name == valueName)
                {
                    theKey.DeleteValue(name);
                    break;
                }
            }
            theKey.Close();
        }


        /// <summary>
        /// 设置为软件开机启动
        /// </summary>
        /// <param name="name"></param>
        /// <param name="path"></param>
        public static void AddAutoStart(string name, string path)
        {
            // Stores path under name in the Run key of DefaultKey; calling again with the same
            // name replaces the stored path.
            RegistryHelper.WriteValue(AutoStartKeyPath, name, path);
        }
        /// <summary>
        /// 取消设置为软件开机启动
        /// </summary>
        /// <param name="name"></param>
        public static void DeleteAutoStart(string name)
        {
            // Removes only the named value and leaves the Run key itself in place.
            RegistryHelper.DeleteValue(AutoStartKeyPath, name);
        }
    }
}
