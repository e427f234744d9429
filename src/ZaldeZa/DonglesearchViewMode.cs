/*
 * Drives the dongle search panel. Initialize binds the view's events to the shared
 * DongleSearchData resource and subscribes once to the SkyMediaControl singleton. On the first
 * load it creates the DongleSettingController and starts a search. A search spins the refresh
 * button, lists the found devices and then starts a TV scan that adds more entries. Picking a
 * device either finishes at once (TVs) or hands off to the controller. All callbacks that arrive
 * off the UI thread reach the view through its Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media;

using ZaldeZa.Utils;
using System.ComponentModel;
using System.Threading;
using System.Reflection;
using Coocaa.Scan;

using System.Collections.ObjectModel;
using ZaldeZa.DeviceUtil;

namespace ZaldeZa
{
    public class DonglesearchViewMode : OnDongleSearchOperation
    {

        private DonglesearchItem mView;
     
        private MainWindow MainView;

        private DongleSettingController mController;
        private DongleSearchData mData;

        private SkyMediaControl SkyControl;

        DoubleAnimation DoubleAnimation;
        Storyboard Storyboard;

        public DonglesearchViewMode(DonglesearchItem view,MainWindow mainView)
        {
            mView = view;
            MainView = mainView;
        }

        public void Initialize()
        {

            mView.Loaded += UserControl_Loaded;
            mView.btnRefresh.Click += btnRefresh_Click;
            mView.DeviceList.SelectionChanged += DeviceList_SelectionChanged;
            mData = App.Current.Resources["DongleSearchData"] as DongleSearchData;
            mView.DataContext = mData;

            if (SkyControl==null)
            {
                SkyControl = SkyMediaControl.GetInstance();
                SkyControl.OnConnectNotifyInfo += SkyControl_OnConnectNotifyInfo;
                SkyControl.OnExpansionNotifyInfo += SkyControl_OnExpansionNotifyInfo;
            }
        }

        /// <summary>
        /// Fires with a null item when the selection is cleared (connectWorker_RunWorkerCompleted
        /// sets index -1), and that case returns without doing anything.
        /// </summary>
        private void  DeviceList_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            var device =  (sender as ListBox).SelectedItem as TransformDevice;
            var selectindex = (sender as ListBox).SelectedIndex;
            if (device == null)
            {
                return;
            }

            mData.CurrentDevice = device;
            SetConnectStatu("连接中...");
     
            // TVs need no controller work: success is reported at once and the connect
            // notification is raised by hand.
            if (TransformDevice.IsTv(device))
            {
                connectWorker_RunWorkerCompleted(ConnectResult.success);
                SkyControl_OnConnectNotifyInfo(device, "成功", true);
                return;
            }
            else
            {

             
                mController.ConnectDevice(device, selectindex, connectWorker_RunWorkerCompleted);
            }
            
        }

        /// <summary>
        /// In refresh mode the text is shown only while no device is current. Otherwise it is shown
        /// with the current device's name in front, and is not shown at all when there is no
        /// current device.
        /// </summary>
        public void SetConnectStatu(string connectresult,bool isRfresh=false)
        {

            if (isRfresh)
            {
                if(mData.CurrentDevice==null)
                mData.DongleConnectState = connectresult;
            }
            else
            {
               
                if (mData.CurrentDevice != null)
                mData.DongleConnectState = "设备" + mData.CurrentDevice.NAME +connectresult;
            }
        }

        /// <summary>
        /// Handles connect notifications from SkyMediaControl as well as the TV path above. A
        /// success becomes the current device, is passed to MainView and collapses the panel. The
        /// status text is set whenever a device is given.
        /// </summary>
        public void SkyControl_OnConnectNotifyInfo(TransformDevice dev,string connectresult, bool isConnected)
        {
            if (isConnected)
            {

                mData.CurrentDevice = dev;
                if (MainView != null)
                {
                    MainView.OnDeviceUpdated(mData.CurrentDevice);
                }


                mView.Dispatcher.BeginInvoke(new Action(() =>
                {
                    MainView.Collapse();
                }));
            }
            if (dev != null)
            {
                mData.DongleConnectState = "设备 " + dev.NAME + " " + connectresult;
            }
            MainView.IsConnected = isConnected;
        }

        /// <summary>
        /// Triggered by SkyMediaControl: it starts a fresh search and clicks the expansion button.
        /// </summary>
        public void SkyControl_OnExpansionNotifyInfo()
        {
            SearchDevice();
            ExecOnclick(MainView.btnExpansion);
        }

        public bool GetConnectStatu()
        {
            if (mData.CurrentDevice != null)
            {

                    // Connected means the status text ends in the same three-character suffix that
                    // connectWorker_RunWorkerCompleted writes on success.
                    int total = mData.DongleConnectState.Length;
                    if ("已连接" == mData.DongleConnectState.Substring(total - 3, 3))
                        return true;
                
            }
            return false;
        }


        /// <summary>
        /// Called from the controller's connect thread, so all of its work is posted to the
        /// dispatcher.
        /// </summary>
        private void connectWorker_RunWorkerCompleted(ConnectResult result)
        {
            mView.Dispatcher.BeginInvoke(new Action(() =>
            {
                if(result==ConnectResult.success)
                {
                    MainView.IsConnected = true;
                    SetConnectStatu("已连接");
                    MainView.Collapse();
                }
                else
                {
                    // The failure text is written before CurrentDevice is cleared, because
                    // SetConnectStatu shows nothing once no device is current.
                    SetConnectStatu("连接失败");

                    mView.btnRefresh.Focus();
                    MainView.IsConnected = false;
                    mData.CurrentDevice = null;
                    // A device that is no longer visible triggers a fresh search.
                    if (result == ConnectResult.notfound)
                    {
                        SearchDevice();
                    }
                }
                // Clearing the selection lets the same item be picked again. The SelectionChanged
                // event this raises carries no item and is ignored.
                mView.DeviceList.SelectedIndex = -1;

            }));
          
           
        }



        /// <summary>
        /// available for 4.5
        /// </summary>
        /// <param name="mbutton"></param>
        public void ExecOnclick(Button mbutton)
        {

            // Finds the non-public OnClick on btnCollapse's type and calls it on the given button.
            // This works only if that button's type has a matching method; if none is found,
            // nothing happens.
            System.Reflection.MethodInfo method = MainView.btnCollapse.GetType().GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance);
            if ( method != null)
            {
                mView.Dispatcher.BeginInvoke(new Action(() =>
                {
                    method.Invoke(mbutton, null);
                    MainView.IsConnected = false;
                }));

            }



        }

        /// <summary>
        /// Builds the one-second, endlessly repeating 0–360° spin for the refresh button. It is
        /// built once, on the first search, and reused after that.
        /// </summary>
        private void RotateRfresh()
        {
          
            DoubleAnimation = new DoubleAnimation();
            DoubleAnimation.Name = "btnRefresh";
            DoubleAnimation.From = 0.0;
            DoubleAnimation.To = 360.0;
            DoubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(1));
            DoubleAnimation.RepeatBehavior = RepeatBehavior.Forever;
   
            Storyboard = new Storyboard();
         
            Storyboard.Children.Add(DoubleAnimation);
         
            RotateTransform trans = new RotateTransform(0.0);
            mView.btnRefresh.RenderTransform = trans;

            Storyboard.SetTargetName(mView.btnRefresh, "btnRefresh");	
            Storyboard.SetTargetProperty(DoubleAnimation, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));
       
        }

      

        public void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            SearchDevice();
        }

        /// <summary>
        /// 搜索设备事件
        /// </summary>
        public void SearchDevice()
        {
            mView.Dispatcher.BeginInvoke(new Action(() =>
            {           
                mData.TransformDevices.Clear();
                if (Storyboard==null)
                {
                    RotateRfresh();
                }
                // Starting the storyboard as controllable is what lets the completion handler call
                // Stop on it later.
                Storyboard.Begin(mView.btnRefresh, true);

                mData.TransformDevices.Clear();

                this.SetConnectStatu( "正在扫描设备，请稍等...", true);

            }));

            // May be called from a background thread (see UserControl_Loaded). The UI steps above
            // are queued to the dispatcher, while the search itself starts right away.
            mController.SearchDevice(mView, new RunWorkerCompletedEventHandler(searchworker_RunWorkerCompleted));
        }


        public List<TransformDevice> SearchDeviceByDll()
        {
            return mController.SearchDeviceByDll();
        }



        
        /// <summary>
        /// The worker is cleared here, before anything else, so the next SearchDevice builds a new
        /// one.
        /// </summary>
        private  void searchworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {


            mController.worker = null;

            mView.Dispatcher.BeginInvoke(new Action(() =>
            {
                // A search that failed has no result to read.
                List<TransformDevice> result = e.Error == null ? e.Result as List<TransformDevice> : null;
                if (result == null)
                    return;

                foreach (TransformDevice device in result)
                {
                    mData.TransformDevices.Add(device);
                   
                }
                // A single result is selected automatically, which starts connecting to it through
                // SelectionChanged.
                if (1 == result.Count)
                {
                    mView.DeviceList.SelectedIndex = 0;
                }
                if (Storyboard != null)
                {
                    Storyboard.Stop(mView.btnRefresh);
                }
                SetConnectStatu("请选择设备进行连接...",true);

                // After the main list is filled, a TV scan adds further devices through
                // ScallCallback.
                IScan scan = new TvScan();
                scan.Scan(new Action<WeiXinDevice>(ScallCallback));

                 

            }));
           
            
        }

        public void ScallCallback(WeiXinDevice item)
        {
            ObservableCollection<TransformDevice> mdevices = mData.TransformDevices;
            // Devices are matched by name only; a name already in the list is not added again.
            IEnumerable<TransformDevice> mEnum = from x in mdevices
                                                 where x.NAME.Equals(item.NAME)
                                                 select x;
            if (mEnum.Count() == 0)
            {
                var TempTransformDevice = new TransformDevice
                {
                    IP = item.intranetip,
                    NAME = item.NAME,
                    SUPPORT_OP = 0,
                    TYPE = "TV",
                        WeiXinType=item.IsDongle?"Dongle":"TV"
                };

                mView.Dispatcher.BeginInvoke(new Action(() =>
                {
                    mdevices.Add(TempTransformDevice);
                }));

            }
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
            // Runs on a short-delayed background thread. The controller is created only on the
            // first load, so later Loaded events start no new search.
            new Thread(() =>
            {
                Thread.Sleep(20);

                if (mController == null)
                {
                    mController = new DongleSettingController(ref mData);
                    mData.CurrentPage = DispalyPage.DongleSearch;
                    SearchDevice();
                }
            }) { IsBackground = true }.Start();
            
            
        }

    
    }

}
