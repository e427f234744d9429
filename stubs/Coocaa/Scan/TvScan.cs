// Stand-in for the TV maker's TV search: asks the LAN by a broadcast datagram and reports each TV that answers; no TV here answers.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace Coocaa.Scan
{
    public interface IScan
    {
        void Scan(Action<WeiXinDevice> callback);
    }

    /// <summary>
    /// A TV's answer to the search.
    /// </summary>
    public class WeiXinDevice
    {
        public string user_name { get; set; }
        public string intranetip { get; set; }
        public string NAME { get; set; }
        public bool IsDongle { get; set; }
    }

    public class TvScan : IScan
    {
        private const int ScanMs = 3000;

        /// <summary>
        /// Runs on a background thread: callback gets each TV that answers within ScanMs.
        /// </summary>
        public void Scan(Action<WeiXinDevice> callback)
        {
            new Thread(() =>
            {
                try
                {
                    using (UdpClient udp = new UdpClient())
                    {
                        udp.EnableBroadcast = true;
                        byte[] query = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { cmd = "scan" }));
                        udp.Send(query, query.Length, new IPEndPoint(IPAddress.Broadcast, WeiXinPush.Port));
                        DateTime end = DateTime.Now.AddMilliseconds(ScanMs);
                        while (DateTime.Now < end)
                        {
                            udp.Client.ReceiveTimeout = Math.Max(1, (int)(end - DateTime.Now).TotalMilliseconds);
                            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                            WeiXinDevice tv = JsonConvert.DeserializeObject<WeiXinDevice>(Encoding.UTF8.GetString(udp.Receive(ref from)));
                            if (tv != null)
                            {
                                if (string.IsNullOrEmpty(tv.intranetip))
                                {
                                    tv.intranetip = from.Address.ToString();
                                }
                                callback(tv);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // The wait ran out, the network is down or an answer was no TV's.
                }
            }) { IsBackground = true }.Start();
        }
    }
}
