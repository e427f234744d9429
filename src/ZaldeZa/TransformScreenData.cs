/*
 * Holds the screen-sharing page state for data binding: the selected device, the local role, the
 * visible tab, the connection state and the latest received frame. Each setter stores the value
 * and raises PropertyChanged with the property's name, even when the value is unchanged.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace ZaldeZa
{
    /// <summary>
    /// 本机在传屏中的角色
    /// </summary>
    public enum LocalDeviceType
    {
        AsServer,
        AsClient
    }

    /// <summary>
    /// 传屏页面当前显示的页
    /// </summary>
    public enum TransformTabItemPage
    {
        ConnectingPage,
        CommunicationPage
    }

    /// <summary>
    /// 传屏连接状态
    /// </summary>
    public enum DeviceConnectState
    {
        unconnected,
        connecting,
        connected,
        /// <summary>
        /// Set when a session ends with an error message; a normal end goes back to unconnected.
        /// </summary>
        failed
    }

    /// <summary>
    /// 显示模式：仅主屏 / 扩展屏
    /// </summary>
    public enum ScreenMode
    {
        Main,
        Extend
    }

    /// <summary>
    /// 传屏界面的数据集合
    /// </summary>
    public class TransformScreenData : INotifyPropertyChanged
    {
        private TransformDevice current;
        private LocalDeviceType deviceType;
        private TransformTabItemPage currentPage;
        private DeviceConnectState transformConnectState;
        private ImageSource picture;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 当前连接的设备
        /// </summary>
        public TransformDevice CURRENT
        {
            get { return current; }
            // The string passed must match the property name exactly, or bindings on it never
            // refresh.
            set { current = value; OnPropertyChanged("CURRENT"); }
        }

        public LocalDeviceType DeviceType
        {
            get { return deviceType; }
            set { deviceType = value; OnPropertyChanged("DeviceType"); }
        }

        public TransformTabItemPage CurrentPage
        {
            get { return currentPage; }
            set { currentPage = value; OnPropertyChanged("CurrentPage"); }
        }

        public DeviceConnectState TransformConnectState
        {
            get { return transformConnectState; }
            set { transformConnectState = value; OnPropertyChanged("TransformConnectState"); }
        }

        /// <summary>
        /// 接收到的传屏画面
        /// </summary>
        public ImageSource Picture
        {
            get { return picture; }
            set { picture = value; OnPropertyChanged("Picture"); }
        }

        private void OnPropertyChanged(string name)
        {
            // Copied to a local first, so a handler removed on another thread between the check
            // and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
