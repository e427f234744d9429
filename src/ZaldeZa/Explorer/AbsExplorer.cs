using Microsoft.Win32;
using System;
using System.Diagnostics;

namespace ZaldeZa.Explorer
{
    /// <summary>
    /// 浏览器
    /// </summary>
    public abstract class AbsExplorer
    {
        /// <summary>
        /// 浏览器在卸载信息中的键名
        /// </summary>
        public abstract string Key { get; }

        /// <summary>
        /// 检查是否已安装，已安装时回调
        /// </summary>
        public abstract void Check(Action<AbsExplorer> callback);

        public virtual bool IsPluginExists
        {
            get { return false; }
        }

        public bool Exists { get; protected set; }

        public string DisplayName { get; protected set; }

        public string Exe { get; protected set; }

        public virtual void Browser(string url)
        {
            Process.Start(Exe, url);
        }

        /// <summary>
        /// 在 root 下的卸载信息 subKey 中找到键名为 Key 的浏览器，由其图标路径（DisplayIcon）得到 Exe
        /// </summary>
        protected void InitProps(RegistryKey root, string subKey)
        {
            Exists = false;
            using (RegistryKey uninstall = root.OpenSubKey(subKey))
            {
                foreach (string name in uninstall.GetSubKeyNames())
                {
                    if (!string.Equals(name, Key, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    using (RegistryKey app = uninstall.OpenSubKey(name))
                    {
                        string icon = app.GetValue("DisplayIcon") as string;
                        if (!string.IsNullOrEmpty(icon))
                        {
                            Exe = icon.Split(',')[0].Trim().Trim('"');
                            Exists = true;
                        }
                    }
                }
            }
        }
    }
}
