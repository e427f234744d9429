/*
 * SkyImagePlayer adds a slideshow. While auto-play is on, the timer calls Next three seconds after
 * each Start. When HttpServer reports a finished connection whose path equals the last pushed
 * FilePath, the timer is started again, so each new image follows three seconds after the previous
 * one was served. checkExists always returns true, so images are never deleted from MediaDB as
 * missing.
 */
using com.brasator.http;
using local.media.viewmode;
using ZaldeZa;
using ZaldeZa.DeviceUtil;
using System.Windows.Controls;

namespace LocalMedia
{
    public class SkyImagePlayer : SkyAbsMediaPlayer
    {
        private bool IsAutoPlay;
        private ImageAutoPlayTimer myTimer;

        /// <summary>
        /// Set only on the non-TV push route, so pushes to a TV never match in the
        /// finished-connection handler.
        /// </summary>
        private string preFilepath;
        public SkyImagePlayer(ListBox listBox, HttpServer httpServer,SkyMediaControl control ) : base(listBox, httpServer, control)
        { 
        }

        public void AutoPlay(bool enable = true)
        {
            // The handler is detached before it may be attached again, so repeated enables do not
            // stack handlers.
            this.IsAutoPlay = enable;
            // Removed first, so each enable leaves exactly one handler on the server.
            httpServer.OnHttpConnectionFinished -= new OnConnectionFinished(httpServer_OnHttpConnectionFinished);
            if (IsAutoPlay)
            {
                httpServer.OnHttpConnectionFinished += new OnConnectionFinished(httpServer_OnHttpConnectionFinished);
                if (myTimer == null)
                {
                    myTimer = new ImageAutoPlayTimer((object s, System.Timers.ElapsedEventArgs o) => {
                        Next();
                    });
                }
                myTimer.Start();
            }
            else
            {
                if (myTimer != null)
                {
                    myTimer.Stop();
                    // The timer is dropped here, so a later enable builds a new one.
                    myTimer = null;
                }
            }
        }

        //图片播放完成
        private void httpServer_OnHttpConnectionFinished(string filepath)
        {
            if (filepath == null) return;

              // Exact string comparison with the FilePath stored by push. Connections for any
              // other path are ignored.
              if (filepath.Equals(preFilepath))
              {
                  if (IsAutoPlay)
                  {
                      // IsAutoPlay being true means AutoPlay created the timer, so myTimer is not
                      // null at this point.
                      myTimer.Start();
                  }
              }
        }

        public override void push(SkyMedia media, string url)
        {
            if (TransformDevice.IsTv(CurrentDevice))
            {
                Coocaa.WeiXinPush.PushImage(CurrentDevice.IP, CurrentDevice.WeiXinType, url);
            }
            else
            {
                SkyControl.pushParsedImage(media.Name, url);
                preFilepath = media.FilePath;
            }
        }

        protected override bool checkExists(SkyMedia media)
        {
            // Skips the file check, so the base Play always pushes images and never calls
            // DeleteItem for them.
            return true;
        }
    }
}
