// Stand-in for the device's control library (ControlServer): no device is on the network unless SetNetwork puts one there; the connected device keeps its play state and sends its notifications.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Control
{
    public unsafe class ControlServer
    {
        public delegate void OnNotifyAllInfoEventHander(int currenttime, int totaltime, int volumevalue, byte* mediatype, bool isplay, bool ispause);
        public delegate void OnNotifyCurrentInfoEventHander(int current, int duration);
        public delegate void OnConnectEventHander(byte* info, int len);
        public delegate void OnDisconnectEventHander();
        public delegate void OnNotifyDefinitionInfoEventHander(int currentHD, int sourcecount, byte* definition, byte mediatype);
        public delegate void OnNotifyResourceInfoEventHander(int currentseries, int totalseries, byte* sourceurl, int urllen);

        public static event OnNotifyAllInfoEventHander OnNotifyAllInfo;
        public static event OnNotifyCurrentInfoEventHander OnNotifyCurrentInfo;
        public static event OnConnectEventHander OnConnected;
        public static event OnDisconnectEventHander OnDisconnect;
        public static event OnNotifyDefinitionInfoEventHander OnNotifyDefinitionInfo;
        /// <summary>
        /// 剧集信息来自设备自己的解析服务，这里的设备不发送
        /// </summary>
        #pragma warning disable 67
        public static event OnNotifyResourceInfoEventHander OnNotifyResourceInfo;
        #pragma warning restore 67

        /// <summary>
        /// 网络上的设备：IP、NAME、MAC、TYPE、OP、可选清晰度（如 "SOURCE_SD:SOURCE_HD"）及播放状态
        /// </summary>
        private class Device
        {
            public string[] Fields;
            public int Source, CurrentTime, Volume;
            public byte MediaType;
            public bool IsPlaying, IsPaused;

            public string Record
            {
                get { return string.Join("\r\n", Fields, 0, 5) + "\r\n"; }
            }
        }

        private static readonly List<Device> Network = new List<Device>();
        private Device connected;
        private IntPtr connectedInfo;

        /// <summary>
        /// 设定网络上在线的设备（测试用），每项为 IP、NAME、MAC、TYPE、OP[、清晰度]
        /// </summary>
        public static void SetNetwork(params string[][] devices)
        {
            lock (Network)
            {
                Network.Clear();
                foreach (string[] fields in devices)
                {
                    Network.Add(new Device { Fields = fields });
                }
            }
        }

        public byte* ScanServer(int* count)
        {
            StringBuilder records = new StringBuilder();
            lock (Network)
            {
                foreach (Device device in Network)
                {
                    records.Append(device.Record);
                }
            }
            byte[] bytes = Encoding.UTF8.GetBytes(records.ToString());
            *count = bytes.Length;
            return bytes.Length == 0 ? null : Copy(bytes);
        }

        public void freechar(byte* p)
        {
            Marshal.FreeHGlobal((IntPtr)p);
        }

        /// <summary>
        /// 连接设备；返回的设备信息由本库持有，下次连接或断开时释放
        /// </summary>
        public byte* ConnectServer(byte* ip, int* len)
        {
            string address = Encoding.UTF8.GetString(ip, *len);
            Device device;
            lock (Network)
            {
                device = Network.Find(d => d.Fields[0] == address);
            }
            if (device == null)
            {
                return null;
            }
            byte[] record = Encoding.UTF8.GetBytes(device.Record);
            byte* info;
            lock (this)
            {
                Release();
                connected = device;
                info = Copy(record);
                connectedInfo = (IntPtr)info;
            }
            *len = record.Length;
            OnConnectEventHander handler = OnConnected;
            if (handler != null)
            {
                fixed (byte* p = record)
                {
                    handler(p, record.Length);
                }
            }
            return info;
        }

        public void DisconnectDevice()
        {
            Device device;
            lock (this)
            {
                device = connected;
                connected = null;
                Release();
            }
            OnDisconnectEventHander handler = OnDisconnect;
            if (device != null && handler != null)
            {
                handler();
            }
        }

        /// <summary>
        /// 8：开始播放本机推送的屏幕流；15：停止
        /// </summary>
        public void SendData(int cmd, byte* data, int len)
        {
            if (cmd == 8)
            {
                Change(d => Play(d, 48));
            }
            else if (cmd == 15)
            {
                Change(Stop);
            }
        }

        public void ChangeSourceHD(int definition)
        {
            Device device = Change(d => d.Source = definition, false);
            if (device != null)
            {
                NotifyDefinition(device);
            }
        }

        /// <summary>
        /// 按键与触摸作用于设备画面，设备不回送状态
        /// </summary>
        public void sendRemote_key(int keyaction, int key)
        {
        }

        public void sendTouch_data(int touchType, float x, float y)
        {
        }

        // 推送的 url 与名称不带长度，本库不读取
        public void PushParsedVideo(byte* url, byte* name)
        {
            Change(d => Play(d, 49));
        }

        public void PushUnParsedVideo(byte* url, byte* name)
        {
            Device device = Change(d => Play(d, 48));
            if (device != null)
            {
                NotifyDefinition(device);
            }
        }

        public void PushParsedAudio(byte* url, byte* name)
        {
            Change(d => Play(d, 49));
        }

        public void PushParesdImage(byte* url, byte* name)
        {
            Change(d => Play(d, 50));
        }

        public void PushLive(byte* url, byte* name)
        {
            Change(d => Play(d, 52));
        }

        public void Stop()
        {
            Change(Stop);
        }

        public void PaurseorResume()
        {
            Change(d => d.IsPaused = d.IsPlaying && !d.IsPaused);
        }

        public void Seek(int seekvalue)
        {
            Device device = Change(d => d.CurrentTime = d.IsPlaying ? seekvalue : 0);
            OnNotifyCurrentInfoEventHander handler = OnNotifyCurrentInfo;
            if (device != null && handler != null)
            {
                handler(device.CurrentTime, 0);
            }
        }

        public void SetVolume(int volumevalue)
        {
            Change(d => d.Volume = volumevalue);
        }

        public void GetMediaInfo()
        {
            Change(null);
        }

        private static void Play(Device device, byte mediaType)
        {
            device.MediaType = mediaType;
            device.IsPlaying = true;
            device.IsPaused = false;
            device.CurrentTime = 0;
        }

        private static void Stop(Device device)
        {
            device.IsPlaying = false;
            device.IsPaused = false;
            device.CurrentTime = 0;
        }

        /// <summary>
        /// 修改已连接设备的播放状态，并按设备的方式回送全部状态（时长未知为 0）
        /// </summary>
        private Device Change(Action<Device> change, bool notify = true)
        {
            Device device = connected;
            if (device == null)
            {
                return null;
            }
            int time, volume;
            byte mediaType;
            bool playing, paused;
            lock (device)
            {
                if (change != null)
                {
                    change(device);
                }
                time = device.CurrentTime;
                volume = device.Volume;
                mediaType = device.MediaType;
                playing = device.IsPlaying;
                paused = device.IsPaused;
            }
            OnNotifyAllInfoEventHander handler = OnNotifyAllInfo;
            if (notify && handler != null)
            {
                handler(time, 0, volume, &mediaType, playing, paused);
            }
            return device;
        }

        private static void NotifyDefinition(Device device)
        {
            string sources = device.Fields.Length > 5 ? device.Fields[5] : "";
            OnNotifyDefinitionInfoEventHander handler = OnNotifyDefinitionInfo;
            if (sources.Length == 0 || handler == null)
            {
                return;
            }
            fixed (byte* p = Encoding.UTF8.GetBytes(sources + "\0"))
            {
                handler(device.Source, sources.Split(':').Length, p, device.MediaType);
            }
        }

        private static byte* Copy(byte[] bytes)
        {
            IntPtr p = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, p, bytes.Length);
            return (byte*)p;
        }

        private void Release()
        {
            if (connectedInfo != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(connectedInfo);
                connectedInfo = IntPtr.Zero;
            }
        }
    }
}
