/*
 * Holds the fields of one discovered device and a WLAN profile template; equality and hashing use
 * only IP and NAME.
 */
using System;

namespace ZaldeZa
{
    /// <summary>
    /// 设备信息（dongle 或 电视）
    /// </summary>
    public class TransformDevice
    {
        /// <summary>
        /// 连接 dongle 热点所用的 WLAN 配置，{0} 为 SSID，{1} 为 WPA2 密码
        /// </summary>
        public const string profilexml = "<?xml version=\"1.0\"?><WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\"><name>{0}</name><SSIDConfig><SSID><name>{0}</name></SSID></SSIDConfig><connectionType>ESS</connectionType><connectionMode>manual</connectionMode><MSM><security><authEncryption><authentication>WPA2PSK</authentication><encryption>AES</encryption><useOneX>false</useOneX></authEncryption><sharedKey><keyType>passPhrase</keyType><protected>false</protected><keyMaterial>{1}</keyMaterial></sharedKey></security></MSM></WLANProfile>";

        public string IP { get; set; }
        public string NAME { get; set; }
        public string MAC { get; set; }
        public string TYPE { get; set; }
        public string WeiXinType { get; set; }
        public int SUPPORT_OP { get; set; }

        /// <summary>
        /// 电视（由电视扫描得到）
        /// </summary>
        public static bool IsTv(TransformDevice device)
        {
            // Compares TYPE exactly, so "tv" or "Tv" is not a TV; a null device gives false.
            return device != null && device.TYPE == "TV";
        }

        /// <summary>
        /// 同一地址、同一名称即同一设备（设备库与 WLAN 扫描可能各找到一次）
        /// </summary>
        public override bool Equals(object obj)
        {
            TransformDevice other = obj as TransformDevice;
            // MAC, TYPE and the other fields are ignored, so two records with the same IP and NAME
            // but different MAC are equal.
            return other != null && IP == other.IP && NAME == other.NAME;
        }

        public override int GetHashCode()
        {
            // Joins the same two fields that Equals compares, so equal devices always hash alike;
            // a null field concatenates as an empty string.
            return (IP + "|" + NAME).GetHashCode();
        }

        public override string ToString()
        {
            // Returns null when NAME was never set.
            return NAME;
        }
    }
}
