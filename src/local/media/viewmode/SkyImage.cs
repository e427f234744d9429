/*
 * An image list entry whose Thumb loads lazily. Each read while no thumbnail is set queues a load
 * and returns null; the setter, called later on the UI thread by ImageTasks, raises
 * PropertyChanged so bindings read the new bitmap.
 */
using System.ComponentModel;
using System.Windows.Media.Imaging;
using local.media.utils;

namespace local.media.viewmode
{
    /// <summary>
    /// 图片，缩略图在首次显示时由 ImageTasks 在后台加载
    /// </summary>
    public class SkyImage : SkyMedia, INotifyPropertyChanged
    {
        private BitmapSource thumb;

        public event PropertyChangedEventHandler PropertyChanged;

        public SkyImage(string filepath)
            : base(filepath)
        {
        }

        public BitmapSource Thumb
        {
            get
            {
                if (thumb == null)
                {
                    ImageTasks.getInstance().Load(this);
                }
                return thumb;
            }
            set
            {
                thumb = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Thumb"));
                }
            }
        }

        /// <summary>
        /// 图片文件改变（如旋转）后重新生成缩略图
        /// </summary>
        public void UpdateThumb()
        {
            // The old thumbnail stays on screen until the new one arrives, since the field is not
            // cleared.
            ImageTasks.getInstance().Update(this);
        }
    }
}
