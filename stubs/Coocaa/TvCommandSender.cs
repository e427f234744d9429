// Stand-in for the TV maker's remote-key library: each key goes to the TV at IP as a JSON datagram; no TV here receives it.
using System.Collections.Concurrent;
using System.Threading;

namespace Coocaa
{
    public enum TvCmd
    {
        Left,
        Right,
        Up,
        Down,
        Ok,
        Menu,
        Home,
        VolumeIncrease,
        VolumeDecrease
    }

    /// <summary>
    /// Queues remote keys and sends them in order on one background thread to the current TV.
    /// </summary>
    public abstract class AbsCommandSender
    {
        private readonly BlockingCollection<string> commands = new BlockingCollection<string>();

        public string IP { get; set; }
        public string WinXinType { get; set; }

        protected AbsCommandSender()
        {
            new Thread(() =>
            {
                foreach (string cmd in commands.GetConsumingEnumerable())
                {
                    // Keys pressed before any TV is chosen have nowhere to go.
                    if (!string.IsNullOrEmpty(IP))
                    {
                        Send(IP, WinXinType, cmd);
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void AddCommand(string cmd)
        {
            commands.Add(cmd);
        }

        protected abstract void Send(string ip, string weiXinType, string cmd);
    }

    public class TvCommandSender : AbsCommandSender
    {
        private static readonly TvCommandSender instance = new TvCommandSender();

        public static TvCommandSender GetInstance()
        {
            return instance;
        }

        protected override void Send(string ip, string weiXinType, string cmd)
        {
            WeiXinPush.Send(ip, new { cmd = "key", type = weiXinType, key = cmd });
        }
    }
}
