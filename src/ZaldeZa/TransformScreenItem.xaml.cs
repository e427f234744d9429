/*
 * Drives a screen-transfer page that either sends this PC's screen to a connected device or
 * receives that device's picture. The push and receive buttons start a SkyDeviceController, which
 * is created on a worker thread when the page loads. Each passes OnInfoUpdate as the callback, and
 * stream, finish and error events then switch pages in the shared TransformScreenData, open or
 * close the floating preview window, and restore the push button and animations. Mouse and key
 * input on the render area is forwarded to the device as simulated touch and key events. Pushing
 * may first switch Windows to extended display through DisplaySwitch.exe, and ending a session can
 * switch back to the internal display and writes a usage log entry.
 */
using log4net;
using Newtonsoft.Json.Linq;
using ZaldeZa.Media;
using ZaldeZa.Media.Client;
using ZaldeZa.ScreenCapture;
using ZaldeZa.UserLogSystem;
using ZaldeZa.Utils;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ZaldeZa
{
    /// <summary>
    /// 传屏页面，.即大屏换位功能。界面的左右按键，代表的是当前本机连接的设备，即组合设备两个屏的显示效果
    /// </summary>
    public partial class TransformScreenItem : UserControl, OnDeviceChangedListener
    {
        /// <summary>
        /// 摄像头窗口：拿到传屏的画面后，将传屏的图像放在这个窗口上输出给用户看传屏画面
        /// </summary>
        private FloatWindow mFloatWindow;
        /// <summary>
        /// 全屏窗口：拿到传屏的画面后，将传屏的图像放在这个窗口上输出给用户看传屏画面
        /// </summary>
        private TransformRecvWindow mRenderWindow;
        /// <summary>
        /// 传屏界面的数据集合
        /// </summary>
        private TransformScreenData mData;
        /// <summary>
        /// 传屏控制器
        /// </summary>
        private SkyDeviceController mController;
        /// <summary>
        /// 左右切换动画
        /// </summary>
        Storyboard LRStoryBoard;
        /// <summary>
        /// 右左切换动画
        /// </summary>
        Storyboard RLStoryBoard;

        /// <summary>
        /// Action codes for simulate_KeyEvent: 0 for a key press and 1 for a key release.
        /// </summary>
        private int Key_Action_Down = 0;

        private int Key_Action_Up = 1;

        /// <summary>
        /// Button styles for entering and leaving full screen. fullscreen_click looks them up in
        /// application resources on first use and keeps them afterwards.
        /// </summary>
        private Style fullscreenStyle;
        private Style exitFullscreenStyle;
        /// <summary>
        /// 右击上传时间戳
        /// </summary>
        private long startTime;

        /// <summary>
        /// Action codes passed to simulate_TouchEvent. A press is 0, and a release and a key release
        /// both use the value 1.
        /// </summary>
        private int Touch_Action_Down = 0;
        /// <summary>
        /// Move is sent for each mouse move while the left button is held, between a down (0) and
        /// an up (1).
        /// </summary>
        private int Touch_Action_Move = 2;
        private int Touch_Action_Up = 1;
        /// <summary>
        /// MAC of the current device. OnDeviceChanged sets it, and it is written to the session log
        /// together with subtype and startTime.
        /// </summary>
        private string mac="";
        /// <summary>
        /// Kind of push recorded in the log. The screen chooser sets it to main or extended screen,
        /// and ToSingleMode reads it when a session ends.
        /// </summary>
        private string subtype=UserTransformScreenType.MainScreen;
        public TransformScreenItem()
        {
            InitializeComponent();
            //在页面加载完成后初始化
            this.Loaded += TransformScreenItem_Loaded;
            recv.Click += recv_Click;
            push.Click += push_Click;
            this.btnDisconnect.Click += btnDisconnect_Click;
            // These handlers, and the mouse handlers below, dereference mController, so they
            // depend on InitController having created it first.
            this.renderDocer.KeyDown += renderDocer_KeyDown;
            this.renderDocer.KeyUp += renderDocer_KeyUp;
            this.renderImage.MouseLeftButtonDown += renderImage_MouseLeftButtonDown;
            this.renderImage.MouseLeftButtonUp += renderImage_MouseLeftButtonUp;
            this.renderImage.MouseMove += renderImage_MouseMove;
            //获取数据集合
            mData = App.Current.Resources["TransformScreenData"] as TransformScreenData;
            this.DataContext = mData;
            #region 投屏屏幕选择框事件


            mainScreen.Click += (s, e) =>
            {
                ScreenChoose.IsOpen = false;
                ScreenSolution.Update(true);
                subtype = UserTransformScreenType.MainScreen;
                PushScreen();
                
            };

            extendScreen.Click += (s, e) =>
            {
                ScreenChoose.IsOpen = false;

                // Runs on a background thread because ScreenMode waits for DisplaySwitch.exe and
                // then sleeps. PushScreen changes controls, so it is posted back to the
                // dispatcher.
                new Thread(() =>
                {
                    // The display switches to extend mode, and the log subtype becomes
                    // ExtendScreen, only when Windows reports at most one screen.
                    if (System.Windows.Forms.Screen.AllScreens.Length <= 1)
                    {
                        ScreenMode(ZaldeZa.ScreenMode.Extend);
                        subtype = UserTransformScreenType.ExtendScreen;
                    }
                    ScreenSolution.Update(false);
                    this.Dispatcher.BeginInvoke(new Action(PushScreen), null);
                }){ IsBackground = true }.Start();

                
               
            };
            #endregion
        }

        /// <summary>
        /// Runs DisplaySwitch.exe with /internal for Main and /extend for any other mode. It waits
        /// for the tool to exit and then blocks four more seconds, so it must not run on the UI
        /// thread.
        /// </summary>
        private void ScreenMode(ZaldeZa.ScreenMode mode)
        {
            string modearg = "";
            if (mode == ZaldeZa.ScreenMode.Main)
            {
                modearg = "/internal";
            }
            else
            {
                modearg = "/extend";
            }
            Process p = new Process();
            p.StartInfo.FileName = "C:\\Windows\\System32\\DisplaySwitch.exe";
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.Arguments = modearg;
            p.Start();
            p.WaitForExit();
            Thread.Sleep(4000);
        }
        /// <summary>
        /// 设置当前界面展示的TransformDevice对象，用于刷新界面
        /// 注意，这里设置的应该是和自己当前连接的设备
        /// </summary>
        /// <param name="device"></param>

        public void SetCurrentDevice(TransformDevice device)
        {
            if (mData != null)
            {
                // Sets CURRENT directly on the calling thread. Unlike OnDeviceChanged, it leaves
                // the logged MAC unchanged.
                mData.CURRENT = device;
            }
        }

        /// <summary>
        /// With more than one screen, or when OsUtil.IsOverWin7 is true, the user picks main or
        /// extended screen in the ScreenChoose popup, whose handlers call PushScreen. Otherwise the
        /// main screen is pushed at once.
        /// </summary>
        void push_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Forms.Screen.AllScreens.Length > 1 || OsUtil.IsOverWin7())
            {
                ScreenChoose.IsOpen = true;
            }
            else
            {
                PushScreen();
                subtype = UserTransformScreenType.MainScreen;
            }
        }

        /// <summary>
        /// Starts sending this PC's screen. It resets startTime for the session log, marks the
        /// right device as active, records this machine as the server and starts the controller
        /// with OnInfoUpdate as its callback. Push stays disabled until a finish, an error or a
        /// disconnect re-enables it.
        /// </summary>
        private void PushScreen()
        {
            startTime = UserLog.GetCurrentMs();
            this.Left_Device.IsChecked = false;
            this.Right_Device.IsChecked = true;
            this.mData.DeviceType = LocalDeviceType.AsServer;//对方作为客户端
      
            // mController is null until InitController finishes on its worker thread.
            mController.StartSendScreen(this.OnInfoUpdate);

            if (LRStoryBoard == null)
            {
                // The left-to-right animation is loaded from resources only when none is held; the
                // opposite animation is stopped and dropped first.
                StopStoryBoardAnimation(ref RLStoryBoard);
                this.LRStoryBoard = this.Resources["LRStoryBoard"] as Storyboard;
            }
            this.push.IsEnabled = false;
            this.LRStoryBoard.Begin();
        }
        /// <summary>
        /// 接收
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void recv_Click(object sender, RoutedEventArgs e)
        {
            // Receiving makes this machine the client and shows the connecting page until
            // OnInfoUpdate reports RECV_STREAM. The right-to-left animation replaces the
            // left-to-right one, mirroring PushScreen.
            this.Left_Device.IsChecked = true;
            this.Right_Device.IsChecked = false;
            this.mData.CurrentPage = TransformTabItemPage.ConnectingPage;
            this.mData.DeviceType = LocalDeviceType.AsClient;

      

            mController.play(this.OnInfoUpdate);

            if (RLStoryBoard == null)
            {
                StopStoryBoardAnimation(ref LRStoryBoard);
                this.RLStoryBoard = this.Resources["RLStoryBoard"] as Storyboard;
            }
            this.RLStoryBoard.Begin();
        }

        /// <summary>
        /// Ends the session according to the role. A client stops playback; a server stops sending,
        /// restores single-screen mode, logs the session and re-enables push. Both animations are
        /// then stopped and dropped.
        /// </summary>
        void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            mData.CurrentPage = TransformTabItemPage.ConnectingPage;

            if (mData.DeviceType == LocalDeviceType.AsClient)
            {
                mController.Stop();
            }
            else
            {
                mController.StopSendScreen(false);
                ToSingleMode(true);
                this.push.IsEnabled = true;
            }
            StopStoryBoardAnimation(ref this.RLStoryBoard);
            StopStoryBoardAnimation(ref this.LRStoryBoard);
        }

        /// <summary>
        /// The field is passed by ref, so setting it to null clears the caller's field. PushScreen
        /// and recv_Click reload an animation only when their field is null.
        /// </summary>
        private void StopStoryBoardAnimation(ref Storyboard board)
        {
            if (board != null)
            {
                board.Stop();
                board = null;
            }
        }

        void renderImage_MouseMove(object sender, MouseEventArgs e)
        {
            // Only drags are forwarded; moves without the left button held are ignored.
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            // Coordinates are relative to the element and are sent unscaled. For example, a point
            // 40 px right of and 30 px below its top-left corner is sent as (40, 30).
            Point pos = e.GetPosition(sender as IInputElement);
            SendSimulateTouchEvent(Touch_Action_Move, (float)pos.X, (float)pos.Y);
        }

        void renderImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point pos = e.GetPosition(sender as IInputElement);
            SendSimulateTouchEvent(Touch_Action_Up, (float)pos.X, (float)pos.Y);
        }

        void renderImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point pos = e.GetPosition(this.renderImage);
            SendSimulateTouchEvent(Touch_Action_Down, (float)pos.X, (float)pos.Y);
        }

        void renderDocer_KeyUp(object sender, KeyEventArgs e)
        {
            Key k = e.Key;
            // WPF Key values are converted to Win32 virtual-key codes before sending, so Key.A
            // goes out as 0x41.
            mController.SkyControl.simulate_KeyEvent(Key_Action_Up, KeyInterop.VirtualKeyFromKey(k));
        }

        void renderDocer_KeyDown(object sender, KeyEventArgs e)
        {
            Key k = e.Key;
            mController.SkyControl.simulate_KeyEvent(Key_Action_Down, KeyInterop.VirtualKeyFromKey(k));
        }

        private void SendSimulateTouchEvent(int eventKey, float x, float y)
        {
            mController.SkyControl.simulate_TouchEvent(eventKey, x, y);
        }

        //窗口加载时的页面初始化
        void TransformScreenItem_Loaded(object sender, RoutedEventArgs e)
        {
            // The controller is built on a separate thread, so its Init runs off the UI thread.
            new Thread(InitController).Start();

            Window window = Window.GetWindow(this);
            // Closing the host window stops any screen sending through the controller.
            window.Closing += window_Closing;
       }

        private void InitController()
        {
            // The null check keeps a single controller even if Loaded fires again.
            if (mController == null)
            {
                mController = new SkyDeviceController(this.mData);
                mController.Init();
            }
        }
        void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.mController.StopSendScreen(true);
        }

        //关闭浮动摄像头窗口
        private void DismissFloatWindow()
        {
            // Posted to the dispatcher so it can be called from any thread; the window object
            // belongs to the UI thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(delegate()
                {
                    if (mFloatWindow != null)
                    {
                        mFloatWindow.Close();
                    }

                    mFloatWindow = null;
                }));
        }
        //显示浮动摄像头窗口
        private void showFloatWindow()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(delegate()
                {
                    // The window is created and wired once and then reused while it stays open.
                    // mFloatWindow_Closing clears the field, so a closed window is replaced by a
                    // new one.
                    if (mFloatWindow == null)
                    {
                        mFloatWindow = new FloatWindow();
                        mFloatWindow.RenderFullscreen.Click += fullscreen_click;
                        mFloatWindow.RenderDisconnect.Click += RenderDisconnect_Click;
                        mFloatWindow.Closing += mFloatWindow_Closing;
                    }

                    mFloatWindow.Show();
                }));
        }

        void RenderDisconnect_Click(object sender, RoutedEventArgs e)
        {
            // Disconnecting from the float window stops the receive and drops the right-to-left
            // animation.
            mController.Stop();
            StopStoryBoardAnimation(ref RLStoryBoard);
        }

        void mFloatWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing the float window also closes the full-screen window, so none is left open.
            // A closed window cannot be shown again, so the next receive builds a new one.
            mFloatWindow = null;
            if (this.mRenderWindow != null)
            {
                this.mRenderWindow.Close();
            }
        }

        //摄像头显示窗口切换成全屏显示窗口
        void fullscreen_click(object sender, RoutedEventArgs e)
        {
            if (fullscreenStyle == null)
            {
                fullscreenStyle = (App.Current.Resources["float_fullscreen_button_style"] as Style);
            }
            if (exitFullscreenStyle == null)
            {
                exitFullscreenStyle = (App.Current.Resources["float_exitfullscreen_button_style"] as Style);
            }

            Button fullscreen = sender as Button;
            // With no render window, the preview goes full screen: a window owned by the main
            // window opens and its owner is hidden. Otherwise the owner is shown again and the
            // render window closes, and its Closing handler clears the field.
            if (this.mRenderWindow == null)
            {
                this.mRenderWindow = new TransformRecvWindow(mController);
                //将父window设置为Owner
                this.mRenderWindow.Owner = Window.GetWindow(this);
                //监听window关闭事件，用于将关闭‘设备页面’的按钮重新打开
                this.mRenderWindow.Closing += mRenderWindow_Closing;
                //监听window的Activited事件
                this.mRenderWindow.Activated += mRenderWindow_Activated;
                //show全屏显示窗口
                this.mRenderWindow.Show();
                //隐藏‘设备页面’的按钮，从用户的视觉角度上来看，就像是切换了全屏显示窗口
                this.mRenderWindow.Owner.Hide();
                //改变用户点击的全屏按钮的样式
                if (exitFullscreenStyle != null)
                {
                    fullscreen.Style = exitFullscreenStyle;
                }
            }
            else
            {
                //显示出‘设备界面’
                this.mRenderWindow.Owner.Show();
                //关闭当前的全屏显示窗口
                this.mRenderWindow.Close();
                //改变用户点击的全屏按钮的样式
                if (fullscreenStyle != null)
                {
                    fullscreen.Style = fullscreenStyle;
                }
            }
        }

        void mRenderWindow_Activated(object sender, EventArgs e)
        {
            // Maximizes on every activation, so the window returns to full screen after the user
            // switches away and back.
            this.mRenderWindow.WindowState = System.Windows.WindowState.Maximized;
        }

        void mRenderWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //全屏窗口关闭之后，要显示出‘设备页面’
            this.mRenderWindow.Owner.Show();
            // Clearing the field lets fullscreen_click create a new window next time, since a
            // closed window cannot be shown again.
            this.mRenderWindow = null;
        }

        //画面更新返回
        private void OnInfoUpdate(object obj, OnClientInfoEventArgs args)
        {
            // RECV_STREAM shows the communication page and float window. RECV_FINISH and both
            // error events return to the connecting page, stop both animations, re-enable push and
            // call ToSingleMode, which logs the session. Other events are ignored.
            switch (args.Info)
            {
                case IEventListener.MediaEvent.RECV_STREAM:
                    {
                        mData.CurrentPage = TransformTabItemPage.CommunicationPage;
                        showFloatWindow();
                        // The log timer restarts when the stream arrives, so a received session is
                        // measured from then rather than from the click.
                        startTime = UserLog.GetCurrentMs();
                    }
                    break;
                case IEventListener.MediaEvent.RECV_FINISH:
                    {
                        mData.CurrentPage = TransformTabItemPage.ConnectingPage;
                        DismissFloatWindow();
                        StopStoryBoardAnimation(ref this.LRStoryBoard);
                        StopStoryBoardAnimation(ref this.RLStoryBoard);
                        // push is a control, so re-enabling it is posted to the dispatcher.
                        this.Dispatcher.BeginInvoke(
                        new Action(() => { this.push.IsEnabled = true; }), null);
                        ToSingleMode(true);
                        break;
                    }
                case IEventListener.MediaEvent.CONNECT_ERROR:
                    {
                        // The user is alerted only while a session is in progress; if the page is
                        // already ConnectingPage, only the cleanup below runs.
                        if (mData.CurrentPage != TransformTabItemPage.ConnectingPage)
                        {
                            mData.CurrentPage = TransformTabItemPage.ConnectingPage;
                            mData.TransformConnectState = DeviceConnectState.failed;
                            mController.EndPoint.DisableClient();
                            DismissFloatWindow();
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                MessageBox.Show("网络异常或者设备断开，请查看！", "异常", MessageBoxButton.OK, MessageBoxImage.Error);
                            }), null);
                        }
                        
                        this.Dispatcher.BeginInvoke(
                        new Action(() => { this.push.IsEnabled = true; }), null);
                        StopStoryBoardAnimation(ref this.LRStoryBoard);                      
                        StopStoryBoardAnimation(ref this.RLStoryBoard);
                        ToSingleMode(true);
                        break;
                    }
                case IEventListener.MediaEvent.SEND_ERROR:
                    {
                        if (mData.CurrentPage != TransformTabItemPage.ConnectingPage)
                        {
                            mData.CurrentPage = TransformTabItemPage.ConnectingPage;
                            mController.EndPoint.DisableClient();
                            DismissFloatWindow();
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // A null or empty message from the controller falls back to a
                                // generic network-disconnect text.
                                MessageBox.Show(args.Msg==null||args.Msg==""?"异常断开连接，请查看网络！":args.Msg,"提示",
                                    MessageBoxButton.OK, MessageBoxImage.Information);
                            }), null);
                        }
                        this.Dispatcher.BeginInvoke(
                        new Action(() => { this.push.IsEnabled = true; }), null);
                        StopStoryBoardAnimation(ref this.LRStoryBoard);
                        StopStoryBoardAnimation(ref this.RLStoryBoard);
                        ToSingleMode(true);
                        break;
                    }
            }
        }

        /// <summary>
        /// With more than one screen and OsUtil.IsOverWin7 true, switches back to the internal
        /// display on a background thread. When end is true, it also logs the session with mac,
        /// subtype and startTime. Every caller here passes true.
        /// </summary>
        private void ToSingleMode(bool end = false)
        {
            if (System.Windows.Forms.Screen.AllScreens.Length > 1 && OsUtil.IsOverWin7())
            {
                new Thread(() => 
                {
                    ScreenMode(ZaldeZa.ScreenMode.Main);                    
                }){IsBackground = true}.Start();

            }
            if(end)
                UserLog.ScreenLog(mac, subtype, startTime);
        }

        public void OnDeviceChanged(TransformDevice newdevice)
        {
            // Posted to the dispatcher so the bound data and mac change on the UI thread. mac is
            // read back from CURRENT for later log entries.
            this.Dispatcher.BeginInvoke(new Action(() => 
            {
                mData.CURRENT = newdevice;
                mac = mData.CURRENT.MAC;
            }), null);
           
        }
    }
}
