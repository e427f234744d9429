/*
 * Small pop-up window handed out as a lazily created shared instance that places and shows itself
 * when constructed. The upgrade button asks the main window whether an instance named
 * DongleUpGrade is running. If not, it starts that program from the application's startup folder,
 * then closes the pop-up. The network button opens a WiFiWindow and closes the pop-up. Each close
 * in this class clears the static instance, so the next GetInstance builds a fresh window.
 */
using ValleLio.UI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace ZaldeZa
{
    /// <summary>
    /// WindowPop.xaml 的交互逻辑
    /// </summary>
    public partial class WindowPop : Window
    {
        private const string InstanceName = "DongleUpGrade";
        private static object locker = new object();
        MainWindow m_MainWindow = null;
        private Boolean UpGradeRun = false;
        private static WindowPop instance = null;
        /// <summary>
        /// The null check and creation happen under the lock, so concurrent callers share one new
        /// window.
        /// </summary>
        public static WindowPop GetInstance()
        {
            lock (locker)
            {
                if (instance == null)
                {
                    instance = new WindowPop();
                }
            }
            return instance;
        }

        public WindowPop()
        {
            InitializeComponent();
            // The horizontal offset is measured back from the right edge of the work area.
            Left = SystemParameters.WorkArea.Width - 316 - 8;
            Top = 470+60;
            this.DataContext = this;
            // Showing happens in the constructor, so GetInstance returns an already visible
            // window.
            this.Show();
        }

        public void Disposable()
        {
            instance = null;
            this.Close();
        }

        private void Button_Close(object sender, RoutedEventArgs e)
        {
            instance = null;
            this.Close();
        }

        private  void Btn_upgrade(object sender, RoutedEventArgs e)
        {
            RunUpgrade();
        }

        private void RunUpgrade()
        {
            if (m_MainWindow == null)
            {
                // Resolved from the application's main window on first use and reused afterwards.
                m_MainWindow = App.Current.MainWindow as MainWindow;
            }
            // A true result skips the launch and goes straight to closing.
            this.UpGradeRun = m_MainWindow.CheckRunningInstance(InstanceName, true);
            if (!UpGradeRun)
            {
                try
                {
                    // 启动一个新进程。
                    Process.Start(System.Windows.Forms.Application.StartupPath + "\\DongleUpGrade");
                }
                catch (Exception e)
                {
                    // If the launch throws, the error is shown, and the pop-up stays open and the
                    // instance stays set.
                    MessageBox.Show(e.Message, "提示");
                    return;
                }
            }
            instance = null;
            UpGradeRun = false;
            this.Close();
        }

        private void network_Click(object sender, RoutedEventArgs e)
        {
            WiFiWindow settingWindow = new WiFiWindow();
            settingWindow.Show();
            instance = null;
            this.Close();
        }
    }
}
