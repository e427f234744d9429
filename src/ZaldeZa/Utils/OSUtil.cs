/*
 * Reads Environment.OSVersion to classify the running Windows version.
 */
using System;

namespace ZaldeZa.Utils
{
    /// <summary>
    ///     操作系统工具类
    /// </summary>
    public class OsUtil
    {
        /// <summary>
        ///     系统是否高于WIN7
        /// </summary>
        /// <returns>true:windws7 及以上</returns>
        public static bool IsOverWin7()
        {
            Version osVersion = Environment.OSVersion.Version;
            // Windows 7 is 6.1, so 6.1 and 10.0 give true, while Vista's 6.0 gives false.
            if (osVersion.Major > 6 || (osVersion.Major == 6 && osVersion.Minor >= 1))
                return true;
            return false;
        }

        public static bool IsXpServicePack2()
        {
            var version = Environment.OSVersion.Version;
            string sp = Environment.OSVersion.ServicePack;
            // Service Pack 1 also counts; any other string gives false.
            var sp2 = sp.Equals("Service Pack 2") || sp.Equals("Service Pack 1");
            // Only XP (5.1) can return true.
            if (version.Major == 5 && version.Minor == 1)
                return sp2;
            return false;
        }
    }
}
