/*
 * ImageCache is an LRU cache of BitmapSource keyed by string. Every entry has size 1, so maxSize
 * is the number of images kept, and evicted bitmaps are not disposed.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace local.media.utils
{
    /**
     * 图片缓存 继承自LruCache实现方法
     */
    class ImageCache : LruCache<string, BitmapSource>
    {
        public ImageCache(int maxSize) : base(maxSize)
        { 
        }

        protected override int SizeOf(string key, BitmapSource value)
        {
            return 1;
        }

        protected override void DisposeItem(BitmapSource obj)
        { 
            //do nothing
        }
    }
}
