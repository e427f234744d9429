/*
 * AbsExplorer subclasses for IE and two 360 browsers. Each Check sets DisplayName and Exe and
 * invokes the callback only when Exists is true; a null callback returns before any field is set.
 * IE is always reported as present. The 360 browsers read their details through InitProps from the
 * current user's Uninstall key. Their Browser overrides open a 360 extension-store page instead of
 * the given URL when no plugin folder is found under the install directory.
 */
using Microsoft.Win32;
using System;
using System.IO;

namespace ZaldeZa.Explorer
{
    public class ExplorerIE : AbsExplorer
    {
        public override string Key
        {
            get
            {
                return "IEXPLORE.EXE";
            }
        }

        public override void Check(Action<AbsExplorer> callback)
        {
            if (callback == null) return;

            // IE is treated as installed without checking, so the callback below always runs.
            Exists = true;
            DisplayName = "IE浏览器";

            //具体的软件安装位置
            string subKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\IEXPLORE.EXE";
            try
            {
                using (RegistryKey win32Reg = Registry.LocalMachine.OpenSubKey(subKey))
                {
                    // Reads the default value of the App Paths key. A missing key makes OpenSubKey
                    // return null, and the resulting exception is caught, falling back to Key.
                    Exe = (string)win32Reg.GetValue("");
                }
            }
            catch
            {
                Exe = Key;
            }

            if (Exists)
            {
                callback(this);
            }
        }

        public override bool IsPluginExists
        {
            get { return true; }
        }
    }

    public class Explorer360 : AbsExplorer
    {
        public override string Key
        {
            get
            {
                return "360se6";
            }
        }
        public override void Browser(string url)
        {
            // When the plugin folder is absent, the requested URL is dropped and the store page is
            // opened instead.
            url = IsPluginExists ? url : "https://ext.se.360.cn/webstore/detail/pnajkfnpcmdcapgppgafnidilhondgcp";
            base.Browser(url);
        }

        public override void Check(Action<AbsExplorer> callback)
        {
            if (callback == null) return;

            DisplayName = "360安全浏览器";

            string subKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
            try
            {
                // Exceptions from InitProps are dropped, and Check then relies on whatever Exists
                // currently holds.
                InitProps(Registry.CurrentUser, subKey);
            }
            catch (Exception) { }

            if (Exists)
            {
                callback(this);
            }
        }

        public override bool IsPluginExists
        {
            get 
            {
                if (string.IsNullOrEmpty(Exe)) return false;
                // Goes two levels up from the executable. For C:\A\B\app.exe, the search root is
                // C:\A.
                DirectoryInfo dir = Directory.GetParent(Exe).Parent;
                //搜索插件文件夹
                DirectoryInfo[] plugins = dir.GetDirectories("pnajkfnpcmdcapgppgafnidilhondgcp", SearchOption.AllDirectories);
                return plugins != null && plugins.Length > 0;
            }
        }
    }

    public class Explorer360Chrome : AbsExplorer
    {
        public override string Key
        {
            get
            {
                return "360Chrome";
            }
        }
        public override void Browser(string url)
        {
            // Same fallback as Explorer360, but pointing at the Chrome-flavoured extension store.
            url = IsPluginExists ? url : "https://ext.chrome.360.cn/webstore/detail/pnajkfnpcmdcapgppgafnidilhondgcp";
            base.Browser(url);
        }

        public override void Check(Action<AbsExplorer> callback)
        {
            if (callback == null) return;

            DisplayName = "360极速浏览器";

            string subKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
            try
            {
                InitProps(Registry.CurrentUser, subKey);
            }
            catch (Exception) { }

            if (Exists)
            {
                callback(this);
            }
        }

        public override bool IsPluginExists
        {
            get 
            {
                if (string.IsNullOrEmpty(Exe)) return false;
                // Same two-level climb and recursive folder search as Explorer360.IsPluginExists.
                DirectoryInfo dir = Directory.GetParent(Exe).Parent;
                //搜索插件文件夹
                DirectoryInfo[] plugins = dir.GetDirectories("pnajkfnpcmdcapgppgafnidilhondgcp", SearchOption.AllDirectories);
                return plugins != null && plugins.Length > 0;
            }
        }
    }
}
