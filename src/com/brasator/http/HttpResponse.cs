/*
 * Writes one HTTP response to a socket. Response sends the status line and headers, then copies
 * the body stream from the Range offset in 10 KB chunks. Default headers include the current GMT
 * date and Connection: close, and AddHeader replaces any header of the same name. Dispose stops a
 * running copy at the next chunk and closes the body stream. The socket is closed by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO;
using ZaldeZa.Utils;

namespace com.brasator.http
{
    public class HttpResponse:IDisposable
    {
        // Non Persistent Connection

       public String Status
        {
            get { return this._status; }
            set { this._status = value; }
        }

        /// <summary>
        /// The date is taken once, when the response object is created.
        /// </summary>
        private Dictionary<String, String> Headers = new Dictionary<String, String> {
            {"Server", "GalroRix HttpServer SkyDongle4CS/1.0"},
            {"Date",HttpUtils.GetGMTTime()},
            {"Connection","close"}
        };

        private String _status = "200 OK";

        Stream body;

        private long _range;
        public long Range
        {
            get { return _range; }
            set { _range = value; }
        }
        Socket client;
        volatile bool isAlive;



        public HttpResponse(Socket client, Stream res)
        {
            this.client = client;
            body = res;
            if (res!=null)
            {
                // This is the full stream length, so a caller sending a range must overwrite it
                // with the remaining length, as HttpConnection does.
                AddHeader("Content-Length", res.Length.ToString());
            }
            
            isAlive = true;
        }
        public void Response()
        {
                WriteHeader();
                WriteBody();
        }

        private void WriteBody()
        {
            if (body == null)
            {
                return;
            }

            byte[] bytes = new byte[10240];
            int count = 0;
            try
            {
                // Seeking to Range skips the bytes the client already has: for Range 1000, the
                // first byte sent is the file's 1001st.
                body.Seek(this.Range, SeekOrigin.Begin);
                // isAlive is volatile, so a Dispose on another thread is seen here and ends the
                // loop after the current chunk.
                while (isAlive && (count = body.Read(bytes, 0, bytes.Length)) > 0)
                {
                    client.Send(bytes,0,count,SocketFlags.None);
                }
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        private void WriteHeader()
        {
            StringBuilder headerResponse = new StringBuilder();
            headerResponse.Append("HTTP/1.1").Append(" ").Append(this._status).Append("\r\n");
            foreach (KeyValuePair<String, String> header in this.Headers)
            {
                headerResponse.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
            }
            headerResponse.Append("\r\n");
            String headerText = headerResponse.ToString();
            Logcat.FileLog("HttpResponse WriteHeader : "+headerText);

            // The header block goes out as UTF-8 in one Send call before any body bytes.
            this.client.Send(Encoding.UTF8.GetBytes(headerText));
        }
        public void AddHeader(String key, String value)
        {
            // Removing the key first lets Add succeed for a name that already exists, so the last
            // value set wins.
            if (this.Headers.ContainsKey(key))
            {
                this.Headers.Remove(key);
            }
            this.Headers.Add(key, value);
        }

        public void Dispose(){
            isAlive = false;
            if(body!=null){
                body.Close();
                body = null;
            }
        }
    }
}
