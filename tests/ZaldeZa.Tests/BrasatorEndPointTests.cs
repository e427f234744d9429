/*
 * Drives a BrasatorEndPoint over loopback UDP from a peer socket that sends key=value lines to the
 * endpoint's fixed port. A search (command=SQ) must get a command=SF answer with the host name and
 * local IP. A found reply (command=SF) must raise NewBrasatorDeviceFound with the sender's
 * address. Text without a command line must be dropped without stopping reception.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using ZaldeZa.Media;

namespace ZaldeZa.Tests
{
    public class BrasatorEndPointTests
    {
        private static UdpClient NewPeer()
        {
            // Port 0 lets the system pick a free port; the first test shows the endpoint answers
            // to whatever port the SQ came from.
            var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // With the 5 s receive timeout, a missing reply makes Receive throw a SocketException
            // and fail the test instead of hanging.
            peer.Client.ReceiveTimeout = 5000;
            return peer;
        }

        private static void Send(UdpClient peer, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            peer.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, BrasatorEndPoint.EndPointPort));
        }

        private static string Receive(UdpClient peer)
        {
            IPEndPoint from = null;
            return Encoding.UTF8.GetString(peer.Receive(ref from));
        }

        [Fact]
        public void SearchIsAnsweredWithNameAndAddress()
        {
            using (new BrasatorEndPoint())
            using (UdpClient peer = NewPeer())
            {
                Send(peer, "command=SQ\nservices=CommandService");

                string reply = Receive(peer);

                Assert.Contains("command=SF", reply);
                Assert.Contains("name=" + Dns.GetHostName() + ":" + BrasatorEndPoint.LocalIP, reply);
            }
        }

        [Fact]
        public void FoundReplyRaisesDeviceWithSenderAddress()
        {
            using (var endPoint = new BrasatorEndPoint())
            using (UdpClient peer = NewPeer())
            using (var found = new ManualResetEvent(false))
            {
                IPAddress device = null;
                endPoint.NewBrasatorDeviceFound += remote => { device = remote; found.Set(); };

                Send(peer, "command=SF\nname=tv");

                Assert.True(found.WaitOne(5000));
                Assert.Equal(IPAddress.Loopback, device);
            }
        }

        [Fact]
        public void MessageWithoutCommandIsIgnoredAndReceivingGoesOn()
        {
            using (var endPoint = new BrasatorEndPoint())
            using (UdpClient peer = NewPeer())
            {
                int found = 0;
                endPoint.NewBrasatorDeviceFound += remote => Interlocked.Increment(ref found);

                Send(peer, "name=SF");
                Send(peer, "SF");
                Send(peer, "command=SQ");

                // The SQ reply shows that reception went on after the two malformed messages, and
                // found staying 0 shows that neither was taken as a found reply.
                Assert.Contains("command=SF", Receive(peer));
                Assert.Equal(0, found);
            }
        }
    }
}
