using System.Collections.Generic;

namespace DravaLio.Infrastructure.Configuration
{
    /// <summary>
    /// 读写程序自身配置文件(lantenor.dll.config)的appSettings
    /// </summary>
    public interface IAppConfigManager
    {
        string Read(string key);

        /// <summary>
        /// 写入配置,每项为{key, value}
        /// </summary>
        void Write(List<string[]> keyValues);
    }
}
