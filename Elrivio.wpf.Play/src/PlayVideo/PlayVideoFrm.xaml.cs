/*
 * Plays a course video in a window with two layouts: a full layout with maximize and restore, and
 * a small always-on-top corner view. The corner view starts when the global PlayVideoMyClassEvent
 * fires and ends through MinToMax. On load the window fills its labels, builds a PlayVideoControl
 * from the properties the caller set, records its starting geometry, and starts a one-second timer
 * that looks for running processes named in a blacklist from IViolationService. A match stops the
 * timer, saves violation records and shows a dialog whose confirmation closes the window through
 * MaxClose. A native message hook ends the whole process if the window is destroyed while IsClose
 * is false, so MaxClose and MinClose set IsClose before calling Close.
 */
using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.Service.Business;
using Elrivio.wpf.Play.LoadProcessing;
using Elrivio.wpf.Play.MessageBox;
using Elrivio.wpf.Play.PlayVideo.Control;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Elrivio.wpf.Play.PlayVideo
{
    /// <summary>
    /// PlayVideoFrm.xaml 的交互逻辑
    /// </summary>
    public partial class PlayVideoFrm : System.Windows.Window
    {
        private ILog logger = LogManager.GetLogger(typeof(PlayVideoFrm));
        /// <summary>
        /// Read by WpfHandleWindowMsg; it stays false until MaxClose or MinClose runs, and while it
        /// is false a destroy message ends the process.
        /// </summary>
        private Boolean _isClose = false;
        /// <summary>
        /// Filled on the first timer tick that finds it empty; if the service returns no entries,
        /// the list is fetched again on every tick.
        /// </summary>
        private List<Entity.BlackList> blackList = new List<Entity.BlackList>();

        /// <summary>
        /// The public properties are meant to be set before the window loads. CreatePlayVideo
        /// copies them onto the player control, and Loaded reads CurrentPlayClass.name first, so a
        /// null CurrentPlayClass ends Loaded in its catch with no player created.
        /// </summary>
        public ClassDetailList ClassDetailList { get; set; }

        public ClassDetail CurrentPlayClass { get; set; }

        public DateTime EndTime { get; set; }

        public string MyClassName { get; set; }

        public string TeacherName { get; set; }

        public string YearTh { get; set; }

        /// <summary>
        /// Handed to the control as PlayRecordPosition.
        /// </summary>
        public string Position { get; set; }

        public bool IsClose
        {
            get { return _isClose; }
            set { _isClose = value; }
        }

        public string ParentClassid { get; set; }

        /// <summary>
        /// Created once in CreatePlayVideo. Most handlers call it without a null check, so they
        /// depend on Loaded having completed; their catch blocks log any exception.
        /// </summary>
        private Elrivio.wpf.Play.PlayVideo.Control.PlayVideoControl playVideoControl;

        /// <summary>
        /// The four Default values are captured at the end of Loaded, and MinToMax uses them to
        /// return the corner view to the window's first position and size.
        /// </summary>
        private double DefaultWidth = 0;

        private double DefaultHeight = 0;

        private double DefaultTop = 0;

        private double DefaultLeft = 0;

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, which is why
        /// ProcessTime_Elapsed shows its dialog through Dispatcher.Invoke.
        /// </summary>
        private System.Timers.Timer processesTime;

        public PlayVideoFrm()
        {
            InitializeComponent();

            // SourceInitialized is the first point at which the native window handle exists, so
            // the message hook can only be attached from there.
            this.SourceInitialized += new EventHandler(HandleInitialized);
            RegistrationEvent();
        }

        /// <summary>
        /// 注册事件
        /// </summary>
        private void RegistrationEvent()
        {
            this.Loaded += new RoutedEventHandler(PlayVideoFrm_Loaded);
            btnClose.Click += new RoutedEventHandler(BtnClose_Click);
            btnMax.Click += new RoutedEventHandler(BtnMax_Click);
            btnMin.Click += new RoutedEventHandler(BtnMin_Click);
            btnMinMax.Click += new RoutedEventHandler(BtnMinMax_Click);
            btnMinClose.Click += new RoutedEventHandler(BtnMinClose_Click);
            // Focusing the window on every mouse press keeps keyboard focus in this window, so the
            // PreviewKeyDown shortcuts keep working after clicks in the player.
            this.PreviewMouseDown += PlayVideoFrm_PreviewMouseDown;
            // Global subscription; MaxClose and MinClose remove it so that a closed window no
            // longer reacts to the event.
            GloadEvent.PlayVideoMyClassEvent += GloadEvent_PlayVideoMyClassEvent;
            this.PreviewKeyDown += PlayVideoFrm_PreviewKeyDown;
        }

        private void PlayVideoFrm_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Focus();
        }

        /// <summary>
        /// 最小化事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.WindowState = WindowState.Minimized;
                playVideoControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 还原
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMax_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (playVideoControl != null)
                {
                    playVideoControl.PlayVideoWindowAction();
                }

                // Normal becomes Maximized with no border. Any other state, including Minimized,
                // becomes Normal with a 20-unit border.
                if (this.WindowState == WindowState.Normal)
                {
                    this.BorderThickness = new Thickness(0); //设置窗体边框宽度
                    this.WindowState = WindowState.Maximized;
                    this.btnMax.ToolTip = "还原";
                }
                else
                {
                    this.BorderThickness = new Thickness(20); //设置窗体边框宽度
                    this.WindowState = WindowState.Normal;
                    this.btnMax.ToolTip = "最大化";
                }
                // The player's fullscreen flag follows the state just set, so it is true only
                // after maximizing.
                if (this.WindowState == WindowState.Normal)
                {
                    playVideoControl.SetFullscreen(false);
                }
                else
                {
                    playVideoControl.SetFullscreen(true);
                }
                playVideoControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 关闭事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool? msgResult = new MessageBoxFrom { Owner = this, Msg = "确定要关闭" + lblCourseName.Content + "教程吗" }.ShowDialog();
                // ShowDialog returns bool?, and only an explicit true goes on to close.
                if (msgResult == true)
                {
                    // A progress window is shown while the action runs. The action queues MaxClose
                    // on this window's dispatcher at Background priority, and Wait returns once
                    // MaxClose has run.
                    LoadProcessingFrm.Show(this, () =>
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            MaxClose();
                        })).Wait();
                    }, "正在关闭播放窗口");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Order matters here: the player and timer are stopped first, then IsClose is set so the
        /// destroy hook does not end the process, and only then is Close called. The main window is
        /// shown again and the global CurrentPlayWindow reference cleared; when MainFrm is null the
        /// window is not closed.
        /// </summary>
        private void MaxClose()
        {
            if (playVideoControl != null)
            {
                playVideoControl.CloseVideoPlay();
            }
            if (processesTime != null)
            {
                processesTime.Stop();
                processesTime.Dispose();
            }
            IsClose = true;
            GloadEvent.PlayVideoMyClassEvent -= GloadEvent_PlayVideoMyClassEvent;

            this.PreviewKeyDown -= PlayVideoFrm_PreviewKeyDown;
            if (Gload.GetInstance().MainFrm != null)
            {
                Gload.GetInstance().MainFrm.Visibility = Visibility.Visible;
                Gload.GetInstance().CurrentPlayWindow = null;
                this.Close();
            }
        }

        /// <summary>
        /// 最小化模式下关闭处理
        /// </summary>
        private void BtnMinClose_Click(object sender, RoutedEventArgs e)
        {
            MinClose();
        }

        /// <summary>
        /// 最小化模式下的关闭操作
        /// </summary>
        public void MinClose()
        {
            // Unlike MaxClose, only the player shutdown runs behind the progress window; the timer
            // and window are handled afterwards. The main window's visibility is left as it is,
            // since the corner view already shows it.
            try
            {
                LoadProcessingFrm.Show(this, () =>
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        if (playVideoControl != null)
                        {
                            playVideoControl.CloseVideoPlay();
                        }
                    })).Wait();
                }, "正在关闭播放窗口");

                if (processesTime != null)
                {
                    processesTime.Stop();
                    processesTime.Dispose();
                }
                if (Gload.GetInstance().MainFrm != null)
                {
                    IsClose = true;
                    GloadEvent.PlayVideoMyClassEvent -= GloadEvent_PlayVideoMyClassEvent;
                    Gload.GetInstance().CurrentPlayWindow = null;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 最小化模式下的最大化操作
        /// </summary>
        private void BtnMinMax_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MinToMax();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 初始化视频播放控件
        /// </summary>
        private void PlayVideoFrm_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Labels are filled before the player is built; lblCourseName later changes
                // through PlayClassDetailEvent.
                this.lblClassName.Content = this.MyClassName;
                this.lblCourseName.Content = CurrentPlayClass.name;

                // The player is created and process monitoring started before the geometry is
                // recorded, so the Default values hold the window's position and size as loaded.
                CreatePlayVideo();
                StartListenerBlackList();
                DefaultTop = this.Top;
                DefaultLeft = this.Left;
                DefaultWidth = this.Width;
                DefaultHeight = this.Height;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 播放视频
        /// </summary>
        private void CreatePlayVideo()
        {
            try
            {
                // Registers this window globally before the control exists; MaxClose and MinClose
                // set the reference back to null.
                Gload.GetInstance().CurrentPlayWindow = this;

                playVideoControl = new PlayVideoControl();
                playVideoControl.PlayRecordPosition = this.Position;
                playVideoControl.TeacherName = this.TeacherName;
                playVideoControl.YearTh = this.YearTh;
                playVideoControl.EndTime = this.EndTime;
                playVideoControl.MyClassName = this.MyClassName;
                playVideoControl.ClassDetailList = this.ClassDetailList;
                playVideoControl.CurrentPlayClass = this.CurrentPlayClass;
                // The control reports the name of a newly played lesson and asks for the maximize
                // toggle through these two events.
                playVideoControl.PlayClassDetailEvent += new Action<string>(PlayVideoControl_PlayClassDetailEvent);
                playVideoControl.PlayVideoMaxEvent += new Action(PlayVideoControl_PlayVideoMaxEvent);
                playVideoControl.ParentClassid = this.ParentClassid;
                this.panelControl.Children.Add(playVideoControl);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 处理首页调用
        /// </summary>
        private void GloadEvent_PlayVideoMyClassEvent()
        {
            try
            {
                // Switches to the corner layout: the window goes to Normal with the player in
                // fullscreen mode, PanelMin replaces PanelMax, the main window is shown, and the
                // window leaves the taskbar while staying on top.
                this.BorderThickness = new Thickness(20); //设置窗体边框宽度
                this.WindowState = WindowState.Normal;
                this.btnMax.ToolTip = "最大化";
                playVideoControl.SetFullscreen(true);
                PanelMin.Visibility = Visibility.Visible;
                PanelMax.Visibility = Visibility.Collapsed;
                Gload.GetInstance().MainFrm.Visibility = Visibility.Visible;
                playVideoControl.IsMin = true;
                // Copies the current course name into the corner title and its tooltip.
                lblMinClassName.Text = lblCourseName.Content.ToString();
                lblMinClassName.ToolTip = lblCourseName.Content.ToString();
                //将最小化窗口调整到右下角
                Thickness thickness = Gload.GetInstance().MainFrm.BorderThickness;
                this.ShowInTaskbar = false;
                // The corner view is one third of the main window's actual size, since Width and
                // Height still hold the restored size while it is maximized. If the main window is
                // minimized its size is not usable, so a fixed 346 x 233 is used instead.
                this.Width = Gload.GetInstance().MainFrm.WindowState != WindowState.Minimized ? Gload.GetInstance().MainFrm.ActualWidth / 3 : 346;
                this.Height = Gload.GetInstance().MainFrm.WindowState != WindowState.Minimized ? Gload.GetInstance().MainFrm.ActualHeight / 3 : 233;
                this.Topmost = true;
                // Example for a maximized main window of actual size 1920 x 1040 with an 8-unit
                // border: the corner view is 640 x 346.67, so Top = 1040 - 346.67 - 4 = 689.33 and
                // Left = 1920 - 640 - 4 = 1276.
                if (Gload.GetInstance().MainFrm.WindowState == WindowState.Maximized)
                {
                    Top = Gload.GetInstance().MainFrm.ActualHeight - this.Height - thickness.Top / 2;
                    Left = Gload.GetInstance().MainFrm.ActualWidth - this.Width - thickness.Left / 2;
                }
                else if (Gload.GetInstance().MainFrm.WindowState != WindowState.Minimized)
                {
                    // Aligns with the main window's outer bottom-right corner. For a main window
                    // at Left 100, Top 50, sized 1200 x 900: the view is 400 x 300, so Top = 50 +
                    // 900 - 300 = 650 and Left = 100 + 1200 - 400 = 900.
                    Top = Gload.GetInstance().MainFrm.Top + Gload.GetInstance().MainFrm.Height - this.Height;
                    Left = Gload.GetInstance().MainFrm.Left + Gload.GetInstance().MainFrm.Width - this.Width;
                }
                else if (Gload.GetInstance().MainFrm.WindowState == WindowState.Minimized)
                {
                    // With the main window minimized, the fixed-size view is centred on the
                    // primary screen. For a 1920 x 1040 area: Top = (1040 - 233) / 2 = 403.5 and
                    // Left = (1920 - 346) / 2 = 787.
                    double screenheight = SystemParameters.FullPrimaryScreenHeight;
                    double screenWidth = SystemParameters.FullPrimaryScreenWidth;
                    Top = (screenheight - this.Height) / 2;
                    Left = (screenWidth - this.Width) / 2;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void PlayVideoControl_PlayClassDetailEvent(string classDetailName)
        {
            try
            {
                lblCourseName.Content = classDetailName;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void PlayVideoControl_PlayVideoMaxEvent()
        {
            // BtnMax_Click does not read its arguments, so passing null for the event args is
            // enough.
            BtnMax_Click(btnMax, null);
        }

        private void PlayVideoFrm_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Escape toggles maximize in the full layout; in the corner layout it returns to
                // the full layout.
                if (e.Key == Key.Escape)
                {
                    if (this.PanelMin.Visibility == Visibility.Collapsed)
                    {
                        BtnMax_Click(btnMax, null);
                    }
                    else
                    {
                        MinToMax();
                    }
                }
                else if (e.Key == Key.Up)
                {
                    // Raises the volume by one step with no upper limit here, so any maximum is
                    // left to the control.
                    playVideoControl.SetVolume(playVideoControl.GetVolume() + 1);
                }
                else if (e.Key == Key.Down)
                {
                    // Lowering stops at 0: a volume of 3 becomes 2, and a volume of 0 is set to 0
                    // again.
                    if (playVideoControl.GetVolume() > 0)
                    {
                        playVideoControl.SetVolume(playVideoControl.GetVolume() - 1);
                    }
                    else
                    {
                        playVideoControl.SetVolume(0);
                    }
                }
                else if (e.Key == Key.Right)
                {
                    playVideoControl.FastForward();
                }
                else if (e.Key == Key.Left)
                {
                    playVideoControl.FastBack();
                }
                else if (e.Key == Key.Space)
                {
                    playVideoControl.PlayOrPause();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 最小化模式下的最大化操作
        /// </summary>
        private void MinToMax()
        {
            try
            {
                // Reverses the corner layout: the window returns to the taskbar with its saved
                // geometry, PanelMax replaces PanelMin, and the player leaves fullscreen and shows
                // its bottom panel. The main window is hidden again and Topmost is cleared only
                // when MainFrm exists.
                this.ShowInTaskbar = true;
                this.Top = DefaultTop;
                this.Left = DefaultLeft;
                playVideoControl.IsMin = false;
                PanelMax.Visibility = Visibility.Visible;
                PanelMin.Visibility = Visibility.Collapsed;
                this.Width = DefaultWidth;
                this.Height = DefaultHeight;
                playVideoControl.SetFullscreen(false);
                playVideoControl.SetPanelBottomVisibility(true);
                playVideoControl.PlayVideoWindowAction();
                if (Gload.GetInstance().MainFrm != null)
                {
                    this.Topmost = false;
                    Gload.GetInstance().MainFrm.Visibility = Visibility.Collapsed;
                }
                playVideoControl.SetMinPlayState();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException unless the left button is down, so the
                // check comes first.
                if (e.LeftButton == MouseButtonState.Pressed)
                    this.DragMove();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        #region IVS调查

        public void HandleInitialized(object o, EventArgs e)
        {
            try
            {
                // The hook receives every message sent to this window's native handle.
                HwndSource hwndSource = System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
                hwndSource.AddHook(WpfHandleWindowMsg);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

        }

        /// <summary>
        /// Always returns IntPtr.Zero and leaves handled false, so every message still reaches
        /// WPF's own handling. Its only action is ending the process when the window is destroyed
        /// by any route other than MaxClose or MinClose.
        /// </summary>
        public IntPtr WpfHandleWindowMsg(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                if (msg == 2 && IsClose == false)//2是windows窗口销毁的消息代码
                {
                    Process.GetCurrentProcess().Kill();
                }

                return IntPtr.Zero;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return IntPtr.Zero;
            }

        }

        /// <summary>
        /// 后台开启黑进程监控
        /// </summary>
        private void StartListenerBlackList()
        {
            try
            {
                //防止重复开启进程
                if (processesTime == null)
                {
                    this.processesTime = new System.Timers.Timer(1000);
                    this.processesTime.Elapsed += new ElapsedEventHandler(ProcessTime_Elapsed);
                    this.processesTime.AutoReset = true;
                    this.processesTime.Enabled = true;
                }

                //启动监听
                if (processesTime != null)
                {
                    this.processesTime.Start();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 开启后台进程监听执行的操作
        /// </summary>
        private void ProcessTime_Elapsed(object source, ElapsedEventArgs e)
        {
            //获取所有黑名单
            if (this.blackList.Count == 0)
            {
                // The list is read once and kept, so entries added to the source later are not
                // picked up while the window is open.
                this.blackList = IocContainer.GetInstance().Resolve<IViolationService>().GetBlackList();
            }

            //获取进程名
            Process[] processes = Process.GetProcesses();

            if (blackList.Count > 0)
            {
                // Both sides are lowercased, so the match ignores case. Process.ProcessName has no
                // file extension, so blacklist names only match when they are stored in that form.
                var processNameList = blackList.Select(x => x.ProcessName.ToLower()).ToList();

                // Example: with the blacklist names "QQ" and "Chrome", a running process named
                // "chrome" is kept and "notepad" is not.
                var processList = processes.Where(x => processNameList.Contains(x.ProcessName.ToLower())).ToList();

                bool hasBlackProcess = false;

                try
                {
                    // hasBlackProcess becomes true exactly when at least one blacklisted process is running.
                    processList.ForEach(x => { hasBlackProcess = true; });
                }
                catch (Exception)
                {
                    hasBlackProcess = false;
                }

                if (hasBlackProcess)
                {
                    // Stopping the timer first keeps later ticks from reporting the same processes
                    // again while the dialog is open.
                    processesTime.Stop();

                    //获取学员违规信息
                    List<ViolationUser> violationUserlist = new List<ViolationUser>();
                    // One record is made per matching blacklist entry, not per process: three
                    // running "chrome" instances give a single record.
                    blackList.Where(x => processList.Select(k => k.ProcessName.ToLower()).Contains(x.ProcessName.ToLower())).ToList().ForEach(x =>
                    {
                        ViolationUser violationUser = new ViolationUser();
                        // New records are saved with IsUpload set to 0.
                        violationUser.IsUpload = 0;
                        violationUser.BlackId = x.ID;
                        violationUser.AddDate = DateTime.Now;
                        violationUser.ProcessName = x.ProcessName;
                        violationUser.UserId = Convert.ToInt32(Gload.GetInstance().UserInfo.UserId);
                        violationUserlist.Add(violationUser);
                    });

                    IocContainer.GetInstance().Resolve<IViolationService>().SaveViolationUser(violationUserlist);

                    //结束播放弹窗
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        bool? msgResult = new ViolationUserMsgFrm { Owner = this }.ShowDialog();

                        if (msgResult == true)
                        {
                            this.MaxClose();
                        }
                    }));

                }
            }
        }

        #endregion IVS调查
    }
}
