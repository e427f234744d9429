// Stand-in for the Windows WLAN API wrapper (NativeWifi): the client, its adapters, their networks and profiles.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace NativeWifi
{
    public class WlanClient
    {
        /// <summary>
        /// 本机的无线网卡（这台机器没有）
        /// </summary>
        private readonly List<WlanInterface> interfaces = new List<WlanInterface>();

        public WlanInterface[] Interfaces
        {
            // Nothing ever adds to the list, so this stub always gives an empty array, while the
            // library lists the machine's wireless adapters.
            get { return interfaces.ToArray(); }
        }

        public class WlanInterface
        {
            /// <summary>
            /// 范围内的网络
            /// </summary>
            private readonly List<Wlan.WlanAvailableNetwork> networks = new List<Wlan.WlanAvailableNetwork>();
            private readonly Dictionary<string, string> profiles = new Dictionary<string, string>();

            public Wlan.WlanInterfaceState InterfaceState { get; private set; } = Wlan.WlanInterfaceState.Disconnected;

            public Wlan.WlanConnectionAttributes CurrentConnection { get; private set; }

            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags flags)
            {
                return networks.ToArray();
            }

            /// <summary>
            /// 没有该配置时返回 "Error"
            /// </summary>
            public string GetProfileXml(string profileName)
            {
                string xml;
                // A missing profile gives the text "Error" here, while the library throws a
                // Win32Exception.
                return profiles.TryGetValue(profileName, out xml) ? xml : "Error";
            }

            public void SetProfile(Wlan.WlanProfileFlags flags, string profileXml, bool overwrite)
            {
                string name = Regex.Match(profileXml, "<name>(.*?)</name>").Groups[1].Value;
                if (overwrite || !profiles.ContainsKey(name))
                {
                    profiles[name] = profileXml;
                }
            }

            public void DeleteProfile(string profileName)
            {
                profiles.Remove(profileName);
            }

            /// <summary>
            /// 用已保存的配置连接范围内同名的网络
            /// </summary>
            public bool ConnectSynchronously(Wlan.WlanConnectionMode connectionMode, Wlan.Dot11BssType bssType, string profile, int connectTimeout)
            {
                int index = networks.FindIndex(n => Encoding.UTF8.GetString(n.dot11Ssid.SSID, 0, (int)n.dot11Ssid.SSIDLength) == profile);
                if (index < 0 || !profiles.ContainsKey(profile))
                {
                    return false;
                }
                Wlan.WlanAvailableNetwork network = networks[index];
                network.flags |= Wlan.WlanAvailableNetworkFlags.Connected;
                networks[index] = network;
                InterfaceState = Wlan.WlanInterfaceState.Connected;
                CurrentConnection = new Wlan.WlanConnectionAttributes
                {
                    profileName = profile,
                    wlanSecurityAttributes = new Wlan.WlanSecurityAttributes { dot11AuthAlgorithm = network.dot11DefaultAuthAlgorithm }
                };
                return true;
            }
        }
    }
}
