/*
 * Wraps a native ControlServer as a process-wide singleton that finds a media receiver device,
 * connects to it and drives it. Commands go out by pinning managed strings and passing raw
 * pointers. Native byte buffers of CRLF-separated fields are turned into TransformDevice objects.
 * The server's static callbacks are relayed to this class's own events. The constructor attaches
 * the private handlers to ControlServer's static events, so nothing is relayed until GetInstance
 * has been called once. CurrentDevice holds the device from the latest connect reply or connect
 * callback, and TmpCurrentDevice holds the one last announced through OnConnectNotifyInfo; the
 * disconnect handler compares the two to tell a quick reconnect from a lost device.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using ZaldeZa.Media.Client;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using ZaldeZa.Media.Server;
using System.Threading;
using System.Security.Policy;
using Control.Utils;
using Control;
namespace ZaldeZa.DeviceUtil
{
    public class SkyMediaControl
    {
        /// <summary>
        /// The single instance is created lazily by GetInstance under locker and is never replaced
        /// once set.
        /// </summary>
        static SkyMediaControl Instance = null;
        static object locker = new object();

        /// <summary>
        /// Command codes passed as the first argument of controlServer.SendData by StopPushScreen
        /// and StartSendScreen.
        /// </summary>
        public const int stopscreen = 15;
        public const int startscreen = 8;

        #region property
        /// <summary>
        /// Device last announced as connected. OnDevConnected skips a repeat notification when a
        /// newly reported device matches it by MAC and IP. It is cleared by connectDeviceByIp and
        /// after a disconnect that is not followed by a matching reconnect. It is read from the
        /// background watcher thread.
        /// </summary>
        volatile TransformDevice TmpCurrentDevice = null;
        private volatile TransformDevice CurrentDevice = null;//当前连接设备

        /// <summary>
        /// Multicast delegates behind the public events below. Each relay method checks its field
        /// for null, so with no subscriber the callback is simply dropped.
        /// </summary>
        OnPlayerNotifyInfo playerNotifyHandler;
        OnConnectNotifyInfo connectNotifyHandler;
        OnPlayerNotifyCurrentInfo playerCurrentNotifyHandler;
        OnQualityNotifyInfo qualityNotifyHandler;
        OnResourceNotifyInfo resourceNotifyHandler;
        OnExpansionNotifyInfo expansionNotifyHandler;
        public ControlServer controlServer { get; private set; }

        /// <summary>
        /// Names that ControlServer_OnNotifyDefinitionInfo parses from the device's colon-separated
        /// definition list; subscribers receive their numeric values.
        /// </summary>
        private enum VideoDefinition
        {
            /// <summary>
            /// 标清码率
            /// </summary>
            SOURCE_SD = 0,
            /// <summary>
            /// 高清码率
            /// </summary>
            SOURCE_HD = 1,
            /// <summary>
            /// 超清码率 
            /// </summary>
            SOURCE_UD = 2,
        }

        #endregion

        /// <summary>
        /// Runs only once, through GetInstance. The handlers are attached to ControlServer's static
        /// events, so they get callbacks at type level rather than from this instance only, and
        /// they are never detached.
        /// </summary>
        private unsafe SkyMediaControl()
        {
            controlServer = new ControlServer();
            Thread.Sleep(200);
            ControlServer.OnNotifyAllInfo += new ControlServer.OnNotifyAllInfoEventHander(Player_OnNotifyAllInfo);
            ControlServer.OnNotifyCurrentInfo += new ControlServer.OnNotifyCurrentInfoEventHander(Player_OnNotifyCurrentInfo);
            ControlServer.OnConnected += new ControlServer.OnConnectEventHander(OnDevConnected);
            ControlServer.OnDisconnect += new ControlServer.OnDisconnectEventHander(OnDevDisConnected);
            ControlServer.OnNotifyDefinitionInfo += new ControlServer.OnNotifyDefinitionInfoEventHander(ControlServer_OnNotifyDefinitionInfo);
            ControlServer.OnNotifyResourceInfo += new ControlServer.OnNotifyResourceInfoEventHander(ControlServer_OnNotifyResourceInfo);
        }

        /// <summary>
        /// The null check and the creation both happen inside the lock, so concurrent first calls
        /// share one instance; every later call still takes the lock.
        /// </summary>
        public static SkyMediaControl GetInstance() 
        {
            lock (locker)
            {
                if (Instance == null)
                {
                    Instance = new SkyMediaControl();
                }
            }
            return Instance;
        }

        
        #region 拉流
        /// <summary>
        /// 拉流控制指令 Start PullScreenTransform
        /// </summary>
        /// <param name="toIp"></param>
        public void StartSendScreen(IPAddress toIp)
        {
            // The payload is the command name, a slash, the target IP, a colon and
            // RtspServer.RtspPort; for example, address A.B.C.D and port P give
            // REMOTEPLAYERSTART/A.B.C.D:P after the prefix.
            string s = "com.brasatornj.REMOTEPLAYERSTART/" + toIp + ":" + RtspServer.RtspPort;
            Byte[] m = System.Text.Encoding.UTF8.GetBytes(s);
            unsafe
            {
                fixed (byte* p = m)
                {
                    // The pointer is valid only while the fixed block runs, so the array stays
                    // pinned just for this call.
                    controlServer.SendData(startscreen, p, s.Length);
                }
            }
        }

        /// <summary>
        /// 拉流控制指令 Stop PullScreenTransform
        /// </summary>
        public void StopPushScreen()
        {
            Byte[] m = System.Text.Encoding.UTF8.GetBytes("11");
            unsafe
            {
                fixed (byte* p = m)
                {
                    // Sends the two bytes of the text 11 together with the stop command code.
                    controlServer.SendData(stopscreen, p, 2);
                }
            }
        }
        #endregion

        /// <summary>
        /// 切清晰度
        /// </summary>
        /// <param name="definition"></param>
        public void ChangeSource(int definition) 
        {
            controlServer.ChangeSourceHD(definition);
        }

        /// <summary>
        /// 摇杆事件
        /// </summary>
        /// <param name="keyaction"></param>
        /// <param name="key"></param>
        public void simulate_KeyEvent(int keyaction, int key) 
        {
            controlServer.sendRemote_key(keyaction, key);
        }

        /// <summary>
        /// 触摸事件
        /// </summary>
        /// <param name="touchType"> -1：start; 1：end; 0：track; </param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void simulate_TouchEvent(int touchType, float x, float y) 
        {
            controlServer.sendTouch_data(touchType, x, y);
        }

        #region device 
        /// <summary>
        /// ScanServer writes the byte length of its native result into count. An empty scan returns
        /// an empty list without calling freechar.
        /// </summary>
        public unsafe List<TransformDevice> SearchDevice()
        {
            List<TransformDevice> devList = new List<TransformDevice>();

            int count;
            byte* pDevice = controlServer.ScanServer(&count);
            if (count == 0)
            {
                return devList;
            }

            // Bytes are copied into a managed array before freechar releases the native buffer, so
            // pDevice must not be read after that release.
            byte[] tmpArray = new byte[count];
            for (int i = 0; i < count; i++)
            {
                tmpArray[i] = pDevice[i];
            }
            controlServer.freechar(pDevice);
            string tmpString = System.Text.Encoding.UTF8.GetString(tmpArray);

            // Trailing whitespace is trimmed so a final CRLF does not leave an empty record. Each
            // device takes five consecutive lines, which is why the loop steps by five; for
            // example, ten lines give two devices, starting at indexes 0 and 5.
            string[] tmpDevInfos = Regex.Split(tmpString.TrimEnd(), "\r\n", RegexOptions.IgnoreCase);
            count = tmpDevInfos.Length;
            for (int i = 0; i < count; i+=5) 
            {
                TransformDevice tmpT = ToDevice(tmpDevInfos, i);
                devList.Add(tmpT);
            }
            return devList;
        }

        /// <summary>
        /// 当前连接设备的IP
        /// </summary>
        public String RemoteIP
        {
            // Falls back to the loopback literal when no device is connected, so callers always
            // get a string.
            get
            {
                if (CurrentDevice != null)
                {
                    return CurrentDevice.IP;
                }
                return "127.0.0.1";
            }
        }

        /// <summary>
        /// Clearing TmpCurrentDevice first makes the next OnDevConnected callback announce the
        /// device, even if it matches the one announced before.
        /// </summary>
        public unsafe TransformDevice connectDeviceByIp(String ip) 
        {
            TmpCurrentDevice = null;
            byte[] tmpArray = System.Text.Encoding.UTF8.GetBytes(ip);
            int len = tmpArray.Length;

            byte* devInfo = null;
            fixed(byte* tmpPtr = tmpArray)
            {
                // len goes in as the byte length of the IP and comes back as the length of the
                // returned device info. A null result returns null and leaves CurrentDevice
                // unchanged.
                devInfo = controlServer.ConnectServer(tmpPtr, &len);
            }
            if (devInfo == null) 
            {
                return null;
            }
            
            byte[] tmpDevInfo = new byte[len];
            for (int i = 0; i < len; i++)
            {
                tmpDevInfo[i] = devInfo[i];
            }

            String tmpStrDevInfo = System.Text.Encoding.UTF8.GetString(tmpDevInfo);
            // The connect reply holds a single record, so ToDevice reads it from index 0.
            string[] tmpS = Regex.Split(tmpStrDevInfo.TrimEnd(), "\r\n", RegexOptions.IgnoreCase);

            CurrentDevice = ToDevice(tmpS, 0);
            return CurrentDevice;
        }

        /// <summary>
        /// Reads five consecutive lines starting at i, in the order IP, name, MAC, type and a
        /// numeric capability. A non-numeric capability leaves SUPPORT_OP at 0, because TryParse
        /// sets its out value to zero on failure.
        /// </summary>
        private static TransformDevice ToDevice(string[] devStrings, int i)
        {
            TransformDevice tmpDev = new TransformDevice();
            tmpDev.IP = devStrings[i];
            tmpDev.NAME = devStrings[i + 1];
            tmpDev.MAC = devStrings[i + 2];
            tmpDev.TYPE = devStrings[i + 3];

            int tmpIop = 0;
            int.TryParse(devStrings[i+4], out tmpIop);
            tmpDev.SUPPORT_OP = tmpIop;
            return tmpDev;
        }
        #endregion 

        #region 推送 parsed video unparsedvideo parsedaudio parseimage
        /// <summary>
        /// All push methods follow one pattern: the URL and name are UTF-8 encoded with no
        /// terminator and pinned together for a single ControlServer call. A null name is sent as
        /// the literal text null, and a null url makes GetBytes throw.
        /// </summary>
        public unsafe void pushParsedVideo(string name, string url) 
        {
            byte[] srcb = System.Text.Encoding.UTF8.GetBytes(url);
            byte[] nameb = (name == null) ? System.Text.Encoding.UTF8.GetBytes("null") : System.Text.Encoding.UTF8.GetBytes(name);

            fixed (byte* bp = srcb) 
            {
                fixed (byte* nameP_ = nameb)
                {
                    controlServer.PushParsedVideo(bp, nameP_);
                }
            }
        }

        public unsafe void pushUnParsedVideo(string name, string url) 
        {
            byte[] srcb = System.Text.Encoding.UTF8.GetBytes(url);
            byte[] nameb = (name == null) ? System.Text.Encoding.UTF8.GetBytes("null") : System.Text.Encoding.UTF8.GetBytes(name);

            fixed (byte* bp = srcb) 
            {
                fixed (byte* nameP_ = nameb)
                {
                    controlServer.PushUnParsedVideo(bp, nameP_);
                }
            }
        }

        public unsafe void pushParsedAudio(string name, string url) 
        {
            byte[] srcb = System.Text.Encoding.UTF8.GetBytes(url);
            byte[] nameb = (name == null) ? System.Text.Encoding.UTF8.GetBytes("null") : System.Text.Encoding.UTF8.GetBytes(name);

            fixed (byte* bp = srcb) 
            {
                fixed (byte* nameP_ = nameb)
                {
                    controlServer.PushParsedAudio(bp, nameP_);
                }
            }
        }

        public unsafe void pushParsedImage(string name, string url)
        {
            byte[] srcb = System.Text.Encoding.UTF8.GetBytes(url);
            byte[] nameb = (name == null) ? System.Text.Encoding.UTF8.GetBytes("null") : System.Text.Encoding.UTF8.GetBytes(name);
            fixed (byte* bp = srcb)
            {
                fixed (byte* nameP_ = nameb)
                {
                    controlServer.PushParesdImage(bp, nameP_);
                }
            }
        }

        /// <summary>
        /// Same pattern as the other push methods, but the call goes to PushLive.
        /// </summary>
        public unsafe void pushLiveVideo(string name, string url) 
        {
            byte[] urlArray = System.Text.Encoding.UTF8.GetBytes(url);
            byte[] nameArray = (name == null) ? System.Text.Encoding.UTF8.GetBytes("null") : System.Text.Encoding.UTF8.GetBytes(name);

            fixed (byte* bp = urlArray)
            {
                fixed (byte* nameP_ = nameArray)
                {
                    controlServer.PushLive(bp, nameP_);
                }
            }
        }

        /// <summary>
        /// 停止播放
        /// </summary>
        public void pushStop() 
        {
            controlServer.Stop();
        }

        #endregion

        #region 播放控制 暂停/播放 断开 seek setVolume
        /// <summary>
        /// 暂停/播放
        /// </summary>
        public void pushPauseOrResume() 
        {
            controlServer.PaurseorResume();
        }

        /// <summary>
        /// 断开设备
        /// </summary>
        public void disConnectDevice() 
        {
            controlServer.DisconnectDevice();
        }

        /// <summary>
        /// 快进
        /// </summary>
        /// <param name="seekvalue"></param>
        public void pushSeek(int seekvalue) 
        {
            controlServer.Seek(seekvalue);
        }

        /// <summary>
        /// 音量
        /// </summary>
        /// <param name="volumevalue"></param>
        public void pushSetVolume(int volumevalue) 
        {
            controlServer.SetVolume(volumevalue);
        }

        /// <summary>
        /// 获取媒体信息
        /// </summary>
        public void GetMediaInfo() 
        {
            controlServer.GetMediaInfo();
        }
        #endregion

        #region IControlClientSocketClient Members
        /// <summary>
        /// The custom accessors keep subscribers in playerNotifyHandler, so the native callback can
        /// test it for null before building a PlayInfo.
        /// </summary>
        public event OnPlayerNotifyInfo OnPlayerNotifyInfo
        {
            add { playerNotifyHandler = (OnPlayerNotifyInfo)Delegate.Combine(playerNotifyHandler, value); }
            remove { playerNotifyHandler = (OnPlayerNotifyInfo)Delegate.Remove(playerNotifyHandler, value); }
        }

        /// <summary>
        /// Copies the native status into a PlayInfo. mediatype is dereferenced as a single byte, so
        /// only its first byte reaches MediaType.
        /// </summary>
        private unsafe void Player_OnNotifyAllInfo(int currenttime, int totaltime, int volumevalue, byte* mediatype, bool isplay, bool ispause) 
        {
            if (playerNotifyHandler != null)
            {
                PlayInfo info = new PlayInfo();
                info.CurrentTime = currenttime;
                info.IsPlaying = isplay;
                info.Duration = totaltime;
                info.Volume = volumevalue;
                info.MediaType = *mediatype;
                info.IsPaused = ispause;
                playerNotifyHandler(info);
            }
        }

        public event OnConnectNotifyInfo OnConnectNotifyInfo
        {
            add { connectNotifyHandler = (OnConnectNotifyInfo)Delegate.Combine(connectNotifyHandler, value); }
            remove { connectNotifyHandler = (OnConnectNotifyInfo)Delegate.Remove(connectNotifyHandler, value); }
        }

        /// <summary>
        /// 连接设备后，服务器返回有关设备的信息
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="connectinfo"></param>
        /// <param name="isconnected"></param>
        public void OnConnect_NotifyInfo(TransformDevice dev, string connectinfo, bool isconnected)
        {
            if (connectNotifyHandler != null)
            {
                connectNotifyHandler(dev, connectinfo, isconnected);
            }
        } 

        public event OnPlayerNotifyCurrentInfo OnPlayerNotifyCurrentInfo
        {
            add { playerCurrentNotifyHandler = (OnPlayerNotifyCurrentInfo)Delegate.Combine(playerCurrentNotifyHandler, value); }
            remove { playerCurrentNotifyHandler = (OnPlayerNotifyCurrentInfo)Delegate.Remove(playerCurrentNotifyHandler, value); }
        }

        private void Player_OnNotifyCurrentInfo(int current, int duration) 
        {
            if (playerCurrentNotifyHandler != null) 
            {
                playerCurrentNotifyHandler(current, duration);
            }
        }

        /// <summary>
        /// 清晰度信息回调
        /// </summary>
        public event OnQualityNotifyInfo OnQualityNotifyInfo
        {
            add { qualityNotifyHandler = (OnQualityNotifyInfo)Delegate.Combine(qualityNotifyHandler, value); }
            remove { qualityNotifyHandler = (OnQualityNotifyInfo)Delegate.Remove(qualityNotifyHandler, value); }
        }

        /// <summary>
        /// The definition list arrives as a NUL-terminated byte string of at most 50 bytes. Copying
        /// stops at the first zero byte or after 50 bytes, whichever comes first.
        /// </summary>
        private unsafe void ControlServer_OnNotifyDefinitionInfo(int currentHD, int sourcecount, byte* definition, byte mediatype)
        {
            try
            {
                byte[] defarray = new byte[50];
                int index = 0;
                for (; index < 50; ++index)
                {
                    if (definition[index] == 0)
                        break;

                    defarray[index] = definition[index];
                }

                String definitionInfos = System.Text.Encoding.UTF8.GetString(defarray, 0, index);
                // Example: SOURCE_SD:SOURCE_HD splits into SOURCE_SD and SOURCE_HD and then
                // becomes supported = [0, 1]. Empty pieces from doubled or trailing colons are
                // dropped.
                String[] sourceNames = definitionInfos.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                int[] supported = new int[sourceNames.Length];
                for (int i = 0; i < sourceNames.Length; ++i)
                {
                    supported[i] = -1;
                }
                for (int i = 0; i < sourceNames.Length; ++i)
                {
                    // An unknown name makes Enum.Parse throw, and the empty catch then drops the
                    // whole notification, so subscribers get nothing rather than a partial list.
                    VideoDefinition definitionItem = (VideoDefinition)Enum.Parse(typeof(VideoDefinition), sourceNames[i]);
                    supported[i] = (int)definitionItem;
                }

                if (qualityNotifyHandler != null)
                    qualityNotifyHandler(currentHD, sourcecount, supported);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 资源信息回调
        /// </summary>
        public event OnResourceNotifyInfo OnResourceNotifyInfo
        {
            add { resourceNotifyHandler = (OnResourceNotifyInfo)Delegate.Combine(resourceNotifyHandler, value); }
            remove { resourceNotifyHandler = (OnResourceNotifyInfo)Delegate.Remove(resourceNotifyHandler, value); }
        }

        /// <summary>
        /// 服务端切换到正常解析播放状态时会调用该方法
        /// </summary>
        /// <param name="currentseries"></param>
        /// <param name="totalseries"></param>
        /// <param name="sourceurl"></param>
        /// <param name="urllen"></param>
        private unsafe void ControlServer_OnNotifyResourceInfo(int currentseries, int totalseries, byte* sourceurl, int urllen)
        {
            // Nothing is copied when no one subscribes or when the length is not positive.
            if (resourceNotifyHandler == null)
                return;

            if (urllen <= 0)
                return;
            try
            {
                byte[] sourceurlarray = new byte[urllen];
                int index = 0;
                for (; index < urllen; ++index)
                {
                    sourceurlarray[index] = sourceurl[index];
                }

                String sourceUrl = System.Text.Encoding.UTF8.GetString(sourceurlarray);
                // Turns the device's series number into a zero-based index clamped at zero: 3
                // becomes 2, while 1 and 0 both become 0.
                currentseries = (currentseries - 1) < 0 ? 0 : (currentseries - 1);
                if (resourceNotifyHandler != null)
                    resourceNotifyHandler(currentseries, totalseries, sourceUrl);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region 基于设备状态处理
        /// <summary>
        /// 设备连接
        /// </summary>
        /// <param name="info"></param>
        /// <param name="len"></param>
        private unsafe void OnDevConnected(byte* info, int len)
        {
            byte[] tmpArray = new byte[len];
            for (int i = 0; i < len; i++)
            {
                tmpArray[i] = info[i];
            }

            string tmpsinfo = System.Text.Encoding.UTF8.GetString(tmpArray);
            string[] tmpS = Regex.Split(tmpsinfo.TrimEnd(), "\r\n", RegexOptions.IgnoreCase);

            CurrentDevice = ToDevice(tmpS, 0);

            if (CurrentDevice != null)
            {
                if (TmpCurrentDevice == null
                    || CurrentDevice.MAC != TmpCurrentDevice.MAC
                    || CurrentDevice.IP != TmpCurrentDevice.IP)
                {
                    TmpCurrentDevice = CurrentDevice;
                    OnConnect_NotifyInfo(CurrentDevice, "已连接", true);
                }
            }
        }

        /// <summary>
        /// 设备断开
        /// </summary>
        private void OnDevDisConnected()
        {
            // Subscribers receive the device that was connected, before CurrentDevice is cleared.
            OnConnect_NotifyInfo(CurrentDevice, "已断开", false);
            CurrentDevice = null;
            // A background watcher waits for a reconnect. It checks up to five times with a 4 s
            // sleep after each check, about 20 s in all, and stops early once CurrentDevice equals
            // TmpCurrentDevice by Equals.
            new Thread((ThreadStart)delegate
                {
                    int count = 0;
                    while (true)
                    {
                        ++count;
                        if (count > 5 || Equals(CurrentDevice, TmpCurrentDevice))
                            break;
                        Thread.Sleep(4000);
                    }
                    // If no matching reconnect arrived, the announced device is forgotten and
                    // OnExpansionNotifyInfo is raised; when they match, nothing is raised here.
                    if (!Equals(TmpCurrentDevice, CurrentDevice))
                    {
                        TmpCurrentDevice = null;
                        OnExpansion_NotifyInfo();
                    }
                    return;
                })
            { IsBackground = true }.Start();
        }
        #endregion

        #region IControlClientSocketClient Members

        public event OnExpansionNotifyInfo OnExpansionNotifyInfo
        {
            add
            {
                expansionNotifyHandler = (OnExpansionNotifyInfo)Delegate.Combine(expansionNotifyHandler, value);
            }
            remove
            {
                expansionNotifyHandler = (OnExpansionNotifyInfo)Delegate.Remove(expansionNotifyHandler, value);
            }
        }

        /// <summary>
        /// 设备扩屏
        /// </summary>
        public void OnExpansion_NotifyInfo()
        {
            // Within this class it is raised only by the disconnect watcher; being public, outside
            // callers can raise it too.
            if (expansionNotifyHandler != null)
            {
                expansionNotifyHandler();
            }
        }
        #endregion
   }

}
