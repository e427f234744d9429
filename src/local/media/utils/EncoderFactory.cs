/*
 * Reads the file only long enough for the decoder to identify its container format, and closes it
 * before returning, so the caller can overwrite the same file. The encoder comes back with no
 * frames.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace local.media.utils
{
    public class EncoderFactory
    {
        /// <summary>
        /// 按文件的实际格式给出保存用的编码器（png、jpg、bmp、gif、tiff）；没有编码器的格式（如 ico）抛出异常
        /// </summary>
        public static BitmapEncoder GetBitmapEncoder(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                BitmapDecoder decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.None);
                return BitmapEncoder.Create(decoder.CodecInfo.ContainerFormat);
            }
        }
    }
}
