// Stand-in for the RTSP stream player: pulls the stream from host:port (length-prefixed JPEG frames, as the RtspServer stand-in sends) and decodes each frame.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Media.Imaging;

namespace ZaldeZa.Media.Client
{
    public class StreamPlayer
    {
        private volatile TcpClient client;

        public event Action Opened;

        public event Action<BitmapSource> FrameArrived;

        /// <summary>
        /// The stream ended: null when it finished or Close was called, else the error.
        /// </summary>
        public event Action<string> Closed;

        public void Open(string host, int port)
        {
            var tcp = new TcpClient();
            client = tcp;
            new Thread(() => Play(tcp, host, port)) { IsBackground = true }.Start();
        }

        public void Close()
        {
            var tcp = client;
            client = null;
            if (tcp != null)
            {
                tcp.Close();
            }
        }

        private void Play(TcpClient tcp, string host, int port)
        {
            string error = null;
            try
            {
                tcp.Connect(host, port);
                Opened?.Invoke();
                var reader = new BinaryReader(tcp.GetStream());
                while (true)
                {
                    int length = reader.ReadInt32();
                    var frame = BitmapFrame.Create(new MemoryStream(reader.ReadBytes(length)),
                        BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    frame.Freeze();
                    FrameArrived?.Invoke(frame);
                }
            }
            catch (EndOfStreamException)
            {
            }
            catch (Exception e)
            {
                if (client == tcp)
                {
                    error = e.Message;
                }
            }
            tcp.Close();
            Closed?.Invoke(error);
        }
    }
}
