using System.Windows;

namespace ZaldeZa
{
    /// <summary>
    /// 浮动传屏窗口：显示接收到的画面，可切换全屏或断开
    /// </summary>
    public partial class FloatWindow : Window
    {
        public FloatWindow()
        {
            InitializeComponent();
        }
    }
}
