/*
 * SkyVideoPlayer only overrides push. A TV CurrentDevice gets the URL and name through
 * Coocaa.WeiXinPush.PushVideo with two fixed flags; every other case, including a null device,
 * goes through SkyControl.pushParsedVideo.
 */
using com.brasator.http;
using local.media.viewmode;
using ZaldeZa;
using ZaldeZa.DeviceUtil;
using System.Windows.Controls;

namespace LocalMedia
{
    public class SkyVideoPlayer : SkyAbsMediaPlayer
    {
        public SkyVideoPlayer(ListBox listBox, HttpServer httpServer,SkyMediaControl control) : base(listBox, httpServer, control)
        { 
      
        }
        public override void push(SkyMedia media, string url)
        {
            if (CurrentDevice != null && TransformDevice.IsTv(CurrentDevice))
            {
                Coocaa.WeiXinPush.PushVideo(CurrentDevice.IP, CurrentDevice.WeiXinType, url, media.Name, true, false);
            }
            else
            {
                SkyControl.pushParsedVideo(media.Name, url);
            }
        }
    }
}
