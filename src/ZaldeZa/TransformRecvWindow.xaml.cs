/*
 * Forwards keyboard and mouse input from this window to a device through the controller's
 * SkyControl. Keys go out as Win32 virtual-key codes with a down or up action. Left-button press,
 * drag and release become touch down, move and up at coordinates relative to the element that
 * raised the event. The right button sends a Back key press and release. With the parameterless
 * constructor the controller stays null, so all input is dropped and only Escape closing still
 * works.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZaldeZa
{
    /// <summary>
    /// TransformRecvWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TransformRecvWindow : Window
    {
        /// <summary>
        /// Action codes passed to SkyControl. Key down and touch down share the value 0, key up
        /// and touch up share 1, and touch move is 2.
        /// </summary>
        private int Key_Action_Down = 0;
        private int Key_Action_Up = 1;
        private int Touch_Action_Down = 0;
        private int Touch_Action_Move = 2;
        private int Touch_Action_Up = 1;
        /// <summary>
        /// Null when built with the parameterless constructor; every send path checks it first.
        /// </summary>
        private SkyDeviceController mController;

        /// <summary>
        /// Chains to this() so InitializeComponent runs before the controller is stored.
        /// </summary>
        public TransformRecvWindow(SkyDeviceController controller) :this()
        {
            mController = controller;
        }

        public TransformRecvWindow()
        {
            InitializeComponent();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            Key key = e.Key;
            if (mController!=null)
            {
                // VirtualKeyFromKey turns the WPF Key enum into a Win32 virtual-key code; for
                // example, Key.A becomes 0x41.
                mController.SkyControl.simulate_KeyEvent(Key_Action_Down, KeyInterop.VirtualKeyFromKey(key));
            }
            switch (key)
            {
                // Escape is still forwarded as a key down before the window closes.
                case Key.Escape:
                    Close();
                    break;
            }
        }

        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Key key = e.Key;
            if (mController != null)
            {
                mController.SkyControl.simulate_KeyEvent(Key_Action_Up, KeyInterop.VirtualKeyFromKey(key));
            }
        }

        private void renderImage_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The position is in device-independent units relative to the sender and is cast to
            // float without any scaling.
            var position = e.GetPosition(sender as IInputElement);
            SendSimulateTouchEvent(Touch_Action_Down, (float)position.X, (float)position.Y);
            
        }



        /// <summary>
        /// Single null-guarded path shared by the down, move and up touch handlers.
        /// </summary>
        private void SendSimulateTouchEvent(int eventKey, float x, float y)
        {
            if (mController != null)
            {
                mController.SkyControl.simulate_TouchEvent(eventKey, x, y);
            }
        }

        private void renderImage_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var position = e.GetPosition(sender as IInputElement);
            SendSimulateTouchEvent(Touch_Action_Up, (float)position.X, (float)position.Y);
        }

        private void renderImage_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // A move is a touch only while the left button is held.
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            // Example: pressing at (10,20), dragging to (15,25) and releasing there sends
            // (0,10,20), (2,15,25) and (1,15,25).
            var position = e.GetPosition(sender as IInputElement);
            SendSimulateTouchEvent(Touch_Action_Move, (float)position.X, (float)position.Y);
        }

        private void renderImage_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 鼠标右键 按键弹起发出 发出一个 KEYCODE_BACK 按键
            if (mController != null)
            {
                // Pairs with the down sent in the right-button-down handler, so one right click
                // yields a full Back press and release.
                mController.SkyControl.simulate_KeyEvent(Key_Action_Up, KeyInterop.VirtualKeyFromKey(Key.Back));
            }
        }

        private void renderImage_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // 鼠标右键 按键按下发出 发出一个 KEYCODE_BACK 按键
            if (mController != null)
            {
                mController.SkyControl.simulate_KeyEvent(Key_Action_Down, KeyInterop.VirtualKeyFromKey(Key.Back));
            }
        }
    }
}
