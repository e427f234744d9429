using System;
using System.Diagnostics;
using System.Text;

namespace GarravikCenter.Utils
{
    public class AdbUtils
    {
        /// <summary>
        /// 执行adb命令：输出逐行交给 onLine，错误逐行交给 onErrorLine，返回输出；
        /// adb无法运行或命令失败（如未连接设备）时返回 "failedException"
        /// </summary>
        public static string AdbCmd(string args, Action<string> onLine, Action<string> onErrorLine)
        {
            StringBuilder output = new StringBuilder();
            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo = new ProcessStartInfo("adb", args)
                    {
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        StandardOutputEncoding = Encoding.UTF8
                    };
                    process.ErrorDataReceived += (s, e) =>
                    {
                        if (e.Data != null && onErrorLine != null)
                        {
                            onErrorLine(e.Data);
                        }
                    };
                    process.Start();
                    process.BeginErrorReadLine();
                    string line;
                    while ((line = process.StandardOutput.ReadLine()) != null)
                    {
                        output.AppendLine(line);
                        if (onLine != null)
                        {
                            onLine(line);
                        }
                    }
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        return "failedException";
                    }
                }
            }
            catch (Exception)
            {
                return "failedException";
            }
            return output.ToString();
        }
    }
}
