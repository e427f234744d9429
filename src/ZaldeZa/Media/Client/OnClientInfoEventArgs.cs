using System;

namespace ZaldeZa.Media.Client
{
    /// <summary>
    /// 传屏事件
    /// </summary>
    public static class IEventListener
    {
        public enum MediaEvent
        {
            /// <summary>
            /// 收到流
            /// </summary>
            RECV_STREAM,
            /// <summary>
            /// 传屏结束
            /// </summary>
            RECV_FINISH,
            /// <summary>
            /// 连接失败或连接中断
            /// </summary>
            CONNECT_ERROR,
            /// <summary>
            /// 发送失败
            /// </summary>
            SEND_ERROR
        }
    }

    /// <summary>
    /// 传屏事件参数：事件及其说明
    /// </summary>
    public class OnClientInfoEventArgs : EventArgs
    {
        public OnClientInfoEventArgs(IEventListener.MediaEvent info, string msg)
        {
            Info = info;
            Msg = msg;
        }

        public IEventListener.MediaEvent Info { get; private set; }

        public string Msg { get; private set; }
    }
}
