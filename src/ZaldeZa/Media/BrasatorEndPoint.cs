/*
 * Finds peer devices over UDP with key=value messages. Search sends an SQ query, a peer that
 * receives SQ answers the sender directly with SF carrying its host name and LocalIP, and an
 * arriving SF raises NewBrasatorDeviceFound with the sender's address. CONREQ messages are routed
 * by their service field to per-service handlers. LocalIP is static state shared by all instances;
 * it is set by InitLocalIP and read when building the SF reply.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
namespace ZaldeZa.Media
{
    public class BrasatorEndPoint : BrasatorClient
    {
        /// <summary>
        /// Used both as the local port given to the base and as the broadcast destination port, so
        /// peers must use the same port.
        /// </summary>
        public const int EndPointPort = 1980;

        public static IPAddress LocalIP;

        /// <summary>
        /// Runs once before the type is first used, so LocalIP is set even if no instance is ever
        /// built.
        /// </summary>
        static BrasatorEndPoint()
        {
            InitLocalIP();
        }

        public BrasatorEndPoint()
            : base("SkyEndPoint", EndPointPort, new IPEndPoint(IPAddress.Broadcast, EndPointPort), true)
        {
            // Resolves LocalIP again for each new endpoint, so it reflects the host's addresses at
            // construction time.
            InitLocalIP();
            SetGroup();
        }

        /// <summary>
        /// Picks the first IPv4 host address that can be bound to an ephemeral port (port 0);
        /// addresses that fail to bind are skipped by the empty catch. If none bind, LocalIP keeps
        /// its earlier value.
        /// </summary>
        public static void InitLocalIP()
        {
            var probe = new UdpClient();
            foreach (var ip in Dns.GetHostAddresses(Dns.GetHostName()).Where(x => x.AddressFamily == AddressFamily.InterNetwork))
            {
                try
                {
                    probe.Client.Bind(new IPEndPoint(ip, 0));
                    probe.Close();
                    LocalIP = ip;
                    break;
                }
                catch { }
            }
            probe.Close();
        }

        public void Search()
        {
            var msg = new Message(new[] { "command=SQ", "services=CommandService" });
            SendMessage(msg);
        }

        private void OnSerched(IPEndPoint remote)
        {
            var msg = new Message(new[] { "command=SF", "version=10020036",
                "name=" + Dns.GetHostName() + ":" + LocalIP });
            SendMessage(remote, msg);
        }

        /// <summary>
        /// Only the address is passed on, so the sender's port is dropped. The null check skips
        /// raising the event when nothing is subscribed.
        /// </summary>
        private void OnReplied(IPAddress remote)
        {
            if (NewBrasatorDeviceFound != null)
            {
                NewBrasatorDeviceFound(remote);
            }

        }

        private void OnReceiveCommandService(IPEndPoint remote)
        { }

        private void Current_InvitedAsClient()
        { }

        private void OnReceiveSkyTouch(IPEndPoint remote)
        { }

        private void OnReceiveSkyRemoteCtrl(IPEndPoint remote)
        { }

        private void OnReceiveTextInputCtrl(IPEndPoint remote)
        { }

        private void OnReceiveAliveService(IPEndPoint remote)
        { }

        /// <summary>
        /// Messages with no command key, or an unknown command, are ignored. A CONREQ with no
        /// service key is also ignored.
        /// </summary>
        protected override void OnMessageArrived(IPEndPoint sender, Message msg)
        {
            if (msg.Contains("command"))
            {
                switch (msg["command"])
                {
                    case "SQ":
                        OnSerched(sender);
                        break;
                    case "SF":
                        OnReplied(sender.Address);
                        break;
                    case "CONREQ":
                        if (msg.Contains("service"))
                        {
                            switch (msg["service"])
                            {
                                case "SkyTouch":
                                    OnReceiveSkyTouch(sender);
                                    break;
                                case "SkyRemoteCtrl":
                                    OnReceiveSkyRemoteCtrl(sender);
                                    break;
                                case "CommandService":
                                    OnReceiveCommandService(sender);
                                    break;
                                case "TextInput":
                                    OnReceiveTextInputCtrl(sender);
                                    break;
                                case "AliveService":
                                    OnReceiveAliveService(sender);
                                    break;
                                default:
                                    // Unrecognised service names are handled the same way as
                                    // AliveService.
                                    OnReceiveAliveService(sender);
                                    break;
                            }
                        }
                        break;
                }
            }
        }

        public delegate void NewBrasatorDeviceFoundEventHandler(IPAddress remote);
        /// <summary>
        /// Raised once for each SF received, with no de-duplication, so the same device can be
        /// reported more than once.
        /// </summary>
        public event NewBrasatorDeviceFoundEventHandler NewBrasatorDeviceFound;

        public override void Dispose()
        {
            base.Dispose();
        }
    }

    public class BrasatorRemoter : IDisposable
    {
        public void Dispose()
        { }
    }
}
