using System;
using ZaldeZa.Utils;

namespace ZaldeZa
{
    public class GalroRixLog
    {
        /// <summary>
        /// 错误日志
        /// </summary>
        public static void Error(Exception e)
        {
            Logcat.FileLog("[ERROR] " + e);
        }
    }
}
