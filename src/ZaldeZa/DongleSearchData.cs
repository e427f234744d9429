using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ZaldeZa
{
    /// <summary>
    /// 显示的页面
    /// </summary>
    public enum DispalyPage
    {
        DongleSearch
    }

    /// <summary>
    /// 设备搜索页的数据
    /// </summary>
    public class DongleSearchData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private TransformDevice _currentDevice;
        /// <summary>
        /// 当前连接的设备
        /// </summary>
        public TransformDevice CurrentDevice
        {
            get { return _currentDevice; }
            set { _currentDevice = value; NotifyChanged("CurrentDevice"); }
        }

        private string _dongleConnectState;
        /// <summary>
        /// 连接状态提示
        /// </summary>
        public string DongleConnectState
        {
            get { return _dongleConnectState; }
            set { _dongleConnectState = value; NotifyChanged("DongleConnectState"); }
        }

        private DispalyPage _currentPage;
        public DispalyPage CurrentPage
        {
            get { return _currentPage; }
            set { _currentPage = value; NotifyChanged("CurrentPage"); }
        }

        private ObservableCollection<TransformDevice> _transformDevices = new ObservableCollection<TransformDevice>();
        /// <summary>
        /// 搜索到的设备
        /// </summary>
        public ObservableCollection<TransformDevice> TransformDevices
        {
            get { return _transformDevices; }
        }

        private void NotifyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
