/*
 * Starts the WPF client: base.OnStartup raises Startup, so App_Startup's timer, IoC build and
 * exception handler exist before the single-instance check. With no other instance, logging is
 * configured, Gload starts, and the login window opens; otherwise the running instance takes over
 * and this process ends.
 */
using Elrivio.Comm;
using Elrivio.Service;
using log4net;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Elrivio.wpf.Play
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Passing -1 for both sizes asks Windows to trim the working set as far as it can.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);

        ILog logger = LogManager.GetLogger(typeof(App));

        public App()
        {
            Startup += App_Startup;
        }

        void App_Startup(object sender, StartupEventArgs e)
        {
            // Fires on the UI dispatcher once a minute for the app's lifetime.
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
            timer.Tick += new EventHandler(this.FlushMemory);
            timer.Start();
            IocContainer.GetInstance().Builder(typeof(IDependency).Assembly);
            this.DispatcherUnhandledException += App_DispatcherUnhandledException;
        }
        public void FlushMemory(object sender, EventArgs e)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
            }
        }

        /// <summary>
        /// 程序来自main方法入口
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Process instance = SoftHelper.RunningInstance();  //获取正在运行的实例，没有运行的实例返回null;
            if (instance == null)
            {
                log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "log4net.config"));

                // Wait blocks the UI thread until start-up completes, so the login window never
                // opens earlier.
                Task.Run(() => { Gload.GetInstance().StartUp(); }).Wait();

                LoginFrm login_win = new LoginFrm();
                login_win.Show();
            }
            else
            {
                SoftHelper.HandleRunningInstance(instance);
                // Kill ends the process immediately, skipping normal WPF shutdown.
                Process.GetCurrentProcess().Kill();
                return;
            }
        }
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            logger.Error(e.Exception);
            // Marking it handled keeps the application running after logging.
            e.Handled = true;
        }
    }
}
