/*
 * Tracks whether a device matching VID with either RockUsbPid or AdbUsbPid is connected, and
 * reports changes through m_DevIsPlugEvent. One shared instance is created lazily under a lock,
 * and its constructor wires the USBClass attach and remove events to handlers. These handlers
 * rescan only when the cached IsDeviceConnected flag could change, and raise the event only when
 * the rescan flips it. OnSourceInitialized must be called with a window source so its messages
 * reach USBClass through WndProc; until then no attach or remove callbacks arrive. GetDeivceStatus
 * reports the current state once, changed or not, for the initial load.
 */
using System;
using System.Timers;

namespace ZaldeZa
{
    public delegate void MonitorDevIsPlugEvent(MonitorDevIsPlugEventArgs e);

    public class MonitorDevIsPlugEventArgs : EventArgs
    {
        public bool IsPlug { set; get; }
        public MonitorDevIsPlugEventArgs(bool isPlug)
        {
            IsPlug = isPlug;
        }

    }

    public class MonitorDevIsPlug
    {
        #region 变量定义
        /// <summary>
        /// 厂商的VID PID usb官网查询获得
        /// </summary>
        public const uint VID = 0x2207;
        public const uint RockUsbPid = 0x292A;
        public const uint AdbUsbPid = 0x0010;
        private USBClassLibrary.USBClass mUSBUtils;
        private static object locker = new object();
        #endregion

        #region 单例模式
        /// <summary>
        /// Private constructor to instantiate the singleton
        /// </summary>
        private MonitorDevIsPlug()
        {
            mUSBUtils = new USBClassLibrary.USBClass();
            this.mUSBUtils.USBDeviceAttached += new USBClassLibrary.USBClass.USBDeviceEventHandler(USBDeviceAttached);
            this.mUSBUtils.USBDeviceRemoved += new USBClassLibrary.USBClass.USBDeviceEventHandler(USBDeviceRemoved);
        }
        private static MonitorDevIsPlug instance = null;

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static MonitorDevIsPlug GetInstance()
        {

            // The lock makes concurrent first calls share one instance, so the USB handlers are
            // wired to only one USBClass.
            lock (locker)
            {
                if (instance == null)
                {
                    instance = new MonitorDevIsPlug();
                }
            }

            return instance;
        }
        #endregion

        #region 创建事件
        public event MonitorDevIsPlugEvent m_DevIsPlugEvent;

        #endregion

        #region 回调函数
        /// <summary>
        /// 有新设备插入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void USBDeviceAttached(object sender, USBClassLibrary.USBClass.USBDeviceEventArgs e)
        {
            // Any attached USB device lands here. While already connected nothing is rescanned, so
            // subscribers only ever see a false-to-true change from this handler.
            if (IsDeviceConnected == false)
            {
                isDeviceConnected();
                if (IsDeviceConnected == true)
                {
                    if (m_DevIsPlugEvent != null)
                    {
                        MonitorDevIsPlugEventArgs eArgs = new MonitorDevIsPlugEventArgs(true);
                        m_DevIsPlugEvent(eArgs);
                    }
                }
            }
        }

        /// <summary>
        /// 有新设备拔出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void USBDeviceRemoved(object sender, USBClassLibrary.USBClass.USBDeviceEventArgs e)
        {
            // Mirrors the attach handler: a removal while disconnected is ignored, and false is
            // raised only when the rescan finds neither product ID.
            if (IsDeviceConnected == true)
            {
                isDeviceConnected();
                if (IsDeviceConnected == false)
                {
                    if (m_DevIsPlugEvent != null)
                    {
                        MonitorDevIsPlugEventArgs eArgs = new MonitorDevIsPlugEventArgs(false);
                        m_DevIsPlugEvent(eArgs);
                    }
                }
            }
        }
        #endregion

        #region External Function
        /// <summary>
        /// 第一次加载App获取设备状态
        /// </summary>
        public void GetDeivceStatus()
        {
            // Refreshes the cached flag before reporting, so later attach and remove handlers
            // compare against this scan.
            isDeviceConnected();
            if (m_DevIsPlugEvent != null)
            {
                MonitorDevIsPlugEventArgs eArgs = new MonitorDevIsPlugEventArgs(IsDeviceConnected);
                m_DevIsPlugEvent(eArgs);
            }
        }
        /// <summary>
        /// Cached result of the last scan. It starts false, so the first attach of any device
        /// triggers a scan.
        /// </summary>
        private bool IsDeviceConnected = false;
        private USBClassLibrary.USBClass.DeviceProperties mDeviceProp;
        public bool isDeviceConnected()
        {
            // The Rock product ID is checked first; the short-circuit || skips the ADB lookup when
            // it matches. mDeviceProp is passed by ref to whichever lookups run.
            IsDeviceConnected = USBClassLibrary.USBClass.GetUSBDevice(VID, RockUsbPid, ref mDeviceProp, false, null) || USBClassLibrary.USBClass.GetUSBDevice(VID, AdbUsbPid, ref mDeviceProp, false, 1);
            return IsDeviceConnected;
        }

        /// <summary>
        /// 初始化监控usb设备
        /// </summary>
        /// <param name="hwndSrouce"></param>
        public void OnSourceInitialized(System.Windows.Interop.HwndSource hwndSrouce)
        {
            // Without this hook, window messages never reach mUSBUtils and the attach and remove
            // handlers never fire.
            hwndSrouce.AddHook(WndProc);
            //注册设备检测
            mUSBUtils.RegisterForDeviceChange(true, hwndSrouce.Handle);
        }

        /// <summary>
        /// 监控USB消息
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wparam"></param>
        /// <param name="lparam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            //处理USB消息
            mUSBUtils.ProcessWindowsMessage(msg, wparam, lparam, ref handled);
            // Returns zero for every message; ProcessWindowsMessage sets whether it counts as handled.
            return IntPtr.Zero;
        }
        #endregion
    }
}
