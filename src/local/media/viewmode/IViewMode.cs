/*
 * Base for the image, music and video lists. It keeps one fixed ObservableCollection for binding
 * and an IsEmpty flag that starts true and raises PropertyChanged only when it actually changes.
 * Subclasses fill and clear Items and must update IsEmpty themselves.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace local.media.viewmode
{
    /// <summary>
    /// 媒体列表（图片、音乐、视频）的数据源
    /// </summary>
    public abstract class IViewMode : INotifyPropertyChanged
    {
        private readonly ObservableCollection<SkyMedia> items = new ObservableCollection<SkyMedia>();
        private bool isEmpty = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<SkyMedia> Items
        {
            get { return items; }
        }

        /// <summary>
        /// 列表为空
        /// </summary>
        public bool IsEmpty
        {
            get { return isEmpty; }
            set
            {
                if (isEmpty != value)
                {
                    isEmpty = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("IsEmpty"));
                    }
                }
            }
        }

        public abstract void AddItems(IEnumerable<string> files);

        public abstract void Clear();

        /// <summary>
        /// 从列表中移除（不动数据库）
        /// </summary>
        public void DeleteItem(SkyMedia media)
        {
            // SkyMedia does not override Equals, so this removes that exact instance; an item not
            // in the list is left as it is, and IsEmpty is still recomputed.
            Items.Remove(media);
            IsEmpty = Items.Count == 0;
        }
    }
}
