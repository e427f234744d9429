/*
 * SkyAbsMediaPlayer connects a WPF ListBox playlist to a remote player. Next and Previous only
 * move the list's selection. Play(SkyMedia) checks the file on a background thread, turns its path
 * into an HTTP URL through HttpServer for the target device, and hands that URL to the subclass's
 * push. If the file is missing, its entry is removed from MediaDB and then, on the UI dispatcher,
 * from the list's view model. ImageAutoPlayTimer wraps a one-shot timer that fires 3000 ms after
 * each Start.
 */
using com.brasator.http;
using local.media.viewmode;
using ZaldeZa;
using ZaldeZa.DB;
using ZaldeZa.DeviceUtil;
using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LocalMedia
{
    public class ImageAutoPlayTimer
    {
        private System.Timers.Timer myTimer;

        public ImageAutoPlayTimer(System.Timers.ElapsedEventHandler handler)
        {
            myTimer = new System.Timers.Timer();
            // With AutoReset off, each Start gives exactly one Elapsed call, so whoever wants the
            // next tick must call Start again.
            myTimer.AutoReset = false;
            myTimer.Interval = 3000;  //设置图片播放间隔
            myTimer.Elapsed += handler;
        }

        public void Start()
        {
            myTimer.Start();
        }

        public void Stop()
        { 
            myTimer.Stop();
        }
    }

    public abstract class SkyAbsMediaPlayer : ISkyPlayer
    {
        protected ListBox listBox;
        protected SkyMediaControl SkyControl;
        protected HttpServer httpServer;
        /// <summary>
        /// Taken from the list box so that work on timer or worker threads can get back to the UI
        /// thread.
        /// </summary>
        protected Dispatcher dispatcher;
        /// <summary>
        /// Chooses both the push route in subclasses and the host passed to getUrl in Play.
        /// </summary>
        public TransformDevice CurrentDevice { get; set; }
        #region ISkyPlayer 成员

        public SkyAbsMediaPlayer(ListBox listBox, HttpServer httpServer, SkyMediaControl control)
        {
            this.listBox = listBox;
            this.SkyControl = control;
            this.httpServer = httpServer;
            this.dispatcher = listBox.Dispatcher;
        }

        public void Stop()
        {
            this.SkyControl.pushStop();
        }

        public void PlayOrPause()
        {
            this.SkyControl.pushPauseOrResume();
        }
        
        public virtual void Next()
        {
            // Marshalled to the dispatcher so that Next is safe to call from timer threads. Wrap
            // example: with 5 items and selection 4, index becomes 5, count is 4, and the
            // selection goes to 0.
            dispatcher.BeginInvoke(new Action(()=>{ 
                int index = listBox.SelectedIndex + 1;
                int count = listBox.Items.Count-1;  //减1后为真实Index下标 
                if (index > count)
                {
                    index = 0;
                }

                listBox.SelectedIndex = index;
            }));
        }

        public virtual void Previous()
        {
            // Runs on the caller's thread, so it must be called on the list's UI thread. If
            // nothing is selected (-1), index is -2 and the selection moves to the last item.
            int index = listBox.SelectedIndex - 1;
            if (index < 0)
            {
                index = listBox.Items.Count-1;     
            }

            listBox.SelectedIndex = index;
        }

        public void Volume(int volume)
        {
            SkyControl.pushSetVolume(volume);
        }

        public void Seek(int pos)
        {
            SkyControl.pushSeek(pos);
        }

        public void Play(int index)
        {
            try
            {
                // Plays the list's current selection. If the selected item is not a SkyMedia,
                // media is null and Play(SkyMedia) returns at once.
                SkyMedia media = listBox.SelectedItem as SkyMedia;
                this.Play(media);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Subclasses can override this existence test. Returning false sends the media to
        /// DeleteItem.
        /// </summary>
        protected virtual bool checkExists(SkyMedia media)
        {
            return File.Exists(media.FilePath);
        }

        public void Play(SkyMedia media)
        {
            try
            {
                if (media == null) return;

                ThreadStart work = () =>
                {
                    if (checkExists(media))
                    {
                        if (httpServer != null)
                        {
                            string filepath = HttpUtility.UrlEncode(media.FilePath, System.Text.Encoding.UTF8);
                            // The path is UTF-8 URL-encoded before it goes into the URL. The host
                            // is the device IP when CurrentDevice is a TV, and SkyControl.RemoteIP
                            // otherwise.
                            string url = httpServer.getUrl(TransformDevice.IsTv(CurrentDevice) ? CurrentDevice.IP : SkyControl.RemoteIP, filepath);
                            this.push(media, url);
                        }
                        else
                        {
                            // This runs on the worker thread, so the exception is swallowed by the
                            // thread wrapper and never reaches the caller.
                            throw new ArgumentNullException("LocalMediaItem HttpServer is not started");
                        }
                    }
                    else
                    {
                        if (media != null)
                        {
                            DeleteItem(media);
                        }
                    }
                };
                // Errors on the worker thread are ignored there, as the outer catch cannot see them.
                Thread thread = new Thread(() => { try { work(); } catch (Exception) { } });
                thread.IsBackground = true;
                thread.Start();
            }
            catch (Exception)
            {
            }
        }

        private void DeleteItem(SkyMedia media)
        {
            // The database row is deleted by FilePath on the calling worker thread. Only the
            // view-model update goes to the dispatcher.
            MediaDB db = new MediaDB();
            db.DeleteFile(media.FilePath);
            db.Dispose();

            this.dispatcher.BeginInvoke(new Action(() => {
                try
                {
                    IViewMode vm = listBox.DataContext as IViewMode;
                    // If DataContext is not an IViewMode, vm is null and the resulting exception
                    // is swallowed.
                    vm.DeleteItem(media);
                }
                catch (Exception){ }
            }));
        }

        /// <summary>
        /// The base version does nothing. Subclasses send the URL to the device here.
        /// </summary>
        public virtual void push(SkyMedia media, string url)
        { 
            //子类实现
        }
        #endregion
    }
}
