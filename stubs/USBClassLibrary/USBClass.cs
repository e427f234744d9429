// Stand-in for the USB device library (USBClassLibrary.USBClass): device-change notifications for a window and the lookup of a plugged USB device by VID/PID.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace USBClassLibrary
{
    public class USBClass
    {
        public delegate void USBDeviceEventHandler(object sender, USBDeviceEventArgs e);

        public class USBDeviceEventArgs : EventArgs
        {
        }

        /// <summary>
        /// This struct has no fields in the stub, so nothing about a found device can come back
        /// through it; the library's struct carries the device's details.
        /// </summary>
        public struct DeviceProperties
        {
        }

        public event USBDeviceEventHandler USBDeviceAttached;
        public event USBDeviceEventHandler USBDeviceRemoved;

        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        private const int DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 4;

        /// <summary>
        /// 已插入设备的接口路径（来自到达/移除消息）
        /// </summary>
        private static readonly List<string> attachedDevices = new List<string>();
        private IntPtr notificationHandle = IntPtr.Zero;

        [StructLayout(LayoutKind.Sequential)]
        private struct DevBroadcastDeviceInterface
        {
            public int Size;
            public int DeviceType;
            public int Reserved;
            public Guid ClassGuid;
            public short Name;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, ref DevBroadcastDeviceInterface filter, int flags);

        [DllImport("user32.dll")]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);

        private const int CM_GETIDLIST_FILTER_ENUMERATOR = 0x1;
        private const int CM_GETIDLIST_FILTER_PRESENT = 0x100;
        private const int CR_SUCCESS = 0;

        [DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
        private static extern int CM_Get_Device_ID_List_Size(out int length, string filter, int flags);

        [DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
        private static extern int CM_Get_Device_ID_List(string filter, [Out] char[] buffer, int length, int flags);

        /// <summary>
        /// 注册/注销窗口的设备插拔通知
        /// </summary>
        public bool RegisterForDeviceChange(bool register, IntPtr windowHandle)
        {
            if (!register)
            {
                bool unregistered = notificationHandle != IntPtr.Zero && UnregisterDeviceNotification(notificationHandle);
                notificationHandle = IntPtr.Zero;
                return unregistered;
            }
            DevBroadcastDeviceInterface filter = new DevBroadcastDeviceInterface();
            filter.Size = Marshal.SizeOf(filter);
            filter.DeviceType = DBT_DEVTYP_DEVICEINTERFACE;
            notificationHandle = RegisterDeviceNotification(windowHandle, ref filter, DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
            return notificationHandle != IntPtr.Zero;
        }

        /// <summary>
        /// 处理 WM_DEVICECHANGE：记录设备接口路径并发出插入/拔出事件
        /// </summary>
        public void ProcessWindowsMessage(int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            int change = wParam.ToInt32();
            if (msg != WM_DEVICECHANGE || (change != DBT_DEVICEARRIVAL && change != DBT_DEVICEREMOVECOMPLETE))
            {
                return;
            }
            bool arrival = change == DBT_DEVICEARRIVAL;
            if (lParam != IntPtr.Zero && Marshal.ReadInt32(lParam, 4) == DBT_DEVTYP_DEVICEINTERFACE)
            {
                string path = Marshal.PtrToStringUni(IntPtr.Add(lParam, 28)).ToUpperInvariant();
                lock (attachedDevices)
                {
                    attachedDevices.Remove(path);
                    if (arrival)
                    {
                        attachedDevices.Add(path);
                    }
                }
            }
            USBDeviceEventHandler handler = arrival ? USBDeviceAttached : USBDeviceRemoved;
            if (handler != null)
            {
                handler(this, new USBDeviceEventArgs());
            }
        }

        /// <summary>
        /// 查找已插入的 VID/PID 设备（给出 MI 时须是该接口）
        /// </summary>
        public static bool GetUSBDevice(uint vid, uint pid, ref DeviceProperties properties, bool getComPort, uint? mi)
        {
            // Unlike the library, which fills properties and looks up the COM port when getComPort
            // is set, this stub never writes properties and ignores getComPort. The result only
            // says whether some device ID contains the VID/PID text, plus the MI text when mi is
            // given.
            string id = string.Format("VID_{0:X4}&PID_{1:X4}", vid, pid);
            string iface = mi.HasValue ? string.Format("&MI_{0:X2}", mi.Value) : "";
            string[] present = PresentUSBDevices();
            if (present != null)
            {
                return Array.Exists(present, device => device.Contains(id + iface));
            }
            lock (attachedDevices)
            {
                return attachedDevices.Exists(path => path.Contains(id + iface));
            }
        }

        /// <summary>
        /// 当前存在的 USB 设备实例 ID；无此 API（非 Windows）或查询失败时为 null
        /// </summary>
        private static string[] PresentUSBDevices()
        {
            const int flags = CM_GETIDLIST_FILTER_ENUMERATOR | CM_GETIDLIST_FILTER_PRESENT;
            try
            {
                int length;
                if (CM_Get_Device_ID_List_Size(out length, "USB", flags) != CR_SUCCESS)
                {
                    return null;
                }
                char[] buffer = new char[length];
                if (CM_Get_Device_ID_List("USB", buffer, length, flags) != CR_SUCCESS)
                {
                    return null;
                }
                return new string(buffer).ToUpperInvariant().Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
            }
            catch (DllNotFoundException)
            {
                return null;
            }
            catch (EntryPointNotFoundException)
            {
                return null;
            }
        }
    }
}
