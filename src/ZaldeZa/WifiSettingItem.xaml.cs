/*
 * Runs the dongle's Wi-Fi settings page. Each button runs one WifiSettingController request on a
 * BackgroundWorker and handles the result on the UI thread, and every change, whether it succeeds
 * or fails, is followed by a fresh scan. Only one request runs at a time: the worker is stored on
 * the controller, and a click made while it is busy is dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ZaldeZa
{
    /// <summary>
    /// dongle 的 Wifi 设置页
    /// </summary>
    public partial class WifiSettingItem : UserControl, OnDeviceChangedListener
    {
        private WifiSettingData mData;
        private WifiSettingController mController;
        /// <summary>
        /// 后台线程修改已保存列表时与界面同步
        /// </summary>
        private readonly object mListLock = new object();

        public WifiSettingItem()
        {
            InitializeComponent();
            mData = App.Current.WifiSettingData;
            mController = new WifiSettingController(ref mData);
            WifiList.ItemsSource = mData.WifiDevices;
            ShowSaveList();
        }

        public void OnDeviceChanged(TransformDevice newdevice)
        {
            // The device change may be raised off the UI thread. Moving the work onto the UI
            // thread also makes RunJob start its worker there, so the completed handlers run on
            // the UI thread too.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                mController.CurrentDongle = newdevice;
                SearchWifi();
            }));
        }

        /// <summary>
        /// 在后台执行对 dongle 的请求，完成后回到界面线程
        /// </summary>
        private void RunJob(DoWorkEventHandler work, RunWorkerCompletedEventHandler completed)
        {
            // A busy worker makes the call return without queuing anything, so, for example, a
            // Refresh click made during a connect is lost.
            if (mController.worker != null && mController.worker.IsBusy)
                return;
            mController.worker = new BackgroundWorker();
            mController.worker.DoWork += work;
            mController.worker.RunWorkerCompleted += completed;
            mController.worker.RunWorkerAsync();
        }

        private void ShowSaveList()
        {
            SaveList.ItemsSource = mData.WifiSaveDevices;
            // Registering the lock lets WPF read the saved list while it changes on the worker
            // thread, provided that code also takes mListLock.
            if (null != mData.WifiSaveDevices)
                BindingOperations.EnableCollectionSynchronization(mData.WifiSaveDevices, mListLock);
        }

        /// <summary>
        /// 获取已保存的 Wifi、屏幕缩放，并扫描 Wifi
        /// </summary>
        private void SearchWifi()
        {
            RunJob((sender, e) =>
            {
                mData.CurrentWifi = null;
                e.Result = mController.SearchWifiThread(this, mController.CurrentDongle);
            }, (sender, e) =>
            {
                // An exception in the job, or a result that is not a list, is treated like an
                // empty search and clears the Wi-Fi data through CleanWifiData.
                List<WifiDevice> found = null == e.Error ? e.Result as List<WifiDevice> : null;
                if (null == found)
                {
                    mController.CleanWifiData();
                }
                else
                {
                    mData.AddWifiDevice(found);
                    mController.SetConnectState("已连接");
                }
                ShowSaveList();
            });
        }

        /// <summary>
        /// 操作完成后重新获取列表，失败时提示
        /// </summary>
        private void RefreshAfter(RunWorkerCompletedEventArgs e, string failedMessage)
        {
            // Success requires a boxed true; a null, false or non-bool result shows the message.
            // IsBusy is already false while RunWorkerCompleted runs, so the follow-up SearchWifi
            // is not dropped by RunJob.
            if (null != e.Error || !true.Equals(e.Result))
                App.Current.showMessage(failedMessage);
            SearchWifi();
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            SearchWifi();
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            WifiDevice dev = WifiList.SelectedItem as WifiDevice;
            // Checked before the password dialog, so the user is not asked for a password for a
            // job that RunJob would drop.
            if (null == dev || (mController.worker != null && mController.worker.IsBusy))
                return;
            WifiSettingController.ConnectInformation info = new WifiSettingController.ConnectInformation();
            info.Ssid = dev.Ssid;
            info.flags = dev.Flags;
            info.password = "";
            // 未保存的访问点需要密码连接，加密的先输入密码
            info.withpassword = !mData.WifiSaveDevices.Contains(dev);
            // Contains compares by SSID through WifiDevice.Equals. The Flags test is
            // case-sensitive, an unsaved open network connects with the empty password, and any
            // dialog result other than true cancels.
            if (info.withpassword && (dev.Flags.Contains("WPA") || dev.Flags.Contains("WEP"))
                && true != new InputPasswordWindow().Show(dev.Ssid, ref info.password))
                return;
            RunJob((s, ev) =>
            {
                mData.CurrentWifi = dev;
                mController.SetConnectState("连接中...");
                ev.Result = ConnectResult.success == mController.ConnectWifi(dev, info.password, info.flags, info.withpassword);
            }, (s, ev) => RefreshAfter(ev, "连接失败"));
        }

        private void btnForget_Click(object sender, RoutedEventArgs e)
        {
            WifiDevice wifi = SaveList.SelectedItem as WifiDevice;
            if (null == wifi)
                return;
            RunJob((s, ev) => ev.Result = mController.ForgetWifi(wifi), (s, ev) => RefreshAfter(ev, "忘记网络失败"));
        }

        private void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            WifiDevice wifi = mData.CurrentWifi;
            RunJob((s, ev) => ev.Result = mController.DisConnectWifi(wifi), (s, ev) => RefreshAfter(ev, "断开失败"));
        }

        private void SetDisPlay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The value is truncated for display, so 95.7 shows as 95, the same cast that
            // btnSetDisplay_Click sends.
            ShowDisplay.Text = string.Format("屏幕缩放({0})", (int)SetDisPlay.Value);
        }

        private void btnSetDisplay_Click(object sender, RoutedEventArgs e)
        {
            // Read on the UI thread before the job starts, because the slider cannot be read from
            // the worker thread.
            int value = (int)SetDisPlay.Value;
            RunJob((s, ev) => ev.Result = mController.SetOverscan(mController.CurrentDongle, value), (s, ev) =>
            {
                if (null != ev.Error || !true.Equals(ev.Result))
                    App.Current.showMessage("设置屏幕缩放失败");
            });
        }
    }
}
