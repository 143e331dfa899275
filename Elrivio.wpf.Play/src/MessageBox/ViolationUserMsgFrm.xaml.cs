/*
 * Shows a fixed notice modally and closes itself after a countdown. ShowDialog returns true
 * whether the user closes the window or the countdown ends. Loaded centres the window against
 * Owner and starts a one-second System.Timers.Timer. Each tick is marshalled to the UI thread to
 * relabel btnNo, and the tick after the count reaches zero sets DialogResult. Closed stops and
 * releases the timer.
 */
using System;
using System.Windows;

namespace Elrivio.wpf.Play.MessageBox
{
    /// <summary>
    /// ViolationUserMsgFrm.xaml 的交互逻辑
    /// </summary>
    public partial class ViolationUserMsgFrm : Window
    {
        /// <summary>
        /// Set when a button closes the window, so a later tick skips setting DialogResult a second
        /// time.
        /// </summary>
        private bool isClose;
        private log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ViolationUserMsgFrm));
        /// <summary>
        /// Remaining seconds. Ticks show 5 down to 1, and the sixth tick closes the window.
        /// </summary>
        private int count = 5;
        System.Timers.Timer t;
        public ViolationUserMsgFrm()
        {
            InitializeComponent();
            RegistrationEvent();
        }
        /// <summary>
        /// 注册事件
        /// </summary>
        void RegistrationEvent()
        {
            this.ShowInTaskbar = false;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Loaded += ViolationUserMsgFrm_Loaded;
            this.Closed += ViolationUserMsgFrm_Closed;
            this.btnClose.Click += BtnClose_Click;
            this.btnNo.Click += BtnClose_Click;
        }

        private void ViolationUserMsgFrm_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadLocation();
                StartTimer();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void LoadLocation()
        {
            try
            {
                double top = 0;
                double left = 0;
                // When the owner is Normal, the window is centred on the owner's DesiredSize. For
                // example, Owner.Left 0, DesiredSize.Width 1000 and Width 400 give Left 300.
                // Otherwise the maximized check is made on Gload.GetInstance().MainFrm.
                if (Owner.WindowState == WindowState.Normal)
                {
                    top = Owner.Top + (Owner.DesiredSize.Height / 2) - (this.Height / 2);
                    left = Owner.Left + (Owner.DesiredSize.Width / 2) - (this.Width / 2);
                    this.Top = top;
                    this.Left = left;
                }
                else if (Gload.GetInstance().MainFrm.WindowState == WindowState.Maximized)
                {
                    this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Both btnClose and btnNo close the window with DialogResult true, which is the same
        /// result as the countdown gives.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                isClose = true;
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 窗体关闭时停止倒计时
        /// </summary>
        private void ViolationUserMsgFrm_Closed(object sender, EventArgs e)
        {
            try
            {
                // t is null if Loaded failed before StartTimer ran, and the exception is then
                // logged.
                t.Stop();
                t.Close();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 开始倒计时
        /// </summary>
        private void StartTimer()
        {
            t = new System.Timers.Timer(1000);//实例化Timer类，设置间隔时间为1000毫秒(1秒)；   
            t.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Elapsed); //到达时间的时候执行事件；   
            t.AutoReset = true;//设置是执行一次（false）还是一直执行(true)； 
            t.Enabled = true;//是否执行System.Timers.Timer.Elapsed事件；   
        }
        public void Timer_Elapsed(object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Invoke runs the lambda on the UI thread and blocks the timer thread until it
                // finishes.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (count > 0)
                    {
                        btnNo.Content = "关闭(" + count + ")";
                        count--;
                    }
                    else if (isClose ==false)
                    {
                        // The timer is stopped before closing so that no further tick runs against
                        // the closed window.
                        t.Stop();
                        t.Close();
                        this.DialogResult = true;
                    }
                }));

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
    }
}
