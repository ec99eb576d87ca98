/*
 * Reads typed values from application settings, either from the process-wide appSettings through
 * ConfigurationManager or from a Configuration object the caller passes in, and writes values into
 * such an object. Each short overload forwards to a longer one with a fixed default (false, 0, 0D
 * or an empty string). Every getter returns the default when the key is absent. The two sources
 * convert differently: process-wide reads use Convert and catch any exception, while
 * Configuration-object reads use TryParse. Nothing is cached, so each call reads the current
 * setting.
 */
using System;
using System.Configuration;

namespace Ixleren.CG.Data
{
    public class CGConfigurationHelper
    {
        /// <summary>
        /// 获取布尔类型的配置值。如果配置中不存在该点或配置中的该项不是布尔值，则返回默认值 false。
        /// </summary>
        /// <param name="key">配置项名称。</param>
        /// <returns>布尔值。</returns>
        public static bool GetBoolSetting(string key)
        {
            return GetBoolSetting(key, false);
        }

        /// <summary>
        /// 获取布尔类型的配置值。如果配置中不存在该点或配置中的该项不是布尔值，则返回默认值。
        /// </summary>
        /// <param name="key">配置项名称。</param>
        /// <param name="defaultValue">如果配置不存在或配置项不为布尔类型时的默认配置值。</param>
        /// <returns>布尔值。</returns>
        public static bool GetBoolSetting(string key, bool defaultValue)
        {
            // A missing key gives null from the AppSettings indexer. A key that is present with an
            // empty value is not null, so it goes on to the conversion below.
            if (ConfigurationManager.AppSettings[key] == null)
            {
                return defaultValue;
            }

            try
            {
                // Convert.ToBoolean accepts only the texts true and false, in any letter case.
                // Values such as 1 or yes throw, and the catch turns every such failure into
                // defaultValue.
                return Convert.ToBoolean(ConfigurationManager.AppSettings[key]);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// 获取布尔类型的配置值。
        /// </summary>
        /// <param name="key">配置项名称。</param>
        /// <returns>配置项不存在或不是布尔类型时返回 false，否则返回正确设置。</returns>
        public static bool GetBoolSetting(System.Configuration.Configuration configuration, string key)
        {
            return GetBoolSetting(configuration, key, false);
        }

        /// <summary>
        /// 获取布尔类型的配置值。如果配置中不存在该点或配置中的该项不是布尔值，则返回默认值。
        /// </summary>
        /// <param name="key">配置项名称。</param>
        /// <param name="defaultValue">如果配置不存在或配置项不为布尔类型时的默认配置值。</param>
        /// <returns>布尔值。</returns>
        public static bool GetBoolSetting(System.Configuration.Configuration configuration, string key, bool defaultValue)
        {
            // Settings[key] returns null for a key the configuration object does not hold, so this
            // check keeps the later .Value access from running on a missing entry.
            if (configuration.AppSettings.Settings[key] == null)
            {
                return defaultValue;
            }

            bool result;
            // TryParse accepts the same true/false text as the Convert path above but reports
            // failure instead of throwing; for example, the value 1 falls through to defaultValue.
            if (bool.TryParse(configuration.AppSettings.Settings[key].Value, out result))
            {
                return result;
            }

            return defaultValue;
        }

        #region Setting

        /// <summary>
        /// 获取配置，对不存在的配置有相应的默认值处理。
        /// </summary>
        /// <param name="key">配置项名称。</param>
        public static string GetSetting(string key)
        {
            return GetSetting(key, String.Empty);
        }

        /// <summary>
        /// 获取配置，对不存在的配置有相应的默认值处理。
        /// </summary>
        /// <param name="key">配置项名称。</param>
        /// <param name="defaultValue">如果配置项不存在时返回的配置值。</param>
        public static string GetSetting(string key, string defaultValue)
        {
            // Only a missing key yields defaultValue. A key set to an empty value returns the
            // empty string, not the default.
            if (ConfigurationManager.AppSettings[key] == null)
            {
                return defaultValue;
            }

            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// 获取配置，对不存在的配置有相应的默认值处理。
        /// </summary>
        /// <param name="key">配置项名称。</param>
        public static string GetSetting(System.Configuration.Configuration configuration, string key)
        {
            return GetSetting(configuration, key, String.Empty);
        }

        /// <summary>
        /// 获取配置，对不存在的配置有相应的默认值处理。
        /// </summary>
        /// <param name="key">配置项名称。</param>
        /// <param name="defaultValue">如果配置项不存在时返回的配置值。</param>
        public static string GetSetting(System.Configuration.Configuration configuration, string key, string defaultValue)
        {
            // Same rule as the appSettings version: presence decides, so an empty stored value is
            // returned as it is.
            if (configuration.AppSettings.Settings[key] == null)
            {
                return defaultValue;
            }

            return configuration.AppSettings.Settings[key].Value;
        }

        #endregion Setting

        #region IntSetting

        /// <summary>
        /// 获取整数型配置。
        /// </summary>
        public static int GetIntSetting(System.Configuration.Configuration configuration, string key, int defaultValue)
        {
            if (configuration.AppSettings.Settings[key] == null)
            {
                return defaultValue;
            }

            int result;
            // int.TryParse rejects decimals and values beyond the int range. For example, 12.5 or
            // 3000000000 both return defaultValue.
            if (int.TryParse(configuration.AppSettings.Settings[key].Value, out result))
            {
                return result;
            }

            return defaultValue;
        }

        /// <summary>
        /// 获取 int 型的配置值。如果配置中不存在该点或配置中的该项不是 int 值，则返回默认值 0。
        /// </summary>
        /// <param name="key">配置项名称。</param>
        /// <returns>整形数值。</returns>
        public static int GetIntSetting(string key)
        {
            return GetIntSetting(key, 0);
        }

        /// <summary>
        /// 获取 int 型的配置值。如果配置中不存在该点或配置中的该项不是 int 值，则返回默认值。
        /// </summary>
        /// <param name="key">配置项名称。</param>
        /// <param name="defaultValue">如果配置不存在或配置项不为 int 类型时的默认配置值。</param>
        /// <returns>整形数值。</returns>
        public static int GetIntSetting(string key, int defaultValue)
        {
            if (ConfigurationManager.AppSettings[key] == null)
            {
                return defaultValue;
            }
            try
            {
                // Convert.ToInt32 throws on an empty value, on text such as 12.5 and on overflow.
                // The catch maps each of these to defaultValue.
                return Convert.ToInt32(ConfigurationManager.AppSettings[key]);
            }
            catch
            {
                return defaultValue;
            }
        }

        #endregion IntSetting

        #region DoubleSetting

        /// <summary>
        /// 获取双精度浮点型的配置值。如果配置中不存在该点或配置中的该项不是双精度浮点值，则返回默认值 0。
        /// </summary>
        /// <param name="key">配置项名称。</param>
        /// <returns>双精度数值。</returns>
        public static double GetDoubleSetting(string key)
        {
            return GetDoubleSetting(key, 0D);
        }

        /// <summary>
        /// 获取双精度浮点型的配置值。如果配置中不存在该点或配置中的该项不是双精度浮点值，则返回默认值。
        /// </summary>
        /// <param name="key">配置项名称。</param>
        /// <param name="defaultValue">如果配置不存在或配置项不为双精度浮点类型时的默认配置值。</param>
        /// <returns>双精度数值。</returns>
        public static double GetDoubleSetting(string key, double defaultValue)
        {
            if (ConfigurationManager.AppSettings[key] == null)
            {
                return defaultValue;
            }
            try
            {
                return Convert.ToDouble(ConfigurationManager.AppSettings[key]);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// 获取双精度浮点型的配置值。如果配置中不存在该点或配置中的该项不是双精度浮点值，则返回默认值 0。
        /// </summary>
        /// <param name="key">配置项名称。</param>
        /// <returns>双精度数值。</returns>
        public static double GetDoubleSetting(System.Configuration.Configuration configuration, string key)
        {
            return GetDoubleSetting(configuration, key, 0D);
        }

        /// <summary>
        /// 获取双精度浮点型的配置值。如果配置中不存在该点或配置中的该项不是双精度浮点值，则返回默认值。
        /// </summary>
        /// <param name="key">配置项名称。</param>
        /// <param name="defaultValue">如果配置不存在或配置项不为双精度浮点类型时的默认配置值。</param>
        /// <returns>双精度数值。</returns>
        public static double GetDoubleSetting(System.Configuration.Configuration configuration, string key, double defaultValue)
        {
            if (configuration.AppSettings.Settings[key] == null)
            {
                return defaultValue;
            }

            double result;
            // double.TryParse also uses the current culture's format. Text it cannot parse returns
            // defaultValue instead of throwing.
            if (double.TryParse(configuration.AppSettings.Settings[key].Value, out result))
            {
                return result;
            }

            return defaultValue;
        }

        #endregion DoubleSetting

        #region 设置配置

        /// <summary>
        /// 设置配置项的值，不存在时添加。
        /// </summary>
        /// <param name="configuration">配置对象。</param>
        /// <param name="key">配置项名称。</param>
        /// <param name="value">配置值。</param>
        public static void SetSetting(System.Configuration.Configuration configuration, string key, string value)
        {
            // Add is needed for a new key because assigning .Value requires an existing element.
            // Changes stay in the passed Configuration object and reach the file only when the
            // caller saves that object.
            if (configuration.AppSettings.Settings[key] == null)
            {
                configuration.AppSettings.Settings.Add(key, value);
            }
            else
            {
                configuration.AppSettings.Settings[key].Value = value;
            }
        }

        #endregion
    }
}
