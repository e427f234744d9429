using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZaldeZa
{
    /// <summary>
    /// 历史记录列表
    /// </summary>
    public class LocalPopupViewMode
    {
        private readonly ObservableCollection<EpisodeMode> items = new ObservableCollection<EpisodeMode>();
        public ObservableCollection<EpisodeMode> Items
        {
            get { return items; }
        }

        /// <summary>
        /// 以读出的历史记录替换当前列表
        /// </summary>
        public void AddItems(List<EpisodeMode> list)
        {
            items.Clear();
            foreach (EpisodeMode item in list)
            {
                items.Add(item);
            }
        }

        public void Remove(EpisodeMode item)
        {
            items.Remove(item);
        }
    }
}
