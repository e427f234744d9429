/*
 * Exercises the object that SkyMediaControl.GetInstance returns, against devices simulated by
 * ControlServer.SetNetwork. Each device is an array of IP, name, MAC, type, supported operations
 * and, for the dongle, an extra sources field. The tests cover search, connecting by address,
 * connect and expansion notifications, play and quality notifications after a push, and the
 * dongle-name check. Notifications are checked right after the call that raises them, without
 * waiting. Each handler is removed again so that a later test getting the same object does not run
 * it.
 */
using System.Collections.Generic;
using System.Threading;
using Control;
using Xunit;
using ZaldeZa.DeviceUtil;

namespace ZaldeZa.Tests
{
    /// <summary>
    /// xUnit runs the classes of this collection one after another, so the network set by
    /// SetNetwork is not changed under a running test.
    /// </summary>
    [Collection("SkyMediaControl")]
    public class SkyMediaControlTests
    {
        private static readonly string[] Dongle = { "127.0.0.2", "Dongle-12345", "00:11:22:33:44:55", "DONGLE", "7", "SOURCE_SD:SOURCE_HD" };
        private static readonly string[] Box = { "127.0.0.3", "Box", "66:77:88:99:AA:BB", "BOX", "1" };

        /// <summary>
        /// Keeps the first five fields and drops the dongle's sources field, so a record compares
        /// with the five values Fields reads from a TransformDevice.
        /// </summary>
        private static string[] Record(string[] f)
        {
            return new[] { f[0], f[1], f[2], f[3], f[4] };
        }

        private static string[] Fields(TransformDevice d)
        {
            // SUPPORT_OP is turned into text to match the string records, for example "7" for the
            // dongle.
            return new[] { d.IP, d.NAME, d.MAC, d.TYPE, d.SUPPORT_OP.ToString() };
        }

        [Fact]
        public void SearchFindsEachDeviceOnTheNetwork()
        {
            ControlServer.SetNetwork(Dongle, Box);
            Assert.Equal(new[] { Record(Dongle), Record(Box) }, SkyMediaControl.GetInstance().SearchDevice().ConvertAll(Fields));
        }

        [Fact]
        public void SearchFindsNoneOnAnEmptyNetwork()
        {
            ControlServer.SetNetwork();
            Assert.Empty(SkyMediaControl.GetInstance().SearchDevice());
        }

        [Fact]
        public void ConnectToAnAddressWithoutDeviceGivesNull()
        {
            ControlServer.SetNetwork(Box);
            Assert.Null(SkyMediaControl.GetInstance().connectDeviceByIp("127.0.0.9"));
        }

        [Fact]
        public void ConnectGivesTheDeviceAndNotifiesOnce()
        {
            ControlServer.SetNetwork(Dongle);
            SkyMediaControl control = SkyMediaControl.GetInstance();
            List<TransformDevice> notified = new List<TransformDevice>();
            // Only connect notifications are kept, so a disconnect notification would not count
            // against the single-entry check below.
            OnConnectNotifyInfo handler = (dev, info, isConnected) => { if (isConnected) notified.Add(dev); };
            control.OnConnectNotifyInfo += handler;
            TransformDevice device = control.connectDeviceByIp("127.0.0.2");
            control.OnConnectNotifyInfo -= handler;
            Assert.Equal(Record(Dongle), Fields(device));
            Assert.Equal(new[] { Record(Dongle) }, notified.ConvertAll(Fields));
        }

        [Fact]
        public void ReconnectWithinTheWaitGivesNoExpansion()
        {
            ControlServer.SetNetwork(Dongle);
            SkyMediaControl control = SkyMediaControl.GetInstance();
            control.connectDeviceByIp("127.0.0.2");
            int expansions = 0;
            OnExpansionNotifyInfo handler = () => expansions++;
            control.OnExpansionNotifyInfo += handler;
            control.disConnectDevice();
            control.connectDeviceByIp("127.0.0.2");
            // The disconnect waits up to five times 4 s for the device to come back.
            Thread.Sleep(22000);
            // The 22 s sleep leaves 2 s beyond that 20 s wait before the count is read.
            control.OnExpansionNotifyInfo -= handler;
            Assert.Equal(0, expansions);
        }

        [Fact]
        public void PushAndPauseChangeThePlayState()
        {
            ControlServer.SetNetwork(Dongle);
            SkyMediaControl control = SkyMediaControl.GetInstance();
            control.connectDeviceByIp("127.0.0.2");
            List<PlayInfo> infos = new List<PlayInfo>();
            OnPlayerNotifyInfo handler = info => infos.Add(info);
            control.OnPlayerNotifyInfo += handler;
            control.pushUnParsedVideo("a", "http://127.0.0.1/a.html");
            control.pushPauseOrResume();
            control.OnPlayerNotifyInfo -= handler;
            Assert.Equal(2, infos.Count);
            Assert.True(infos[0].IsPlaying && !infos[0].IsPaused);
            Assert.True(infos[1].IsPlaying && infos[1].IsPaused);
        }

        [Fact]
        public void DefinitionNotificationGivesSupportedQualities()
        {
            ControlServer.SetNetwork(Dongle);
            SkyMediaControl control = SkyMediaControl.GetInstance();
            control.connectDeviceByIp("127.0.0.2");
            int[] supported = null;
            // Only the last supported array is kept. {0, 1} is expected for the dongle, the only
            // record with a sources field, which lists two sources.
            OnQualityNotifyInfo handler = (current, count, s) => supported = s;
            control.OnQualityNotifyInfo += handler;
            control.pushUnParsedVideo("a", "http://127.0.0.1/a.html");
            control.OnQualityNotifyInfo -= handler;
            Assert.Equal(new[] { 0, 1 }, supported);
        }

        [Fact]
        public void DongleNameEndsInDashAndFiveDigits()
        {
            // Only a dash followed by exactly five digits passes; six digits, a missing dash or
            // null all give false.
            Assert.True(SkyDongleFilter.IsDongle("Dongle-12345"));
            Assert.False(SkyDongleFilter.IsDongle("Dongle-123456"));
            Assert.False(SkyDongleFilter.IsDongle("Dongle12345"));
            Assert.False(SkyDongleFilter.IsDongle(null));
        }
    }
}
