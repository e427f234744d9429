/*
 * Serves one accepted socket on its own background thread. It parses the request head and takes
 * the first path segment as a URL-encoded file path. It then streams that file back, or sends a
 * 404 when the file can't be opened. Once the path is known, the connection registers itself with
 * HttpServer under an ID. It notifies the server when a response completes. At the end it
 * deregisters while the server is alive and disposes itself. A Range request is honoured only by
 * its start offset.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using ZaldeZa.Utils;


namespace com.brasator.http
{
    public class HttpConnection:IDisposable
    {
        private String _id;
        public String ID
        {
            get { return _id; }
            private set { _id = value; }
        }

        private HttpServer httpServer;
        private Socket client;


        private HttpRequest request;
        private HttpResponse response;
        private Thread connectionThread;
        private String timestamp = "";

        public HttpConnection(HttpServer httpServer, Socket client)
        {
            this.httpServer = httpServer;
            this.client = client;
            // The thread starts inside the constructor, so every field Connection reads is
            // assigned before Start.
            this.connectionThread = new Thread(this.Connection);
            timestamp = DateTime.Now.ToShortTimeString();
            // The name is the short local time, so connections started within the same minute
            // share it.
            this.connectionThread.Name = timestamp;
            this.connectionThread.IsBackground = true;
            this.connectionThread.Start();
        }
        private void Connection()
        {
            try
            {
                this.request = new HttpRequest(this.client);
                this.request.ParseHeaders();

                String id = this.request.GetRequestId();
                this.ID = "ID" + id;
                // Registration happens only after the headers parse. A connection that fails
                // earlier is never added, yet the finally block still asks the server to remove
                // it.
                this.httpServer.addConnection(this);
                HttpFile httpFile = new HttpFile(id);
                FileStream fileStream = httpFile.GetFileStream();

                if (fileStream == null)
                {
                    this.response = new HttpResponse(this.client, null);
                    this.response.Status = "404 not found";
                    this.response.Response();
                    Logcat.FileLog(timestamp + " " + httpFile.Filepath + " not found");
                }
                else
                {
                    Logcat.FileLog(httpFile.Filepath +" found");
                    this.response = new HttpResponse(this.client, fileStream);
                    // For Range: bytes=1000- on a 5000-byte file, the status is 206,
                    // Content-Length is 4000 and Content-Range is bytes 1000-4999/5000. Without a
                    // Range header the start is 0, so the whole file is sent with 200.
                    this.response.Status = this.request.GetRange() == 0 ? "200 OK" : "206 Partial Content";
                    this.response.Range = this.request.GetRange();
                    // This replaces the full-length Content-Length that the HttpResponse
                    // constructor added.
                    this.response.AddHeader("Content-Length", (fileStream.Length - this.response.Range).ToString());
                    this.response.AddHeader("Content-Range", String.Format("bytes {0}-{1}/{2}", this.response.Range, fileStream.Length - 1, fileStream.Length));
                    this.response.AddHeader("Content-Type", httpFile.GetFileType());
                    this.response.Response();
                    Logcat.FileLog("((((((((((((( file = " + id + " ))))))))  finished");
                }

                // Reached only when the response finishes without an exception.
                this.httpServer.OnConnectionFinished(httpFile.Filepath);
            }
            catch (Exception e)
            {
                Logcat.FileLog(timestamp+"@Robin HttpConnection Connection : " + e.StackTrace);
            }
            finally
            {
                if (httpServer.IsAlive)
                {
                    this.httpServer.removeConnection(this);
                }
            // Runs on every path, so the file stream and socket are always closed.
            this.Dispose();
            }
        }

        public void Dispose()
        {
            // The lock serialises concurrent Dispose calls, and nulling each field makes a
            // repeated call do nothing.
            lock (this)
            {
                try
                {
                    if (this.response != null)
                    {
                        this.response.Dispose();
                        this.response = null;
                    }
                    if (this.client != null)
                    {
                        this.client.Close();
                        this.client = null;
                    }
                    // Called from Connection's finally, this thread is still alive and interrupts
                    // itself. That takes effect only at a later blocking wait.
                    if (this.connectionThread!=null && this.connectionThread.IsAlive)
                    {
                        this.connectionThread.Interrupt();
                    }

                }
                catch (Exception){
                    
                }
            }
        }


    }


}
