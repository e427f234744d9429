/*
 * Checks that adding a scan replaces the earlier device list, keeps one entry per SSID with its
 * strongest level and orders entries strongest first.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ZaldeZa.Tests
{
    public class WifiSettingTests
    {
        [Fact]
        public void AddWifiDeviceKeepsEachSsidOnceStrongestFirst()
        {
            WifiSettingData data = new WifiSettingData();
            data.AddWifiDevice(new List<WifiDevice> { new WifiDevice { Ssid = "old", Level = "5" } });

            data.AddWifiDevice(new List<WifiDevice>
            {
                new WifiDevice { Ssid = "home", Level = "2" },
                new WifiDevice { Ssid = "office", Level = "5" },
                new WifiDevice { Ssid = "home", Level = "4" },
            });

            // "old" is gone, so each call replaces the list; home appears once, after office at
            // level 5.
            Assert.Equal(new[] { "office", "home" }, data.WifiDevices.Select(d => d.Ssid));
            // The duplicate home keeps level 4, not 2.
            Assert.Equal("4", data.WifiDevices[1].Level);
        }
    }
}
