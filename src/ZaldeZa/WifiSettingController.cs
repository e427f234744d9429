/*
 * Manages a dongle's Wi-Fi settings by sending HTTP GET requests to CGI endpoints on the dongle's
 * IP and parsing the JSON replies with Newtonsoft. Results go into the shared WifiSettingData and
 * the WifiSettingItem view. WebResponse is the common request helper; it returns null on any
 * failure, and every caller treats null as failure. ConnectWifi instead keeps its request,
 * response and reader in fields, so Kill can close them from elsewhere. SearchWifiThread stores
 * the view, so it must run before CleanWifiData or SetConnectState, which marshal work to the
 * view's dispatcher; callers must also assign CurrentDongle before the methods that read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Windows;
using System.IO;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.XPath;
using System.ComponentModel;
using System.Web;
using Control.Utils;

namespace ZaldeZa
{
    public class WifiSettingController
    {
        /// <summary>
        /// Tag passed to LogHelper.ErrorLog with every caught exception.
        /// </summary>
        private const string LogFlag = "WifiSettingControl.cs";
        #region Private Data Member
        private WifiSettingItem mView = null;
        private WifiSettingData mWifiContextData = null;

        public BackgroundWorker worker;
        /// <summary>
        /// Device read by SearchWifiThread's saved-network and overscan queries, ForgetWifi,
        /// DisConnectWifi and ConnectWifi; callers assign it directly.
        /// </summary>
        public TransformDevice CurrentDongle = null;
        public struct ConnectInformation
        {
            public String Ssid;
            public String password;
            public String flags;
            public bool withpassword;
        }
        private delegate void UpdateSetDisPlay(int value);
        #endregion Private Data Member

        #region Public Method
        /// <summary>
        /// Keeps the caller's data object, so collection changes made here are seen by everything
        /// bound to it.
        /// </summary>
        public WifiSettingController(ref WifiSettingData mData)
        {
            mWifiContextData = mData;
        }

        public void CleanWifiData()
        {
            // Dispatcher.Invoke runs the clearing on the view's thread and blocks until it is
            // finished.
            mView.Dispatcher.Invoke((Action)delegate
            {
                mWifiContextData.WifiDevices.Clear();
                mWifiContextData.WifiSaveDevices.Clear();
                mWifiContextData.CurrentWifi = null;
            });

        }

        /// <summary>
        /// 下载网页内容
        /// </summary>
        /// <param name="url">网址</param>
        /// <param name="timeout">延迟时间</param>
        /// <returns></returns>
        public String WebResponse(String url,int timeout)
        {
            HttpWebRequest req = null;
            HttpWebResponse res = null;
            StreamReader sr = null;
            String resHTML = null;
            try
            {
                req = (HttpWebRequest)HttpWebRequest.Create(url);
                req.Timeout = timeout;
                res = (HttpWebResponse)req.GetResponse();
                sr = new StreamReader(res.GetResponseStream());
                resHTML = sr.ReadToEnd();
            }
            catch ( Exception e)
            {
                LogHelper.ErrorLog(LogFlag, e);
            }
            finally
            {
                if (null != sr)
                    sr.Close();
                if (null != res)
                    res.Close();
                if (null != req)
                    req.Abort();
            }
            return resHTML;
        }

        /// <summary>
        /// Saved networks and overscan are read from CurrentDongle, while the scan uses
        /// dongledevice. GetOverscan runs on the calling thread and only the slider update is
        /// posted with BeginInvoke, so this method does not wait for the UI.
        /// </summary>
        public List<WifiDevice> SearchWifiThread(WifiSettingItem view,TransformDevice dongledevice)
        {
            mView = view;
            GetSaveWifi(CurrentDongle);
            UUI = new UpdateSetDisPlay(UpdateUIMethod);
            mView.Dispatcher.BeginInvoke(UUI, GetOverscan(CurrentDongle));
            return JsonScanWifi(dongledevice);
        }

        public void UpdateUIMethod(int value)
        {
            // Sets the slider and shows its value, truncated to an integer, in the label.
            mView.SetDisPlay.Value = value;
            mView.ShowDisplay.Text = string.Format("屏幕缩放({0})", (int)mView.SetDisPlay.Value);
        }

        /// <summary>
        /// 搜索Wifi
        /// </summary>
        /// <returns></returns>
        public List<WifiDevice> JsonScanWifi(TransformDevice dongledevice)
        {
            List<WifiDevice> FindWifi = null;
            if (null == dongledevice)
                return FindWifi;

            FindWifi = new List<WifiDevice>();
            // Both branches build the same CGI URL on the dongle's IP, as in every endpoint method
            // here.
            String URL = dongledevice.IP.Equals("192.168.49.1") ?
                @"http://192.168.49.1/cgi-bin/json_scan.cgi" : @"http://" + dongledevice.IP + @"/cgi-bin/json_scan.cgi";
            try
            {
                // Uses a 10 s timeout. If the request yields null, DeserializeObject throws, the
                // error is logged and the empty list created above is returned. SSIDs arrive
                // URL-encoded and are decoded as UTF-8.
                FindWifi = JsonConvert.DeserializeObject<List<WifiDevice>>(WebResponse(URL, 10000));
                foreach (WifiDevice wifi in FindWifi)
                {
                    wifi.Ssid = HttpUtility.UrlDecode(wifi.Ssid, Encoding.UTF8);
                }
            }
            catch(Exception e)
            {
                LogHelper.ErrorLog(LogFlag, e);
            }
            return FindWifi;
        }

        /// <summary>
        /// 获取已经存储的WIFI访问点
        /// </summary>
        public ConnectResult GetSaveWifi(TransformDevice dongledevice)
        {
            ConnectResult tmpresult = ConnectResult.init;
            if (null == dongledevice)
            {
                return ConnectResult.failed;
            }
            String URL = dongledevice.IP.Equals("192.168.49.1") ?
                @"http://192.168.49.1/cgi-bin/json_getNetworkList.cgi" : @"http://" + dongledevice.IP + @"/cgi-bin/json_getNetworkList.cgi";
            String DevList = null;
            try
            {
                DevList = WebResponse(URL, 8000);
                 // Replaces the whole saved collection rather than updating it, and does so on the
                 // calling thread.
                 mWifiContextData.WifiSaveDevices = JsonConvert.DeserializeObject<ObservableCollection<WifiDevice>>(DevList);
                if (null != mWifiContextData.WifiSaveDevices)
                {
                    foreach (WifiDevice wifi in mWifiContextData.WifiSaveDevices)
                    {
                        wifi.Ssid = HttpUtility.UrlDecode(wifi.Ssid, Encoding.UTF8);
                        // The current entry becomes CurrentWifi and is labelled connected; if
                        // several entries carry the flag, the last one wins.
                        if (wifi.Flags.CompareTo("[CURRENT]") == 0)
                        {
                            wifi.ConnectSate = "已连接";
                            mWifiContextData.CurrentWifi = wifi;
                            tmpresult = ConnectResult.success;
                        }
                    }
                }
                else
                {
                    tmpresult = ConnectResult.failed;
                }
            }
            catch(Exception e)
            {
                tmpresult = ConnectResult.failed;
                LogHelper.ErrorLog(LogFlag, e);
            }
            return tmpresult;
        }

        /// <summary>
        /// 遗忘Wifi访问点
        /// </summary>
        /// <param name="wifi"></param>
        public bool ForgetWifi(WifiDevice wifi)
        {
            String strConnectWifi = null;
            if (wifi == null)
            {
                return false;
            }
            if (CurrentDongle != null)
            {
                String URL = CurrentDongle.IP.Equals("192.168.49.1") ?
                "http://192.168.49.1/cgi-bin/forget.cgi?interface=wlan0&ssid=" + EnCodeURL(wifi.Ssid) : @"http://" + CurrentDongle.IP + @"/cgi-bin/forget.cgi?interface=wlan0&ssid=" + EnCodeURL(wifi.Ssid);
                strConnectWifi = WebResponse(URL, 5000);
                if (null == strConnectWifi)
                    return false;
                else
                {
                    mWifiContextData.WifiSaveDevices.Remove(wifi);
                    return true; 
                }
            }
            return false;
        }

        /// <summary>
        /// 断开Wifi
        /// </summary>
        /// <param name="wifi"></param>
        public bool DisConnectWifi(WifiDevice wifi)
        {
            String strConnectWifi = null;
            if (wifi == null)
            {
                return false;
            }
            String URL = CurrentDongle.IP.Equals("192.168.49.1") ?
                  @"http://192.168.49.1/cgi-bin/disconnect.cgi?ssid=" + EnCodeURL(wifi.Ssid) : @"http://" + CurrentDongle.IP + @"/cgi-bin/disconnect.cgi?ssid=" + EnCodeURL(wifi.Ssid);
            // Uses a 3 s timeout; any non-null reply counts as success and clears CurrentWifi.
            strConnectWifi = WebResponse(URL, 3000);
            if (null == strConnectWifi)
                return false;
            mWifiContextData.CurrentWifi = null;
            return true;
        }

        /// <summary>
        /// Falls back to 98 when there is no dongle or no reply.
        /// </summary>
        public int GetOverscan(TransformDevice dongledevice)
        {
            String strOverscan = null;
            if (null == dongledevice)
                return 98;
            String URL = dongledevice.IP.Equals("192.168.49.1") ?
                @"http://192.168.49.1/cgi-bin/json_get_overscan.cgi" : @"http://" + dongledevice.IP + @"/cgi-bin/json_get_overscan.cgi";
            strOverscan = WebResponse(URL, 5000);
            if (null == strOverscan)
                return 98;
            // The reply is a single JSON object. Wrapping it in brackets lets it parse as a
            // one-element JArray, so result[0] is that object.
            JArray result = (JArray)JsonConvert.DeserializeObject('[' + strOverscan + ']');
            return Convert.ToInt32(result[0]["overscan"]);
        }

        public bool SetOverscan(TransformDevice dongledevice, int OverScanValue)
        {
            String strReturn;
            if (null == dongledevice)
                return false;
            String URL = dongledevice.IP.Equals("192.168.49.1") ?
                String.Format(@"http://192.168.49.1/cgi-bin/json_set_overscan.cgi?overscan={0}", OverScanValue) :
                String.Format(@"http://" + dongledevice.IP + @"/cgi-bin/json_set_overscan.cgi?overscan={0}", OverScanValue);
            strReturn = WebResponse(URL, 5000);
            if (null == strReturn)
                return false;
            JArray result = (JArray)JsonConvert.DeserializeObject('[' + strReturn + ']');
            // Succeeds only when the result field's text is exactly True.
            if (0 != result[0]["result"].ToString().CompareTo("True"))
                return false;
            return true;
        }

        private delegate void UpdateSetConnectState(String connectstate);
        /// <summary>
        /// Finds CurrentWifi among the scanned networks with IndexOf, which uses WifiDevice's
        /// equality, and relabels that entry. Nothing changes when CurrentWifi is absent from the
        /// list.
        /// </summary>
        public void UpdateUIMethod(String connectstate)
        {
            int iCurrentIndex = mWifiContextData.WifiDevices.IndexOf(mWifiContextData.CurrentWifi);
            if (-1 != iCurrentIndex)
                mWifiContextData.WifiDevices.ElementAt(iCurrentIndex).ConnectSate = connectstate;
        }

        public void SetConnectState(String ConnectState)
        {
            // The delegate is created once and reused; Invoke blocks until the UI thread has
            // applied the state.
            if(null == UpdateUI)
                UpdateUI = new UpdateSetConnectState(UpdateUIMethod);
            mView.Dispatcher.Invoke(UpdateUI, ConnectState);
        }

        /// <summary>
        /// Closes whatever ConnectWifi has in flight through the shared fields; aborting the
        /// request makes a pending GetResponse in ConnectWifi throw, which is reported as timeout.
        /// It then forces a garbage collection.
        /// </summary>
        public void Kill()
        {
            if (null != reader)
                reader.Close();
            if (null != response)
                response.Close();
            if (null != request)
                request.Abort();
            request = null;
            response = null;
            reader = null;
            GC.Collect();

        }
        UpdateSetDisPlay UUI;
        UpdateSetConnectState UpdateUI;
        private HttpWebRequest request;
        private HttpWebResponse response;
        private StreamReader reader;

        /// <summary>
        /// 连接某个Wifi访问点
        /// </summary>
        /// <param name="dev">wifi设备</param>
        /// <param name="password">访问密码</param>
        /// <param name="flags">wifi媒体</param>
        /// <param name="withpassword">是否需要密码</param>
        public ConnectResult ConnectWifi(WifiDevice dev, String password, String flags, bool withpassword)
        {
            String URL, strConnectWifiResult, ipaddress;
            WifiDevice tmp = null;
            ConnectResult tmpresult = ConnectResult.init;
            if ( null == CurrentDongle)
            return ConnectResult.failed;
            ipaddress = CurrentDongle.IP.Equals("192.168.49.1") ?
                @"http://192.168.49.1" : @"http://" + CurrentDongle.IP;
            try
            {
                if (withpassword)
                {
                    URL = String.Format(ipaddress + @"/cgi-bin/json_connect.cgi?password={0}&ssid={1}&flags={2}", EnCodeURL(password), EnCodeURL(dev.Ssid), flags);
                }
                else
                {
                    URL = String.Format(ipaddress + @"/cgi-bin/json_connectSavedAp.cgi?ssid={0}", EnCodeURL(dev.Ssid));
                }

                request = (HttpWebRequest)HttpWebRequest.Create(URL);
                // Uses a 15 s timeout; any exception, including a timeout or an abort from Kill,
                // is reported as timeout.
                request.Timeout = 15*1000;
                response = (HttpWebResponse)request.GetResponse();
                reader = new StreamReader(response.GetResponseStream());

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    response.Close();
                    return ConnectResult.failed;
                }

                // The body is URL-decoded before the JSON parse and wrapped in brackets, as in
                // GetOverscan.
                strConnectWifiResult = HttpUtility.UrlDecode(reader.ReadToEnd(), Encoding.UTF8);
                JArray result = (JArray)JsonConvert.DeserializeObject('[' + strConnectWifiResult + ']');
                // Looks up the scanned entry with the same SSID, so a successful connect can add
                // it to the saved list once.
                foreach (WifiDevice wifi in mWifiContextData.WifiDevices)
                {
                    if (wifi.Ssid == dev.Ssid)
                    {
                        tmp = wifi;
                        break;
                    }
                } 
                if (@"True" == result[0]["result"].ToString())
                {
                    tmpresult = ConnectResult.success;
                    if (tmp != null && !mWifiContextData.WifiSaveDevices.Contains(tmp))
                    {
                        mWifiContextData.WifiSaveDevices.Add(tmp);
                    }
                }
                else
                {
                    tmpresult = ConnectResult.failed;
                }
            }
            catch (Exception)
            {
                tmpresult = ConnectResult.timeout;
            }
            finally
            {
                if (null != reader)
                    reader.Close();
                if (null != response)
                    response.Close();
                if (null != request)
                    request.Abort();
                request = null;
                response = null;
                reader = null;
            }
            return tmpresult;
        }

        /// <summary>
        /// HttpUtility.UrlEncode leaves characters such as ! * ( ) _ - . unescaped, and the
        /// replacements below percent-encode them afterwards. Example: my_ap.1 is unchanged by
        /// UrlEncode, becomes my%5fap.1, then my%5fap%2e1. No replacement introduces a character
        /// that a later step rewrites.
        /// </summary>
        public String EnCodeURL(String url)
        {
            string result = "";

            result = HttpUtility.UrlEncode(url, Encoding.UTF8);
            if (url.Contains("!"))
            {
                result = result.Replace("!", "%21");
            }
            if (url.Contains("*"))
            {
                result = result.Replace("*", "%2a");
            }
            if (url.Contains("("))
            {
                result = result.Replace("(", "%28");
            }
            if (url.Contains(")"))
            {
                result = result.Replace(")", "%29");
            }
            if (url.Contains("_"))
            {
                result = result.Replace("_", "%5f");
            }
            if (url.Contains("-"))
            {
                result = result.Replace("-", "%2d");
            }
            if (url.Contains("."))
            {
                result = result.Replace(".", "%2e");
            }
            if (url.Contains(","))
            {
                result = result.Replace(",", "%27");
            }
            return result;
        }
        #endregion Public Method

    }
}
