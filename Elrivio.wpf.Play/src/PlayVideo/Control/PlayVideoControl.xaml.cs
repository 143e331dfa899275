/*
 * Plays the lessons of one class and drives the player's controls. On Loaded it reads the user's
 * download records, creates a MediaPlay child, queues the chapter menu built from ClassDetailList,
 * and starts CurrentPlayClass. Previous, next, menu clicks and the end of a lesson all follow the
 * same path: clear the old menu mark, move the chapter and lesson indices, mark the new lesson,
 * pick a quality, and call PlayVideo. PlayVideo prefers a finished local download and hands the
 * video id, quality and file path to MediaPlay.LoadVideo. MediaPlay answers through three events
 * (quality used, start with duration, end), and the start event restarts a one-second timer that
 * copies the playback position into the progress slider and watches the network. SavePlayRecord
 * stores that slider position, so a later PlayRecordPosition can resume from it.
 */
using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.Service.Business;
using Elrivio.wpf.Play.PlayVideo.Control.Menu;
using Elrivio.wpf.Play.VideoDownload;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Elrivio.wpf.Play.PlayVideo.Control
{
    /// <summary>
    /// PlayVideoControl.xaml 的交互逻辑
    /// </summary>
    public partial class PlayVideoControl : UserControl
    {
        /// <summary>
        /// Almost every handler and public method catches its own exceptions and logs them here, so
        /// a failure leaves the control in whatever state it had reached and is never passed to the
        /// caller.
        /// </summary>
        private ILog logger = LogManager.GetLogger(typeof(PlayVideoControl));

        /// <summary>
        /// Position of the current chapter both in ClassDetailList.MyClassChapter and in
        /// panelChapter.Children, since LoadChapter adds one MenuChapterControl per chapter in list
        /// order. It stays 0 until LoadChapter finds the chapter that holds CurrentPlayClass.
        /// </summary>
        private int CurrentPlayChapterIndex;
        /// <summary>
        /// 播放节的索引
        /// </summary>
        private int CurrentPlayJoinIndex = -1;
        /// <summary>
        /// 播放列表
        /// </summary>
        public ClassDetailList ClassDetailList { get; set; }
        /// <summary>
        /// 当前正在播放的课程
        /// </summary>
        public ClassDetail CurrentPlayClass { get; set; }
        /// <summary>
        /// 课程的媒体载体
        /// </summary>
        private MediaPlay mediaPlay;
        /// <summary>
        /// 播放窗体是否最小化
        /// </summary>
        public bool IsMin
        {
            // mediaPlay is created only in the Loaded handler, so reading or setting IsMin before
            // the control has loaded dereferences a null field.
            get { return mediaPlay.IsMin; }
            set { mediaPlay.IsMin = value; }
        }
        /// <summary>
        /// 音量调节暂记长度
        /// </summary>
        private double VolumeTemp = 0;
        /// <summary>
        /// 退课等状态时间
        /// </summary>
        public DateTime EndTime { get; set; }
        /// <summary>
        /// 我的班级名称
        /// </summary>
        public string MyClassName { get; set; }
        /// <summary>
        /// 教师名称
        /// </summary>
        public string TeacherName { get; set; }
        /// <summary>
        /// 年头
        /// </summary>
        public string YearTh { get; set; }
        /// <summary>
        /// 播放记录位置
        /// </summary>
        public string PlayRecordPosition { get; set; }
        /// <summary>
        /// 父班级 id
        /// </summary>
        public string ParentClassid { get; set; }
        /// <summary>
        /// 读取数据定时器
        /// </summary>
        private Timer readDataTimer;
        /// <summary>
        /// 开始播放时间
        /// </summary>
        private DateTime StartPlayTime = DateTime.Now;
        /// <summary>
        /// 当前播放总长
        /// </summary>
        private TimeSpan Position;

        /// <summary>
        /// 所有视频章节播放事件
        /// </summary>
        public event Action<string> PlayClassDetailEvent;
        /// <summary>
        /// 视频窗口最大最小化事件
        /// </summary>
        public event Action PlayVideoMaxEvent;

        /// <summary>
        /// 构造函数
        /// </summary>
        public PlayVideoControl()
        {
            // Handlers are attached once per instance here and removed in ReleaseEvent on
            // Unloaded. ReleaseEvent also removes the Loaded handler, so an instance that is
            // removed and added again does not run its load sequence a second time.
            InitializeComponent();
            RegistrationEvent();
        }
        /// <summary>
        /// Reset by every StartTimer. ReadDataTimer_Elapsed counts whole seconds from this moment
        /// to decide when to re-check the network.
        /// </summary>
        private DateTime timerStartTime = DateTime.Now;
        /// <summary>
        /// Last network result. It is written on the timer's thread-pool thread and read inside the
        /// Dispatcher callback, and it starts as true, so the control treats itself as online until
        /// the first check.
        /// </summary>
        private bool networkState = true;
        /// <summary>
        /// 注册事件
        /// </summary>
        private void RegistrationEvent()
        {
            btnMenu.Click += BtnMenu_Click;
            this.Loaded += PlayVideoControl_Loaded;
            this.Unloaded += PlayVideoControl_Unloaded;
            btnClose.Click += BtnClose_Click;
            this.MouseMove += PlayVideoControl_MouseMove;
            btnDownload.Click += BtnDownload_Click;
            btnMyClass.Click += BtnMyClass_Click;
            // Clicks on a lesson in the chapter menu reach this control through this shared event
            // with the lesson and its chapter and lesson indices. ReleaseEvent removes the handler
            // so a removed control stops reacting.
            GloadEvent.MenuJointPlayVideoEvent += GloadEvent_MenuJointPlayVideoEvent;
            videoSchedule.MouseMove += VideoSchedule_MouseMove;
            btnVolume.MouseEnter += btnVolume_MouseEnter;
            btnVolume.MouseLeave += btnVolume_MouseLeave;
            btnVolume.Click += btnVolume_Click;

            // The three quality buttons share one handler, which tells them apart by their Content
            // label.
            btnHighDefinition.Click += btnDefinition_Click;
            btnflv.Click += btnDefinition_Click;
            btnFluent.Click += btnDefinition_Click;
            btnDefinition.MouseEnter += btnDefinition_MouseEnter;
            btnDefinition.MouseLeave += btnDefinition_MouseLeave;
            btnSpeed.MouseEnter += btnSpeed_MouseEnter;
            btnSpeed.MouseLeave += btnSpeed_MouseLeave;

            // The seven speed buttons share one handler, which reads the speed from the clicked
            // button's own label text.
            btnSpeed20.Click += btnSpeedItem_Click;
            btnSpeed18.Click += btnSpeedItem_Click;
            btnSpeed16.Click += btnSpeedItem_Click;
            btnSpeed14.Click += btnSpeedItem_Click;
            btnSpeed12.Click += btnSpeedItem_Click;
            btnSpeed10.Click += btnSpeedItem_Click;
            btnSpeed08.Click += btnSpeedItem_Click;

            btnPlay.Click += btnPlay_Click;
            btnUpper.Click += btnUpper_Click;
            btnNext.Click += btnNext_Click;
            btnMax.Click += BtnMax_Click;
        }
        /// <summary>
        /// 解除事件
        /// </summary>
        private void ReleaseEvent()
        {
            btnMenu.Click -= BtnMenu_Click;
            this.Loaded -= PlayVideoControl_Loaded;
            this.Unloaded -= PlayVideoControl_Unloaded;
            btnClose.Click -= BtnClose_Click;
            this.MouseMove -= PlayVideoControl_MouseMove;
            btnDownload.Click -= BtnDownload_Click;
            btnMyClass.Click -= BtnMyClass_Click;
            GloadEvent.MenuJointPlayVideoEvent -= GloadEvent_MenuJointPlayVideoEvent;
            videoSchedule.MouseMove -= VideoSchedule_MouseMove;
            btnVolume.MouseEnter -= btnVolume_MouseEnter;
            btnVolume.MouseLeave -= btnVolume_MouseLeave;
            btnVolume.Click -= btnVolume_Click;

            btnHighDefinition.Click -= btnDefinition_Click;
            btnflv.Click -= btnDefinition_Click;
            btnFluent.Click -= btnDefinition_Click;
            btnDefinition.MouseEnter -= btnDefinition_MouseEnter;
            btnDefinition.MouseLeave -= btnDefinition_MouseLeave;
            btnSpeed.MouseEnter -= btnSpeed_MouseEnter;
            btnSpeed.MouseLeave -= btnSpeed_MouseLeave;

            btnSpeed20.Click -= btnSpeedItem_Click;
            btnSpeed18.Click -= btnSpeedItem_Click;
            btnSpeed16.Click -= btnSpeedItem_Click;
            btnSpeed14.Click -= btnSpeedItem_Click;
            btnSpeed12.Click -= btnSpeedItem_Click;
            btnSpeed10.Click -= btnSpeedItem_Click;
            btnSpeed08.Click -= btnSpeedItem_Click;

            btnPlay.Click -= btnPlay_Click;
            btnUpper.Click -= btnUpper_Click;
            btnNext.Click -= btnNext_Click;
            btnMax.Click -= BtnMax_Click;
            // mediaPlay is null when CreateMediaPlay never ran or failed, so its three handlers
            // are detached only when it exists.
            if (mediaPlay != null)
            {
                mediaPlay.PlayRetEvent -= MediaPlay_PlayRetEvent;
                mediaPlay.StartPlayEvent -= MediaPlay_StartPlayEvent;
                mediaPlay.EndPlayEvent -= MediaPlay_EndPlayEvent;
            }
        }

        /// <summary>
        /// 控件移除事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlayVideoControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The timer is stopped before the panels are cleared so that no Elapsed tick reads
                // mediaPlay or updates controls while they are being torn down.
                if (readDataTimer != null)
                {
                    readDataTimer.Stop();
                }
                ReleaseEvent();
                // this.MediaPlay is the panel declared in the XAML that hosts the player, not the
                // mediaPlay field. Clearing it removes the MediaPlay element added in
                // CreateMediaPlay.
                this.MediaPlay.Children.Clear();
                panelVideoSchedule.Children.Clear();
                this.PanelPlayVideo.Children.Clear();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Download records for the current class, teacher and user, filled by LoadDownLoad. It
        /// starts empty, so every lookup returns null if loading fails and playback falls back to
        /// online.
        /// </summary>
        private List<DownloadItem> DownloadItemList = new List<DownloadItem>();
        /// <summary>
        /// 视频播放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlayVideoControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {          
                // CreateMediaPlay must run first: it fills DownloadItemList and creates mediaPlay,
                // and PlayVideo needs both. LoadChapter only queues the menu work onto the
                // dispatcher, so PlayVideo should not rely on the menu or on CurrentPlayJoinIndex
                // having been set yet.
                CreateMediaPlay();
                LoadChapter();
                PlayVideo(CurrentPlayClass);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 创建播放组件
        /// </summary>
        private void CreateMediaPlay()
        {
            try
            {
                // Download records are read before the player exists because they depend only on
                // CurrentPlayClass and are consulted the first time PlayVideo runs.
                LoadDownLoad();
                mediaPlay = new MediaPlay();
                // Starts at zero. PlayVideo replaces it with PlayRecordPosition when that holds a
                // positive number of seconds, and SwitchDefinition replaces it with the last
                // sampled Position.
                mediaPlay.StartPosition = new TimeSpan(0);
                mediaPlay.PlayRetEvent += MediaPlay_PlayRetEvent;
                mediaPlay.StartPlayEvent += MediaPlay_StartPlayEvent;
                mediaPlay.EndPlayEvent += MediaPlay_EndPlayEvent;
                this.MediaPlay.Children.Add(mediaPlay);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 按钮目录点击事件执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMenu_Click(object sender, RoutedEventArgs e)
        {
            try
            { 
                // The menu is 20 units shorter than the player's rendered height. panelMenu and
                // panelClose are toggled together so they stay in step, and BtnClose_Click toggles
                // the same pair.
                this.panelMenu.Height = mediaPlay.ActualHeight-20;
                panelMenu.Visibility = panelMenu.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                this.panelClose.Visibility = panelClose.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                // The close button is placed just left of the menu, and the negative top margin
                // lifts it level with the menu's top. For example, a player 1280 wide and 720
                // high, a 300-wide menu, and a 30 by 40 close panel give a menu height of 700,
                // left = 1280 - 300 - 30 = 950, and top = -(700 - 40) = -660.
                double left = mediaPlay.ActualWidth - panelMenu.Width - panelClose.Width;
                double top = -(panelMenu.Height - panelClose.Height);
                this.panelClose.Margin = new Thickness(left, top, 0, 0);
                // Moves keyboard focus from the clicked button to the next element in tab order.
                // Most button handlers below do the same.
                this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 加载章节列表
        /// </summary>
        private void LoadChapter()
        {
            try
            {
                // The task only hands the work to the UI thread through Dispatcher.Invoke, and all
                // control creation happens inside that callback. An exception thrown inside the
                // callback ends up in the task and is not caught by this method's try block.
                Task.Factory.StartNew(() =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        // The hosting window is given the lesson about to play, the same
                        // assignment PlayVideo makes later.
                        if (Gload.GetInstance().CurrentPlayWindow is PlayVideoFrm)
                        {
                            (Gload.GetInstance().CurrentPlayWindow as PlayVideoFrm).CurrentPlayClass = this.CurrentPlayClass;
                        }
                        // index counts chapters in list order and is handed to each
                        // MenuChapterControl, so the chapter index a menu control reports matches
                        // its slot in panelChapter.Children.
                        int index = 0;
                        this.ClassDetailList.MyClassChapter.ForEach(x =>
                        {
                            MenuChapterControl menuChapterControl = new MenuChapterControl();
                            menuChapterControl.TelescopicEvent += UserControl_TelescopicEvent;
                            menuChapterControl.CourseChapter = x;
                            // The lesson search keeps running for as long as CurrentPlayJoinIndex
                            // is -1, because FindIndex returns -1 when a chapter does not hold the
                            // lesson. Example: if the lesson is third in chapter 1, chapter 0
                            // gives -1 and sets the chapter index to 0, then chapter 1 gives 2 and
                            // sets the chapter index to 1, and later chapters skip the search. If
                            // no chapter holds the lesson, the lesson index stays -1 and the
                            // chapter index ends on the last chapter.
                            if (CurrentPlayJoinIndex == -1)
                            { 
                                this.CurrentPlayJoinIndex=x.MyClassDetail.FindIndex(n => n.outerVideoId == CurrentPlayClass.outerVideoId);
                                CurrentPlayChapterIndex = index;
                            }
                            menuChapterControl.ChapterIndex = index;
                            panelChapter.Children.Add(menuChapterControl);
                            index++;
                        });
                    });
                });
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 收缩事件
        /// </summary>
        /// <param name="userControl"></param>
        private void UserControl_TelescopicEvent(UserControl userControl)
        {
            // When one chapter reports through TelescopicEvent, Unload is called on every other
            // chapter, matched by CourseChapterGuid. Every child is assumed to be a
            // MenuChapterControl; any other child gives null and the exception is logged.
            try
            {
                foreach (UserControl item in panelChapter.Children)
                {
                    MenuChapterControl menuChapterControl = item as MenuChapterControl;
                    if (menuChapterControl.CourseChapterGuid != (userControl as MenuChapterControl).CourseChapterGuid)
                    {
                        menuChapterControl.Unload();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 关闭菜单事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                panelMenu.Visibility = panelMenu.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                this.panelClose.Visibility = panelClose.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 取消播放状态
        /// </summary>
        /// <param name="ChapterIndex"></param>
        /// <param name="JoinIndex"></param>
        public void CancelPlayState(int ChapterIndex, int JoinIndex)
        {
            try
            {
                // An index outside panelChapter.Children, such as -1 before LoadChapter has set
                // the indices, makes the indexer throw. The exception is logged and no mark is
                // cleared.
                MenuChapterControl menuChapterControl = panelChapter.Children[ChapterIndex] as MenuChapterControl;
                if (menuChapterControl != null)
                {
                    MenuJointControl menuJointControl = menuChapterControl.GetMenuJointControl(JoinIndex);
                    if (menuJointControl != null)
                    {
                        menuJointControl.SetPlayState(false);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 设置播放状态
        /// </summary>
        public void SetPlayState(int ChapterIndex, int JoinIndex)
        {
            // This method has no try block, so a bad index throws to the caller. UpperPlay,
            // NextPlay and the menu handler all catch it. The method opens the target chapter and
            // marks the lesson, calls Unload on the chapter recorded in CurrentPlayChapterIndex if
            // that chapter differs, and only then stores the new chapter index.
            MenuChapterControl menuChapterControl = panelChapter.Children[ChapterIndex] as MenuChapterControl;
            if (menuChapterControl != null)
            {
                menuChapterControl.Open();
                MenuJointControl menuJointControl = menuChapterControl.GetMenuJointControl(JoinIndex);
                if (menuJointControl != null)
                {
                    menuJointControl.SetPlayState(true);
                }
            }
            // UpperPlay and NextPlay call this while CurrentPlayChapterIndex still holds the old
            // chapter, so crossing into a new chapter calls Unload on the old one. The menu
            // handler updates the index before calling, so this branch is skipped for menu clicks.
            if (CurrentPlayChapterIndex != ChapterIndex)
            {
               var menu=panelChapter.Children[CurrentPlayChapterIndex] as MenuChapterControl;
                if (menu != null)
                    menu.Unload();
            }
            CurrentPlayChapterIndex = ChapterIndex;
        }

        /// <summary>
        /// 视频窗口按钮事件
        /// </summary>
        public void PlayVideoWindowAction()
        {
            try
            {
                // Both panels are set to Hidden rather than Collapsed. BtnMenu_Click compares
                // against Visible, so its next click shows them again.
                panelMenu.Visibility = Visibility.Hidden;
                panelClose.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

        }

        #region 音量控制

        /// <summary>
        /// 显示音量控制面板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnVolume_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // Centres the volume panel over the button horizontally. Example: a button at x =
                // 600 that is 40 wide and a panel 60 wide give left = 600 + 20 - 30 = 590.
                this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                Point winPoint = btnVolume.TranslatePoint(new Point(0, 0), this);
                double left = winPoint.X + btnVolume.Width / 2 - panelVolume.Width / 2;
                panelVolume.Margin = new Thickness(left, 0, 0, 0);
                panelVolume.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 隐藏音量控制面板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnVolume_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                // The pointer position is taken relative to the button. Leaving across the top
                // edge (Y ≤ 0) keeps the panel open; PlayVideoControl_MouseMove hides it later
                // once the pointer moves outside the panel's horizontal span. Leaving any other
                // way hides it at once.
                Point point = e.GetPosition(sender as Button);
                if (point.Y > 0)
                {
                    panelVolume.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

        }
        /// <summary>
        /// 静音
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnVolume_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                // Mute state is kept only in the Tag path that SetVolume writes, where the "none"
                // icon means muted. When muted, the click restores VolumeTemp. Otherwise it saves
                // the current slider value in VolumeTemp and mutes. VolumeTemp starts at 0, so
                // unmuting before any mute has been saved leaves the volume at 0.
                if (btnVolume.Tag.ToString() == "/Resources/video_sound_none_hover.png")
                {
                    VolumeSchedule.Value = VolumeTemp;
                    SetVolume(VolumeTemp);
                }
                else
                {
                    VolumeTemp = VolumeSchedule.Value;
                    SetVolume(0);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

        }
        /// <summary>
        /// 调节音量
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VolumeSchedule_DragCompleted(object sender, RoutedEventArgs e)
        {
            try
            {
                // When a drag ends while the button shows muted, the icon is switched back to
                // sound-on first. SetVolume then chooses the icon again from the new value, so a
                // drag that ends at 0 still shows muted.
                if (btnVolume.Tag.ToString() == "/Resources/video_sound_none_hover.png")
                {
                    btnVolume.Tag = "/Resources/video_sound_select_hover.png";
                    ImageBrush imageBrush = new ImageBrush();
                    imageBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/video_sound_select.png"));
                    btnVolume.Background = imageBrush;
                }
                SetVolume(VolumeSchedule.Value);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

        }
        /// <summary>
        ///设置音量
        /// </summary>
        /// <param name="volume"></param>
        public void SetVolume(double volume)
        {
            try
            {
                // The slider is written only when it differs, so a call that started from the
                // slider's own value does not set it again.
                if (VolumeSchedule.Value != volume)
                {
                    VolumeSchedule.Value = volume;
                }
                // The icon and the Tag that btnVolume_Click checks are chosen here: "none" for
                // exactly 0, and sound-on for any other value.
                if (volume == 0)
                {
                    btnVolume.Tag = "/Resources/video_sound_none_hover.png";
                    ImageBrush imageBrush = new ImageBrush();
                    imageBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/video_sound_none.png"));
                    btnVolume.Background = imageBrush;
                }
                else
                {
                    btnVolume.Tag = "/Resources/video_sound_select_hover.png";
                    ImageBrush imageBrush = new ImageBrush();
                    imageBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/video_sound_select.png"));
                    btnVolume.Background = imageBrush;
                }
                // The slider uses a 0 to 10 scale (its Maximum is set to 10 in
                // MediaPlay_StartPlayEvent), and the player receives one tenth of it. Example: a
                // slider value of 7 becomes 0.7.
                volume = volume / 10.0;
                this.mediaPlay?.SetVolume(volume);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

        }

        /// <summary>
        /// 获取音量
        /// </summary>
        /// <returns></returns>
        public double GetVolume()
        {
            // Returns the slider's 0 to 10 value, not the player's 0 to 1 volume.
            return this.VolumeSchedule.Value;
        }

        #endregion

        #region 切换视频清晰度
        /// <summary>
        /// 显示清晰度控制面板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDefinition_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                this.panelDefinition.Margin = new Thickness(0, 0, 0, 0);
                Point winPoint = btnDefinition.TranslatePoint(new Point(0, 0), this);
                // Centres the quality panel over its button, using the same formula as the volume
                // panel.
                double left = winPoint.X + btnDefinition.Width / 2 - panelDefinition.Width / 2;
                this.panelDefinition.Margin = new Thickness(left, 0, 0, 0);
                this.panelDefinition.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 隐藏清晰度控制面板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDefinition_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                Point point = e.GetPosition(sender as Button);
                if (point.Y > 0)
                {
                    this.panelDefinition.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 视频清晰度切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDefinition_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                // All three quality buttons are first reset to grey with a null Tag. The clicked
                // one then gets its label as Tag and the highlight colour, and btnDefinition shows
                // that label.
                btnHighDefinition.Tag = null;
                btnHighDefinition.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#A0A0A0"));
                btnflv.Tag = null;
                btnflv.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#A0A0A0"));
                btnFluent.Tag = null;
                btnFluent.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#A0A0A0"));
                Button button = sender as Button;
                button.Tag = button.Content;
                btnDefinition.Content = button.Content;
                button.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ED5939"));
                int bitrate = 0;
                this.panelDefinition.Visibility = Visibility.Hidden;

                // Maps the label to the number passed to SwitchDefinition: 超清 gives 3, 高清 gives 2,
                // 标清 gives 1, and any other label leaves 0.
                switch (button.Content.ToString())
                {
                    case "超清":
                        bitrate = 3;
                        break;
                    case "高清":
                        bitrate = 2;
                        break;
                    case "标清":
                        bitrate = 1;
                        break;
                }            
                SwitchDefinition(bitrate);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        #endregion

        #region 调节播放速度

        /// <summary>
        /// 隐藏调节播放速度面板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSpeed_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                Point point = e.GetPosition(sender as Button);
                if (point.Y > 0)
                {
                    panelSpeed.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 显示调节播放速度面板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSpeed_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                Point winPoint = btnSpeed.TranslatePoint(new Point(0, 0), this);
                double left = winPoint.X + btnSpeed.Width / 2 - panelSpeed.Width / 2;
                panelSpeed.Margin = new Thickness(left, 0, 0, 0);
                this.panelSpeed.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 播放速度切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSpeedItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                // All seven speed buttons are cleared, then the clicked one is highlighted. A
                // label such as "1.5 倍" is shown on btnSpeed as "1.5X", and the X is removed again
                // so 1.5 can be parsed and passed to the player.
                SetSpeedButton(btnSpeed20, "#A0A0A0", null);
                SetSpeedButton(btnSpeed18, "#A0A0A0", null);
                SetSpeedButton(btnSpeed16, "#A0A0A0", null);
                SetSpeedButton(btnSpeed14, "#A0A0A0", null);
                SetSpeedButton(btnSpeed12, "#A0A0A0", null);
                SetSpeedButton(btnSpeed10, "#A0A0A0", null);
                SetSpeedButton(btnSpeed08, "#A0A0A0", null);
                Button button = sender as Button;
                SetSpeedButton(button, "#ED5939", button.Content);
                btnSpeed.Content = button.Content.ToString().Replace(" 倍", "X");
                this.mediaPlay?.SetSpeed(double.Parse(btnSpeed.Content.ToString().Replace("X", "")));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

        }

        /// <summary>
        /// Tag holds the label of the selected speed and is null for the others. The two colours
        /// are the same highlight and grey used for the quality buttons.
        /// </summary>
        private void SetSpeedButton(Button btn, string color, object tag)
        {
            try
            {
                btn.Tag = tag;
                btn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        #endregion

        #region 播放控制
        /// <summary>
        /// 播放暂停
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                PlayOrPause();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 播放上一节
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUpper_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting "0" makes PlayVideo skip its resume seek, so the previous lesson starts
                // from the beginning.
                PlayRecordPosition = "0";
                this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                UpperPlay();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 播放上一节
        /// </summary>
        public void UpperPlay()
        {
            try
            {
                int chapterIndex = 0;
                // The first lesson of the first chapter has nothing before it, so the method
                // returns before clearing any menu mark.
                if (CurrentPlayChapterIndex == 0 && CurrentPlayJoinIndex == 0)
                {
                    return;
                }
                this.CancelPlayState(this.CurrentPlayChapterIndex, this.CurrentPlayJoinIndex);
                // Within a chapter it steps back one lesson. From lesson 0 it moves to the last
                // lesson of the previous chapter; for example, chapter 2 lesson 0, with 4 lessons
                // in chapter 1, becomes chapter 1 lesson 3. If CurrentPlayJoinIndex is -1, neither
                // branch runs: chapterIndex stays 0 and CurrentPlayClass is unchanged.
                if (CurrentPlayJoinIndex > 0)
                {
                    chapterIndex = CurrentPlayChapterIndex;
                    CurrentPlayJoinIndex = CurrentPlayJoinIndex - 1;
                    CurrentPlayClass = ClassDetailList.MyClassChapter[CurrentPlayChapterIndex].MyClassDetail[CurrentPlayJoinIndex];
                }
                else if (CurrentPlayJoinIndex == 0)
                {
                    chapterIndex = CurrentPlayChapterIndex - 1;
                    int joinCount = ClassDetailList.MyClassChapter[chapterIndex].MyClassDetail.Count;
                    CurrentPlayJoinIndex = joinCount - 1;
                    CurrentPlayClass = ClassDetailList.MyClassChapter[chapterIndex].MyClassDetail[CurrentPlayJoinIndex];
                }
                // SetPlayState receives the new chapter while CurrentPlayChapterIndex still holds
                // the old one; it calls Unload on the old chapter and then stores the new index.
                this.SetPlayState(chapterIndex, this.CurrentPlayJoinIndex);
                //播放质量
                int bitRate = 0;
                this.mediaPlay.StartPosition = new TimeSpan(0);
                //判断课程是否下载
                DownloadItem downloadItem = DownloadItemList.FirstOrDefault(x => x.MyClassId == CurrentPlayClass.myClassId && x.outerVideoId == CurrentPlayClass.outerVideoId);
                if (downloadItem != null)
                {
                    switch (downloadItem.Clear)
                    {
                        case "超清":
                            bitRate = (int)EnumVideoQuality.超清;
                            break;
                        case "高清":
                            bitRate = (int)EnumVideoQuality.高清;
                            break;
                        case "标清":
                            bitRate = (int)EnumVideoQuality.标清;
                            break;
                    }

                }
                else
                {
                    switch (btnDefinition.Content.ToString())
                    {
                        case "超清":
                            bitRate = (int)EnumVideoQuality.超清;
                            break;
                        case "高清":
                            bitRate = (int)EnumVideoQuality.高清;
                            break;
                        case "标清":
                            bitRate = (int)EnumVideoQuality.标清;
                            break;
                    }
                }
                // StartPosition was reset to zero above, and PlayRecordPosition is "0" when this
                // is reached from the button, so the lesson plays from the start.
                PlayVideo(CurrentPlayClass, bitRate);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 播放下一节
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PlayRecordPosition = "0";
                this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                NextPlay();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 播放下一节
        /// </summary>
        public void NextPlay()
        {
            try
            {
                int chapterIndex = 0;
                // The last lesson of the last chapter has nothing after it. Example: with 3
                // chapters and 5 lessons in the last one, chapter 2 lesson 4 returns here without
                // clearing any menu mark.
                if (this.CurrentPlayChapterIndex + 1 == ClassDetailList.MyClassChapter.Count && ClassDetailList.MyClassChapter[CurrentPlayChapterIndex].MyClassDetail.Count == CurrentPlayJoinIndex + 1)
                {
                    return;
                }
                this.CancelPlayState(this.CurrentPlayChapterIndex, this.CurrentPlayJoinIndex);
                // It moves to the next lesson in the same chapter while one exists. Otherwise it
                // moves to lesson 0 of the next chapter; the guard above ensures a next chapter
                // exists.
                if (ClassDetailList.MyClassChapter[CurrentPlayChapterIndex].MyClassDetail.Count > CurrentPlayJoinIndex + 1)
                {
                    chapterIndex = CurrentPlayChapterIndex;
                    CurrentPlayJoinIndex = CurrentPlayJoinIndex + 1;
                    CurrentPlayClass = ClassDetailList.MyClassChapter[CurrentPlayChapterIndex].MyClassDetail[CurrentPlayJoinIndex];
                }
                else
                {
                    CurrentPlayJoinIndex = 0;
                    chapterIndex = CurrentPlayChapterIndex + 1;
                    CurrentPlayClass = ClassDetailList.MyClassChapter[chapterIndex].MyClassDetail[CurrentPlayJoinIndex];
                }
                this.SetPlayState(chapterIndex, this.CurrentPlayJoinIndex);
                //播放质量
                int bitRate = 0;
                //判断课程是否下载
                DownloadItem downloadItem = DownloadItemList.FirstOrDefault(x => x.MyClassId == CurrentPlayClass.myClassId && x.outerVideoId == CurrentPlayClass.outerVideoId);
                if (downloadItem != null)
                {
                    switch (downloadItem.Clear)
                    {
                        case "超清":
                            bitRate = (int)EnumVideoQuality.超清;
                            break;
                        case "高清":
                            bitRate = (int)EnumVideoQuality.高清;
                            break;
                        case "标清":
                            bitRate = (int)EnumVideoQuality.标清;
                            break;
                    }

                }
                else
                {
                    switch (btnDefinition.Content.ToString())
                    {
                        case "超清":
                            bitRate = (int)EnumVideoQuality.超清;
                            break;
                        case "高清":
                            bitRate = (int)EnumVideoQuality.高清;
                            break;
                        case "标清":
                            bitRate = (int)EnumVideoQuality.标清;
                            break;
                    }
                }
                // Resets any position left by a quality switch, so the next lesson starts at zero
                // unless PlayRecordPosition holds a positive value.
                this.mediaPlay.StartPosition = new TimeSpan(0);
                PlayVideo(CurrentPlayClass, bitRate);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 菜单章节项目点击事件
        /// </summary>
        /// <param name="courseDetail"></param>
        private void GloadEvent_MenuJointPlayVideoEvent(ClassDetail courseDetail, int chapterIndex, int joinIndex)
        {
            try
            {
                // The old mark is cleared using the old indices before the indices take the
                // clicked values. Because CurrentPlayChapterIndex is already updated when
                // SetPlayState runs, that call does not Unload the previous chapter.
                PlayRecordPosition = "0";
                this.CancelPlayState(this.CurrentPlayChapterIndex, this.CurrentPlayJoinIndex);
                CurrentPlayJoinIndex = joinIndex;
                CurrentPlayChapterIndex = chapterIndex;
                this.SetPlayState(CurrentPlayChapterIndex, this.CurrentPlayJoinIndex);
                // CurrentPlayClass is read from ClassDetailList through the two indices.
                CurrentPlayClass = ClassDetailList.MyClassChapter[CurrentPlayChapterIndex].MyClassDetail[CurrentPlayJoinIndex];
                //播放质量
                int bitRate = 0;
                //判断课程是否下载
                DownloadItem downloadItem = DownloadItemList.FirstOrDefault(x => x.MyClassId == CurrentPlayClass.myClassId && x.outerVideoId == CurrentPlayClass.outerVideoId);
                if (downloadItem != null)
                {
                    switch (downloadItem.Clear)
                    {
                        case "超清":
                            bitRate = (int)EnumVideoQuality.超清;
                            break;
                        case "高清":
                            bitRate = (int)EnumVideoQuality.高清;
                            break;
                        case "标清":
                            bitRate = (int)EnumVideoQuality.标清;
                            break;
                    }

                }
                else
                {
                    switch (btnDefinition.Content.ToString())
                    {
                        case "超清":
                            bitRate = (int)EnumVideoQuality.超清;
                            break;
                        case "高清":
                            bitRate = (int)EnumVideoQuality.高清;
                            break;
                        case "标清":
                            bitRate = (int)EnumVideoQuality.标清;
                            break;
                    }
                }
                this.mediaPlay.StartPosition = new TimeSpan(0);
                PlayVideo(CurrentPlayClass, bitRate);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

        }

        /// <summary>
        /// 清晰度切换
        /// </summary>
        /// <param name="bitRate">1、标清2、高清3超清</param>
        private void SwitchDefinition(int bitRate)
        {
            try
            {
                // The switch keeps the place in the lesson. StartPosition takes Position, which
                // the timer last sampled up to a second ago. PlayRecordPosition is set to "0" so
                // PlayVideo does not replace that position with a saved one.
                PlayRecordPosition = "0";
                this.mediaPlay.StartPosition = Position;
                // The speed is read again from btnSpeed's "1.5X"-style text, and the volume icon
                // is reset to sound-on before reloading.
                this.mediaPlay.SpeedRatio = double.Parse(btnSpeed.Content.ToString().Replace("X", ""));
                btnVolume.Tag = "/Resources/video_sound_select_hover.png";
                ImageBrush imageBrush = new ImageBrush();
                imageBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/video_sound_select.png"));
                btnVolume.Background = imageBrush;
                this.PlayVideo(CurrentPlayClass, bitRate);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

        }
        /// <summary>
        /// 更改上下一节按钮是否禁用
        /// </summary>
        private void EnabledBtnUpper()
        {
            try
            {
                // The first lesson disables Previous, the last lesson disables Next, and any other
                // lesson enables both. A class with a single lesson matches the first branch, so
                // Next stays enabled there; NextPlay's own guard then returns.
                if (this.CurrentPlayJoinIndex == 0 && CurrentPlayChapterIndex == 0)
                {
                    btnUpper.IsEnabled = false;
                    btnNext.IsEnabled = true;
                }
                else if (this.CurrentPlayChapterIndex + 1 == ClassDetailList.MyClassChapter.Count && ClassDetailList.MyClassChapter[CurrentPlayChapterIndex].MyClassDetail.Count == this.CurrentPlayJoinIndex + 1)
                {
                    btnUpper.IsEnabled = true;
                    btnNext.IsEnabled = false;
                }
                else
                {
                    btnUpper.IsEnabled = true;
                    btnNext.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 播放视频
        /// </summary>
        /// <param name="currentPlayClass">播放的视频对象</param>
        /// <param name="bitRate">播放质量3超清,2高清,1标清</param>
        private void PlayVideo(ClassDetail currentPlayClass, int bitRate = 0)
        {
            try
            {
                // StartPlayTime is stored in the play record. The slider is zeroed and the timer
                // stopped so that no tick copies the old lesson's position while the new one
                // loads; MediaPlay_StartPlayEvent starts the timer again.
                StartPlayTime = DateTime.Now;
                this.videoSchedule.Value = 0;
                if (readDataTimer != null)
                {
                    readDataTimer.Stop();
                }
                // Nothing is loaded unless the window registered as the current play window is a
                // PlayVideoFrm.
                if (Gload.GetInstance().CurrentPlayWindow is PlayVideoFrm)
                {
                    PlayVideoFrm playVideoFrm = Gload.GetInstance().CurrentPlayWindow as PlayVideoFrm;

                    string filePath = string.Empty;
                    // Uses a local file only when its download is complete. The match is by
                    // ClassDetailId through the CurrentPlayClass property rather than the
                    // parameter; both are the same in every call shown.
                    DownloadItem downloadItem = DownloadItemList.FirstOrDefault(x => x.MyClassId == currentPlayClass.myClassId && x.ClassDetailId == CurrentPlayClass.ClassDetailId && x.IsDownloadState == (int)EnumDownloadState.下载完成);
                    if (downloadItem != null)
                    {
                        // The ClassDetail object's outerVideoId is overwritten with the one from
                        // the download record, so the local file and the id passed to LoadVideo
                        // belong to the same download.
                        currentPlayClass.outerVideoId = downloadItem.outerVideoId;
                        filePath = downloadItem.VideoFilePath;
                        // bitRate 0 means the caller gave no quality, so the quality comes from
                        // the downloaded file's label. A quality passed by the caller is kept even
                        // when a local file is used.
                        if (bitRate == 0)
                        {
                            switch (downloadItem.Clear)
                            {
                                case "超清":
                                    bitRate = (int)EnumVideoQuality.超清;
                                    break;
                                case "高清":
                                    bitRate = (int)EnumVideoQuality.高清;
                                    break;
                                case "标清":
                                    bitRate = (int)EnumVideoQuality.标清;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    playVideoFrm.CurrentPlayClass = currentPlayClass;
                    // PlayRecordPosition holds whole seconds; for example, "90" seeks to 00:01:30.
                    // A value that is not a number makes Convert.ToInt32 throw, so the exception
                    // is logged and nothing loads. When the value is empty or 0, StartPosition
                    // keeps whatever the caller set.
                    if (!string.IsNullOrEmpty(PlayRecordPosition) &&Convert.ToInt32(PlayRecordPosition) > 0)
                    {
                        this.mediaPlay.StartPosition = new TimeSpan(0, 0, Convert.ToInt32(PlayRecordPosition));
                    }
                    mediaPlay.SpeedRatio = double.Parse(this.btnSpeed.Content.ToString().Replace("X", ""));
                    // filePath is empty when there is no finished download.
                    mediaPlay.LoadVideo(currentPlayClass.outerVideoId, bitRate, filePath);

                    // After the load request, the navigation buttons are updated, listeners get
                    // the lesson name, and the shared class list is told which lesson is playing.
                    EnabledBtnUpper();
                    if (PlayClassDetailEvent != null)
                    {
                        PlayClassDetailEvent(currentPlayClass.name);
                    }
                    GloadEvent.UpdateClassListHandle(currentPlayClass);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 播放后操作
        /// </summary>
        /// <param name="playRet"></param>
        private void MediaPlay_PlayRetEvent(int playRet)
        {
            try
            {
                // PlayType 0 is shown as online playback; any other value is shown as local
                // playback.
                lblPlayType.Content = this.mediaPlay.PlayType == 0 ? "在线播放" : "本地播放";
                btnHighDefinition.Tag = null;
                btnHighDefinition.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#A0A0A0"));
                btnflv.Tag = null;
                btnflv.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#A0A0A0"));
                btnFluent.Tag = null;
                btnFluent.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#A0A0A0"));
                // playRet is the quality the player actually used. It is mapped back to its label
                // and the matching button is highlighted. A value that matches none leaves all
                // three buttons grey and btnDefinition's label unchanged.
                switch (playRet)
                {
                    case (int)EnumVideoQuality.超清:
                        this.btnDefinition.Content = "超清";
                        btnHighDefinition.Tag = btnHighDefinition.Content;
                        btnHighDefinition.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ED5939"));
                        break;
                    case (int)EnumVideoQuality.高清:
                        this.btnDefinition.Content = "高清";
                        btnflv.Tag = btnflv.Content;
                        btnflv.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ED5939"));
                        break;
                    case (int)EnumVideoQuality.标清:
                        this.btnDefinition.Content = "标清";
                        btnFluent.Tag = btnFluent.Content;
                        btnFluent.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ED5939"));
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 视频开始播放
        /// </summary>
        /// <param name="duration"></param>
        private void MediaPlay_StartPlayEvent(TimeSpan duration)
        {
            try
            {
                lblPlayType.Content = this.mediaPlay.PlayType == 0 ? "在线播放" : "本地播放";
                videoSchedule.Value = 0;
                // The slider's range is the duration in whole seconds, built from its Hours,
                // Minutes and Seconds parts. Example: 01:02:05 gives 3600 + 120 + 5 = 3725.
                videoSchedule.Maximum = duration.Hours * 60 * 60 + duration.Minutes * 60 + duration.Seconds;
                // The custom format prints zero-padded hours, minutes and seconds, for example
                // 01:02:05.
                this.lblPlayCountTime.Content = duration.ToString("hh':'mm':'ss''");
                // The player's volume on a 0 to 1 scale is shown on the 0 to 10 slider; for
                // example, 0.6 becomes 6.
                VolumeSchedule.Maximum = 10;
                VolumeSchedule.Value = mediaPlay.GetVolume() * 10;
                btnVolume.Tag = "/Resources/video_sound_select_hover.png";
                ImageBrush imageBrush = new ImageBrush();
                imageBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/video_sound_select.png"));
                btnVolume.Background = imageBrush;
                // The button is switched to the pause icon because the lesson has started playing.
                btnPlay.Tag = "/Resources/video_ico_pause_hover.png";
                ImageBrush imageBrush1 = new ImageBrush();
                imageBrush1.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/video_ico_pause.png"));
                btnPlay.Background = imageBrush1;
                // btnSpeed's "1.5X" form is turned back into the "1.5 倍" form used by the button
                // labels. The button whose label matches is highlighted and the rest are greyed.
                // If none match, all are grey and btnSpeed keeps its text.
                string speed = btnSpeed.Content.ToString().Replace("X", " 倍");
                if (btnSpeed20.Content.ToString() == speed)
                {
                    this.SetSpeedButton(btnSpeed20, "#ED5939", btnSpeed20.Content);
                    this.btnSpeed.Content = btnSpeed20.Content.ToString().Replace(" 倍", "X");
                }
                else
                {
                    this.SetSpeedButton(btnSpeed20, "#A0A0A0", null);
                }
                if (btnSpeed18.Content.ToString() == speed)
                {
                    this.SetSpeedButton(btnSpeed18, "#ED5939", btnSpeed18.Content);
                    this.btnSpeed.Content = btnSpeed18.Content.ToString().Replace(" 倍", "X");
                }
                else
                {
                    this.SetSpeedButton(btnSpeed18, "#A0A0A0", null);
                }
                if (btnSpeed16.Content.ToString() == speed)
                {
                    this.SetSpeedButton(btnSpeed16, "#ED5939", btnSpeed16.Content);
                    this.btnSpeed.Content = btnSpeed16.Content.ToString().Replace(" 倍", "X");
                }
                else
                {
                    this.SetSpeedButton(btnSpeed16, "#A0A0A0", null);
                }
                if (btnSpeed14.Content.ToString() == speed)
                {
                    this.SetSpeedButton(btnSpeed14, "#ED5939", btnSpeed14.Content);
                    this.btnSpeed.Content = btnSpeed14.Content.ToString().Replace(" 倍", "X");
                }
                else
                {
                    this.SetSpeedButton(btnSpeed14, "#A0A0A0", null);
                }
                if (btnSpeed12.Content.ToString() == speed)
                {
                    this.SetSpeedButton(btnSpeed12, "#ED5939", btnSpeed12.Content);
                    this.btnSpeed.Content = btnSpeed12.Content.ToString().Replace(" 倍", "X");
                }
                else
                {
                    this.SetSpeedButton(btnSpeed12, "#A0A0A0", null);
                }
                if (btnSpeed10.Content.ToString() == speed)
                {
                    this.SetSpeedButton(btnSpeed10, "#ED5939", btnSpeed10.Content);
                    this.btnSpeed.Content = btnSpeed10.Content.ToString().Replace(" 倍", "X");
                }
                else
                {
                    this.SetSpeedButton(btnSpeed10, "#A0A0A0", null);
                }
                if (btnSpeed08.Content.ToString() == speed)
                {
                    this.SetSpeedButton(btnSpeed08, "#ED5939", btnSpeed08.Content);
                    this.btnSpeed.Content = btnSpeed08.Content.ToString().Replace(" 倍", "X");
                }
                else
                {
                    this.SetSpeedButton(btnSpeed08, "#A0A0A0", null);
                }
                // The timer is started only after the slider range is set, so its first tick
                // compares positions against the new lesson's length.
                StartTimer();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 播放结束
        /// </summary>
        /// <param name="duration"></param>
        private void MediaPlay_EndPlayEvent(TimeSpan duration)
        {
            try
            {
                // A lesson that plays to the end stops the timer and goes through btnNext_Click,
                // which does not read its event arguments. That resets PlayRecordPosition and
                // calls NextPlay, which does nothing after the final lesson.
                logger.Info("课程名称" + CurrentPlayClass.name + "******" + CurrentPlayClass.outerVideoId + "******播放完毕，准备播放下一集");
                if (readDataTimer != null)
                {
                    readDataTimer.Stop();
                }
                btnNext_Click(btnNext, null);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 开始定时器
        /// </summary>
        private void StartTimer()
        {
            try
            {
                // The timer is created once and reused for every lesson; PlayVideo, the
                // end-of-lesson handler and Unloaded only stop it, and StartTimer restarts it.
                if (readDataTimer == null)
                {
                    // The interval is one second, repeating. Setting Enabled to true already
                    // starts the timer, so the Start call below has no further effect on the first
                    // run.
                    readDataTimer = new Timer();
                    readDataTimer.Interval = 1000;
                    // Elapsed runs on a thread-pool thread, so ReadDataTimer_Elapsed must marshal
                    // every UI access through the Dispatcher.
                    readDataTimer.Elapsed += new ElapsedEventHandler(ReadDataTimer_Elapsed);
                    readDataTimer.AutoReset = true;
                    readDataTimer.Enabled = true;
                }
                if (readDataTimer != null)
                {
                    // timerStartTime restarts with each lesson, so the ten-second network checks
                    // count from that lesson's start.
                    timerStartTime = DateTime.Now;
                    readDataTimer.Start();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        public void ReadDataTimer_Elapsed(object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // The network is checked when the whole seconds since StartTimer is a multiple of
                // 10, such as 10, 20 or 30. The check runs on the timer's thread, before the
                // Dispatcher call, so it does not hold up the UI.
                var timeSpan = DateTime.Now.Subtract(timerStartTime);
                if ((int)timeSpan.TotalSeconds % 10 == 0)
                {
                    networkState = CommFunction.IsNetworkAvailable("");
                }
                // Dispatcher.Invoke blocks the timer thread until the UI thread has run this
                // block, so the controls and fields below are read on the UI thread.
                this.Dispatcher.Invoke(() =>
                {
                    // The offline branch runs only while btnDefinition is enabled. The last line
                    // disables it whenever the network is down, so this check happens on the first
                    // offline tick of each outage. If a matching download exists, the file is
                    // confirmed, and its quality label differs from the one shown, the lesson
                    // restarts from zero.
                    if (!networkState && CurrentPlayClass != null && btnDefinition.IsEnabled)
                    {
                        //判断课程是否下载
                        DownloadItem downloadItem = DownloadItemList.FirstOrDefault(x => x.MyClassId == CurrentPlayClass.myClassId && x.outerVideoId == CurrentPlayClass.outerVideoId);
                        if (downloadItem != null)
                        {
                            int bitRate = 0;
                            string filePath = string.Empty;
                            if (Gload.GetInstance().DownLoadManage.IsVideoExistence(downloadItem.outerVideoId, downloadItem.VideoFilePath, ref bitRate, ref filePath))
                            {
                                if (downloadItem.Clear != btnDefinition.Content.ToString())
                                {
                                    PlayRecordPosition = "0";
                                    PlayVideo(CurrentPlayClass);
                                }
                            }
                        }
                    }
                    else
                    {
                        // While online, or after the offline switch has been handled, the player's
                        // position is sampled into Position, which SwitchDefinition uses. The
                        // slider and the time label move only for 0 < position ≤ slider maximum;
                        // for example, at 00:00:00 the slider stays where PlayVideo set it.
                        Position = this.mediaPlay.Media.Position;
                        int currPosition = Position.Hours * 60 * 60 + Position.Minutes * 60 + Position.Seconds;
                        if (this.videoSchedule.Maximum >= currPosition && currPosition > 0)
                        {
                            this.videoSchedule.Value = currPosition;
                            this.lblPlayingNow.Content = Position.ToString("hh':'mm':'ss''");
                        }
                    }
                    // Quality switching is allowed only while the last network check succeeded.
                    btnDefinition.IsEnabled = networkState;
                });
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        #endregion
        #region 视频拖动
        /// <summary>
        /// 视频播放条拖动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoSchedule_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // While the left button is held, the slider value follows the pointer's fraction
                // of the slider width, and the player seeks to it. Example: width 800, pointer x
                // 200, maximum 3600 give 0.25 × 3600 = 900, a seek to 00:15:00.
                if (e.LeftButton == MouseButtonState.Pressed)//判断当前是否处于左键按下状态 
                {
                    Slider slider = (Slider)sender;
                    Point p = e.GetPosition(slider);
                    double per = 1.0 / slider.ActualWidth * p.X;
                    slider.Value = slider.Maximum * per;
                    this.mediaPlay.SetPosition(new TimeSpan(0, 0, Convert.ToInt32(videoSchedule.Value)));
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// This overload only redraws the play button from the player's state string; the
        /// two-argument SetPlayState marks the menu instead. "暂停" gets the pause icon with tooltip
        /// "暂停", "播放" gets the play icon, and any other string leaves the button unchanged.
        /// </summary>
        public void SetPlayState()
        {
            try
            {
                string playState = mediaPlay.GetPlayState();
                if (playState=="暂停")
                {
                    btnPlay.Tag = "/Resources/video_ico_pause_hover.png";
                    ImageBrush imageBrush = new ImageBrush();
                    imageBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/video_ico_pause.png"));
                    btnPlay.Background = imageBrush;
                    btnPlay.ToolTip = "暂停";
                }
                else if (playState == "播放")
                {
                    btnPlay.Tag = "/Resources/video_ico_play_hover.png";
                    ImageBrush imageBrush = new ImageBrush();
                    imageBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/video_ico_play.png"));
                    btnPlay.Background = imageBrush;
                    btnPlay.ToolTip = "播放";
                }
            }
            catch(Exception ex)
            {
                logger.Error(ex);
            }
        }

        
        /// <summary>
        /// 关闭播放
        /// </summary>
        public void CloseVideoPlay()
        {
            try
            {
                // The timer is stopped first so the slider keeps its last position. SavePlayRecord
                // reads that position, and only then is the player closed.
                if (readDataTimer != null)
                {
                    readDataTimer.Stop();
                }
                SavePlayRecord();
                this.mediaPlay?.Close();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 快进
        /// </summary>
        public void FastForward()
        {
            try
            {
                // Jumps 15 seconds ahead of the slider value, but no further than the slider
                // maximum. Example: value 100 and maximum 110 give a seek to 110. The slider can
                // trail the real position by up to one tick.
                if (videoSchedule.Maximum > videoSchedule.Value + 15)
                {
                    this.mediaPlay.SetPosition(new TimeSpan(0, 0, Convert.ToInt32(videoSchedule.Value + 15)));
                }
                else
                {
                    this.mediaPlay.SetPosition(new TimeSpan(0, 0, Convert.ToInt32(videoSchedule.Maximum)));
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 快退
        /// </summary>
        public void FastBack()
        {
            try
            {
                // Jumps 15 seconds back from the slider value, but not below zero. Example: a
                // value of 10 seeks to 0.
                if (videoSchedule.Value - 15 > 0)
                {
                    this.mediaPlay.SetPosition(new TimeSpan(0, 0, Convert.ToInt32(videoSchedule.Value - 15)));
                }
                else
                {
                    this.mediaPlay.SetPosition(new TimeSpan(0, 0, 0));
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 播放暂停
        /// </summary>
        public void PlayOrPause()
        {
            try
            {
                // Only the two known state strings toggle playback. SetPlayState then reads the
                // state again to redraw the button.
                string playState = mediaPlay.GetPlayState();
                if (playState == "播放")
                {
                    this.mediaPlay.Pause();
                }
                else if (playState == "暂停")
                {
                    this.mediaPlay.Play();
                }

                SetPlayState();
            }
            catch(Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 窗体最小化时播放暂停状态
        /// </summary>
        public void SetMinPlayState()
        {
            try
            {
                // Maps each state string to the opposite icon and tooltip from the parameterless
                // SetPlayState: "暂停" shows the play icon, and "播放" shows the pause icon.
                string playState = mediaPlay.GetPlayState();
                if (playState == "暂停")
                {
                    btnPlay.Tag = "/Resources/video_ico_play_hover.png";
                    ImageBrush imageBrush = new ImageBrush();
                    imageBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/video_ico_play.png"));
                    btnPlay.Background = imageBrush;
                    btnPlay.ToolTip = "播放";
                }
                else if (playState == "播放")
                {
                    btnPlay.Tag = "/Resources/video_ico_pause_hover.png";
                    ImageBrush imageBrush = new ImageBrush();
                    imageBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/video_ico_pause.png"));
                    btnPlay.Background = imageBrush;
                    btnPlay.ToolTip = "暂停";
                }
            }
            catch(Exception ex)
            {
                logger.Error(ex);
            }
        }

        #region 下载视频
        /// <summary>
        /// 下载视频弹出下载表单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                // Downloads need the network, so without it a modal message naming the class is
                // shown and no dialog opens.
                if (!CommFunction.IsNetworkAvailable(""))
                {
                    Elrivio.wpf.Play.MessageBox.MessageBoxFrom messageboxfrom = new Elrivio.wpf.Play.MessageBox.MessageBoxFrom();
                    messageboxfrom.Owner = Gload.GetInstance().CurrentPlayWindow;
                    messageboxfrom.Msg = "互联网连接错误，无法下载" + this.MyClassName + "班级教程";
                    messageboxfrom.ShowDialog();
                    return;
                }
                if (Gload.GetInstance().CurrentPlayWindow is PlayVideoFrm)
                {
                    PlayVideoFrm playVideoFrm = Gload.GetInstance().CurrentPlayWindow as PlayVideoFrm;
                    VideoDownloadFrm videoDownload = new VideoDownloadFrm();
                    // EndTime comes from the hosting window, not from this control's EndTime
                    // property.
                    videoDownload.MyClassId = this.ClassDetailList.Id;
                    videoDownload.TeacherId = ClassDetailList.TeacherId;
                    videoDownload.EndTime = playVideoFrm.EndTime;
                    videoDownload.TeacherName = ClassDetailList.TeacherName;
                    videoDownload.MyClassName = MyClassName;
                    videoDownload.Owner = Gload.GetInstance().CurrentPlayWindow;
                    videoDownload.ParentClassid = this.ParentClassid;
                    var result = videoDownload.ShowDialog();
                    // ShowDialog returns a nullable bool, and the follow-up message appears only
                    // for true.
                    if (result == true)
                    {
                        Elrivio.wpf.Play.MessageBox.DownloadMsgFrm downloadMsgFrm = new Elrivio.wpf.Play.MessageBox.DownloadMsgFrm();
                        downloadMsgFrm.Msg = videoDownload.Msg;
                        downloadMsgFrm.IsSeeList = false;
                        downloadMsgFrm.Owner = Gload.GetInstance().CurrentPlayWindow;
                        downloadMsgFrm.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        #endregion

        /// <summary>
        /// 播放窗体最小化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMyClass_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                // The menu and the bottom panel are hidden before the shared handler is raised.
                PlayVideoWindowAction();
                SetPanelBottomVisibility(false);
                GloadEvent.PlayVideoMyClassHandle();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 隐藏控件
        /// </summary>
        public void SetPanelBottomVisibility(bool visibility)
        {
            try
            {
                // Hidden keeps the panel's layout space, so the video area does not resize when
                // the bar is hidden.
                if (visibility)
                {
                    this.panelBottom.Visibility = Visibility.Visible;
                }
                else
                {
                    this.panelBottom.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 保存播放记录
        /// </summary>
        public void SavePlayRecord()
        {
            try
            {
                // An unknown quality label is stored as 1 here, whereas the navigation methods
                // fall back to 0.
                int bitRate = 1;
                switch (btnDefinition.Content.ToString())
                {
                    case "超清":
                        bitRate = (int)EnumVideoQuality.超清;
                        break;
                    case "高清":
                        bitRate = (int)EnumVideoQuality.高清;
                        break;
                    case "标清":
                        bitRate = (int)EnumVideoQuality.标清;
                        break;
                }
                // UserInfo must already be set; a null here ends in a logged exception and nothing
                // is saved.
                string userId = Gload.GetInstance().UserInfo.UserId;
                VideoPlayRecord vpr = new VideoPlayRecord();
                vpr.MyClassId = ClassDetailList.Id;
                vpr.MyClassName = this.MyClassName;
                vpr.OuterVideoId = CurrentPlayClass.outerVideoId;
                vpr.DCourseId = CurrentPlayClass.dCourseId;
                vpr.DcourseName = this.CurrentPlayClass.name;
                vpr.TeacherId = this.CurrentPlayClass.teacherId;
                vpr.YearTh = this.YearTh;
                vpr.TeacherName = this.TeacherName;
                // Position and length are saved as the slider values cut to whole seconds, the
                // format PlayRecordPosition is parsed from.
                vpr.Position = ((int)this.videoSchedule.Value).ToString();
                vpr.VideoTime = ((int)this.videoSchedule.Maximum).ToString();
                vpr.BitRate = bitRate.ToString();
                vpr.EndTime = this.EndTime;
                vpr.JointIndex = this.CurrentPlayJoinIndex.ToString();
                vpr.ChapterIndex = this.CurrentPlayChapterIndex.ToString();
                vpr.PlayDate = DateTime.Now;
                vpr.UpdateTime = DateTime.Now;
                vpr.UserId = userId;
                vpr.ParentClassid = ParentClassid;
                vpr.IsSynchro = false;
                vpr.IsDelete = 0;
                vpr.StartPlayTime = this.StartPlayTime;
                // Only one record is kept per class, teacher and user. An existing one is updated
                // under its own Id, so the record always describes the most recent lesson and
                // position.
                VideoPlayRecord oldVideoPlayRecord = IocContainer.GetInstance().Resolve<IVideoPlayRecordService>().GetByMyClassIdAndTeacherId(ClassDetailList.Id, CurrentPlayClass.teacherId, userId);
                if (oldVideoPlayRecord != null)
                {
                    vpr.Id = oldVideoPlayRecord.Id;
                    IocContainer.GetInstance().Resolve<IVideoPlayRecordService>().Update(vpr);
                }
                else
                {
                    IocContainer.GetInstance().Resolve<IVideoPlayRecordService>().Save(vpr);
                }
                // Listeners are notified only after the save or update has returned.
                GloadEvent.ReRefreshPlayRecordHandle();
                Gload.GetInstance().NoticeSynNewsStudytimeService();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 鼠标移动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlayVideoControl_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Only one popup is checked per move, in the order volume, quality, speed. A
                // visible popup is hidden once the pointer's x leaves its horizontal span. A left
                // margin of 0 means the popup has not been positioned by its MouseEnter handler,
                // so it is left alone.
                var curPosition = e.GetPosition(sender as UserControl);
                if (panelVolume.Visibility == Visibility.Visible)
                {
                    double leftOfPanelVolume = panelVolume.Margin.Left;
                    if ((curPosition.X < leftOfPanelVolume || curPosition.X >= (leftOfPanelVolume + panelVolume.Width)) && leftOfPanelVolume > 0)
                    {
                        this.panelVolume.Visibility = Visibility.Hidden;
                    }
                }
                else if (panelDefinition.Visibility == Visibility.Visible)
                {
                    double leftOfPanelDefinition = panelDefinition.Margin.Left;
                    if ((curPosition.X < leftOfPanelDefinition || curPosition.X >= (leftOfPanelDefinition + panelDefinition.Width)) && leftOfPanelDefinition > 0)
                    {
                        this.panelDefinition.Visibility = Visibility.Hidden;
                    }
                }
                else if (panelSpeed.Visibility == Visibility.Visible)
                {
                    double leftOfPanelSpeed = panelSpeed.Margin.Left;
                    if ((curPosition.X < leftOfPanelSpeed || curPosition.X >= (leftOfPanelSpeed + panelSpeed.Width)))
                    {
                        if (leftOfPanelSpeed > 0)
                        {
                            this.panelSpeed.Visibility = Visibility.Hidden;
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
        /// 获取已经下载记录
        /// </summary>
        private void LoadDownLoad()
        {
            try
            {
                // The lookup uses CurrentPlayClass's class and teacher ids, so CurrentPlayClass
                // must be set before the control loads. On failure the list keeps its previous
                // contents, which are empty at first.
                DownloadItemList = IocContainer.GetInstance().Resolve<IDownloadItemService>().GetByMyClassIdAndTeacherID(this.CurrentPlayClass.myClassId, this.CurrentPlayClass.teacherId, Gload.GetInstance().UserInfo.UserId);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 播放窗口最大最小化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMax_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only raises PlayVideoMaxEvent; resizing the window is left to whoever handles
                // it.
                if (PlayVideoMaxEvent != null)
                {
                    PlayVideoMaxEvent();
                }
                this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 设置全屏与窗口化
        /// </summary>
        /// <param name="isMaxState"></param>
        public void SetFullscreen(bool isMaxState)
        {
            try
            {
                // The button shows the restore icon and tooltip in full-screen mode and the
                // full-screen icon otherwise.
                if (isMaxState)
                {
                    btnMax.Tag = "/Resources/video_ico_narrow_hover.png";
                    ImageBrush imageBrush = new ImageBrush();
                    imageBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/video_ico_narrow.png"));
                    btnMax.Background = imageBrush;
                    btnMax.ToolTip = "还原";
                }
                else
                {
                    btnMax.Tag = "/Resources/video_ico_fullscreen_hover.png";
                    ImageBrush imageBrush = new ImageBrush();
                    imageBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/video_ico_fullscreen.png"));
                    btnMax.Background = imageBrush;
                    btnMax.ToolTip = "最大化";
                }
                // The progress slider takes the control's declared Width property, not its
                // ActualWidth.
                videoSchedule.Width = this.Width;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        #endregion
    }
}
