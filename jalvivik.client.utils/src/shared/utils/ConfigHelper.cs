/*
 * Reads one appSettings entry, with a fallback value.
 */
using System;
using System.Configuration;

namespace cp.shared.utils
{
    public static class ConfigHelper
    {
        /// <summary>
        /// 读取 appSettings 的值，没有配置或为空时返回默认值
        /// </summary>
        public static string GetConfig(string key, string defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            // A missing key gives null, and both null and "" yield defaultValue.
            return String.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
