using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ZaldeZa.Media
{
    /// <summary>
    /// UDP 消息客户端：在指定端口收发 Message，收到的消息在后台线程交给 OnMessageArrived
    /// </summary>
    public abstract class BrasatorClient : IDisposable
    {
        private readonly string name;
        private readonly int port;
        private readonly IPEndPoint broadcastEndPoint;
        private readonly bool reuseAddress;
        private readonly object locker = new object();
        private bool group;
        private volatile UdpClient client;

        /// <param name="reuseAddress">端口可与其它程序共用</param>
        protected BrasatorClient(string name, int port, IPEndPoint broadcastEndPoint, bool reuseAddress)
        {
            this.name = name;
            this.port = port;
            this.broadcastEndPoint = broadcastEndPoint;
            this.reuseAddress = reuseAddress;
            EnableClient();
        }

        /// <summary>
        /// 打开端口并开始接收；已打开时不做处理
        /// </summary>
        public void EnableClient()
        {
            lock (locker)
            {
                if (client != null)
                {
                    return;
                }
                var udp = new UdpClient();
                udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, reuseAddress);
                udp.Client.Bind(new IPEndPoint(IPAddress.Any, port));
                udp.EnableBroadcast = group;
                client = udp;
                new Thread(() => Receive(udp)) { Name = name, IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// 关闭端口，停止收发
        /// </summary>
        public void DisableClient()
        {
            UdpClient udp;
            lock (locker)
            {
                udp = client;
                client = null;
            }
            if (udp != null)
            {
                udp.Close();
            }
        }

        /// <summary>
        /// 允许向广播地址发送
        /// </summary>
        public void SetGroup()
        {
            lock (locker)
            {
                group = true;
                if (client != null)
                {
                    client.EnableBroadcast = true;
                }
            }
        }

        public void SendMessage(Message msg)
        {
            SendMessage(broadcastEndPoint, msg);
        }

        public void SendMessage(IPEndPoint remote, Message msg)
        {
            UdpClient udp = client;
            if (udp != null)
            {
                byte[] data = msg.GetBytes();
                udp.Send(data, data.Length, remote);
            }
        }

        protected abstract void OnMessageArrived(IPEndPoint sender, Message msg);

        private void Receive(UdpClient udp)
        {
            while (client == udp)
            {
                try
                {
                    IPEndPoint sender = null;
                    byte[] data = udp.Receive(ref sender);
                    OnMessageArrived(sender, Message.Parse(data));
                }
                catch (Exception)
                {
                    // 端口关闭时接收失败，循环随之结束
                }
            }
        }

        public virtual void Dispose()
        {
            DisableClient();
        }
    }
}
