/*
 * Lets the user pick a Wi-Fi network and password, then writes a wpa_supplicant configuration to a
 * device over adb and reboots it. On load, background threads read the PC's connected network and
 * visible networks through the NativeWifi client. If the PC yields none, the device's survey
 * output is parsed instead. Results are marshalled to the UI thread into WifiList and the bound
 * Ssid, while securityType picks the template. Confirm builds one escaped network block and runs
 * the adb steps in order, stopping at the first failure.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using NativeWifi;
using GarravikCenter.Utils;
using System.ComponentModel;

namespace ValleLio.UI
{
    public partial class WiFiWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared window, cleared when it closes so GetInstance builds a fresh one next time.
        /// </summary>
        public static WiFiWindow Ins;

        public event PropertyChangedEventHandler PropertyChanged;

        private ObservableCollection<WifiMode> _WifiList = new ObservableCollection<WifiMode>();
        public ObservableCollection<WifiMode> WifiList
        {
          get
          {
            return this._WifiList;
          }
        }

        private string _ssid = "";


        /// <summary>
        /// Raises PropertyChanged so bindings refresh once DataContext is set in the Loaded
        /// handler.
        /// </summary>
        public string Ssid
        {
        get
        {
            return this._ssid;
        }
        set
        {
            this._ssid = value;
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("Ssid"));
            }
        }
        }


        private string _securityType = "WPA";
        /// <summary>
        /// Only "WEP" selects the WEP block in confirm_click; any other value, including the empty
        /// string left when the PC has no connection, falls through to WPA.
        /// </summary>
        private string securityType
        {
            get
            {
                return _securityType;
            }
            set
            {
                _securityType = value;
            }
        }

        /// <summary>
        /// Doubled braces are literal braces for string.Format; the backslash-escaped quotes around
        /// ssid and psk keep them as quotes inside the double-quoted SHELL argument.
        /// </summary>
        string WPAstr = "network={{\n\tssid=\\\"{0}\\\"\n\tpsk=\\\"{1}\\\"\n}}\n";

        string OPENstr = "network={{\n\tssid=\\\"{0}\\\"\n\tkey_mgmt=NONE\n\t}}\n";

        string WEPstr = "network={{\n\tssid=\\\"{0}\\\"\n\tkey_mgmt=NONE\n\twep_key0=\\\"{1}\\\"\n\twep_tx_keyidx=0\n\t}}\n";

        /// <summary>
        /// {0} takes one network block; the single-quoted echo overwrites the device's
        /// wpa_supplicant.conf with these header lines plus that block.
        /// </summary>
        string SHELL = "shell \"echo 'update_config=1\nctrl_interface=wlan0\neapol_version=1\nfast_reauth=1\n{0}' > /data/misc/wifi/wpa_supplicant.conf\"";

        /// <summary>
        /// Overwrites the wlan0 dhcpcd lease file with a single "1".
        /// </summary>
        string SHELL_LEASE = @"shell ""echo '1' > /data/misc/dhcp/dhcpcd-wlan0.lease""";

        string SHELL_REBOOT = "shell reboot";

        string SHELL_SCAN = "shell wpa_cli scan";

        string SHELL_SCAN_RESULT = "shell wpa_cli scan_r";

        string SHELL_GET_WIFI = "shell getprop connection.ssid.sta";

        string SHELL_WIFI_RESULT = "shell cat /proc/net/rtl8188eu/wlan0/survey_info";

        string SHELL_TESTCLIENT = "shell test_client";

        public static WiFiWindow GetInstance()
        {
            if(Ins == null)
            {
                Ins = new WiFiWindow();
            }
            return Ins;
        }
        public WiFiWindow()
        {
            InitializeComponent();
            Closed += (s,e) => {
                Ins = null;
            };
            Loaded += WiFiWindow_Loaded;
        }

        private void WiFiWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Set before the worker threads start, so values they marshal back reach the bindings.
            DataContext = this;
            GetCurrentSSID();
            GetWifiList();

            // Picking an entry copies its name and maps its type text, then closes the popup.
            wifiListBox.SelectionChanged += WifiListBox_SelectionChanged;

        }

        private void WifiListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            WifiMode mode = (sender as ListBox).SelectedItem as WifiMode;
            if (mode == null)
                return;
            Ssid = mode.Name;
            setAutyType(mode.Mode);
            wifiPop.IsOpen = false;
        }

        void GetCurrentSSID()
        {
            // Takes the first interface in the Connected state and uses its profile name as the
            // network name.
            Thread t = new Thread(() => {
                string ssidName = "";
                string ssidMode = "";
                // Without a WLAN service or adapter the names stay empty, as with no connection.
                try
                {
                    WlanClient wlan = new WlanClient();
                    WlanClient.WlanInterface[] wlanInterfaceArray = wlan.Interfaces;
                    foreach (WlanClient.WlanInterface wlanInterface in wlanInterfaceArray)
                    {
                        if (wlanInterface.InterfaceState == Wlan.WlanInterfaceState.Connected)
                        {
                            var connection = wlanInterface.CurrentConnection;
                            ssidName = connection.profileName;
                            var auth = connection.wlanSecurityAttributes.dot11AuthAlgorithm;
                            ssidMode = GetAuthType(auth);
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Invoke blocks the worker until the UI thread has stored both values.
                this.Dispatcher.Invoke(() =>
                {
                    Ssid = ssidName;
                    securityType = ssidMode;
                });
            })
            {
                IsBackground = true
            };
            t.Start();
        }

        /// <summary>
        /// 802.11 Open and SharedKey map to "WEP"; every other algorithm maps to "WPA".
        /// </summary>
        string GetAuthType(Wlan.Dot11AuthAlgorithm auth)
        {
            if (auth == Wlan.Dot11AuthAlgorithm.IEEE80211_Open || auth == Wlan.Dot11AuthAlgorithm.IEEE80211_SharedKey)
                return "WEP";
            return "WPA";
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Runs on the confirm worker thread after reboot is issued, hence the Dispatcher; it
        /// blocks resubmission during the wait.
        /// </summary>
        private void controlDisabled()
        {
            this.Dispatcher.Invoke(()=> {
                listBtn.IsEnabled = false;
                ssid_grid.IsEnabled = false;
                passwdBox.IsEnabled = false;
                btnCancel.IsEnabled = false;
                btnConfirm.IsEnabled = false;
            });
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        void GetWifiList()
        {
            // Cleared on the UI thread before the worker starts, so entries from an earlier load
            // do not remain.
            WifiList.Clear();
            Thread t = new Thread(() => {
                GetWifiListFromPc();
            })
            {
                IsBackground = true
            };
            t.Start();
        }

        void GetWifiListFromPc()
        {
            List<WifiMode> list = new List<WifiMode>(); //临时缓存
            try
            {
                WlanClient wlan = new WlanClient();
                foreach (WlanClient.WlanInterface wlanInterface in wlan.Interfaces)
                {
                    Wlan.WlanAvailableNetwork[] availableNetworkList = wlanInterface.GetAvailableNetworkList(0);
                    foreach (Wlan.WlanAvailableNetwork availableNetwork in availableNetworkList)
                    {
                        Wlan.Dot11Ssid ssid = availableNetwork.dot11Ssid;
                        // Only the first SSIDLength bytes of the SSID buffer are meaningful; they
                        // are decoded as UTF-8.
                        string ssidName = Encoding.UTF8.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
                        string ssidMode = GetAuthType(availableNetwork.dot11DefaultAuthAlgorithm);
                        var mode = new WifiMode(ssidName, ssidMode);
                        list.Add(mode);
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                // An exception and an empty scan both leave the list empty, so either one falls
                // back to the device survey.
                if(list.Count == 0)
                {
                    GetWifiListFromDevice();
                }
                else
                {
                        // Added on the UI thread because WifiList is bound; unlike device results,
                        // PC results never auto-fill Ssid.
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            foreach (var i in list)
                            {
                                WifiList.Add(i);
                            }
                        }));
                }
            }
        }

        void GetWifiListFromDevice()
        {
            // Captured by the callback so that the first output line is ignored.
            bool firstLine = true;
            AdbUtils.AdbCmd(SHELL_WIFI_RESULT, (line) => {
                if (firstLine)
                {
                    firstLine = false;
                    return;
                }
                if (string.IsNullOrEmpty(line))
                    return;
                // A 9-field line gives the name from field 8 and the type from field 7. A 7-field
                // line gives the name from field 6 and an empty type, which setAutyType treats as
                // WPA. Lines with other counts are skipped.
                var array = line.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                WifiMode wifiMode = null;
                if (array.Length == 9)
                {
                    wifiMode = new WifiMode(array[8], array[7]);
                }
                else if (array.Length == 7)
                {
                    wifiMode = new WifiMode(array[6], "");
                }
                if(wifiMode != null)
                Dispatcher.BeginInvoke(new Action(() => {
                    // The first parsed network fills Ssid only if nothing has set it yet.
                    if(string.IsNullOrEmpty(Ssid))
                    {
                        Ssid = wifiMode.Name;
                        setAutyType(wifiMode.Mode);
                    }
                    WifiList.Add(wifiMode);
                }));
            }, null);
        }


        /// <summary>
        /// Keeps WifiList ascending by case-insensitive name, inserting before the first item that
        /// compares greater, else appending. With [Alpha, Delta], "charlie" lands at index 1; an
        /// equal name goes after its match.
        /// </summary>
        void Insert(WifiMode mode)
        {
            for (int i=0;i<WifiList.Count;i++)
            {
                var exist = WifiList[i];
                //通过CompareTo方法取出两个对象比较的结果
                int result = exist.CompareTo(mode);
                //当result的大于0代表集合索引的当前的对象大于传进来的对象
                if (result > 0)
                {
                    //将对象插入在索引指定的这个位置上
                    WifiList.Insert(i,mode);
                    return;
                }
            }
            WifiList.Add(mode);
        }

        /// <summary>
        /// Uses substring tests, so "WPA2-PSK" gives WPA, and text containing both tokens picks
        /// WPA; empty or unknown text also defaults to WPA.
        /// </summary>
        void setAutyType(string mode)
        {
            if(mode.Contains("WPA"))
            {
                securityType = "WPA";
            }
            else if(mode.Contains("WEP"))
            {
                securityType = "WEP";
            }
            else
            {
                securityType = "WPA";//设置为默认加密
            }
        }

        /// <summary>
        /// Each ' becomes '\'' so the value can sit inside the single-quoted echo. A run of n
        /// backslashes before a double quote becomes 2n+1; backslashes elsewhere are kept. For
        /// example a"b becomes a\"b and x\"y becomes x\\\"y. Null returns null.
        /// </summary>
        string EscapeQuote(string value)
        {
            if (value == null)
                return null;
            value = value.Replace("'", "'\\''");
            var sb = new StringBuilder(value.Length + 8);
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }
                backslashes = 0;
                sb.Append(c);
            }
            // Trailing backslashes are doubled because the template follows the value with its own
            // escaped quote: pw\ becomes pw\\, giving three backslashes before that quote, the
            // same 2n+1 rule.
            sb.Append('\\', backslashes * 2);
            return sb.ToString();
        }

        private void confirm_click(object sender, RoutedEventArgs e)
        {
            Console.WriteLine(Ssid + "   " + securityType);
            btnCancel.IsEnabled = false;
            btnConfirm.IsEnabled = false;
            string writeData = "";

            string ssid = EscapeQuote(Ssid);
            string password = passwdBox.Password;
            Console.WriteLine(Ssid);
            // An empty password selects the open-network block whatever securityType holds.
            if (string.IsNullOrEmpty(password))
            {
                writeData = string.Format(OPENstr, ssid);
            }
            else if ("WEP".Equals(securityType))
            {
                writeData = string.Format(WEPstr, ssid, EscapeQuote(password));
            }
            else
            {
                writeData = string.Format(WPAstr, ssid, EscapeQuote(password));
            }
            watingText.Visibility = Visibility.Visible;
            Thread t = new Thread(() => {
                var cmd = string.Format(SHELL, writeData);
                // The result of "devices" is discarded; it only runs before the real commands.
                AdbUtils.AdbCmd("devices", null, null);
                var result = AdbUtils.AdbCmd(cmd, null, null);
                // The first failed step stops the sequence, so later steps never run on a partial
                // setup.
                if (isCmdFailed(result))
                {
                    settingFailed();
                    return;
                }

                cmd = SHELL_LEASE;
                result = AdbUtils.AdbCmd(cmd, null, null);
                if (isCmdFailed(result))
                {
                    settingFailed();
                    return;
                }

                result = AdbUtils.AdbCmd(SHELL_REBOOT, null, null);
                if (isCmdFailed(result))
                {
                    settingFailed();
                    return;
                }
                this.controlDisabled();
                // After reboot the window stays disabled for 25 seconds and then closes itself;
                // nothing re-enables the controls on this path.
                Thread.Sleep(25000);

                this.Dispatcher.Invoke(() => {
                    Close();
                });
            });
            t.Start();
        }

        /// <summary>
        /// Only the exact text "failedException" counts as failure; any other output, including
        /// empty or null, counts as success.
        /// </summary>
        bool isCmdFailed(string cmdOutput)
        {
            return "failedException".Equals(cmdOutput);
        }

        /// <summary>
        /// Re-enables just the two buttons that confirm_click disabled, and replaces the waiting
        /// label's text with the failure message.
        /// </summary>
        void settingFailed()
        {
            this.Dispatcher.Invoke(() => {
                watingText.Visibility = Visibility.Visible;
                watingText.Content = "设置WiFi发生异常，请拔掉其它USB设备重试...";
                btnCancel.IsEnabled = true;
                btnConfirm.IsEnabled = true;
            });
            
        }

        private void wifilist_click(object sender, RoutedEventArgs e)
        {
            wifiPop.IsOpen = !wifiPop.IsOpen;
        }
    }
}

/// <summary>
/// One list entry; Name raises change notification, while Mode is a plain property with no
/// notification.
/// </summary>
public class WifiMode: INotifyPropertyChanged, IComparable
{
    private string _Name = "";
    internal WifiMode(string name ,string mode)
    {
        this.Name = name;
        this.Mode = mode;
    }

    public string Name
    {
    get
    {
        return this._Name;
    }
    set
    {
        this._Name = value;//前面的下划线
        this.NotifyChanged("Name");
    }
    }

    public string Mode
    {
        get;
        set;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public void NotifyChanged(string pname)
  {
    if(PropertyChanged != null)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(pname));
        }
    }

    public int CompareTo(Object obj)//实现IComparable接口中实现的普通方法
    {
        WifiMode mode = obj as WifiMode;
        // Compares upper-cased names with culture-sensitive string comparison; Insert uses this
        // ordering.
        return this.Name.ToUpper().CompareTo(mode.Name.ToUpper());//两个名字比较并返回
    }
}
