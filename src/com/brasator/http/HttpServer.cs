/*
 * Serves local files over HTTP on a port the OS picks. Start opens a listener on every interface,
 * and a background thread hands each accepted socket to a new HttpConnection. URLs are built with
 * the local address that the remote device can reach; LocalAddressTo is also called on its own to
 * find that address for the RTSP server.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ZaldeZa.Utils;

namespace com.brasator.http
{
    /// <summary>
    /// 一个文件传送结束
    /// </summary>
    public delegate void OnConnectionFinished(string filepath);

    /// <summary>
    /// 本地媒体文件的HTTP服务，端口由系统分配，多个实例可同时运行
    /// </summary>
    public class HttpServer
    {
        private TcpListener listener;
        private int port;
        private volatile bool isAlive;
        private List<HttpConnection> connections = new List<HttpConnection>();

        public event OnConnectionFinished OnHttpConnectionFinished;

        public bool IsAlive
        {
            get { return isAlive; }
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Any, 0);
            listener.Start();
            // Port 0 asks the OS for a free port, and the real number is known only after Start,
            // so getUrl must run after Start or the URL carries port 0.
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            isAlive = true;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        private void Accept()
        {
            try
            {
                // The loop ends only through an exception, such as AcceptSocket failing once the
                // listener is closed. isAlive is then cleared; the field is volatile because other
                // threads read it through IsAlive.
                while (isAlive)
                {
                    new HttpConnection(this, listener.AcceptSocket());
                }
            }
            catch (Exception e)
            {
                isAlive = false;
                Logcat.FileLog("HttpServer Accept : " + e.Message);
            }
        }

        public void addConnection(HttpConnection connection)
        {
            lock (connections)
            {
                connections.Add(connection);
            }
        }

        public void removeConnection(HttpConnection connection)
        {
            lock (connections)
            {
                connections.Remove(connection);
            }
        }

        public void OnConnectionFinished(string filepath)
        {
            OnConnectionFinished handler = OnHttpConnectionFinished;
            if (handler != null)
            {
                handler(filepath);
            }
        }

        /// <summary>
        /// 用本机能到达remoteIp的地址拼出文件的URL
        /// </summary>
        public string getUrl(string remoteIp, string encodedPath)
        {
            return String.Format("http://{0}:{1}/{2}", LocalAddressTo(remoteIp, port), port, encodedPath);
        }

        /// <summary>
        /// 本机连到 remoteIp 所用的地址（UDP连接只选路由，不发包）
        /// </summary>
        public static IPAddress LocalAddressTo(string remoteIp, int port)
        {
            using (Socket probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                // Connecting a UDP socket sends nothing but makes the OS choose the route and
                // local address. Only IPv4 is handled: a malformed remoteIp throws FormatException
                // from Parse, and a missing route throws SocketException.
                probe.Connect(IPAddress.Parse(remoteIp), port);
                return ((IPEndPoint)probe.LocalEndPoint).Address;
            }
        }
    }
}
