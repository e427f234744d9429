/*
 * Runs the WPF App under the Visual Basic single-instance framework: the first launch builds and
 * runs it, and later launches hand their arguments to it.
 */
using Microsoft.VisualBasic.ApplicationServices;

namespace ZaldeZa
{
    /// <summary>
    /// 单实例启动：首次启动创建 App，再次启动把参数交给已运行的 App
    /// </summary>
    public class SingleInstanceApp : WindowsFormsApplicationBase
    {
        private App app;

        public SingleInstanceApp()
        {
            IsSingleInstance = true;
        }

        /// <summary>
        /// App.OnStartup 的 e.Args 由 WPF 从进程命令行取得
        /// </summary>
        protected override bool OnStartup(StartupEventArgs eventArgs)
        {
            app = new App();
            app.InitializeComponent();
            // Run blocks until the WPF app shuts down, and returning false then keeps the
            // framework from starting its own Windows Forms message loop.
            app.Run();
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            app.ShowMainWindow(eventArgs);
        }
    }
}
