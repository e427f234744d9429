using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using ZaldeZa.Utils;

namespace ZaldeZa.DB
{
    /// <summary>
    /// 数据目录下的JSON文件，每个文件一把锁
    /// </summary>
    internal static class JsonStore
    {
        private static readonly Dictionary<string, object> locks = new Dictionary<string, object>();

        /// <summary>
        /// 在该文件的锁内读出内容交给work，work返回true时写回
        /// </summary>
        public static void Use<T>(string fileName, Func<T, bool> work) where T : new()
        {
            string dir = AppDataDir.GetAppDir();
            string path = Path.Combine(dir, fileName);
            object fileLock;
            lock (locks)
            {
                if (!locks.TryGetValue(path, out fileLock))
                {
                    fileLock = new object();
                    locks.Add(path, fileLock);
                }
            }
            lock (fileLock)
            {
                T data = File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default(T);
                if (data == null)
                {
                    data = new T();
                }
                if (work(data))
                {
                    Directory.CreateDirectory(dir);
                    File.WriteAllText(path, JsonConvert.SerializeObject(data));
                }
            }
        }
    }
}
