using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace local.media.utils
{
    public class BitmapUtils
    {
        public static void AnticlockwiseRotate(string orgin)
        {
            RotateAndSave(orgin, -90);
        }

        public static void ClockwiseRotate(string orgin)
        {
            RotateAndSave(orgin, 90);
        }

        /// <summary>
        /// Rotates the image in place by overwriting the same file. Any failure is swallowed.
        /// </summary>
        public static void RotateAndSave(string orgin, int angle)
        {
            try
            {
                // The bitmap is fully decoded and its read stream closed before File.WriteAllBytes
                // reopens the same path for writing.
                BitmapImage sourceBitmap = LoadBitmap(orgin);

                TransformedBitmap newbitmap = new TransformedBitmap();
                newbitmap.BeginInit();
                newbitmap.Source = sourceBitmap;
                // The angle is in degrees: 90 turns clockwise, -90 anticlockwise.
                newbitmap.Transform = new System.Windows.Media.RotateTransform(angle);
                newbitmap.EndInit();

                BitmapEncoder encoder = EncoderFactory.GetBitmapDecoder(orgin);
                encoder.Frames.Add(BitmapFrame.Create(newbitmap));

                // Encoded in memory first, so a failing encoder leaves the file as it was.
                MemoryStream memoryStream = new MemoryStream();
                encoder.Save(memoryStream);
                File.WriteAllBytes(orgin, memoryStream.ToArray());
            }
            catch (Exception) { }  
        }

        private static BitmapImage LoadBitmap(string orgin)
        {
            BitmapImage sourceBitmap = null;
            using (FileStream stream = new FileStream(orgin, FileMode.Open, FileAccess.Read))
            {
                sourceBitmap = new BitmapImage();
                sourceBitmap.BeginInit();
                // OnLoad reads all pixels during EndInit, so the bitmap stays usable after the
                // using block closes the stream.
                sourceBitmap.CacheOption = BitmapCacheOption.OnLoad;
                sourceBitmap.StreamSource = stream;
                sourceBitmap.EndInit();
            }
            return sourceBitmap;
        }
    }
}
