using System;
using System.Collections.Generic;
using System.Linq;

namespace ZaldeZa.DB
{
    /// <summary>
    /// 媒体类型，值即库中的类型码
    /// </summary>
    public enum MediaDBType
    {
        Video = 0,
        Image = 1,
        Audio = 2
    }

    /// <summary>
    /// 本地媒体库：按类型记下添加的文件夹和文件
    /// </summary>
    public class MediaDB : IDisposable
    {
        private const string FileName = "media.json";

        private class MediaRecord
        {
            public string Path { get; set; }
            public int Type { get; set; }
            public bool IsFolder { get; set; }
        }

        /// <summary>
        /// 同类型下已有此路径时不再添加，返回false
        /// </summary>
        public bool AddMedia(string path, int type, bool isFolder)
        {
            bool added = false;
            JsonStore.Use<List<MediaRecord>>(FileName, records =>
            {
                if (!records.Any(r => r.Type == type && r.Path == path))
                {
                    records.Add(new MediaRecord { Path = path, Type = type, IsFolder = isFolder });
                    added = true;
                }
                return added;
            });
            return added;
        }

        /// <summary>
        /// 返回新加入的文件
        /// </summary>
        public List<string> AddFiles(IEnumerable<string> files, int type)
        {
            List<string> added = new List<string>();
            JsonStore.Use<List<MediaRecord>>(FileName, records =>
            {
                foreach (string file in files)
                {
                    if (!records.Any(r => r.Type == type && r.Path == file))
                    {
                        records.Add(new MediaRecord { Path = file, Type = type, IsFolder = false });
                        added.Add(file);
                    }
                }
                return added.Count > 0;
            });
            return added;
        }

        public List<string> GetVideoFolder()
        {
            return GetMedia(MediaDBType.Video);
        }

        public List<string> GetAudioFolder()
        {
            return GetMedia(MediaDBType.Audio);
        }

        public List<string> GetImageFolder()
        {
            return GetMedia(MediaDBType.Image);
        }

        /// <summary>
        /// 该类型添加过的文件夹和文件
        /// </summary>
        private List<string> GetMedia(MediaDBType type)
        {
            List<string> paths = null;
            JsonStore.Use<List<MediaRecord>>(FileName, records =>
            {
                paths = records.Where(r => r.Type == (int)type).Select(r => r.Path).ToList();
                return false;
            });
            return paths;
        }

        public void DeleteFile(string path)
        {
            JsonStore.Use<List<MediaRecord>>(FileName, records => records.RemoveAll(r => r.Path == path) > 0);
        }

        /// <summary>
        /// 清空一种类型，有记录被删除时返回true
        /// </summary>
        public bool ClearMedia(int type)
        {
            bool cleared = false;
            JsonStore.Use<List<MediaRecord>>(FileName, records =>
            {
                cleared = records.RemoveAll(r => r.Type == type) > 0;
                return cleared;
            });
            return cleared;
        }

        /// <summary>
        /// 每次操作已写入文件，无可释放
        /// </summary>
        public void Dispose()
        {
        }
    }
}
