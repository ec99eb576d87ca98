/*
 * Reads typed application settings with a fallback default, and writes string settings. Each
 * getter comes in two families. Overloads taking only a key read the running application's
 * appSettings through ConfigurationManager. Overloads taking a Configuration object read that
 * object's AppSettings collection. Shorter overloads forward to longer ones with false, 0 or
 * String.Empty as the default. A missing key returns the default, and so does a present but
 * unparsable value: the ConfigurationManager family catches the exception, while the Configuration
 * family checks the TryParse result.
 */
using System;
using System.Configuration;
using System.Web.Configuration;

namespace Ixleren.App.Utility
{
    public class ConfigurationHelper
    {
        public static Boolean GetBoolSetting(String key)
        {
            return GetBoolSetting(key, false);
        }
        public static Boolean GetBoolSetting(String key, Boolean defaultValue)
        {
            if (ConfigurationManager.AppSettings[key] == null) { return defaultValue; }
            try
            {
                // Convert.ToBoolean accepts "true" or "False" in any case, ignoring surrounding
                // spaces; text such as "1" or "yes" throws, and the catch returns defaultValue.
                return Convert.ToBoolean(ConfigurationManager.AppSettings[key]);
            }
            catch { return defaultValue; }
        }
        public static Boolean GetBoolSetting(System.Configuration.Configuration configuration, String key)
        {
            return GetBoolSetting(configuration, key, false);
        }
        public static Boolean GetBoolSetting(System.Configuration.Configuration configuration, String key, Boolean defaultValue)
        {
            if (configuration.AppSettings.Settings[key] == null) { return defaultValue; }
            Boolean outValue;
            // Boolean.TryParse follows the same text rules as the ConfigurationManager family, so
            // "TRUE" gives true and "1" gives defaultValue, but without raising an exception.
            bool isSuccess = Boolean.TryParse(configuration.AppSettings.Settings[key].Value, out outValue);
            if (isSuccess)
            {
                return outValue;
            }
            return defaultValue;
        }
        public static String GetSetting(String key)
        {
            return GetSetting(key, String.Empty);
        }
        public static String GetSetting(String key, String defaultValue)
        {
            // Only a missing key yields defaultValue; a key present with an empty value returns
            // the empty string.
            if (ConfigurationManager.AppSettings[key] == null) { return defaultValue; }
            return ConfigurationManager.AppSettings[key];
        }
        public static String GetSetting(System.Configuration.Configuration configuration, String key)
        {
            return GetSetting(configuration, key, String.Empty);
        }
        public static String GetSetting(System.Configuration.Configuration configuration, String key, String defaultValue)
        {
            if (configuration.AppSettings.Settings[key] == null) { return defaultValue; }
            return configuration.AppSettings.Settings[key].Value;
        }
        public static Int32 GetIntSetting(System.Configuration.Configuration configuration, String key, Int32 defaultValue)
        {
            if (configuration.AppSettings.Settings[key] == null) { return defaultValue; }
            Int32 outValue;
            // Example: "42" gives 42, while "42.0", "" or "3000000000", which is beyond Int32, all
            // fail TryParse and give defaultValue.
            bool isSuccess = Int32.TryParse(configuration.AppSettings.Settings[key].Value, out outValue);
            if (isSuccess)
            {
                return outValue;
            }
            return defaultValue;
        }
        public static Int32 GetIntSetting(String key)
        {
            return GetIntSetting(key, 0);
        }
        public static Int32 GetIntSetting(String key, Int32 defaultValue)
        {
            if (ConfigurationManager.AppSettings[key] == null) { return defaultValue; }
            try
            {
                // Convert.ToInt32 throws on text such as "12.5", on an empty value, or on a number
                // outside Int32; the catch turns each of these into defaultValue.
                return Convert.ToInt32(ConfigurationManager.AppSettings[key]);
            }
            catch { return defaultValue; }
        }
        public static Double GetDoubleSetting(String key)
        {
            return GetDoubleSetting(key, 0);
        }
        public static Double GetDoubleSetting(String key, Double defaultValue)
        {
            if (ConfigurationManager.AppSettings[key] == null) { return defaultValue; }
            try
            {
                return Convert.ToDouble(ConfigurationManager.AppSettings[key]);
            }
            catch { return defaultValue; }
        }
        public static Double GetDoubleSetting(System.Configuration.Configuration configuration, String key)
        {
            return GetDoubleSetting(configuration, key, 0);
        }
        public static Double GetDoubleSetting(System.Configuration.Configuration configuration, String key, Double defaultValue)
        {
            if (configuration.AppSettings.Settings[key] == null) { return defaultValue; }
            Double outValue;
            // Double.TryParse also uses the current culture, so the same text can give different
            // numbers on machines with different regional settings.
            bool isSuccess = Double.TryParse(configuration.AppSettings.Settings[key].Value, out outValue);
            if (isSuccess)
            {
                return outValue;
            }
            return defaultValue;
        }
        public static Decimal GetDecimalSetting(System.Configuration.Configuration configuration, String key)
        {
            return GetDecimalSetting(configuration, key, 0);
        }
        public static Decimal GetDecimalSetting(System.Configuration.Configuration configuration, String key, Decimal defaultValue)
        {
            if (configuration.AppSettings.Settings[key] == null) { return defaultValue; }
            Decimal outValue;
            // Decimal.TryParse follows the current culture as well; a value that does not parse
            // returns defaultValue, which is 0 through the shorter overload.
            bool isSuccess = Decimal.TryParse(configuration.AppSettings.Settings[key].Value, out outValue);
            if (isSuccess)
            {
                return outValue;
            }
            return defaultValue;
        }
        public static void SetSetting(System.Configuration.Configuration configuration, String key, String value)
        {
            // Adds the key when it is absent or overwrites its value when present, so repeated
            // calls with one key leave a single entry. The change is held in the given
            // Configuration object, and this method does not call Save.
            if (configuration.AppSettings.Settings[key] == null)
            {
                configuration.AppSettings.Settings.Add(key, value);
            }
            else
            {
                configuration.AppSettings.Settings[key].Value = value;
            }
        }
    }
}
