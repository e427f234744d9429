using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SkyPush;

namespace ZaldeZa.DB
{
    /// <summary>
    /// 在线播放历史：每个名称一条，最新的在前
    /// </summary>
    public class HistoryDB : IDisposable
    {
        private const string FileName = "history.json";

        private class HistoryRecord
        {
            public string Name { get; set; }
            public string Episodes { get; set; }
            public int Index { get; set; }
        }

        /// <summary>
        /// 同名的旧记录被替换，新记录排在最前
        /// </summary>
        public void AddRecord(string name, string episodesJson, int index)
        {
            JsonStore.Use<List<HistoryRecord>>(FileName, records =>
            {
                records.RemoveAll(r => r.Name == name);
                records.Insert(0, new HistoryRecord { Name = name, Episodes = episodesJson, Index = index });
                return true;
            });
        }

        /// <summary>
        /// 没有记录时返回null
        /// </summary>
        public List<Episode> GetLastestRecord(out string name, out int index)
        {
            HistoryRecord record = null;
            JsonStore.Use<List<HistoryRecord>>(FileName, records =>
            {
                record = records.FirstOrDefault();
                return false;
            });
            return ToEpisodes(record, out name, out index);
        }

        /// <summary>
        /// 没有该名称时返回null
        /// </summary>
        public List<Episode> getHistoryRecordByName(string name, out int index)
        {
            HistoryRecord record = null;
            JsonStore.Use<List<HistoryRecord>>(FileName, records =>
            {
                record = records.FirstOrDefault(r => r.Name == name);
                return false;
            });
            string found;
            return ToEpisodes(record, out found, out index);
        }

        private static List<Episode> ToEpisodes(HistoryRecord record, out string name, out int index)
        {
            name = record == null ? null : record.Name;
            index = record == null ? 0 : record.Index;
            return record == null ? null : JsonConvert.DeserializeObject<List<Episode>>(record.Episodes);
        }

        public List<EpisodeMode> GetHistoryRecord()
        {
            List<EpisodeMode> items = null;
            JsonStore.Use<List<HistoryRecord>>(FileName, records =>
            {
                items = records.Select(r => new EpisodeMode { Name = r.Name }).ToList();
                return false;
            });
            return items;
        }

        public void UpdateIndex(string name, int index)
        {
            JsonStore.Use<List<HistoryRecord>>(FileName, records =>
            {
                HistoryRecord record = records.FirstOrDefault(r => r.Name == name);
                if (record == null)
                {
                    return false;
                }
                record.Index = index;
                return true;
            });
        }

        public void Remove(EpisodeMode item)
        {
            JsonStore.Use<List<HistoryRecord>>(FileName, records => records.RemoveAll(r => r.Name == item.Name) > 0);
        }

        /// <summary>
        /// 每次操作已写入文件，无可释放
        /// </summary>
        public void Dispose()
        {
        }
    }
}
