/*
 * Defines the media list entry with its path and file name, the media kinds, the music play modes,
 * and the operations a player exposes.
 */
using System.IO;

namespace local.media.viewmode
{
    /// <summary>
    /// 列表中的一个媒体文件
    /// </summary>
    public class SkyMedia
    {
        public SkyMedia(string filepath)
        {
            FilePath = filepath;
            // Takes the text after the last directory separator, so Music\a.mp3 gives a.mp3.
            Name = Path.GetFileName(filepath);
        }

        public string FilePath { get; private set; }

        /// <summary>
        /// 文件名
        /// </summary>
        public string Name { get; private set; }
    }

    public enum SkyMediaType
    {
        Image,
        Audio,
        Video
    }

    /// <summary>
    /// 音乐播放模式：顺序、单曲循环、随机（名字即界面样式的键）
    /// </summary>
    public enum MusicPlayModel
    {
        seq,
        cycle,
        random
    }

    public interface ISkyPlayer
    {
        void Stop();
        void PlayOrPause();
        void Next();
        void Previous();
        void Volume(int volume);
        void Seek(int pos);
        void Play(int index);
        void Play(SkyMedia media);
        void push(SkyMedia media, string url);
    }
}
