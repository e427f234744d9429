/*
 * SkyAudioPlayer makes Next and Previous follow a MusicPlayModel. Cycle pushes the current
 * selection again through Play, random selects any index, and seq steps one item with wrap-around
 * at both ends. push sends the URL with the media name to a TV through
 * Coocaa.WeiXinPush.PushAudio, and otherwise through SkyControl.pushParsedAudio.
 */
using com.brasator.http;
using Coocaa;
using local.media.viewmode;
using System;
using System.Windows.Controls;
using ZaldeZa.DeviceUtil;
using ZaldeZa;

namespace LocalMedia
{
    public class SkyAudioPlayer : SkyAbsMediaPlayer
    {
        /// <summary>
        /// Read again on every Next and Previous call, so a SetPlayMode change applies from the
        /// next navigation on.
        /// </summary>
        MusicPlayModel playMode;

        public SkyAudioPlayer(
            ListBox listBox, 
            MusicPlayModel playMode, 
            HttpServer httpServer,
            SkyMediaControl control)
            : base(listBox, httpServer, control)
        {
            this.playMode = playMode;
        }

        public void SetPlayMode(MusicPlayModel mode)
        {
            playMode = mode;
        }

        public override void Next()
        {
            int index = 0;
            switch (playMode)
            {
                // An unrecognised mode leaves the selection and playback untouched.
                default:
                    break;
                case MusicPlayModel.cycle:  //单曲循环
                    {
                        index = listBox.SelectedIndex;
                        // The selection does not move here; the current item is pushed again
                        // directly through Play.
                        this.Play(index);
            
                    } break;
                case MusicPlayModel.random:
                    {
                        // The new index can equal the current one.
                        index = Random();
                        this.listBox.SelectedIndex = index;
                    }
                    break;
                case MusicPlayModel.seq:
                    {
                        index = listBox.SelectedIndex + 1;
                        // Example: with 3 items and selection 2, index is 3, which is not below 3,
                        // so it wraps to 0.
                        if (index >= listBox.Items.Count)
                        {
                            index = 0;
                        }
                        listBox.SelectedIndex = index;
                    }
                    break;
            }
        }

        public override void Previous()
        {
            int index = 0;
            switch (playMode)
            {
                // An unrecognised mode does nothing, as in Next.
                default:
                    break;
                case MusicPlayModel.cycle:  //单曲循环
                    {
                        index = listBox.SelectedIndex;
                        this.Play(index);
                    } break;
                case MusicPlayModel.random:
                    {
                        index = Random();
                        this.listBox.SelectedIndex = index;
                    }
                    break;
                case MusicPlayModel.seq:
                    {
                        // Example: with selection 0, index becomes -1 and wraps to Items.Count-1.
                        index = listBox.SelectedIndex - 1;
                        if (index < 0)
                        {
                            index = listBox.Items.Count-1;
                        }
                        listBox.SelectedIndex = index;
                    }
                    break;
            }
        }

        private int Random()
        {
            // A new Random is created on every call. The upper bound is exclusive, so the result
            // is in [0, Count). On an empty list Next(0, 0) returns 0.
            Random random = new Random();
            return random.Next(0, listBox.Items.Count);
        }

        public override void push(SkyMedia media, string url)
        {
            if (TransformDevice.IsTv(CurrentDevice))
            {
                // The TV route uses the device's IP and WeiXinType, and does not go through
                // SkyControl.
                Coocaa.WeiXinPush.PushAudio(CurrentDevice.IP, CurrentDevice.WeiXinType, url, media.Name);
            }
            else
            {
                SkyControl.pushParsedAudio(media.Name, url);
            }
        }
    }
}
