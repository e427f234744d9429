/*
 * BitmapUtils rotates an image file in place. It loads the file fully into memory, wraps it in a
 * TransformedBitmap with a RotateTransform, encodes it with an encoder that EncoderFactory picks
 * from the path, and writes the bytes back over the file. Every exception is swallowed, so callers
 * cannot tell whether the rotation happened.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace local.media.utils
{
    public class BitmapUtils
    {
        public static void AnticlockwiseRotate(string path)
        {
            // WPF's y axis points down, so negative angles turn anticlockwise on screen.
            RotateAndSave(path, -90);
        }

        public static void ClockwiseRotate(string path)
        {
            RotateAndSave(path, 90);
        }

        public static void RotateAndSave(string path, int angle)
        {
            try
            {
                // The bitmap is fully decoded and its read stream closed before File.WriteAllBytes
                // reopens the same path for writing.
                BitmapImage sourceBitmap = LoadBitmap(path);

                TransformedBitmap newbitmap = new TransformedBitmap();
                newbitmap.BeginInit();
                newbitmap.Source = sourceBitmap;
                // A 90 degree rotation swaps width and height in the output.
                newbitmap.Transform = new System.Windows.Media.RotateTransform(angle);
                newbitmap.EndInit();

                BitmapEncoder encoder = EncoderFactory.GetBitmapEncoder(path);
                encoder.Frames.Add(BitmapFrame.Create(newbitmap));

                // Encoded in memory first, so a failing encoder leaves the file as it was.
                MemoryStream memoryStream = new MemoryStream();
                encoder.Save(memoryStream);
                File.WriteAllBytes(path, memoryStream.ToArray());
            }
            catch (Exception) { }  
        }

        private static BitmapImage LoadBitmap(string path)
        {
            BitmapImage sourceBitmap = null;
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                sourceBitmap = new BitmapImage();
                sourceBitmap.BeginInit();
                // OnLoad decodes all pixels during EndInit, so the bitmap stays usable after the
                // using block closes the stream.
                sourceBitmap.CacheOption = BitmapCacheOption.OnLoad;
                sourceBitmap.StreamSource = stream;
                sourceBitmap.EndInit();
            }
            return sourceBitmap;
        }
    }
}
