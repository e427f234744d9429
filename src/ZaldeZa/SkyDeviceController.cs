/*
 * Runs one screen-sharing session with the device behind SkyMediaControl. It either serves the
 * local screen over RTSP for the device to pull, or plays the device's RTSP stream and copies each
 * frame into TransformScreenData.Picture. Init must be called first, because SkyControl and
 * EndPoint stay null until then. Every path writes TransformConnectState: connecting at start,
 * connected when the peer attaches, and unconnected or failed through Report when the session
 * ends.
 */
using System;
using System.Net;
using System.Net.Sockets;
using com.brasator.http;
using ZaldeZa.DeviceUtil;
using ZaldeZa.Media;
using ZaldeZa.Media.Client;
using ZaldeZa.Media.Server;

namespace ZaldeZa
{
    /// <summary>
    /// 传屏控制器：把本机屏幕推送到当前设备，或接收当前设备的屏幕
    /// </summary>
    public class SkyDeviceController
    {
        private TransformScreenData mData;
        private RtspServer mServer;
        private StreamPlayer mPlayer;

        public SkyMediaControl SkyControl { get; private set; }

        public BrasatorEndPoint EndPoint { get; private set; }

        public SkyDeviceController(TransformScreenData data)
        {
            mData = data;
        }

        public void Init()
        {
            SkyControl = SkyMediaControl.GetInstance();
            EndPoint = new BrasatorEndPoint();
        }

        /// <summary>
        /// 推送本机屏幕：开启RTSP服务，并通知设备用本机能连到它的地址来拉流
        /// </summary>
        public void StartSendScreen(EventHandler<OnClientInfoEventArgs> handler)
        {
            mData.TransformConnectState = DeviceConnectState.connecting;
            EndPoint.EnableClient();
            var server = new RtspServer();
            server.ClientConnected += () => mData.TransformConnectState = DeviceConnectState.connected;
            server.ClientFinished += error =>
            {
                server.Stop();
                Report(handler, error == null ? IEventListener.MediaEvent.RECV_FINISH : IEventListener.MediaEvent.SEND_ERROR, error);
            };
            IPAddress local;
            try
            {
                // Asks the OS which local address routes to the device, so the address sent to it
                // is one it can reach on a machine with several networks. An unreachable device
                // raises SocketException here, before the server is started.
                local = HttpServer.LocalAddressTo(SkyControl.RemoteIP, RtspServer.RtspPort);
                server.Start();
            }
            catch (SocketException e)
            {
                Report(handler, IEventListener.MediaEvent.SEND_ERROR, e.Message);
                return;
            }
            mServer = server;
            // The device is told to pull only after the server is listening, so its connection
            // cannot arrive before anything can accept it.
            SkyControl.StartSendScreen(local);
        }

        /// <summary>
        /// 停止推送；windowClosing 时同时停止接收并释放端口
        /// </summary>
        public void StopSendScreen(bool windowClosing)
        {
            // Only a running server is stopped and reported to the device; without one, the call
            // does nothing unless windowClosing is set.
            if (mServer != null && mServer.IsRunning)
            {
                mServer.Stop();
                SkyControl.StopPushScreen();
                mData.TransformConnectState = DeviceConnectState.unconnected;
            }
            if (windowClosing)
            {
                Stop();
                EndPoint.Dispose();
            }
        }

        /// <summary>
        /// 接收当前设备的屏幕，画面放到 TransformScreenData.Picture
        /// </summary>
        public void play(EventHandler<OnClientInfoEventArgs> handler)
        {
            mData.TransformConnectState = DeviceConnectState.connecting;
            EndPoint.EnableClient();
            var player = new StreamPlayer();
            player.Opened += () =>
            {
                mData.TransformConnectState = DeviceConnectState.connected;
                // Reported directly rather than through Report, so the state stays connected
                // instead of being reset to unconnected.
                handler(this, new OnClientInfoEventArgs(IEventListener.MediaEvent.RECV_STREAM, null));
            };
            player.FrameArrived += frame => mData.Picture = frame;
            player.Closed += error =>
            {
                // When a replaced player closes, mPlayer already holds the new one, so the late
                // Closed neither clears the new picture nor reports. After Stop, mPlayer is null,
                // so the stopped player still reports RECV_FINISH.
                if (mPlayer != null && mPlayer != player)
                {
                    return; // 已被新的接收取代
                }
                mData.Picture = null;
                Report(handler, error == null ? IEventListener.MediaEvent.RECV_FINISH : IEventListener.MediaEvent.CONNECT_ERROR, error);
            };
            var running = mPlayer;
            // mPlayer is switched before the old player is closed, so the old player's Closed sees
            // a different mPlayer and stays silent.
            mPlayer = player;
            if (running != null)
            {
                running.Close(); // 新的接收先结束正在运行的接收
            }
            player.Open(SkyControl.RemoteIP, RtspServer.RtspPort);
        }

        /// <summary>
        /// 停止接收（结束时回调 RECV_FINISH）
        /// </summary>
        public void Stop()
        {
            if (mPlayer != null)
            {
                mPlayer.Close();
                mPlayer = null;
            }
        }

        private void Report(EventHandler<OnClientInfoEventArgs> handler, IEventListener.MediaEvent info, string msg)
        {
            // A null message means a normal end; any message, such as a SocketException text,
            // marks the state failed.
            mData.TransformConnectState = msg == null ? DeviceConnectState.unconnected : DeviceConnectState.failed;
            handler(this, new OnClientInfoEventArgs(info, msg));
        }
    }
}
