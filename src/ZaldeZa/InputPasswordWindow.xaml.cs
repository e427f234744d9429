using System.Windows;

namespace ZaldeZa
{
    /// <summary>
    /// 输入设备WiFi密码的窗口
    /// </summary>
    public partial class InputPasswordWindow : Window
    {
        public InputPasswordWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 模态显示，确定时经 password 返回输入的密码
        /// </summary>
        public bool? Show(string deviceName, ref string password)
        {
            lblDevice.Text = "请输入设备 " + deviceName + " 的WiFi密码";
            passwdBox.Password = password ?? "";
            passwdBox.Focus();
            bool? result = ShowDialog();
            if (result == true)
            {
                password = passwdBox.Password;
            }
            return result;
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
