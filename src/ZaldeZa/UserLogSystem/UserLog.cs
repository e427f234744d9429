/*
 * Appends one tab-separated line per screen-sharing session to ScreenLog.txt in the app data
 * folder, and never throws: write errors go to Logcat instead.
 */
using System;
using System.IO;
using ZaldeZa.Utils;

namespace ZaldeZa.UserLogSystem
{
    /// <summary>
    /// 用户使用记录，写在本地 ScreenLog.txt
    /// </summary>
    public class UserLog
    {
        private static readonly object locker = new object();

        /// <summary>
        /// 当前时间（毫秒）
        /// </summary>
        public static long GetCurrentMs()
        {
            // Counts from DateTime's tick origin, not the Unix epoch, so startMs in ScreenLog must
            // come from this method for the duration to be right.
            return DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// 传屏记录一行：结束时间、设备MAC、传屏类型、时长（毫秒）
        /// </summary>
        public static void ScreenLog(string mac, string subtype, long startMs)
        {
            string line = string.Join("\t", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), mac, subtype, GetCurrentMs() - startMs);
            try
            {
                // Serialises appends from different threads in this process.
                lock (locker)
                {
                    Directory.CreateDirectory(AppDataDir.GetAppDir());
                    File.AppendAllText(Path.Combine(AppDataDir.GetAppDir(), "ScreenLog.txt"), line + Environment.NewLine);
                }
            }
            catch (Exception e)
            {
                Logcat.FileLog(e.ToString());
            }
        }
    }
}
