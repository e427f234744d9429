/*
 * Starts HttpServer instances and fetches temporary video files from them over loopback, either
 * through HttpWebRequest or as raw bytes over TCP. The tests cover a full download, byte ranges,
 * headers split across writes or written oddly, a 404, and two servers at once. Each file sits in
 * a fresh temp folder and has a space in its name, so every URL relies on the path being
 * URL-encoded.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using com.brasator.http;
using local.media.utils;
using Xunit;

namespace ZaldeZa.Tests
{
    /// <summary>
    /// xUnit runs the classes of the "AppDataDir" collection one after another, never in parallel.
    /// </summary>
    [Collection("AppDataDir")]
    public class HttpServerTests
    {
        private static string NewVideo(byte[] content)
        {
            string dir = Path.Combine(Path.GetTempPath(), "ZaldeZaHttp" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "clip 1.mp4");
            File.WriteAllBytes(path, content);
            return path;
        }

        private static HttpWebResponse Get(HttpServer server, string path, long range = 0)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(server.getUrl("127.0.0.1", HttpUtility.UrlEncode(path, Encoding.UTF8)));
            request.Proxy = null;
            if (range > 0)
            {
                // AddRange(100) sends "Range: bytes=100-", which asks for everything from byte 100
                // to the end.
                request.AddRange(range);
            }
            return (HttpWebResponse)request.GetResponse();
        }

        private static byte[] Body(HttpWebResponse response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(ms);
                return ms.ToArray();
            }
        }

        [Fact]
        public void AddedVideo_IsServedAtItsUrl_AndFinishedEventCarriesPath()
        {
            // Each byte is its index mod 256, so a wrong offset or a dropped chunk changes the
            // body that is compared below.
            byte[] content = Enumerable.Range(0, 50000).Select(i => (byte)i).ToArray();
            string path = NewVideo(content);
            MediaFileUtils mfu = new MediaFileUtils();
            // AddFiles is expected to accept the one path and give it back, and GetVideos to list
            // it, before the listed path is requested.
            Assert.Equal(new[] { path }, mfu.AddFiles(new[] { path }, 0));
            string listed = mfu.GetVideos().Single(f => f == path);

            HttpServer server = new HttpServer();
            server.Start();
            string finished = null;
            ManualResetEvent done = new ManualResetEvent(false);
            server.OnHttpConnectionFinished += f => { finished = f; done.Set(); };
            using (HttpWebResponse response = Get(server, listed))
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("video/mp4", response.ContentType);
                Assert.Equal(content, Body(response));
            }
            // The finished event is awaited only after the response is disposed, with a 5 s limit
            // so that an event that never comes fails the test.
            Assert.True(done.WaitOne(5000));
            Assert.Equal(path, finished);
        }

        [Fact]
        public void RangeRequest_GetsPartialContentFromOffset()
        {
            byte[] content = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
            string path = NewVideo(content);
            HttpServer server = new HttpServer();
            server.Start();
            using (HttpWebResponse response = Get(server, path, 100))
            {
                Assert.Equal(HttpStatusCode.PartialContent, response.StatusCode);
                // For 1000 bytes from offset 100, the range runs from 100 to 999 (the last index)
                // out of a total of 1000, and the body is the remaining 900 bytes.
                Assert.Equal("bytes 100-999/1000", response.Headers["Content-Range"]);
                Assert.Equal(content.Skip(100).ToArray(), Body(response));
            }
        }

        private static string RawStatusLine(HttpServer server, string path, params string[] segments)
        {
            Uri url = new Uri(server.getUrl("127.0.0.1", ""));
            using (TcpClient client = new TcpClient("127.0.0.1", url.Port))
            {
                NetworkStream stream = client.GetStream();
                stream.ReadTimeout = 5000;
                // The request line goes in front of the first segment, which changes the caller's
                // array. Each segment is then written after a 300 ms pause, so the server is
                // likely to read them separately.
                segments[0] = "GET /" + HttpUtility.UrlEncode(path, Encoding.UTF8) + " HTTP/1.1\r\n" + segments[0];
                foreach (string segment in segments)
                {
                    byte[] bytes = Encoding.ASCII.GetBytes(segment);
                    stream.Write(bytes, 0, bytes.Length);
                    Thread.Sleep(300);
                }
                StringBuilder line = new StringBuilder();
                int b;
                // Reads up to the first carriage return and stops early if the connection closes
                // (-1) or a zero byte arrives, so only the status line is returned.
                while ((b = stream.ReadByte()) > 0 && b != '\r')
                {
                    line.Append((char)b);
                }
                return line.ToString();
            }
        }

        [Fact]
        public void RangeHeader_IsReadFromLaterSegmentsAndOddHeaderLines()
        {
            string path = NewVideo(new byte[1000]);
            HttpServer server = new HttpServer();
            server.Start();
            // Here the Range header arrives only in the second write, 300 ms after the request
            // line and Host.
            Assert.Equal("HTTP/1.1 206 Partial Content", RawStatusLine(server, path, "Host: 127.0.0.1\r\n", "Range: bytes=100-\r\n\r\n"));
            // A single write with a Host that carries a port, a header line without a colon and a
            // repeated Accept header; the Range header must still be found.
            Assert.Equal("HTTP/1.1 206 Partial Content", RawStatusLine(server, path,
                "Host: 127.0.0.1:80\r\nX-Note\r\nAccept: a\r\nAccept: b\r\nRange: bytes=100-\r\n\r\n"));
        }

        [Fact]
        public void MissingFile_Gets404()
        {
            HttpServer server = new HttpServer();
            server.Start();
            // A 404 makes GetResponse throw a WebException whose Response carries the status code.
            WebException e = Assert.Throws<WebException>(() => Get(server, Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp4")));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)e.Response).StatusCode);
        }

        [Fact]
        public void SecondServer_StartsWhileFirstListens()
        {
            string path = NewVideo(new byte[] { 1, 2, 3 });
            HttpServer first = new HttpServer();
            first.Start();
            HttpServer second = new HttpServer();
            second.Start();
            Assert.True(first.IsAlive && second.IsAlive);
            using (HttpWebResponse response = Get(second, path))
            {
                Assert.Equal(new byte[] { 1, 2, 3 }, Body(response));
            }
        }
    }
}
