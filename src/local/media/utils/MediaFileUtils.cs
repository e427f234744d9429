/*
 * MediaFileUtils turns the folder and file entries stored in MediaDB into lists of media file
 * paths. GetVideos, GetAudios and GetImages read the saved entries, expand each existing folder
 * recursively through FilterMedia with FileMatch, and add existing plain files as they are;
 * entries that exist as neither are skipped. The Is…Folder checks scan a folder for any file
 * ending in a listed extension, using a regex comparer inside Contains. AddFolder and AddFiles
 * write entries through MediaDB and report false or an empty list on error.
 */
using ZaldeZa;
using ZaldeZa.DB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace local.media.utils
{
    /// <summary>
    /// A comparer used only for matching: Contains passes each file path as x and the pattern as y.
    /// </summary>
    public class FolderFilterEqualityComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            if (string.IsNullOrEmpty(x) || string.IsNullOrEmpty(y))
            {
                return false;
            }
            // Default regex options are case-sensitive, so "photo.JPG" does not match the
            // lower-case extension list.
            return Regex.IsMatch(x, y);
        }

        public int GetHashCode(string obj)
        {
            return obj.GetHashCode();
        }
    }
    public class MediaFileUtils
    {
        /// <summary>
        /// 查询图片文件夹
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool IsImageFolder(string path)
        {
            // GetFiles throws for a missing or inaccessible folder, and the exception reaches the
            // caller. An empty folder tree returns false.
            string[] files = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);
            if (files == null || files.Length == 0) 
            {
                return false;
            }

           // True as soon as any file path under the folder ends with one of these extensions.
           return files.Contains(@"\.(png|jpg|bmp|ico)$", new FolderFilterEqualityComparer());
        }

        public bool IsVideoFolder(string path)
        {
            string[] files = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);
            if (files == null || files.Length == 0)
            {
                return false;
            }
            return files.Contains(@"\.(mp4|avi|mkv|wmv|rmvb|3gp|flv)$", new FolderFilterEqualityComparer());
        }

        public bool IsAudioFolder(string path)
        {
            string[] files = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);
            if (files == null || files.Length == 0)
            {
                return false;
            }
            return files.Contains(@"\.(mp3|ape|wav|wma)$", new FolderFilterEqualityComparer());
        }
        ///<summary>
        /// 扫面视频文件
        /// </summary>
        public List<string> GetVideos()
        {
            MediaDB db = new MediaDB();
            List<string> Items = db.GetVideoFolder();
            List<string> list = new List<string>();

            // A null or empty folder list gives an empty result, never null.
            if (Items == null || Items.Count == 0) return list;

            foreach (var item in Items)
            {   //如果是文件夹，就搜索，如果是文件就直接添加
                if (Directory.Exists(item))
                {   //过滤
                    // Null means the folder could not be listed. In that case the entry adds
                    // nothing.
                    IEnumerable<string> filters = this.FilterVideo(item);
                    if (filters != null)
                    {
                        // AddRange is where the lazy filter runs. An exception from FileMatch here
                        // is not caught in GetVideos or GetAudios.
                        list.AddRange(filters);
                    }
                }
                else if (File.Exists(item))
                {
                    list.Add(item);
                }
            }

            return list;
        }

        ///<summary>
        /// 描述：过滤一个文件夹，保存结果到集合中
        /// </summary>
        public IEnumerable<string> FilterVideo(string path)
        {
            return FilterMedia(path, MediaDBType.Video);
        }

        /// <summary>
        /// 扫描音频文件
        /// </summary>
        /// <returns></returns>
        public List<string> GetAudios()
        {
            List<string> Items = new MediaDB().GetAudioFolder();
            List<string> list = new List<string>();
            
            if (Items == null || Items.Count == 0) return list;

            foreach (var item in Items)
            {   //如果是文件夹，就搜索，如果是文件就直接添加
                if (Directory.Exists(item))
                {   //过滤
                    IEnumerable<string> filters = this.FilterAudio(item);
                    if (filters != null)
                    {
                        list.AddRange(filters);
                    }
                }
                else if (File.Exists(item))
                {
                    list.Add(item);
                }
            }
            return list;
        }

        public IEnumerable<string> FilterAudio(string path)
        {
            return FilterMedia(path, MediaDBType.Audio);
        }

        /// <summary>
        /// 过滤图片文件
        /// </summary>
        /// <returns></returns>
        public List<string> GetImages() 
        {
            List<string> Items = new MediaDB().GetImageFolder();
            List<string> list = new List<string>();

            if (Items == null || Items.Count == 0)
                return list;

            foreach (var item in Items)
            {
                // Per-entry try, unlike GetVideos and GetAudios: an entry whose listing or
                // filtering fails is skipped, and the rest are still collected.
                try
                {
                    if (System.IO.Directory.Exists(item))
                    {
                        IEnumerable<string> filters = FilterImages(item);
                        if (filters != null)
                        {
                            list.AddRange(filters);
                        }
                    }
                    else if (System.IO.File.Exists(item))
                    {
                        list.Add(item);
                    }
                }
                catch (Exception) { }
            }
            return list;
        }

        public IEnumerable<string> FilterImages(string path)
        {
            return FilterMedia(path, MediaDBType.Image);
        }

        /// <summary>
        ///  过滤出多媒体文件 音视频，图片
        /// </summary>
        private IEnumerable<string> FilterMedia(string path, MediaDBType type)
        {
            try
            {
                // GetFiles runs right away, so listing errors are caught below. The Where filter
                // is lazy and runs only when the caller enumerates it.
                var collection = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);
                return collection.Where((f) =>
                {
                    bool isMatch = false;
                    switch (type)
                    {
                        case MediaDBType.Video: isMatch = FileMatch.IsVideo(f); break;
                        case MediaDBType.Audio: isMatch = FileMatch.IsAudio(f); break;
                        case MediaDBType.Image: isMatch = FileMatch.IsImage(f); break;
                        default: isMatch = false; break;
                    }
                    return isMatch;
                });
            }
            catch (Exception) { }

            // Null is returned when the folder listing failed.
            return null;
        }
        
        public bool AddFolder(string folder, int type)
        {
            bool result = false;
            try
            {
                MediaDB db = new MediaDB();
                // Returns whatever AddMedia reports. Any exception from creating the database or
                // adding the entry gives false.
                result = db.AddMedia(folder, type, true);
                db.Dispose();
            }
            catch (Exception)
            {
                return false;
            }

            return result;
        }

        public List<string> AddFiles(IEnumerable<string> files, int type)
        {
            MediaDB db = null;
            List<string> list = new List<string>();
            try
            {
                db = new MediaDB();
                list = db.AddFiles(files, type);
                db.Dispose();
            }
            catch (Exception)
            {
                // An exception before the assignment returns the empty list from above. If only
                // Dispose throws, the list already holds the result from db.AddFiles.
                return list;
            }

            return list;
        }
    }
}
