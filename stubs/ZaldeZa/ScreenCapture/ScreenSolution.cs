// Stand-in for the screen capture library: copies the chosen screen with GDI+ and encodes it as JPEG.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ZaldeZa.ScreenCapture
{
    public static class ScreenSolution
    {
        private static Screen screen = Screen.PrimaryScreen;

        /// <summary>
        /// main: the primary screen; otherwise the extended one (the primary when there is none).
        /// </summary>
        public static void Update(bool main)
        {
            screen = main ? Screen.PrimaryScreen : Screen.AllScreens.FirstOrDefault(s => !s.Primary) ?? Screen.PrimaryScreen;
        }

        public static byte[] Capture()
        {
            Rectangle bounds = screen.Bounds;
            using (var bitmap = new Bitmap(bounds.Width, bounds.Height))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }
    }
}
