/*
 * Main shell window of the player: a left menu swaps one user control at a time into ContentPanel,
 * while title-bar buttons handle minimize, maximize, close, logout, settings, version check and
 * cache clearing. The constructor wires all handlers and joins the static GloadEvent hub and the
 * shared download manager. Loaded then records the content area's starting size, publishes the
 * window through Gload and starts the background resume of unfinished downloads. A window-message
 * hook kills the whole process when the window is destroyed, unless the logout sequence has set
 * isLoginOut to mark the close as a return to the login window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Elrivio.wpf.Play.ElrivioControl.MyClass.ClassList;
using Elrivio.Comm;
using Elrivio.Service.Business;
using Elrivio.Entity;
using System.IO;
using System.Windows.Interop;
using System.Diagnostics;
using Elrivio.AutoUpdater.AutoUpdateHelper;
using Elrivio.wpf.Play.ElrivioControl.OfflineDownload;
using Elrivio.wpf.Play.PlayVideo;
using System.Threading;
using Elrivio.wpf.Play.ElrivioControl.PlayRecord;
using log4net;
using Elrivio.wpf.Play.MessageBox;

namespace Elrivio.wpf.Play
{
    /// <summary>
    /// MainFrm.xaml 的交互逻辑
    /// </summary>
    public partial class MainFrm : Window
    {
        private ILog logger = LogManager.GetLogger(typeof(MainFrm));

        /// <summary>
        /// 窗口销毁消息
        /// </summary>
        private const int WM_DESTROY = 0x0002;

        /// <summary>
        /// 初始化时显示内容的区域的高
        /// </summary>
        private double intoContentPanelHeight;

        /// <summary>
        /// 初始化时显示内容的区域的宽
        /// </summary>
        private double intoContentPanelWidth;

        /// <summary>
        /// 是否退出登录（退出登录时不能退出应用程序）
        /// </summary>
        private bool isLoginOut = false;

        /// <summary>
        /// Holds the menu button drawn as selected, so Menu_Click can give it back its plain icon
        /// when another menu button is pressed; Loaded sets it to btnMyClass.
        /// </summary>
        private Button upperClickBtn;//上一次点击的按钮
        /// <summary>
        /// State before the latest minimize or maximize toggle; MainFrm_Activated reads it to
        /// choose the border width, so a window coming back from minimized gets the border it had
        /// before.
        /// </summary>
        private WindowState upperWindowState;//上一次的窗口状态

        #region 初始化
        public MainFrm()
        {
            InitializeComponent();
            // The window handle only exists once SourceInitialized fires, so the message hook is
            // installed from there rather than in the constructor.
            SourceInitialized += new EventHandler(HandleInitialized);

            ////获取电脑窗口的宽高
            double width = SystemParameters.PrimaryScreenWidth;
            double height = SystemParameters.PrimaryScreenHeight;

            ////时候窗口的大小超过了电脑窗口的大小
            if (this.MinWidth > width)
            {
                // Clamping to the primary screen keeps the minimum size reachable: a MinWidth of
                // 1040 on a 1024-pixel-wide screen becomes 1024, and the height is treated the
                // same way.
                this.MinWidth = width;
            }

            if (this.MinHeight > height)
            {
                this.MinHeight = height;
            }

            // Handlers are attached after InitializeComponent because they use the named XAML
            // elements, which exist only from that point.
            RegistrationEvent();
        }

        /// <summary>
        /// 注册事件
        /// </summary>
        private void RegistrationEvent()
        {
            try
            {
                this.Loaded += new RoutedEventHandler(MainFrm_Loaded);
                // All three menu buttons share Menu_Click, which tells them apart by the button's
                // Name.
                this.btnDownload.Click += new RoutedEventHandler(Menu_Click);
                this.btnPlayRecord.Click += new RoutedEventHandler(Menu_Click);
                this.btnMyClass.Click += new RoutedEventHandler(Menu_Click);
                this.btnMin.Click += new RoutedEventHandler(BtnMin_Click);
                this.btnMax.Click += new RoutedEventHandler(BtnMax_Click);
                this.btnClose.Click += new RoutedEventHandler(BtnClose_Click);
                this.btnlogOut.Click += new RoutedEventHandler(BtnlogOut_Click);
                this.btnSetUp.Click += new RoutedEventHandler(BtnSetUp_Click);
                this.btnMenu.Click += new RoutedEventHandler(BtnMenu_Click);
                this.Activated += new EventHandler(MainFrm_Activated);
                this.btnAboutUs.Click += new RoutedEventHandler(BtnAboutUs_Click);
                this.btnVersion.Click += new RoutedEventHandler(BtnVersion_Click);
                this.btnRefresh.Click += new RoutedEventHandler(BtnRefresh_Click);
                this.SizeChanged += new SizeChangedEventHandler(MainFrm_SizeChanged);

                // These static subscriptions keep this window reachable until ClearEvent detaches
                // them, which the logout path does before closing.
                GloadEvent.UserControlSwitchEvent += new Action<UserControl>(GloadEvent_UserControlSwitchEvent);
                GloadEvent.ReLoginEvent += new Action(GloadEvent_ReLoginEvent);
                // The download manager is shared, so ClearEvent removes this subscription when the
                // window closes on logout.
                Gload.GetInstance().DownLoadManage.OnHardDiskErrorEvent += new Action<string>(DownLoadManage_OnHardDiskErrorEvent);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 卸载事件
        /// </summary>
        public void ClearEvent()
        {
            try
            {
                // Removing a newly built delegate works because delegates to the same method on
                // the same instance compare equal, so each line detaches the handler added in
                // RegistrationEvent.
                GloadEvent.UserControlSwitchEvent -= new Action<UserControl>(GloadEvent_UserControlSwitchEvent);
                GloadEvent.ReLoginEvent -= new Action(GloadEvent_ReLoginEvent);
                Gload.GetInstance().DownLoadManage.OnHardDiskErrorEvent -= new Action<string>(DownLoadManage_OnHardDiskErrorEvent);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        #endregion

        private void GloadEvent_ReLoginEvent()
        {
            try
            {
                // Reuses the logout button's handler, so a re-login request pauses downloads,
                // closes the player and reopens the login window; that handler ignores its event
                // args, so null is passed.
                BtnlogOut_Click(btnlogOut, null);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void BtnSetUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The settings window is modal and owned by this window, so it stays above it and
                // blocks the main window until closed.
                SetUp.SetUpFrm frm = new SetUp.SetUpFrm();
                frm.Owner = this;
                frm.ShowInTaskbar = false;
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void GloadEvent_UserControlSwitchEvent(UserControl userControl)
        {
            try
            {
                // Download and play-record pages are not inserted directly: the control passed in
                // is discarded, and the matching menu path builds a fresh one, which also moves
                // the menu highlight to that entry.
                if (userControl is OfflineCourseControl)
                {
                    btnDownload.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    return;
                }
                if (userControl is PlayRecordControl)
                {
                    Menu_Click(btnPlayRecord, null);
                    return;
                }
                // Any other control replaces the current page as given, scrolled to the top, while
                // the menu highlight stays on the previously selected button.
                autoScroll.ScrollToTop();
                ContentPanel.Children.Clear();
                ContentPanel.Children.Add(userControl);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 未检测到关闭进程返回值
        /// </summary>
        public IntPtr WpfHandleWindowMsg(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            //判断是否前关闭消息（用于检查当前程序是否存在）
            if (!isLoginOut && msg == WM_DESTROY)
            {
                // Unless the logout path set isLoginOut, destroying this window ends the whole
                // process at once, background download threads included; the hook returns zero and
                // leaves handled false, so WPF still processes the message.
                Process.GetCurrentProcess().Kill();
            }
            return IntPtr.Zero;
        }

        public void HandleInitialized(object o, EventArgs e)
        {
            try
            {
                // Runs once from SourceInitialized, when the handle from WindowInteropHelper is
                // valid; from then on the hook sees every message sent to this window.
                IntPtr hWnd = new WindowInteropHelper(this).Handle;
                HwndSource hWndSource = HwndSource.FromHwnd(hWnd);
                hWndSource.AddHook(WpfHandleWindowMsg);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 主窗口大小改变时调整内容区域的宽度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainFrm_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //获取界面中的内容
            if (ContentPanel.Children.Count > 0)
            {
                // Only the first child is examined, since the content panel holds one page at a
                // time.
                UserControl userControl = ContentPanel.Children[0] as UserControl;

                if (userControl != null && (WindowState == WindowState.Normal))
                {
                    // In the normal state the page follows the panel width, except at exactly 1040
                    // by 700, where it is fixed at 878; the maximized width is set in BtnMax_Click
                    // instead.
                    if (ActualWidth == 1040 && ActualHeight == 700)
                    {
                        userControl.Width = 878;
                        return;
                    }
                    userControl.Width = ContentPanel.ActualWidth;
                }
            }
        }

        /// <summary>
        /// 窗体加载方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainFrm_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cleared on load so the destroy hook stays armed while this window is in use.
                isLoginOut = false;
                //设置用户信息
                if (Gload.GetInstance().UserInfo != null)
                {
                    lblUserName.Content = Gload.GetInstance().UserInfo.NickName;
                }
                //记录默认加载区域的大小，用于课程滚动大小、以及无视频时大小的标记
                intoContentPanelHeight = ContentPanel.ActualHeight;
                intoContentPanelWidth = ContentPanel.ActualWidth;

                // My Classes is the page loaded below, so its button is recorded as selected for
                // the next Menu_Click to reset.
                upperClickBtn = btnMyClass;
                upperWindowState = this.WindowState;
                // Publishing the window through Gload lets dialogs raised elsewhere, such as the
                // disk-error and network messages here, use it as their owner.
                Gload.GetInstance().MainFrm = this;
                //检测是否需要自动下载视频
                AutoDownLoad();
                // AutoDownLoad only queues its work on the thread pool, so the class list is added
                // without waiting for it.
                LoadMyClass();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 拖动窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DockPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // DragMove returns only after the mouse button is released, so the player
                    // window below is moved once, to the final position.
                    DragMove();
                    //判断当前是否有视频播放,有视频播放的情况则,监听视频播放窗口是不是小窗口播放
                    if (Gload.GetInstance().CurrentPlayWindow != null && this.WindowState != WindowState.Maximized)
                    {
                        PlayVideoFrm currentPlayWindow = Gload.GetInstance().CurrentPlayWindow as PlayVideoFrm;
                        // Pins the player window's bottom-right corner to this window's corner.
                        // With Top 100, Height 700 and a 200-high player, the player's Top becomes
                        // 600; Left is set from the widths by the same rule.
                        currentPlayWindow.Top = Top + Height - currentPlayWindow.Height;
                        currentPlayWindow.Left = Left + Width - currentPlayWindow.Width;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 退出系统
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnlogOut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //暂停所有的下载视频
                Gload.GetInstance().DownLoadManage.PauseDownload();
                //判断是否有正在播放的视频，如果有则关闭视频
                if (Gload.GetInstance().CurrentPlayWindow != null)
                {
                    PlayVideoFrm frm = Gload.GetInstance().CurrentPlayWindow as PlayVideoFrm;

                    if (frm != null)
                    {
                        // IsClose is set first, so it is already true while MinClose and Close
                        // run.
                        frm.IsClose = true;
                        frm.MinClose();
                        frm.Close();
                    }
                }

                // Static subscriptions are dropped before the login window appears, so this
                // closing window no longer receives page-switch, re-login or disk-error events.
                ClearEvent();
                Gload.GetInstance().StopService();     //结束视频看课加码的定时器
                Gload.GetInstance().NoticeDelstudylogService();  //发送服务将学习时长日志文件上传给PC后台
                Gload.GetInstance().NoticeSynNewsStudytimeService();   //发送服务让PC后台将学习时长日志记录到学习时长表并同步到云校

                // The login window is shown before this one closes, and isLoginOut is set before
                // Close, so the destroy hook lets the process keep running with the login window
                // open.
                LoginFrm login = new LoginFrm();
                login.Action = "SignOut";
                login.Show();
                isLoginOut = true;
                //关闭主窗体自己
                this.Close();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 左侧菜单目录点击方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button origin = sender as Button;
                if (ContentPanel.Children.Count > 0)
                {
                    // Before the page is dropped, the handler that the matching Load method
                    // attached is detached, so the removed control no longer calls back into this
                    // window.
                    UIElement content = ContentPanel.Children[0];

                    //关闭对应的事件
                    if (content is ClassListControl)
                    {
                        (content as ClassListControl).PanelErrorMsgEvent -= new Action<ClassListControl, int>(ClassListControl_PanelErrorMsgEvent);
                    }
                    else if (content is OfflineCourseControl)
                    {
                        (content as OfflineCourseControl).PanelMsgEvent -= new Action<OfflineCourseControl, int>(OfflineCourseControl_PanelMsgEvent);
                    }
                    else if (content is PlayRecordControl)
                    {
                        (content as PlayRecordControl).PanelMsgEvent -= new Action<PlayRecordControl, int>(PlayRecordControl_PanelMsgEvent);
                    }
                }

                ContentPanel.Children.Clear();
                autoScroll.ScrollToTop();

                ImageBrush upperBackground = new ImageBrush();
                // Icon paths are built from button names: btnMyClass uses side_ico_btnMyClass.png,
                // and side_ico_btnMyClass_sel.png while selected. Renaming a button in XAML
                // therefore also needs matching image files.
                if (upperClickBtn != null)
                {
                    upperBackground.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/side_ico_" + upperClickBtn.Name + ".png"));
                    upperClickBtn.Background = upperBackground;
                    upperClickBtn.Style = this.FindResource("ButtonBackground") as Style;
                }

                Uri resback = new Uri("pack://application:,,,/Resources/side_ico_" + origin.Name + "_sel.png");
                ImageBrush background = new ImageBrush();
                background.ImageSource = new BitmapImage(resback);

                origin.Background = background;
                // FindResource throws when a style key is missing, which ends in the catch below
                // with the panel already cleared.
                origin.Style = this.FindResource("ButtonDisableBackground") as Style;

                upperClickBtn = origin;//记录这一次被按下的菜单
                //我的课程
                if (origin.Name == btnMyClass.Name)
                {
                    // Pages are chosen by Name, so a sender whose Name matches none of the three
                    // leaves the panel empty.
                    LoadMyClass();
                }
                //下载课件
                else if (origin.Name == btnDownload.Name)
                {
                    LoadDownloadCourse();
                }
                //播放记录
                else if (origin.Name == btnPlayRecord.Name)
                {
                    LoadPlayRecord();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 最小化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The state before minimizing is kept so MainFrm_Activated can restore the
                // matching border when the window comes back.
                upperWindowState = WindowState;//记录窗口当前状态  
                this.BorderThickness = new Thickness(20);//设置窗口最小化时边框大小  
                WindowState = WindowState.Minimized;//窗口最小化
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 最大化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMax_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //当窗体大小值改变的时候,记录窗体原始大小
                if (WindowState == WindowState.Normal)
                {
                    // This width is recorded only in the normal state, and the page returns to it
                    // when the window is restored below.
                    intoContentPanelWidth = ContentPanel.ActualWidth;
                }
                //改变最大化还原按钮的提示
                if (WindowState == WindowState.Normal)
                {
                    // Border width follows the state, 0 when maximized and 20 in the normal state,
                    // matching the rule in MainFrm_Activated.
                    this.BorderThickness = new Thickness(0);
                    WindowState = WindowState.Maximized;
                    btnMax.ToolTip = "还原";
                }
                else
                {
                    this.BorderThickness = new Thickness(20);
                    WindowState = WindowState.Normal;
                    btnMax.ToolTip = "最大化";
                }
                //判断是否显示弹出视频播放区域位置
                if (Gload.GetInstance().CurrentPlayWindow != null)
                {
                    // Raised only while a player window exists, so subscribers can realign the
                    // player with the new window size.
                    GloadEvent.PlayVideoMyClassHandle();
                }
                upperWindowState = WindowState;//记录窗口现在状态  

                //获取界面中的内容
                if (ContentPanel.Children.Count > 0)
                {
                    UserControl userControl = ContentPanel.Children[0] as UserControl;
                    //当窗口是最大化的情况时,设置宽度为主容器的宽度
                    if (userControl != null && WindowState == WindowState.Maximized)
                    {
                        userControl.Width = ContentPanel.ActualWidth;
                    }
                    //当窗口是正常显示状态时,切换还原,设置不同的宽度
                    else if (userControl != null && WindowState == WindowState.Normal)
                    {
                        // After a restore, a panel wider than 878 gives the page the width
                        // recorded before maximizing, otherwise 878. A panel reporting 1500 with
                        // 900 recorded yields 900, while a panel of 850 yields 878.
                        if (ContentPanel.ActualWidth > 878)
                        {
                            userControl.Width = intoContentPanelWidth;
                        }
                        else
                        {
                            userControl.Width = 878;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 修改窗体边框大小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainFrm_Activated(object sender, EventArgs e)
        {
            try
            {
                // The saved state is used here rather than the current WindowState, so the border
                // matches the state set by the last minimize or maximize toggle.
                if (upperWindowState == WindowState.Maximized)
                {
                    this.BorderThickness = new Thickness(0);
                }
                else
                {
                    this.BorderThickness = new Thickness(20);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBoxFrom msg = new MessageBoxFrom();
                msg.Owner = this;
                msg.Msg = "你确定关闭galnovik";
                if (msg.ShowDialog() == true)
                {
                    // Confirming kills the process outright, so none of the logout steps run:
                    // downloads are not paused and the study-time services are not notified.
                    Process.GetCurrentProcess().Kill();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        #region 加载不同类型数据
        /// <summary>
        /// 加载我的课程
        /// </summary>
        private void LoadMyClass()
        {
            try
            {
                ClassListControl control = new ClassListControl();
                // Each load builds a new control and subscribes to it, and Menu_Click detaches
                // that handler before the control is replaced.
                control.PanelErrorMsgEvent += new Action<ClassListControl, int>(ClassListControl_PanelErrorMsgEvent);
                ContentPanel.Children.Add(control);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 我的课程控件显示多少行的课程时。
        /// </summary>
        /// <param name="count">显示的课程行数</param>
        private void ClassListControl_PanelErrorMsgEvent(ClassListControl userControl, int count)
        {
            try
            {
                // An empty list (count 0) gets the content area's initial height so the empty page
                // fills it; any other count leaves the height to the control.
                if (count == 0)
                {
                    userControl.Height = intoContentPanelHeight;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 加载我的下载
        /// </summary>
        private void LoadDownloadCourse()
        {
            try
            {
                OfflineCourseControl offlineControl = new OfflineCourseControl();
                //设置不同模式下大小
                offlineControl.PanelMsgEvent += new Action<OfflineCourseControl, int>(OfflineCourseControl_PanelMsgEvent);

                // Unlike the other pages, the download page is sized to the panel's current width
                // when created.
                offlineControl.Width = ContentPanel.ActualWidth;
                ContentPanel.Children.Add(offlineControl);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void OfflineCourseControl_PanelMsgEvent(OfflineCourseControl userControl, int count)
        {
            try
            {
                if (count == 0)
                {
                    // Same rule as the class list: zero entries fill the initial content height.
                    userControl.Height = intoContentPanelHeight;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 加载最近播放
        /// </summary>
        private void LoadPlayRecord()
        {
            try
            {
                PlayRecordControl playRecordControl = new PlayRecordControl();
                playRecordControl.PanelMsgEvent += new Action<PlayRecordControl, int>(PlayRecordControl_PanelMsgEvent);
                ContentPanel.Children.Add(playRecordControl);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        void PlayRecordControl_PanelMsgEvent(PlayRecordControl playRecordControl, int count)
        {
            try
            {
                if (count == 0)
                {
                    // Same rule for play records: only an empty list is stretched to the initial
                    // height.
                    playRecordControl.Height = intoContentPanelHeight;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        #endregion

        #region 加载菜单
        private void BtnMenu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any state other than Collapsed, including Hidden, collapses the menu, so the
                // toggle always ends in either Visible or Collapsed.
                if (panelCarte.Visibility == Visibility.Collapsed)
                {
                    panelCarte.Visibility = Visibility.Visible;
                }
                else
                {
                    panelCarte.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void BtnAboutUs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The drop-down menu is collapsed first so it is not left open behind the modal
                // dialog.
                panelCarte.Visibility = Visibility.Collapsed;

                MenuFrm.AboutUsFrm aboutUsFrm = new MenuFrm.AboutUsFrm();
                aboutUsFrm.Owner = this;
                aboutUsFrm.ShowDialog();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 版本更新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnVersion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                panelCarte.Visibility = Visibility.Collapsed;

                // Without a network no version check is made; the user only sees a message owned
                // by this window.
                if (!CommFunction.IsNetworkAvailable(""))
                {
                    MessageBoxFrom msg = new MessageBoxFrom();
                    msg.Owner = this;
                    msg.Msg = "互联网连接错误，无法更新galnovik";
                    msg.ShowDialog();
                    return;
                }
                panelCarte.Visibility = Visibility.Collapsed;

                // The installed version is read from AutoUpdater.config in the application
                // directory and compared with the remote one as System.Version values, so 1.10.0
                // counts as newer than 1.9.0. A string that Version cannot parse throws into the
                // catch below.
                Elrivio.AutoUpdater.AutoUpdateHelper.Config cfg = Elrivio.AutoUpdater.AutoUpdateHelper.Config.LoadConfig(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AutoUpdater.config"));
                Elrivio.AutoUpdater.AutoUpdateHelper.IAutoUpdater updater = new Elrivio.AutoUpdater.AutoUpdateHelper.AutoUpdater();
                Elrivio.AutoUpdater.AutoUpdateHelper.RemoteFile remote = updater.GetLatestEdition();
                // When no remote edition is returned, neither dialog appears.
                if (remote != null)
                {
                    Version lastVer = new Version(cfg.Lastver);

                    if (new Version(remote.LastVer) > lastVer)
                    {
                        MenuFrm.UpdateVersionFrom updateVersionFrm = new MenuFrm.UpdateVersionFrom();
                        updateVersionFrm.Version = remote.LastVer;
                        updateVersionFrm.VersionSize = remote.LastVerSize;
                        updateVersionFrm.Owner = this;
                        updateVersionFrm.ShowDialog();
                    }
                    else
                    {
                        MenuFrm.VersionFrom vForm = new MenuFrm.VersionFrom();
                        vForm.Owner = this;
                        vForm.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 刷新缓存
        /// </summary>
        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!CommFunction.IsNetworkAvailable(""))
                {
                    MessageBoxFrom msg = new MessageBoxFrom();
                    msg.Owner = Gload.GetInstance().MainFrm;
                    msg.Msg = "互联网连接错误，无法更新缓存";
                    msg.ShowDialog();
                    return;
                }

                // The four deletions run through LoadProcessingFrm under a wait message. Class
                // lists, class details and contents are removed for the current user, while the
                // teacher-edition data is deleted without a user filter.
                LoadProcessing.LoadProcessingFrm.Show(this,
                   () =>
                   {
                       IClassListService classListService = IocContainer.GetInstance().Resolve<IClassListService>();
                       classListService.DeleteALL(Gload.GetInstance().UserInfo.UserId);

                       IClassDetailService classDetailService = IocContainer.GetInstance().Resolve<IClassDetailService>();
                       classDetailService.DeleteALL(Gload.GetInstance().UserInfo.UserId);

                       IScomtentClassService scontentClassService = IocContainer.GetInstance().Resolve<IScomtentClassService>();
                       scontentClassService.DeleteALL(Gload.GetInstance().UserInfo.UserId);

                       ITeacherEditionService teacherEditionService = IocContainer.GetInstance().Resolve<ITeacherEditionService>();
                       teacherEditionService.DeleteALL();
                   }, "正在清空缓存，请稍后...");

                // The page is then rebuilt through the My Classes menu path, which also restores
                // its highlight and reloads the class list.
                ContentPanel.Children.Clear();
                Menu_Click(btnMyClass, null);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        #endregion

        /// <summary>
        /// 自动下载未下载完成的视频
        /// 首先检测自动下载设置，然后检测视频是否过期，判断存储位置是否存在视频，最后调用下载或看课模式。
        /// </summary>
        private void AutoDownLoad()
        {
            try
            {
                // The network check runs on the UI thread; everything inside runs on a thread-pool
                // thread, so the download manager is called from a background thread here.
                if (CommFunction.IsNetworkAvailable(""))
                {
                    System.Threading.ThreadPool.QueueUserWorkItem
                      (
                          k =>
                          {
                              try
                              {
                                  SetUpItem newConfig = Gload.GetInstance().LoadSetUp();
                                  // Nothing is queued unless the saved settings exist and enable
                                  // automatic download.
                                  if (newConfig != null && newConfig.IsAutoDownLoad)//判断是否需要自动下载
                                  {
                                      IDownloadItemService downloadItemService = IocContainer.GetInstance().Resolve<IDownloadItemService>();
                                      // Items are fetched by end time against DateTime.Now for the
                                      // current user, then grouped first by class and then by
                                      // teacher.
                                      List<DownloadItem> downloadList = downloadItemService.GetByEndTime(DateTime.Now, Gload.GetInstance().UserInfo.UserId);
                                      if (downloadList != null)
                                      {
                                          List<string> listMyClassIds = downloadList.Select(x => x.MyClassId).Distinct().ToList();//获取我的课程列表
                                          for (int i = 0; i < listMyClassIds.Count; i++)
                                          {
                                              // Teacher ids are sorted by their items' AddTime
                                              // before Distinct, and the loop below queues items
                                              // teacher by teacher in this list's order.
                                              List<string> teacherList = downloadList.Where(x => x.MyClassId == listMyClassIds[i])
                                                             .OrderBy(x => x.AddTime).Select(x => x.TeacherId).Distinct().ToList();//获取我的课程的教师Id
                                              teacherList.ForEach(teacherId =>
                                              {
                                                  List<DownloadItem> downloadItemTList = downloadList.Where(x => x.MyClassId == listMyClassIds[i] && x.TeacherId == teacherId).ToList();
                                                  downloadItemTList.ForEach(downloadItem =>
                                                  {
                                                      // An item is queued again when IsVideoExistence does
                                                      // not find its file or its state is still
                                                      // unfinished; that call also fills indexOfClear and
                                                      // directoryName through ref.
                                                      int indexOfClear = 0;
                                                      string directoryName = string.Empty;
                                                      //判断视频是否删除或需要下载的
                                                      if (!Gload.GetInstance().DownLoadManage.IsVideoExistence(downloadItem.outerVideoId, downloadItem.VideoFilePath, ref indexOfClear, ref directoryName)
                                                          || downloadItem.IsDownloadState == (int)EnumDownloadState.未完成)
                                                      {
                                                          /////通过数据库获取下载清晰度
                                                          switch (downloadItem.Clear)
                                                          {
                                                              // The stored label picks the quality, so "高清"
                                                              // becomes (int)EnumVideoQuality.高清; any other label
                                                              // keeps the value IsVideoExistence wrote through
                                                              // ref.
                                                              case "超清":
                                                                  indexOfClear = (int)EnumVideoQuality.超清;
                                                                  break;
                                                              case "高清":
                                                                  indexOfClear = (int)EnumVideoQuality.高清;
                                                                  break;
                                                              case "标清":
                                                                  indexOfClear = (int)EnumVideoQuality.标清;
                                                                  break;
                                                          }
                                                          ClassDetail classDetail = new ClassDetail();
                                                          classDetail.ClassDetailId = downloadItem.ClassDetailId;
                                                          classDetail.ChapterID = downloadItem.ChapterID;
                                                          classDetail.myClassId = downloadItem.MyClassId;//我的课程Id
                                                          classDetail.teacherId = downloadItem.TeacherId;//教师Id
                                                          classDetail.name = downloadItem.name;//视频标题
                                                          classDetail.outerVideoId = downloadItem.outerVideoId;//欢拓视频Id
                                                          // Only the detail id, title, video id, chosen
                                                          // quality and the stored file path are passed to
                                                          // AddDownLoadVideo.
                                                          Gload.GetInstance().DownLoadManage.AddDownLoadVideo(classDetail.ClassDetailId, classDetail.name, classDetail.outerVideoId, indexOfClear, downloadItem.VideoFilePath);
                                                      }
                                                  });
                                              });
                                          }
                                      }
                                  }
                              }
                              catch (Exception ex)
                              {
                                  // Errors in the background work are only logged; none reach the
                                  // UI thread.
                                  logger.Error(ex);
                              }
                          });
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 调用磁盘错误弹出提示框
        /// </summary>
        /// <param name="errorMsg"></param>
        void DownLoadManage_OnHardDiskErrorEvent(string errorMsg)
        {
            // Invoke runs the dialog on this window's dispatcher thread whichever thread raises
            // the event, and blocks the raising thread until the dialog is closed.
            this.Dispatcher.Invoke(new Action
                 (
                     () =>
                     {
                         MessageBoxFrom msg = new MessageBoxFrom();
                         msg.Owner = Gload.GetInstance().MainFrm;
                         msg.Msg = errorMsg;
                         msg.ShowDialog();
                     }
                  )
            );
        }
    }
}
