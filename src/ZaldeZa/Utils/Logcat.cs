/*
 * Writes log lines to a file under the user's Personal folder, created fresh on first use of the
 * class. Each FileLog call hands one line to its own background thread, which writes and flushes
 * it; errors are swallowed.
 */
using System;
using System.IO;
using System.Threading;

namespace ZaldeZa.Utils
{
    public class Logcat
    {
        private static TextWriter Writer;

        static Logcat()
        {
            try
            {
                string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) +
                                  @"\TianCiBang\myLog.txt";
                // FileMode.Create truncates any earlier log; ReadWrite sharing lets other
                // processes read it while it is open.
                var outputStream = new FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite,
                                       System.IO.FileShare.ReadWrite);
                // Synchronized, since each line is written from its own thread.
                Writer = TextWriter.Synchronized(new StreamWriter(outputStream));
            }
            catch (Exception)
            {
            }
        }

        public static void FileLog(string log)
        {
            var t = new Thread(() =>
            {
                try
                {
                    // Null when opening failed, so logging silently does nothing.
                    if (Writer != null)
                    {
                        Writer.WriteLine(log);
                        Writer.Flush();
                    }
                }
                catch (Exception)
                {
                }
            });
            t.IsBackground = true;
            t.Start();
        }
    }
}
