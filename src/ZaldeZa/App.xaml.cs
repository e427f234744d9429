/*
 * Sets up the application at startup and brings the existing main window forward when it receives
 * another launch's command line. OnStartup runs once: it publishes the instance through the static
 * Current, routes dispatcher exceptions to a message box, and takes three shared data objects from
 * the application resources. It then creates the main window and shows it with the first
 * command-line argument, if any. ShowMainWindow takes next-instance event arguments, restores and
 * activates that same window, and forwards the first non-empty argument to NewOnLineCommand.
 */
using log4net;
using Microsoft.VisualBasic.ApplicationServices;
using System;
using System.Windows;

namespace ZaldeZa
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        /// <summary>
        /// Assigned only in OnStartup. The null checks there and in ShowMainWindow use it as the
        /// marker that startup has finished.
        /// </summary>
        private MainWindow mWindow = null;
        public static App Current
        {
            get;
            private set;
        }

        /// <summary>
        /// 应用程序Release UUID(此ID 要与Mutex中ID一致)
        /// </summary>
        private const string uuid = "8F1C7815-1979-400B-ADE0-6672918BBE49";

        public TransformScreenData TransformScreenData
        {
            get;
            private set;
        }

        public WifiSettingData WifiSettingData
        {
            get;
            private set;
        }

        public DongleSearchData DongleSearchData
        {
            get;
            private set;
        }

        public static ILog LOG;


        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            base.OnStartup(e);
            if (mWindow == null)
            {
                Current = this;
                this.DispatcherUnhandledException += App_DispatcherUnhandledException;
                // The `as` casts leave a property null, rather than throwing, if the key is
                // missing or holds another type.
                TransformScreenData = this.Resources["TransformScreenData"] as TransformScreenData;
                WifiSettingData = this.Resources["WifiSettingData"] as WifiSettingData;
                DongleSearchData = this.Resources["DongleSearchData"] as DongleSearchData;
                mWindow = new MainWindow();
                string onlineFile = null;
                // Only the first argument is used. With no arguments, Show receives null.
                if (e.Args != null && e.Args.Length >0)
                {
                    onlineFile = e.Args[0];
                }
                mWindow.Show(onlineFile);
            }
        }
        /// <summary>
        /// 显示异常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // ToString gives the exception type, message and stack trace, not just the message.
            MessageBox.Show(e.Exception.ToString(), "报错");
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

        }

        public void showMessage(string msg)
        {
            MessageBox.Show(msg, "提示");
        }

        public void ShowMainWindow(StartupNextInstanceEventArgs eventArgs)
        {
            Console.WriteLine(mWindow != null);
            // If no window was ever created, the process ends with exit code 0 instead of
            // activating anything.
            if (mWindow == null)
            {
                Environment.Exit(0);
                return;
            }
            Console.WriteLine("mWindow != null");
            // Setting Normal first makes a minimized window visible before Activate brings it to
            // the front.
            mWindow.WindowState = WindowState.Normal;
            mWindow.Activate();
            // A null event, null command line or empty list stops after activation. Only entry 0
            // is forwarded, and an empty string is ignored.
            if (eventArgs == null || eventArgs.CommandLine == null || eventArgs.CommandLine.Count == 0)
            {
                return;
            }
            String commond = eventArgs.CommandLine[0];
            if (String.IsNullOrEmpty(commond))
            {
                return;
            }
            mWindow.NewOnLineCommand(commond);
        }

    }

}
