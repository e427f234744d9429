// Stand-in for the online parse service (SkyPush.UrlParseThread): without the service, each http(s) address in the command (or, when the command names a file, on each of its lines) becomes one episode.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace SkyPush
{
    public delegate void OnUrlParsedHandler(List<Episode> list, int currentIndex);

    public class UrlParseThread
    {
        public event OnUrlParsedHandler OnUrlParsed;

        /// <summary>
        /// 在后台线程解析命令，完成后触发 OnUrlParsed；无可用地址时给出空列表
        /// </summary>
        public void Start(string cmd)
        {
            new Thread(() =>
            {
                List<Episode> list = new List<Episode>();
                string command = (cmd ?? "").Trim().Trim('"');
                string[] lines = { command };
                try
                {
                    if (File.Exists(command))
                    {
                        lines = File.ReadAllLines(command);
                    }
                }
                catch (Exception)
                {
                }
                foreach (string url in string.Join(" ", lines).Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                {
                    Uri uri;
                    if (Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                    {
                        string name = Path.GetFileNameWithoutExtension(uri.AbsolutePath);
                        list.Add(new Episode { url = url, name = name.Length == 0 ? uri.Host : name });
                    }
                }
                OnUrlParsedHandler handler = OnUrlParsed;
                if (handler != null)
                {
                    handler(list, 0);
                }
            }) { IsBackground = true }.Start();
        }
    }
}
