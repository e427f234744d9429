/*
 * One Wi-Fi access point in the dongle's scan list or saved list. Only ConnectSate raises
 * PropertyChanged, so later changes to Ssid, Flags or Level do not refresh a bound view.
 */
using System.ComponentModel;

namespace ZaldeZa
{
    /// <summary>
    /// dongle 扫描到或已保存的 Wifi 访问点
    /// </summary>
    public class WifiDevice : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Ssid { get; set; }

        /// <summary>
        /// 加密方式，已保存列表中当前连接的为 [CURRENT]
        /// </summary>
        public string Flags { get; set; }

        /// <summary>
        /// 信号强度 1~5
        /// </summary>
        public string Level { get; set; }

        private string _connectSate;
        /// <summary>
        /// 连接状态
        /// </summary>
        public string ConnectSate
        {
            get { return _connectSate; }
            set
            {
                _connectSate = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ConnectSate"));
                }
            }
        }

        /// <summary>
        /// 同一 SSID 视为同一访问点
        /// </summary>
        public override bool Equals(object obj)
        {
            WifiDevice other = obj as WifiDevice;
            // Flags and Level are ignored, so a saved entry equals a scanned one with the same
            // name.
            return other != null && Ssid == other.Ssid;
        }

        public override int GetHashCode()
        {
            // A null Ssid hashes to 0, which agrees with Equals, where two null Ssids compare
            // equal.
            return Ssid == null ? 0 : Ssid.GetHashCode();
        }
    }
}
