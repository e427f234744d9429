using System.Collections.Generic;
using Control;
using Xunit;
using ZaldeZa.DeviceUtil;

namespace ZaldeZa.Tests
{
    [Collection("SkyMediaControl")]
    public class SkyMediaControlTests
    {
        private static readonly string[] Dongle = { "127.0.0.2", "Dongle-12345", "00:11:22:33:44:55", "DONGLE", "7", "SOURCE_SD:SOURCE_HD" };
        private static readonly string[] Box = { "127.0.0.3", "Box", "66:77:88:99:AA:BB", "BOX", "1" };

        private static TransformDevice Device(string[] f)
        {
            return new TransformDevice { IP = f[0], NAME = f[1], MAC = f[2], TYPE = f[3], SUPPORT_OP = int.Parse(f[4]) };
        }

        [Fact]
        public void SearchFindsEachDeviceOnTheNetwork()
        {
            ControlServer.SetNetwork(Dongle, Box);
            Assert.Equal(new[] { Device(Dongle), Device(Box) }, SkyMediaControl.GetInstance().SearchDevice());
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
            OnConnectNotifyInfo handler = (dev, info, isConnected) => { if (isConnected) notified.Add(dev); };
            control.OnConnectNotifyInfo += handler;
            TransformDevice device = control.connectDeviceByIp("127.0.0.2");
            control.OnConnectNotifyInfo -= handler;
            Assert.Equal(Device(Dongle), device);
            Assert.Equal(new[] { Device(Dongle) }, notified);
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
            control.pushParseOrResume();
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
            OnQualityNotifyInfo handler = (current, count, s) => supported = s;
            control.OnQualityNotifyInfo += handler;
            control.pushUnParsedVideo("a", "http://127.0.0.1/a.html");
            control.OnQualityNotifyInfo -= handler;
            Assert.Equal(new[] { 0, 1 }, supported);
        }

        [Fact]
        public void DongleNameEndsInDashAndFiveDigits()
        {
            Assert.True(SkyDongleFilter.IsDongle("Dongle-12345"));
            Assert.False(SkyDongleFilter.IsDongle("Dongle-123456"));
            Assert.False(SkyDongleFilter.IsDongle("Dongle12345"));
            Assert.False(SkyDongleFilter.IsDongle(null));
        }
    }
}
