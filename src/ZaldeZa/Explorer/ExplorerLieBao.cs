/*
 * Describes one installed browser for the AbsExplorer family. Check reads the browser's uninstall
 * registry entry to get its display name and executable path, and reports the browser through the
 * callback only when that entry is found. IsPluginExists searches below the install root for a
 * named extension folder. When that folder is absent, Browser swaps the requested address for a
 * store page before passing it to the base class.
 */
using Microsoft.Win32;
using ZaldeZa.Utils;
using System;
using System.IO;
using System.Windows;

namespace ZaldeZa.Explorer
{
    public class ExplorerLieBao:AbsExplorer
    {
        public override string Key
        {
            get
            {
                return "liebao";
            }
        }

        public override bool IsPluginExists {
            get {
                if (string.IsNullOrEmpty(Exe))
                    return false;

                // The search starts at the parent of the executable's folder, so extension folders
                // beside that folder are also found.
                DirectoryInfo rootDir = Directory.GetParent(Exe).Parent;
                DirectoryInfo[] dirs = rootDir.GetDirectories("godlkdppaclmbfdiideoogchdfhhochj", SearchOption.AllDirectories);
                return dirs != null && dirs.Length > 0;
            }
        }

        public override void Browser(string url) {
            url = IsPluginExists ? url : "http://store.liebao.cn/search.html?keyword=%E7%94%B5%E8%A7%86%E6%B4%BE#!godlkdppaclmbfdiideoogchdfhhochj";
            base.Browser(url);
        }

        public override void Check(System.Action<AbsExplorer> callback)
        {
            // With no callback the method returns before DisplayName or Exists is set.
            if(callback==null)
                return;
            this.DisplayName= "猎豹安全浏览器";
            this.Exists = true;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\liebao", false))
                {
                    if (key != null)
                    {
                        this.DisplayName = (string)key.GetValue("DisplayName");
                        string DisplayIcon = (string)key.GetValue("DisplayIcon");
                        // The executable path comes from the icon's folder, so an icon at
                        // C:\x\app.ico gives C:\x\liebao.exe.
                        this.Exe = Directory.GetParent(DisplayIcon) + @"\liebao.exe";
                    }
                    else
                    {
                        this.Exists = false;
                    }
                }

                if (this.Exists)
                {
                    callback(this);
                }
            }
            catch (Exception)
            {
                // Any failure here marks the browser absent and skips the callback. That includes
                // a missing DisplayIcon value, which makes GetParent throw, and an exception
                // thrown by the callback.
                this.Exists = false;
            } 
        }
    }
}
