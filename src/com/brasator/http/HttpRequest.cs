/*
 * Reads and parses the head of one HTTP request from a socket. ParseHeaders must run first: it
 * fills in the method, path, version and a header dictionary that GetRange and GetRequestId then
 * read. GetRequestId yields the first non-empty path segment, and GetRange yields the start offset
 * of a Range header. Both return a neutral value when their data is absent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.IO;
using ZaldeZa.Utils;

namespace com.brasator.http
{
    public class HttpRequest
    {
        Socket client{get;set;}
        private Dictionary<String, String> Headers = new Dictionary<String, String>();

        private String method = "GET";
        private String path;
        public String PATH
        {
            get { return path; }
            private set { path = value; }
        }
        private String HttpVersion = "HTTP/1.1";

        public HttpRequest(Socket client)
        {
this.client = client;
        }


        public void ParseHeaders()
        {
            byte[] buffer = new byte[2048];
            // Reads until the blank line that ends the headers, which may come in several
            // segments, or until the client closes.
            MemoryStream received = new MemoryStream();
            String content = "";
            int recCount;
            while (!content.Contains("\r\n\r\n") && (recCount = client.Receive(buffer, 0, buffer.Length, SocketFlags.None)) > 0)
            {
                received.Write(buffer, 0, recCount);
                // The whole buffer is decoded again after each read, so a UTF-8 character split
                // across two reads decodes correctly once its remaining bytes arrive.
                content = Encoding.UTF8.GetString(received.ToArray());
            }
            StringReader sr = new StringReader(content);
            string strLine = sr.ReadLine();
            
            // An empty stream or a blank first line keeps the defaults and leaves PATH null, which
            // GetRequestId turns into an empty ID.
            if (String.IsNullOrEmpty(strLine))
                return;
            Logcat.FileLog(strLine);
            // The request line needs three space-separated parts, such as GET /a.mp4 HTTP/1.1. A
            // line with fewer parts throws IndexOutOfRangeException to the caller.
            String[] ss = strLine.Split(new string[]{" "},StringSplitOptions.None);

            this.method = ss[0];
            this.PATH = ss[1];
            this.HttpVersion = ss[2];


            while ((strLine = sr.ReadLine()) != null)
            {
                // The blank line ends the headers, and any body bytes already received after it
                // are ignored.
                if (String.IsNullOrEmpty(strLine))
                    return;
                Logcat.FileLog(strLine);
                // Only the first colon ends the name; a line without one is skipped, and a
                // repeated name keeps its last value.
                String[] paras = strLine.Split(new string[] { ":" }, 2, StringSplitOptions.None);
                if (paras.Length < 2)
                    continue;
                // Dictionary keys are case-sensitive, so GetRange finds the header only when it is
                // spelled exactly Range.
                Headers[paras[0]] = paras[1].TrimStart(' ');
            }
        }


        public long GetRange()
        {
            String rangeHeader;
            Headers.TryGetValue("Range", out rangeHeader);
            if (!String.IsNullOrEmpty(rangeHeader))
            {
                int equalsIndex = rangeHeader.IndexOf('=');
                int dashIndex = rangeHeader.IndexOf('-');
                // For bytes=500-999, equalsIndex is 5 and dashIndex is 9, so startStr is 500 and
                // the end value is ignored. For bytes=-500, startStr is empty and parses to
                // nothing, so the result is 0.
                String startStr = rangeHeader.Substring(equalsIndex + 1, dashIndex - equalsIndex - 1);
                long start;
                if (!long.TryParse(startStr, out start))
                    return 0;

                return start;
            }
            return 0;
        }
        public String GetRequestId()
        {
            if (!String.IsNullOrEmpty(this.PATH))
            {
                // For /abc.mp4/extra the result is abc.mp4, still URL-encoded. A path made only of
                // slashes yields an empty string.
                String[] paths = this.PATH.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (paths != null && paths.Length > 0)
                {
                    return paths[0];
                }


            }
            return "";
        }
    }
}
