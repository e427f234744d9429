using System;
using ZaldeZa.Utils;

namespace Control.Utils
{
    public class LogHelper
    {
        /// <summary>
        /// 错误日志：来源标记与异常
        /// </summary>
        public static void ErrorLog(string flag, Exception e)
        {
            Logcat.FileLog("[ERROR] " + flag + " " + e);
        }
    }
}
