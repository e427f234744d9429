using System.Collections.Generic;

namespace ZaldeZa.DB
{
    /// <summary>
    /// 设置项（键值对）
    /// </summary>
    public class Config
    {
        private const string FileName = "config.json";

        /// <summary>
        /// 没有设置过时返回null
        /// </summary>
        public string get(string key)
        {
            string value = null;
            JsonStore.Use<Dictionary<string, string>>(FileName, settings =>
            {
                settings.TryGetValue(key, out value);
                return false;
            });
            return value;
        }

        public void set(string key, string value)
        {
            JsonStore.Use<Dictionary<string, string>>(FileName, settings =>
            {
                settings[key] = value;
                return true;
            });
        }
    }
}
