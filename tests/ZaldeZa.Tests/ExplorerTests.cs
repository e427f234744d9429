/*
 * Writes a fake uninstall entry under HKCU\Software\ZaldeZaTests\Uninstall and lets Explorer360
 * read it through its protected InitProps, then removes the test keys. A "360se6" entry must give
 * Exists and the exe path, and a "360Chrome" entry must not be taken.
 */
using Microsoft.Win32;
using Xunit;
using ZaldeZa.Explorer;

namespace ZaldeZa.Tests
{
    public class ExplorerTests
    {
        private const string Root = @"Software\ZaldeZaTests";
        private const string Uninstall = Root + @"\Uninstall";

        private class Explorer360Probe : Explorer360
        {
            public void Init()
            {
                InitProps(Registry.CurrentUser, Uninstall);
            }
        }

        private static Explorer360Probe Probe(string installedKey)
        {
            Registry.CurrentUser.DeleteSubKeyTree(Uninstall, false);
            using (RegistryKey app = Registry.CurrentUser.CreateSubKey(Uninstall + @"\" + installedKey))
            {
                // From this DisplayIcon, with its quotes and ",0" icon index, Exe is expected to
                // be the bare path C:\360\360se6\Application\360se.exe.
                app.SetValue("DisplayIcon", "\"C:\\360\\360se6\\Application\\360se.exe\",0");
            }
            Explorer360Probe probe = new Explorer360Probe();
            probe.Init();
            Registry.CurrentUser.DeleteSubKeyTree(Root, false);
            return probe;
        }

        [Fact]
        public void InstalledBrowserGivesExistsAndExe()
        {
            Explorer360Probe probe = Probe("360se6");
            Assert.True(probe.Exists);
            Assert.Equal("C:\\360\\360se6\\Application\\360se.exe", probe.Exe);
        }

        [Fact]
        public void OtherBrowserIsNotTaken()
        {
            Assert.False(Probe("360Chrome").Exists);
        }
    }
}
