using System.Configuration;

namespace Common.Core.Helpers
{
    /// <summary>
    /// Reads the program's settings from the appSettings section of its app.config.
    /// </summary>
    public static class ConfigurationHelper
    {
        /// <summary>The value of the key, or null if the key is absent.</summary>
        public static string GetValue(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
