/*
 * Holds the bindable Wi-Fi state: the current network, the scanned networks and the saved
 * networks. AddWifiDevice replaces the scanned list with the given networks, strongest signal
 * first and with no duplicates. The ObservableCollections raise change events that bound lists
 * follow.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Linq;

using NativeWifi;
using System.Collections.Generic;
using ZaldeZa.Utils;
namespace ZaldeZa
{
    public class WifiSettingData
    {
        public TransformDevice Key
        {
            get;
            set;
        }
        /// <summary>
        /// Volatile so that a value set on one thread is seen by readers on other threads.
        /// </summary>
        private volatile WifiDevice _currentwifi;
        public WifiDevice CurrentWifi
        {
            get { return _currentwifi; }
            set { _currentwifi = value; }
        }

        private ObservableCollection<WifiDevice> _wifiDevices = new ObservableCollection<WifiDevice>();
        public ObservableCollection<WifiDevice> WifiDevices
        {
            get { return _wifiDevices; }
            set { _wifiDevices = value; }
        }

        public void AddWifiDevice(IEnumerable<WifiDevice> devices)
        {
            // A null input leaves the current list untouched. Any non-null input, even an empty
            // one, clears it first.
            if (devices==null)
            {
                return;
            }
            if (_wifiDevices!=null)
            {
                _wifiDevices.Clear();
            }
            // Level must parse as an int. Parsing happens during the loop below, after the clear,
            // so a bad level throws and leaves the list partly filled. For example, levels "3",
            // "5" and "1" are added in the order 5, 3, 1.
            var TopDevices = from dev in devices
                              orderby int.Parse(dev.Level) descending
                              select dev;
            foreach (var dev in TopDevices)
            {
                if (!_wifiDevices.Contains(dev))
                {
                    _wifiDevices.Add(dev);
                }
            }
        }
       
        public void ClearWifiDevice()
        {
            _wifiDevices.Clear();
        }
    

        private ObservableCollection<WifiDevice> _wifiSaveDevices = new ObservableCollection<WifiDevice>();
        public ObservableCollection<WifiDevice> WifiSaveDevices
        {
            get { return _wifiSaveDevices; }
            set { _wifiSaveDevices = value; }
        }

       
    }
}
