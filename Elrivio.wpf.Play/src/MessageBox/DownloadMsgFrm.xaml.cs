/*
 * Shows a modal notice with a message after a download, can offer a jump to the cached course
 * list, and closes itself after a short countdown. The constructor wires the handlers. Loaded then
 * positions the window against Owner, starts a one-second System.Timers.Timer and copies Msg and
 * IsSeeList into the controls, so both properties must be set before the window is shown. Each
 * tick runs on a worker thread and is marshalled to the UI thread through the Dispatcher, where it
 * relabels btnNo and finally sets DialogResult to false. The Closed handler stops and releases the
 * timer.
 */
using Elrivio.wpf.Play.ElrivioControl.OfflineDownload;
using System;
using System.Windows;

namespace Elrivio.wpf.Play.MessageBox
{
    /// <summary>
    /// DownloadMsgFrm.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadMsgFrm : Window
    {
        /// <summary>
        /// Set by the close buttons. The timer's last tick checks it so that it does not set
        /// DialogResult again once a button has already closed the window.
        /// </summary>
        private bool isClose; 
        private log4net.ILog logger = log4net.LogManager.GetLogger(typeof(DownloadMsgFrm));
        /// <summary>
        /// 提示消息
        /// </summary>
        public string Msg { get; set; }
        /// <summary>
        /// 是否查看已缓存课程列表
        /// </summary>
        public bool IsSeeList { get; set; }

        /// <summary>
        /// Seconds still shown on btnNo. Ticks display 5, 4, 3, 2 and 1, then the sixth tick, about
        /// six seconds after Loaded, finds 0 and closes the window.
        /// </summary>
        private int count = 5;
        /// <summary>
        /// Created in StartTimer during Loaded, so it is null until then.
        /// </summary>
        System.Timers.Timer t;
        public DownloadMsgFrm()
        {
            InitializeComponent();
            RegistrationEvent();
        }
       
        void RegistrationEvent()
        {
            this.ShowInTaskbar = false;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Loaded += DownloadMsgFrm_Loaded;
            this.Closed += DownloadMsgFrm_Closed;
            this.btnClose.Click += BtnClose_Click;
            this.btnNo.Click += BtnClose_Click;
            this.btnSeeList.Click += BtnSeeList_Click;
        }

        private void DownloadMsgFrm_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadLocation();
                StartTimer();
                txtMsg.Text = this.Msg;
                if (!IsSeeList)
                {
                    btnSeeList.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btnSeeList.Visibility = Visibility.Visible;
                }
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
                // example, Owner.Left 100, DesiredSize.Width 800 and Width 400 give Left = 100 +
                // 400 - 200 = 300. A null Owner throws here and the exception is logged, which
                // leaves the CenterOwner startup location set in RegistrationEvent.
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
        /// Lets the user move the window by pressing the left mouse button on the panel. DragMove
        /// is called only while that button is down.
        /// </summary>
        private void DockPanel_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                    this.DragMove();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// Shared by btnClose and btnNo. Setting DialogResult closes a window opened with
        /// ShowDialog and returns false to the caller.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                isClose = true;
                this.DialogResult = false;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 查看已缓存课程列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSeeList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //切换至查看已下载课程列表
                GloadEvent.UserControlSwitchHandle(new OfflineCourseControl());
                // The view switches to the offline course list before the window closes, and the
                // caller receives true.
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
        private void DownloadMsgFrm_Closed(object sender, EventArgs e)
        {
            try
            {
                // If Loaded failed before StartTimer ran, t is null here and the resulting
                // exception is logged.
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
                // Invoke blocks the timer thread until the UI thread has run the lambda, since
                // controls and DialogResult may only be touched on the UI thread.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (count > 0)
                    {
                        btnNo.Content = "关闭(" + count + ")";
                        count--;
                    }
                    else if (isClose==false)
                    {
                        // The timer is stopped before DialogResult is set so that no further tick
                        // arrives after the window closes.
                        t.Stop();
                        t.Close();
                        this.DialogResult = false;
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
