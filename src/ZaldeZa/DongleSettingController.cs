/*
 * Finds nearby dongles and connects to the one the user picks. A search runs on a BackgroundWorker
 * and merges devices reported by the SkyMediaControl singleton with Wi-Fi networks whose SSID
 * passes SkyDongleFilter. A connect runs on its own background thread and branches on the device's
 * IP. A Wi-Fi dongle gets a profile built from its SSID and a password (derived from the SSID, or
 * typed in a dialog), then the media link is rebuilt through ReconnectDongle; any other device is
 * connected by IP directly. Each success stores the device in the shared DongleSearchData. mView
 * is assigned only by SearchDevice, so a search must run before ConnectDevice.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using NativeWifi;
using ZaldeZa.DeviceUtil;
using ZaldeZa.Utils;
using log4net;

namespace ZaldeZa
{
    public class DongleSettingController
    {
        private const string LogFlag = "DongleSettingController.cs";

        /// <summary>
        /// Set by the first SearchDevice call; ConnectDevice uses it for the list selection and the
        /// dialog dispatcher.
        /// </summary>
        private DonglesearchItem mView;
        /// <summary>
        /// Created lazily by whichever of connectByWifi or SearchDeviceByWifi runs first, then
        /// shared by both.
        /// </summary>
        private WlanClient client;
        private DongleSearchData mDongleSettingData;

        private Thread ConnectThread;

        public System.ComponentModel.BackgroundWorker worker;

        private InputPasswordWindow inputpasswordwin;
        private string wifiPassword;
        private static readonly ILog LOG = LogManager.GetLogger(typeof(DongleSettingController));

        public DongleSettingController(ref DongleSearchData data)
        {
            mDongleSettingData = data;

        }

        /// <summary>
        /// 把SSID转化成字符串中
        /// </summary>
        /// <param name="ssid"></param>
        /// <returns></returns>
        public string GetStringForSSID(Wlan.Dot11Ssid ssid)
        {
            // Decodes only the first SSIDLength bytes, because the rest of the SSID buffer is
            // padding.
            return System.Text.Encoding.ASCII.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
        }

        /// <summary>
        /// 注册连接设备事件
        /// </summary>
        /// <param name="device"></param>
        /// <param name="selectindex"></param>
        public void ConnectDevice(TransformDevice device,int selectindex,ConnectCompletedEventHandler completedHandler)
        {
            // Starting a new connect while one is running aborts the old thread, after restoring
            // the list selection to the newly chosen index.
            if (ConnectThread!=null&&ConnectThread.IsAlive)
            {
                mView.DeviceList.SelectedIndex = selectindex;
                ConnectThread.Abort();
            }
            ConnectThread = new Thread(() =>
            {
                ConnectResult connectresult;
                // Wi-Fi dongles are recognised by this fixed IP, which ToDevice gives to every
                // network found by the Wi-Fi scan.
                if (device.IP.Equals("192.168.49.1"))
                {
                    connectresult = connectDeviceByWifi(device);
                    //如果设备没有保存wifi 就显示输入密码窗口
                    if (connectresult == ConnectResult.nopassword)
                    {
                        bool entered = false;
                        mView.Dispatcher.Invoke(new Action(() =>
                        {
                            inputpasswordwin = new InputPasswordWindow();
                            // The dialog fills wifiPassword by ref; a null result from Show counts
                            // as cancelled, and then the nopassword result is reported unchanged.
                            entered = inputpasswordwin.Show(device.NAME,ref wifiPassword).GetValueOrDefault();
                        }));
                        // Only the dialog runs on the UI thread; the connect stays on this thread.
                        if (entered)
                        {
                            connectresult = connectDeviceByWifi(device, wifiPassword);
                        }
                    }
                }
                else
                {
                    connectresult = connectDeviceByDll(device);
                }
                // The handler runs on this worker thread, so it must marshal any UI work itself.
                completedHandler(connectresult);
            })
            { IsBackground = true };
            ConnectThread.Start();
        }

        //产生default模式的wifi密码
        public string GetPassword(string ssid)
        {
                ssid = ssid.Substring(ssid.Length - 4, 4);
                long num = long.Parse(ssid) * long.Parse(ssid);
                if (num < 10000000)
                {
                    num += 10000000;
                }
                return num.ToString();
            
     
        }


      
        public ConnectResult connectDeviceByWifi(TransformDevice transformdevice,string password=null)
        {
           
                if (transformdevice == null)
                {
                    return ConnectResult.failed;
                }
                // A null or empty password means the derived one; anything else is used as typed.
                if (string.IsNullOrEmpty(password))
                {
                    return connectByWifi(transformdevice.NAME, GetPassword(transformdevice.NAME));
                }
                else
                {
                    //手动输入的密码连接
                    return connectByWifi(transformdevice.NAME, password);
                }
            

        }

        public ConnectResult connectDeviceByDll(TransformDevice transformdevice)
        {
            if (transformdevice == null)
            {
                return ConnectResult.failed;
            }
            return connectByIpWorker(transformdevice.IP);
        }


        /// <summary>
        /// Used after the Wi-Fi link is up: it drops any media connection, waits two seconds, then
        /// reconnects by the dongle's fixed IP. The device is stored only if the connection
        /// succeeds.
        /// </summary>
        public ConnectResult ReconnectDongle()
        {
            
            //连接前断开之前的连接
            SkyMediaControl.GetInstance().disConnectDevice();
            
            Thread.Sleep(2000);
            TransformDevice newdevice = SkyMediaControl.GetInstance().connectDeviceByIp("192.168.49.1");
            if (newdevice != null) {
                mDongleSettingData.CurrentDevice = newdevice;
                return ConnectResult.success; 
            }
            return ConnectResult.failed;
        }


        /// <summary>
        /// 通过wifi方式进行连接
        /// </summary>
        /// <param name="ssid"></param>
        /// <param name="password"></param>
        public ConnectResult connectByWifi(string ssid, string password)
        {
            // Scans every wireless interface for the SSID. If the network is already connected, it
            // skips the profile step. Otherwise it remembers the interface; the break leaves only
            // the inner loop, so a later interface that also sees the SSID replaces an earlier
            // one.
            WlanClient.WlanInterface targetwifi = null;  
            if (client == null)
            {
                client = new WlanClient();
            }
            string profilexml = string.Format(TransformDevice.profilexml, System.Security.SecurityElement.Escape(ssid), System.Security.SecurityElement.Escape(password));
            try
            {
              
                foreach (WlanClient.WlanInterface wlanIface in client.Interfaces)
                {
                    Wlan.WlanAvailableNetwork[] availableNetList = wlanIface.GetAvailableNetworkList(0);
                    foreach (Wlan.WlanAvailableNetwork availableNet in availableNetList)
                    {
                        if (GetStringForSSID(availableNet.dot11Ssid) == ssid) //找到制定设备
                        {
                            if ((availableNet.flags & Wlan.WlanAvailableNetworkFlags.Connected) == Wlan.WlanAvailableNetworkFlags.Connected)
                            {
                                return ReconnectDongle();
                            }
                            targetwifi = wlanIface;
                            break;
                        }
                    }
                }

               

                if (targetwifi != null)
                {
                    // GetProfileXml returns the literal "Error" when no profile exists for this
                    // SSID, and only then is one written from the template. An existing saved
                    // profile is reused as it is.
                    if (targetwifi.GetProfileXml(ssid).Equals("Error"))
                    {
                        targetwifi.SetProfile(Wlan.WlanProfileFlags.AllUser, profilexml, true);
                    }
                    // Blocks for up to 10000 ms.
                    if (targetwifi.ConnectSynchronously(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Infrastructure, ssid, 10000))
                    {
                        
                        return ReconnectDongle();
                    }
                    // On failure the profile is removed, so the next attempt writes a fresh one
                    // with whatever password is supplied then.
                    targetwifi.DeleteProfile(ssid);
                    return ConnectResult.nopassword;   
                }
                else
                {
                    return ConnectResult.notfound;
                }
              
            }
            catch (System.SystemException e)
            {
                LOG.Error(e.Message + " line: 158 DongleSettingController.cs");
                return ConnectResult.error;
            }


        }

        public ConnectResult connectByIpWorker(string ip)
        {
           
            var device = SkyMediaControl.GetInstance().connectDeviceByIp(ip);
            if (device != null)
            { 
                mDongleSettingData.CurrentDevice = device;
                return ConnectResult.success;
            }
            return ConnectResult.failed;
        }


        /// <summary>
        /// Uses the same branch rule as ConnectDevice, but always with the derived password and
        /// with no dialog.
        /// </summary>
        public ConnectResult ReConnectDevice(TransformDevice dev)
        {
            if (dev.IP.Equals("192.168.49.1"))
            {
                //重新连接
                return connectByWifi(dev.NAME, GetPassword(dev.NAME));
            }
            else
            {
                return connectByIpWorker(dev.IP);
            }
        }

        /// <summary>
        /// The worker and its completion handler are built only while worker is null. The view
        /// model sets it back to null when a search completes, so each search gets a new worker. A
        /// call made while a search is running does nothing.
        /// </summary>
        public void SearchDevice(DonglesearchItem view,System.ComponentModel.RunWorkerCompletedEventHandler worker_RunWorkerCompleted)
        {
            if (worker == null)
            {
                mView = view;
                worker = new System.ComponentModel.BackgroundWorker();
                worker.WorkerReportsProgress = false;
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += new System.ComponentModel.DoWorkEventHandler(DongleSearching_DoWork);
                worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            }
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// 搜索设备
        /// </summary>
        public void DongleSearching_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Devices from SkyMediaControl come first. Wi-Fi entries are added after them only
            // when Contains finds no equal device already in the list.
            List<TransformDevice> wifidevices, dllDevices;
            List<TransformDevice> devices = new List<TransformDevice>();

            dllDevices = SearchDeviceByDll();
            //xp系统
            if (OsUtil.IsXpServicePack2())
            {
                wifidevices = new List<TransformDevice>();
            }
            else
            {
                wifidevices = SearchDeviceByWifi();
            }
       
            foreach (TransformDevice d in dllDevices)
            {
                devices.Add(d);
            }
            foreach (TransformDevice d in wifidevices)
            {
                if(!devices.Contains(d))
                    devices.Add(d);
            }

    
            e.Result = devices;

        }

        public List<TransformDevice> SearchDeviceByWifi()
        {
            string ssid;
            TransformDevice device;
            // If a scan throws, the error is logged and the devices collected so far are still
            // returned.
            List<TransformDevice> devicelist = new List<TransformDevice>(15);
            try
            {
                if (client == null)
                {
                    client = new WlanClient();
                }

                foreach (WlanClient.WlanInterface wlanIface in client.Interfaces)
                {
                    Wlan.WlanAvailableNetwork[] availableNetList = wlanIface.GetAvailableNetworkList(0);
                    foreach (Wlan.WlanAvailableNetwork availableNet in availableNetList)
                    {
                        ssid = GetStringForSSID(availableNet.dot11Ssid);
                        //只保留dongle的网络
                        if (SkyDongleFilter.IsDongle(ssid))
                        {
                            device = ToDevice(availableNet);
                            if (!devicelist.Contains(device))
                            {
                                devicelist.Add(device);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LOG.Error(e.Message + "  line: 240 DongleSettingController.cs");
            }
            return devicelist;
           
        }

        public List<TransformDevice> SearchDeviceByDll()
        {
            List<TransformDevice> devicelist = new List<TransformDevice>();
            List<TransformDevice> totallist = new List<TransformDevice>();
            // The first search's result is discarded; only the second call's list is filtered.
            SkyMediaControl.GetInstance().SearchDevice();
            totallist = SkyMediaControl.GetInstance().SearchDevice();
            foreach (TransformDevice device in totallist)
            {
                if (SkyDongleFilter.IsDongle(device.NAME))
                {
                    devicelist.Add(device);
                }
            }
            return devicelist;
        }

        /// <summary>
        /// 网络连接信息转换
        /// </summary>
        /// <param name="network"></param>
        /// <returns></returns>
        private TransformDevice ToDevice(Wlan.WlanAvailableNetwork network)
        {
            // Every Wi-Fi dongle gets the fixed dongle IP and an empty MAC; only the name comes
            // from the SSID.
            return new TransformDevice
            {
                IP = "192.168.49.1",
                NAME = GetStringForSSID(network.dot11Ssid),
                TYPE = "Dongle",
                MAC = "",
            };
        }

        public delegate  void ConnectCompletedEventHandler(ConnectResult result);
       
    }

}
