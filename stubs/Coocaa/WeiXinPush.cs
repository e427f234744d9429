// Stand-in for the TV maker's push library: pushes go to the TV at the given IP as JSON datagrams; no TV here receives them.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;

namespace Coocaa
{
    public static class WeiXinPush
    {
        /// <summary>
        /// UDP port the TVs listen on, for pushes, remote keys and the search.
        /// </summary>
        internal const int Port = 8988;

        public static void PushVideo(string ip, string weiXinType, string url, string name, bool isLocal, bool isLive)
        {
            Send(ip, new { cmd = "video", type = weiXinType, url, name, isLocal, isLive });
        }

        public static void PushAudio(string ip, string weiXinType, string url, string name)
        {
            Send(ip, new { cmd = "audio", type = weiXinType, url, name });
        }

        public static void PushImage(string ip, string weiXinType, string url)
        {
            Send(ip, new { cmd = "image", type = weiXinType, url });
        }

        /// <summary>
        /// Sends one message to the TV; nothing answers a push, and one the network refuses is lost.
        /// </summary>
        internal static void Send(string ip, object message)
        {
            byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));
            using (UdpClient udp = new UdpClient())
            {
                try
                {
                    udp.Send(data, data.Length, new IPEndPoint(IPAddress.Parse(ip), Port));
                }
                catch (SocketException)
                {
                }
            }
        }
    }
}
