using SkyPush;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ZaldeZa
{
    public delegate void IsEpisodeEmpty(bool isEmpty);

    /// <summary>
    /// 剧集列表
    /// </summary>
    public class EpisodeViewMode : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event IsEpisodeEmpty IsEpisodeEmpty;

        private string title;
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Title"));
                }
            }
        }

        private readonly ObservableCollection<Episode> episodeItems = new ObservableCollection<Episode>();
        public ObservableCollection<Episode> EpisodeItems
        {
            get { return episodeItems; }
        }

        /// <summary>
        /// 以新的剧集列表替换当前列表
        /// </summary>
        public void AddList(List<Episode> list)
        {
            episodeItems.Clear();
            foreach (Episode episode in list)
            {
                episodeItems.Add(episode);
            }
            NotifyEmpty();
        }

        public void Clear()
        {
            episodeItems.Clear();
            NotifyEmpty();
        }

        private void NotifyEmpty()
        {
            if (IsEpisodeEmpty != null)
            {
                IsEpisodeEmpty(episodeItems.Count == 0);
            }
        }
    }
}
