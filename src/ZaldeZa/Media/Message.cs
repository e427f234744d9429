using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZaldeZa.Media
{
    /// <summary>
    /// 消息：若干 key=value，每行一对，UTF-8 传输
    /// </summary>
    public class Message
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        /// <summary>
        /// 由 "key=value" 行构造；没有 '=' 的行忽略
        /// </summary>
        public Message(IEnumerable<string> lines)
        {
            foreach (var line in lines)
            {
                int index = line.IndexOf('=');
                if (index > 0)
                {
                    values[line.Substring(0, index)] = line.Substring(index + 1);
                }
            }
        }

        public static Message Parse(byte[] data)
        {
            return new Message(Encoding.UTF8.GetString(data).Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries));
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public string this[string key]
        {
            get { return values[key]; }
        }

        public byte[] GetBytes()
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", values.Select(x => x.Key + "=" + x.Value)));
        }
    }
}
