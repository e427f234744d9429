/*
 * Turns a DeviceConnectState into the connection status text shown in WPF bindings. The connecting
 * and connected texts include the name of the app's current TransformScreenData device, or
 * "UNKNOWN" if there is none. Unknown states give an empty string, and ConvertBack is not
 * supported.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace ZaldeZa
{
    public class WifiConnectStateConverter: System.Windows.Data.IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {


            // The direct cast means the bound value must be a DeviceConnectState; anything else
            // throws here.
            DeviceConnectState state = (DeviceConnectState)value;
            string result;

            switch (state)
            {
                case DeviceConnectState.unconnected:
                    result = "未连接设备";
                    break;

                case DeviceConnectState.connecting:
                    result = "设备 " + (App.Current.TransformScreenData.CURRENT == null ? "UNKNOWN" : App.Current.TransformScreenData.CURRENT.NAME) + " 连接中...";
                    break;

                case DeviceConnectState.connected:
                    result = "设备 " + (App.Current.TransformScreenData.CURRENT == null ? "UNKNOWN" : App.Current.TransformScreenData.CURRENT.NAME) + " 已连接";
                    break;
                case DeviceConnectState.failed:
                    result = "连接设备失败";
                    break;

                
                default:
                    result = "";
                    break;
            }

            return result;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

     
}
