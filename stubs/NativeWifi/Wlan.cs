// Stand-in for the Windows WLAN API wrapper (NativeWifi): the structs and enums the callers name.
using System;

namespace NativeWifi
{
    public static class Wlan
    {
        [Flags]
        public enum WlanGetAvailableNetworkFlags
        {
        }

        [Flags]
        public enum WlanAvailableNetworkFlags
        {
            Connected = 1
        }

        public enum WlanProfileFlags
        {
            AllUser
        }

        public enum WlanConnectionMode
        {
            Profile
        }

        public enum Dot11BssType
        {
            Infrastructure
        }

        /// <summary>
        /// Here Connected is 0 and Disconnected 1, while the native WLAN API numbers them 1 and 4
        /// and has more states.
        /// </summary>
        public enum WlanInterfaceState
        {
            Connected,
            Disconnected
        }

        public enum Dot11AuthAlgorithm
        {
            IEEE80211_Open,
            IEEE80211_SharedKey
        }

        public struct Dot11Ssid
        {
            public uint SSIDLength;
            public byte[] SSID;
        }

        public struct WlanAvailableNetwork
        {
            public Dot11Ssid dot11Ssid;
            public Dot11AuthAlgorithm dot11DefaultAuthAlgorithm;
            public WlanAvailableNetworkFlags flags;
        }

        public struct WlanSecurityAttributes
        {
            public Dot11AuthAlgorithm dot11AuthAlgorithm;
        }

        public struct WlanConnectionAttributes
        {
            public string profileName;
            public WlanSecurityAttributes wlanSecurityAttributes;
        }
    }
}
