/*
 * Turns a signal level string from "1" to "5" into the matching bar image for WPF bindings. Any
 * other value, including one that is not a string, gives null, so no image is shown. Only one-way
 * binding is supported.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media.Imaging;

namespace ZaldeZa
{
    public class SignalStrengthConverter: System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Overwritten on every call; it holds only the image from the latest conversion.
        /// </summary>
        private BitmapImage SignalStrengthThumb;

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            string itemValue = value as String;

            switch (itemValue)
            {
                case "1":
                    this.SignalStrengthThumb=new BitmapImage(new Uri("/images/Signal.png", UriKind.RelativeOrAbsolute));
                    break;
                case "2":
                    this.SignalStrengthThumb = new BitmapImage(new Uri("/images/Signal2.png", UriKind.RelativeOrAbsolute));
                    break;

                case "3":
                    this.SignalStrengthThumb = new BitmapImage(new Uri("/images/Signal3.png", UriKind.RelativeOrAbsolute));
                    break;

                case "4":
                    this.SignalStrengthThumb = new BitmapImage(new Uri("/images/Signal4.png", UriKind.RelativeOrAbsolute));
                    break;

                case "5":
                    this.SignalStrengthThumb = new BitmapImage(new Uri("/images/Signal5.png", UriKind.RelativeOrAbsolute));
                    break;

                default:
                    this.SignalStrengthThumb = null;
                    break;
            }

            return this.SignalStrengthThumb;
        }
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
