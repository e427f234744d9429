/*
 * Loads thumbnails on one background thread. SkyImage.Thumb and Update push images onto a blocking
 * queue; the thread serves each image from the shared cache or decodes it, then posts the result
 * back through the Dispatcher given to Init. Images queued before Init wait until the thread
 * starts. The same image may be queued many times, and later copies are answered from the cache.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using local.media.viewmode;

namespace local.media.utils
{
    /// <summary>
    /// 在后台线程加载图片缩略图（带缓存），再在界面线程交给 SkyImage
    /// </summary>
    public class ImageTasks
    {
        private const int ThumbWidth = 160;
        private static readonly ImageTasks instance = new ImageTasks();
        private readonly ImageCache cache = new ImageCache(200);
        private readonly BlockingCollection<SkyImage> tasks = new BlockingCollection<SkyImage>();
        private Dispatcher dispatcher;

        public static ImageTasks getInstance()
        {
            return instance;
        }

        /// <summary>
        /// dispatcher 为列表所在的界面线程；加载线程只启动一次
        /// </summary>
        public void Init(Dispatcher dispatcher)
        {
            lock (tasks)
            {
                if (this.dispatcher == null)
                {
                    new Thread(Run) { IsBackground = true }.Start();
                }
                // A later Init only replaces the dispatcher; no second thread is started.
                this.dispatcher = dispatcher;
            }
        }

        public void Load(SkyImage image)
        {
            tasks.Add(image);
        }

        /// <summary>
        /// 丢弃缓存的缩略图并重新加载
        /// </summary>
        public void Update(SkyImage image)
        {
            cache.Remove(image.FilePath);
            tasks.Add(image);
        }

        private void Run()
        {
            foreach (SkyImage image in tasks.GetConsumingEnumerable())
            {
                BitmapSource thumb = cache.Get(image.FilePath);
                if (thumb == null)
                {
                    thumb = LoadThumb(image.FilePath);
                    // An unreadable file is skipped without posting anything, so Thumb stays null
                    // and the next read of it queues the file again.
                    if (thumb == null)
                    {
                        continue;
                    }
                    cache.Put(image.FilePath, thumb);
                }
                dispatcher.BeginInvoke(new Action(() => { image.Thumb = thumb; }));
            }
        }

        /// <summary>
        /// 读入后即关闭文件（旋转时要改写它）；读不出时返回 null
        /// </summary>
        private static BitmapSource LoadThumb(string path)
        {
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // Decodes straight to 160 pixels wide, with the height scaled to keep the
                    // aspect ratio, instead of decoding at full size.
                    bitmap.DecodePixelWidth = ThumbWidth;
                    // OnLoad reads the whole image during EndInit, which lets the using block
                    // close the file right after.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = stream;
                    bitmap.EndInit();
                    // Freezing lets a bitmap built on this thread be used on the UI thread.
                    bitmap.Freeze();
                    return bitmap;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
