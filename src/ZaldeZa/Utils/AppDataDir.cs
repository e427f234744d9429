/*
 * Returns a fixed application subfolder under the user's Personal (Documents) folder; it is only a
 * path, and the folder is never created here.
 */
using System;

namespace ZaldeZa.Utils
{
    public class AppDataDir
    {
        public static String GetAppDir()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\TianCiBang";
        }
    }
}
