// Stand-in for the RTSP streaming server (screen encoder and RTSP session): serves the screen ScreenSolution picks to the one device that connects to RtspPort, as length-prefixed JPEG frames.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ZaldeZa.ScreenCapture;

namespace ZaldeZa.Media.Server
{
    public class RtspServer
    {
        public const int RtspPort = 8554;

        private volatile TcpListener listener;

        /// <summary>
        /// The device connected and frames are being sent.
        /// </summary>
        public event Action ClientConnected;

        /// <summary>
        /// The session ended by itself: null when the device closed it, else the send error.
        /// Not raised after Stop.
        /// </summary>
        public event Action<string> ClientFinished;

        public bool IsRunning
        {
            get { return listener != null; }
        }

        public void Start()
        {
            var server = new TcpListener(IPAddress.Any, RtspPort);
            server.Start();
            listener = server;
            new Thread(() => Serve(server)) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            var server = listener;
            listener = null;
            if (server != null)
            {
                server.Stop();
            }
        }

        private void Serve(TcpListener server)
        {
            string error = null;
            try
            {
                using (TcpClient client = server.AcceptTcpClient())
                {
                    ClientConnected?.Invoke();
                    NetworkStream stream = client.GetStream();
                    while (listener == server)
                    {
                        if (client.Client.Poll(0, SelectMode.SelectRead) && client.Available == 0)
                        {
                            break;
                        }
                        byte[] frame = ScreenSolution.Capture();
                        stream.Write(BitConverter.GetBytes(frame.Length), 0, 4);
                        stream.Write(frame, 0, frame.Length);
                        Thread.Sleep(40);
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            if (listener == server)
            {
                ClientFinished?.Invoke(error);
            }
        }
    }
}
