/*
 * Builds each test from a literal dot, the shared HttpFile pattern and an end-of-string anchor, so
 * the pattern must match right after a dot and run to the end of the path; a path without a dot
 * never matches.
 */
using System.Text.RegularExpressions;
using com.brasator.http;

namespace local.media.utils
{
    /// <summary>
    /// 按扩展名判断媒体类型（与 HttpFile、MediaFileUtils 同一组扩展名，区分大小写）
    /// </summary>
    public class FileMatch
    {
        public static bool IsImage(string path)
        {
            return Regex.IsMatch(path, @"\." + HttpFile.ImageRegex + "$");
        }

        public static bool IsAudio(string path)
        {
            return Regex.IsMatch(path, @"\." + HttpFile.AudioRegex + "$");
        }

        public static bool IsVideo(string path)
        {
            return Regex.IsMatch(path, @"\." + HttpFile.VideoRegex + "$");
        }
    }
}
