/*
 * Reads and writes the appSettings of the running executable's configuration file, and is
 * registered as an ABP singleton.
 */
using System.Collections.Generic;
using System.Configuration;
using Abp.Dependency;

namespace DravaLio.Infrastructure.Configuration
{
    public class AppConfigManager : IAppConfigManager, ISingletonDependency
    {
        public string Read(string key)
        {
            // A missing key returns null.
            return ConfigurationManager.AppSettings[key];
        }

        public void Write(List<string[]> keyValues)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var settings = config.AppSettings.Settings;
            foreach (var keyValue in keyValues)
            {
                // Each entry is {key, value}: new keys are added and existing ones overwritten; if
                // a key repeats in the list, the last value wins.
                if (settings[keyValue[0]] == null)
                {
                    settings.Add(keyValue[0], keyValue[1]);
                }
                else
                {
                    settings[keyValue[0]].Value = keyValue[1];
                }
            }

            // Modified mode saves only the changed settings back to the file.
            config.Save(ConfigurationSaveMode.Modified);
            //使ConfigurationManager.AppSettings立即读到新值
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
