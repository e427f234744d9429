/*
 * Maps a request ID to a local file. The constructor URL-decodes the ID as UTF-8 into a path.
 * GetFileStream opens that path read-only, and GetFileType builds a Content-Type from its
 * extension. Both methods swallow errors and return null or a fallback type instead of throwing.
 */
using System;
using System.Linq;
using System.Text;

using System.IO;
using System.Web;
using ZaldeZa.Utils;
using System.Windows;

namespace com.brasator.http
{
    public class HttpFile
    {

        /// <summary>
        /// GetFileType tests these patterns as plain substrings, not as regular expressions.
        /// </summary>
        public const String ImageRegex = "(png|jpg|bmp|ico)";
        public const String AudioRegex = "(mp3|ape|wav|wma)";
        public const String VideoRegex = "(mp4|avi|mkv|wmv|rmvb|3gp|flv)";

        public const String Image = "image";
        public const String Audio = "audio";
        public const String Video = "video";

        private string _Path;
        public string Filepath
        {
            get
            {
                return _Path;
            }
        }
        public HttpFile(string id)
        {
            this._Path = HttpUtility.UrlDecode(id, Encoding.UTF8);      
        }

        public string GetFileType()
        {
            try
            {
                // With no dot, LastIndexOf gives -1, so pos is 0 and the whole path is treated as
                // the extension.
                int pos = this._Path.LastIndexOf('.') + 1;
                String extension = this._Path.Substring(pos);
                String type = "{0}/{1}";
                if (VideoRegex.Contains(extension))
                {
                    type = String.Format(type, Video, extension);
                }else if (ImageRegex.Contains(extension)){
                    type = String.Format(type, Image, extension);
                }else if (AudioRegex.Contains(extension)){
                    type = String.Format(type, Audio, extension);
                }else{
                    type = String.Format(type, "UNKNOWN", extension);
                }

                return type;
            }
            catch (Exception)
            {

            }
            return "UNKNOWN/*";
        }
        public FileStream GetFileStream()
        {
            FileStream fs = null;

            if (this._Path != null)
            {
                try
                {
                    // FileShare.ReadWrite allows opening a file that other processes still hold
                    // open for writing. Any failure, such as a missing file, leaves fs null, and
                    // HttpConnection answers that with a 404.
                    fs = new FileStream(this._Path, FileMode.Open, FileAccess.Read,FileShare.ReadWrite);

                }
                catch (System.Exception)
                {

                }
            }
          
            return fs;
        }

    }
}
