/*
 * Shows one downloadable lesson as a row and drives its download, pause, play and delete actions
 * through the shared download manager reached via Gload. On load the row checks whether the video
 * file exists and what download state is stored, then shows either the play button or a progress
 * bar with a start/pause button. If the manager is already downloading this lesson, the row
 * reattaches to the manager's events. The manager raises progress, completion, error, pause and
 * bit-rate events for all lessons, so each handler filters by ClassDetailId and moves to the UI
 * thread through the Dispatcher before touching controls. The BitRate field is shared by the
 * existence check, the quality label logic and the start and delete calls, and zero means the
 * quality is not yet known.
 */
using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.Service.API;
using Elrivio.Service.Business;
using Elrivio.wpf.Play.LoadProcessing;
using Elrivio.wpf.Play.MessageBox;
using Elrivio.wpf.Play.PlayVideo;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

namespace Elrivio.wpf.Play.ElrivioControl.OfflineDownload
{
    /// <summary>
    /// 离线下载视频单元行控件
    /// </summary>
    public partial class JointControl : UserControl
    {
        #region 变量属性
        /// <summary>
        /// 离线日志
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(JointControl));
        /// <summary>
        /// 离线行对象
        /// </summary>
        public DownloadItem DownLoadJoint { get; set; }
        /// <summary>
        /// 当前课程对应节信息
        /// </summary>
        public ClassDetail JoinDetail
        {
            get
            {
                // Each read builds a fresh ClassDetail copied from DownLoadJoint, so changing
                // fields on the result does not change the download row.
                return new ClassDetail()
                {
                    ClassDetailId = this.DownLoadJoint.ClassDetailId,
                    dCourseId = this.DownLoadJoint.dCourseId,
                    name = this.DownLoadJoint.name,
                    ChapterID = this.DownLoadJoint.ChapterID,
                    myClassId = this.DownLoadJoint.MyClassId,
                    teacherId = this.DownLoadJoint.TeacherId,
                    outerVideoId = this.DownLoadJoint.outerVideoId,
                    UserId = this.DownLoadJoint.UserId
                };
            }
        }
        /// <summary>
        /// 用户所有已下载视频
        /// </summary>
        public List<DownloadItem> DownloadList
        {
            // Read only by LoadClassDetailList, which rebuilds the chapter tree from it when the
            // service returns null; its first item supplies the course-level fields.
            get;
            set;
        }
        /// <summary>
        /// 用于标识是否正在下载。
        /// </summary>
        public bool IsDownloadState
        {
            // Set true while the row is downloading or finished, and false on pause, error or a
            // failed completion; UpdateDownloadButton turns it into the pause or start icon. It is
            // separate from DownLoadJoint.IsDownloadState, which holds the stored
            // EnumDownloadState value.
            get;
            set;
        }
        #endregion
        #region 委托事件
        /// <summary>
        /// 删除下载项后触发父窗口事件
        /// </summary>
        public event Action<JointControl> DeleteJointEvent;
        #endregion
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public JointControl()
        {
            // InitializeComponent must run first, because RegistrationEvent subscribes to buttons
            // that exist only after the XAML is loaded.
            InitializeComponent();
            RegistrationEvent();
        }
        #endregion
        #region 资源释放
        /// <summary>
        /// 资源释放
        /// </summary>
        private void JointControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The download manager is shared and outlives the row, so its handlers are detached
            // here; otherwise it would keep calling into a removed row and keep that row
            // reachable.
            DownLoadDisposeEvent();
        }
        #endregion
        #region 控件事件
        private void RegistrationEvent()
        {
            // The state check runs on Loaded rather than in the constructor, because the
            // constructor takes no arguments and DownLoadJoint can only be assigned after
            // construction.
            this.Loaded += new RoutedEventHandler(this.JointControl_Loaded);
            this.Unloaded += new RoutedEventHandler(this.JointControl_Unloaded);
            this.btnDownload.Click += new RoutedEventHandler(this.BtnDownload_Click);
            this.btnPlay.Click += new RoutedEventHandler(this.BtnPlay_Click);
            this.btnDelete.Click += new RoutedEventHandler(this.btnDelete_Click);
        }
        /// <summary>
        /// 播放离线下载节课程，先请求视频播放角色判断，然后播放
        /// </summary>
        private void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            // Without an outer video id there is nothing to play, so only a notice is shown.
            if (!string.IsNullOrEmpty(DownLoadJoint.outerVideoId))
            {
                // The permission check and the chapter lookup run inside the action passed to the
                // loading window, which is shown over the main window with a wait text; all
                // control work inside goes back through this control's Dispatcher.
                LoadProcessingFrm.Show(Gload.GetInstance().MainFrm, new Action(() =>
                {
                    try
                    {
                        //请求视频播放角色
                        string msg = string.Empty;
                        // Defaults to allowed, so with no network the permission check is skipped
                        // and a downloaded video still plays; msg stays empty in that case.
                        bool isRepeat = true;
                        if (CommFunction.IsNetworkAvailable(string.Empty))
                        {
                            // Repeat returns false when the account is refused to play, and fills
                            // msg by ref with the text shown in the dialog below.
                            isRepeat = IocContainer.GetInstance().Resolve<ICourseApiService>().Repeat(ref msg, Gload.GetInstance().UserInfo);
                        }
                        // Service data is tried first, with DownloadList as the fallback.
                        // LoadClassDetailList returns an empty list rather than null when it
                        // fails.
                        ClassDetailList classDetailList = LoadClassDetailList(DownLoadJoint.MyClassId);
                        if (classDetailList != null)
                        {
                            // BeginInvoke queues the UI work at background priority, and the
                            // trailing Wait blocks until that work has run. The action therefore
                            // ends only after the play window is opened or playback is abandoned.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                //检测角色结果，跳转播放页面
                                if (!isRepeat)
                                {
                                    MessageBoxFrom messageBox = new MessageBoxFrom();
                                    messageBox.Owner = Gload.GetInstance().MainFrm;
                                    messageBox.Msg = msg;
                                    bool? result = messageBox.ShowDialog();
                                    // Confirming the refusal dialog raises the re-login event,
                                    // marked as exit. Closing it any other way only aborts
                                    // playback.
                                    if (result.GetValueOrDefault() == true)
                                    {
                                        GloadEvent.ReLoginEventHandle();//退出
                                    }
                                    // Return stops playback whichever way the dialog was closed.
                                    return;
                                }
                                // Only one play window is kept open. An existing PlayVideoFrm is
                                // flagged with IsClose, asked to record viewing through MinClose,
                                // then closed before the new window opens. A CurrentPlayWindow of
                                // any other type is left open.
                                if (Gload.GetInstance().CurrentPlayWindow != null)
                                {
                                    PlayVideoFrm playfrm = Gload.GetInstance().CurrentPlayWindow as PlayVideoFrm;
                                    if (playfrm != null)
                                    {
                                        playfrm.IsClose = true;
                                        playfrm.MinClose();//执行返回（记录浏览信息）操作
                                        playfrm.Close();
                                    }
                                }
                                // An empty ClassDetailList from the error path has a null
                                // MyClassChapter, so no chapter is found and nothing plays.
                                ClassChapter classChapter = classDetailList.MyClassChapter?.FirstOrDefault(x => x.ChapterID == DownLoadJoint.ChapterID);
                                // The lesson is found in two steps, first the chapter by ChapterID
                                // and then the detail by ClassDetailId. If either is missing,
                                // nothing is shown and the main window stays visible.
                                ClassDetail classDetail = (classChapter != null) ? classChapter.MyClassDetail.FirstOrDefault(k => k.ClassDetailId == DownLoadJoint.ClassDetailId) : null;
                                if (classDetail != null)
                                {
                                    if (Gload.GetInstance().MainFrm != null)
                                    {
                                        // The main window is hidden, not closed, while the player
                                        // is open.
                                        Gload.GetInstance().MainFrm.Visibility = System.Windows.Visibility.Collapsed;
                                    }
                                    // EndTime and ParentClassid come from the download row, while
                                    // the teacher, year and class names come from the chapter
                                    // tree, which may be the one rebuilt from DownloadList.
                                    new PlayVideoFrm
                                    {
                                        ClassDetailList = classDetailList,
                                        CurrentPlayClass = classDetail,
                                        TeacherName = classDetailList.TeacherName,
                                        YearTh = classDetailList.YearTh,
                                        EndTime = DownLoadJoint.EndTime,
                                        ParentClassid = DownLoadJoint.ParentClassid,
                                        MyClassName = classDetailList.MyClassName
                                    }.Show();
                                }
                            })).Wait();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the check or the lookup is only logged, and the user sees
                        // no message.
                        logger.Error(ex);
                    }
                }), "正在玩命的加载，请稍后...");
            }
            else
            {
                try
                {
                    // Shown modally over the main window; the result is ignored, since the dialog
                    // only informs.
                    var messageBox = new MessageBoxFrom();
                    messageBox.Owner = Gload.GetInstance().MainFrm;
                    messageBox.Msg = "暂时不存在该教程视频";
                    messageBox.ShowDialog();
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }
        }
        /// <summary>
        /// 构造课程对应节信息
        /// </summary>
        private ClassDetailList LoadClassDetailList(string id)
        {
            IClassDetailService classDetailService = null;
            try
            {
                // The service is resolved from the IoC container on each call rather than held in
                // a field.
                classDetailService = IocContainer.GetInstance().Resolve<IClassDetailService>();
                // id is DownLoadJoint.MyClassId, passed in from BtnPlay_Click. A non-null result
                // is used as it is, with no check that it contains this lesson.
                ClassDetailList classDetailList = classDetailService.GetDetail(Gload.GetInstance().UserInfo, id, "0", DownLoadJoint.TeacherId);
                // When the service has nothing, the tree is rebuilt from DownloadList alone. An
                // empty DownloadList makes the index below throw, and the catch turns that into an
                // empty ClassDetailList.
                if (classDetailList == null)
                {
                    classDetailList = new ClassDetailList();
                    classDetailList.MyClassId = this.DownloadList[0].MyClassId;
                    classDetailList.Id = this.DownloadList[0].MyClassId;
                    classDetailList.TeacherName = this.DownloadList[0].TeacherName;
                    classDetailList.MyClassName = this.DownloadList[0].MyClassName;
                    classDetailList.TeacherId = this.DownloadList[0].TeacherId;
                    classDetailList.YearTh = this.DownloadList[0].YearTh;
                    classDetailList.UserId = this.DownloadList[0].UserId;
                    // IsDown is set to 1 only on this rebuilt path, never on service results.
                    classDetailList.IsDown = 1;
                    classDetailList.MyClassChapter = new List<ClassChapter>();
                    // Chapters are created in the order in which each ChapterID first appears in
                    // DownloadList. Example: items with ChapterIDs A, A, B give chapter A with two
                    // details and chapter B with one.
                    this.DownloadList.Select(x => x.ChapterID).Distinct().ToList().ForEach(x =>
                    {
                        List<DownloadItem> joints = this.DownloadList.Where(k => k.ChapterID == x).ToList();
                        ClassChapter classChapter = new ClassChapter();
                        // The first item of each group supplies the chapter fields; the chapter
                        // fields of later items in the group are not read.
                        classChapter.ChapterID = joints[0].ChapterID;
                        classChapter.TeacherId = joints[0].TeacherId;
                        classChapter.MyClassId = joints[0].MyClassId;
                        classChapter.ChapterName = joints[0].ChapterName;
                        classChapter.UserId = joints[0].UserId;
                        // Order comes from ChapterIndex, and each detail's orders string comes
                        // from JointIndex, so the player sees the download indices.
                        classChapter.Order = (int)joints[0].ChapterIndex;
                        classChapter.MyClassDetail = new List<ClassDetail>();
                        joints.ForEach(k =>
                        {
                            // Each detail copies the same fields as JoinDetail, plus orders.
                            ClassDetail classDetail = new ClassDetail();
                            classDetail.ClassDetailId = k.ClassDetailId;
                            classDetail.dCourseId = k.dCourseId;
                            classDetail.name = k.name;
                            classDetail.ChapterID = k.ChapterID;
                            classDetail.myClassId = k.MyClassId;
                            classDetail.teacherId = k.TeacherId;
                            classDetail.orders = k.JointIndex.ToString();
                            classDetail.outerVideoId = k.outerVideoId;
                            classDetail.UserId = k.UserId;
                            classChapter.MyClassDetail.Add(classDetail);
                        });
                        classDetailList.MyClassChapter.Add(classChapter);
                    });
                }
                // Either the service result or the rebuilt tree is returned, so this path never
                // returns null.
                return classDetailList;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // On any exception an empty ClassDetailList is returned, so the caller's null
                // check passes and the chapter lookup finds nothing.
                return new ClassDetailList();
            }
        }
        /// <summary>
        /// 下载事件
        /// </summary>
        private void BtnDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The toggle is decided by the manager's own record of active downloads, not by
                // the row's IsDownloadState flag.
                if (Gload.GetInstance().DownLoadManage.IsDownLoad(DownLoadJoint.ClassDetailId))
                {
                    PauseDownload();//暂停下载
                }
                else
                {
                    StartDownLoadVideo();//开始下载
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 删除事件
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var messageBox = new MessageBoxFrom();
                messageBox.Owner = Gload.GetInstance().MainFrm;
                messageBox.Msg = "你确定要删除吗？";
                // Only an explicit confirm (true) deletes; any other way of closing the dialog
                // keeps the item.
                if (messageBox.ShowDialog() == true)
                {
                    DeleteDownLoadVideo();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        #endregion
        #region Gload广播
        private void JointControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A row whose DownLoadJoint was never set shows nothing.
                if (DownLoadJoint != null)
                {
                    lblCourseName.Text = DownLoadJoint.name;//名称
                    lblCourseName.ToolTip = DownLoadJoint.name.ToString();
                    string directoryName = DownLoadJoint.VideoFilePath;
                    // directoryName starts as the stored file path and may be replaced by the
                    // manager through ref. The call also fills BitRate and the quality label.
                    bool isExistence = IsVideoExistence(ref directoryName);
                    long vdoSize = DownLoadJoint.VideoSize;
                    long rBytes = DownLoadJoint.ReceiveBytes;
                    // A row counts as finished only when the file exists and the stored state is
                    // 下载完成; either condition alone leads to the download view.
                    if (isExistence && DownLoadJoint.IsDownloadState == (int)EnumDownloadState.下载完成)//文件存在以及数据状态下载完毕
                    {
                        IsDownloadState = true;
                        this.btnPlay.Visibility = System.Windows.Visibility.Visible;
                        this.btnDownload.Visibility = System.Windows.Visibility.Collapsed;
                        // The size is shown in MB with two decimals. Example: VideoSize 52428800
                        // gives 52428800 / 1024 / 1024 = 50.00Mb.
                        this.lblDownloadSize.Content = (vdoSize / 1024.0 / 1024.0).ToString("0.00") + "Mb";
                    }
                    else
                    {
                        // If the manager is already downloading this lesson, the handlers are
                        // detached and then attached, so exactly one set receives its events.
                        if (Gload.GetInstance().DownLoadManage.IsDownLoad(DownLoadJoint.ClassDetailId))
                        {
                            DownLoadDisposeEvent();
                            DownLoadRegistrationEvent();
                            IsDownloadState = true;
                        }
                        // A VideoSize of zero means the size is not known, so no bar is shown
                        // here; the first progress event for this lesson makes the bar visible.
                        if (vdoSize > 0)
                        {
                            this.lblDownloadSize.Content = (vdoSize / 1024.0 / 1024.0).ToString("0.00") + "Mb";
                            this.DownloadProgress.Maximum = DownLoadJoint.VideoSize;
                            // Partial progress is restored only when the file is absent and the
                            // received count is below the size. Example: VideoSize 100 MB,
                            // ReceiveBytes 40 MB and no file give a bar at 40 percent; if the file
                            // exists, the bar starts at 0.
                            this.DownloadProgress.Value = (!isExistence && rBytes < DownLoadJoint.VideoSize) ? rBytes : 0;
                            this.DownloadProgress.Visibility = System.Windows.Visibility.Visible;
                            this.txtDownloadSpeed.Text = "等待下载";
                            this.txtDownloadSpeed.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ED5934"));
                            // The name label narrows to 300 to make room for the progress bar; a
                            // successful completion widens it to 450.
                            this.lblCourseName.Width = 300;
                            this.lblDownloadSpeed.Visibility = System.Windows.Visibility.Visible;
                        }
                        // IsDownloadState is still false here unless the manager is downloading
                        // this lesson, so in most cases the button shows the start icon.
                        UpdateDownloadButton(IsDownloadState);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 视频清晰度
        /// </summary>
        int BitRate;
        /// <summary>
        /// 绑定离线操作相关事件
        /// </summary>
        private void DownLoadRegistrationEvent()
        {
            try
            {
                // Every row subscribes to the same manager events, so each handler checks
                // ClassDetailId and acts only for its own lesson.
                Gload.GetInstance().DownLoadManage.OnDownloadProgress += DownLoadManage_OnDownloadProgress;
                Gload.GetInstance().DownLoadManage.OnDownloadCompleted += DownLoadManage_OnDownloadCompleted;
                Gload.GetInstance().DownLoadManage.OnErrorInfo += DownLoadManage_OnErrorInfo;
                Gload.GetInstance().DownLoadManage.OnPauseDownloadEvent += DownLoadManage_OnPauseDownloadEvent;
                Gload.GetInstance().DownLoadManage.OnCurrentBitRateEvent += DownLoadManage_OnCurrentBitRateEvent;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        ///删除离线操作相关事件
        /// </summary>
        public void DownLoadDisposeEvent()
        {
            try
            {
                // Removing a handler that was never added has no effect, so this can run before
                // any registration, as StartDownLoadVideo and the Loaded path do.
                Gload.GetInstance().DownLoadManage.OnDownloadProgress -= DownLoadManage_OnDownloadProgress;
                Gload.GetInstance().DownLoadManage.OnDownloadCompleted -= DownLoadManage_OnDownloadCompleted;
                Gload.GetInstance().DownLoadManage.OnErrorInfo -= DownLoadManage_OnErrorInfo;
                Gload.GetInstance().DownLoadManage.OnPauseDownloadEvent -= DownLoadManage_OnPauseDownloadEvent;
                Gload.GetInstance().DownLoadManage.OnCurrentBitRateEvent -= DownLoadManage_OnCurrentBitRateEvent;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// The received count at the last progress event for this row, used to compute speed as the
        /// difference between events. It starts at 0, so the first event after the control is
        /// created counts all bytes received so far.
        /// </summary>
        private long previousReceiveBytes;
        /// <summary>
        /// 视频下载进度
        /// </summary>
        /// <param name="receiveBytes">已接收数据大小</param>
        /// <param name="totalBytes">视屏文件大小</param>
        /// <param name="classDetailId">课程标识id</param>
        private void DownLoadManage_OnDownloadProgress(long receiveBytes, long totalBytes, string classDetailId)
        {
            try
            {
                if (this.DownLoadJoint != null)
                {
                    // Events for other lessons are ignored, and an empty id never matches.
                    if (!string.IsNullOrEmpty(classDetailId) && this.DownLoadJoint.ClassDetailId == classDetailId)
                    {
                        // Invoke runs the update on the UI thread and does not return until the
                        // update is done.
                        this.Dispatcher.Invoke(() =>
                        {
                            // Speed is the byte difference since the last event, in KB, and is
                            // labelled per second. Example: previous 1048576 and now 3145728 give
                            // 2097152 / 1024 = 2048 KB; that is above 1024, so the text is 2048 /
                            // 1024 = 2.00Mb/s. A zero or negative difference leaves the old text.
                            double speed = (receiveBytes - previousReceiveBytes) / 1024.0;
                            if (speed > 1024)
                            {
                                this.txtDownloadSpeed.Text = (speed / 1024.0).ToString("0.00") + "Mb/s";
                            }
                            else if (speed > 0)
                            {
                                this.txtDownloadSpeed.Text = speed.ToString("0.00") + "kb/s";
                            }
                            previousReceiveBytes = receiveBytes;
                            // Maximum is set before Value on each event, because the bar keeps
                            // Value within its range.
                            DownloadProgress.Maximum = totalBytes;//文件大小
                            // A collapsed bar means this row is showing a download for the first
                            // time. The downloading look is set up once here, and the total size
                            // goes into the speed text until the next event writes a speed.
                            if (this.DownloadProgress.Visibility == Visibility.Collapsed)
                            {
                                this.IsDownloadState = true;
                                this.lblCourseName.Width = 300;
                                this.DownloadProgress.Visibility = System.Windows.Visibility.Visible;
                                this.lblDownloadSpeed.Visibility = System.Windows.Visibility.Visible;
                                // Prefixing "0" keeps the value of the digits. Example: totalBytes
                                // 5242880 becomes "05242880", which parses as 5242880 and shows
                                // 5.00Mb.
                                this.txtDownloadSpeed.Text = (double.Parse("0" + totalBytes) / 1024.0 / 1024.0).ToString("0.00") + "Mb";
                                this.txtDownloadSpeed.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ED5934"));
                                this.lblCourseName.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ED5934"));
                                this.lblDownloadSize.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ED5934"));//文件已下载大小
                                this.lblDefinition.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ED5934"));
                                this.UpdateDownloadButton(IsDownloadState);
                            }
                            else if (lblDownloadSize.Content == null)
                            {
                                // The branch above writes the size only into the speed text, so
                                // the size label is filled on a later event if nothing set it yet.
                                this.lblDownloadSize.Content = (double.Parse("0" + totalBytes) / 1024.0 / 1024.0).ToString("0.00") + "Mb";
                                this.lblDownloadSize.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ED5934"));
                            }
                            this.DownloadProgress.Value = receiveBytes;
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        ///视屏下载错误事件
        /// </summary>
        private void DownLoadManage_OnErrorInfo(int retcode, string msg, string classDetailId)
        {
            try
            {
                if (this.DownLoadJoint != null)
                {
                    if (this.DownLoadJoint.ClassDetailId == classDetailId)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            // The manager's message replaces the speed text and its tooltip. The
                            // row returns to the paused look, so the next click starts the
                            // download again.
                            this.txtDownloadSpeed.Text = msg;
                            this.txtDownloadSpeed.ToolTip = msg;
                            this.IsDownloadState = false;
                            this.UpdateDownloadButton(IsDownloadState);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 视屏下载完成
        /// </summary>
        /// <param name="flags">系列视频标识</param>
        /// <param name="status">是否下载成功</param>
        /// <param name="classDetailId">当前课程id</param>
        /// <param name="totalBytes">文件大小</param>
        private void DownLoadManage_OnDownloadCompleted(string flags, bool status, string classDetailId, long totalBytes)
        {
            try
            {
                if (this.DownLoadJoint != null)
                {
                    if (this.DownLoadJoint.ClassDetailId == classDetailId)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            // A failed download puts the row back to paused, as an error does.
                            if (!status)
                            {
                                this.IsDownloadState = false;
                                this.UpdateDownloadButton(IsDownloadState);
                                return;
                            }
                            // A totalBytes that is not positive keeps the size label already
                            // shown.
                            if (totalBytes > 0)
                            {
                                this.lblDownloadSize.Content = (double.Parse("0" + totalBytes) / 1024.0 / 1024.0).ToString("0.00") + "Mb";
                                this.lblDownloadSize.Foreground = new SolidColorBrush(
                                    (Color)ColorConverter.ConvertFromString("#ED5934"));
                            }
                            // Finished view: the play button replaces the download button, the
                            // progress and speed are hidden, the name widens and the texts turn
                            // gray.
                            this.IsDownloadState = true;
                            this.lblCourseName.Width = 450;
                            this.btnPlay.Visibility = System.Windows.Visibility.Visible;
                            this.btnDownload.Visibility = System.Windows.Visibility.Collapsed;
                            this.DownloadProgress.Visibility = System.Windows.Visibility.Collapsed;
                            this.lblDownloadSpeed.Visibility = System.Windows.Visibility.Collapsed;
                            // The gray here replaces the orange set just above, so a successful
                            // completion always ends with a gray size label.
                            this.lblDownloadSize.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#A0A0A0"));
                            this.lblCourseName.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#A0A0A0"));
                            this.lblDefinition.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#A0A0A0"));
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

        }
        /// <summary>
        /// 暂停下载事件
        /// </summary>
        private void DownLoadManage_OnPauseDownloadEvent(string classDetailId)
        {
            try
            {
                if (this.DownLoadJoint != null)
                {
                    if (this.DownLoadJoint.ClassDetailId == classDetailId)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            // A pause only restores the waiting text and the gray labels. The
                            // button icon is switched by PauseDownload, not here.
                            this.txtDownloadSpeed.Text = "等待下载";
                            this.txtDownloadSpeed.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ED5934"));
                            this.lblCourseName.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#A0A0A0"));
                            this.lblDownloadSize.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#A0A0A0"));
                            this.lblDefinition.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#A0A0A0"));
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void DownLoadManage_OnCurrentBitRateEvent(int inputBitRate, int realBitRate, string classDetailId)
        {
            try
            {
                if (this.DownLoadJoint != null)
                {
                    if (this.DownLoadJoint.ClassDetailId == classDetailId)
                    {
                        // The quality the manager actually uses is stored in BitRate for later
                        // start and delete calls. This happens even when the value is not one of
                        // the three known qualities, and in that case the label is cleared.
                        BitRate = realBitRate;
                        string clear = string.Empty;
                        switch (realBitRate)
                        {
                            case (int)EnumVideoQuality.标清:
                                clear = "标清";
                                break;
                            case (int)EnumVideoQuality.高清:
                                clear = "高清";
                                break;
                            case (int)EnumVideoQuality.超清:
                                clear = "超清";
                                break;
                        }
                        // BeginInvoke queues the label update without waiting for it, unlike the
                        // Invoke used by the other handlers.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            this.lblDefinition.Content = clear;
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        #endregion
        #region 视频下载开始与暂停操作

        /// <summary>
        /// 暂停下载
        /// </summary>
        public void PauseDownload()
        {
            try
            {
                // Nothing happens unless the manager reports this lesson as downloading.
                if (Gload.GetInstance().DownLoadManage != null && Gload.GetInstance().DownLoadManage.IsDownLoad(DownLoadJoint.ClassDetailId))
                {
                    // The button switches to the start icon before the pause request, so the UI
                    // shows the pause before OnPauseDownloadEvent arrives.
                    this.IsDownloadState = false;
                    this.UpdateDownloadButton(IsDownloadState);
                    Gload.GetInstance().DownLoadManage.PauseDownload(DownLoadJoint.ClassDetailId);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 开始下载视频
        /// </summary>
        public void StartDownLoadVideo()
        {
            try
            {
                // Attaches the handlers before the download is added so the first events are not
                // missed. Any already attached are detached first, so none is attached twice.
                this.DownLoadDisposeEvent();
                this.DownLoadRegistrationEvent();
                string directoryName = string.Empty;
                // directoryName starts empty here and is then discarded. The call matters for its
                // result and because it sets BitRate and the quality label.
                bool isExistence = this.IsVideoExistence(ref directoryName);
                if (DownLoadJoint != null)
                {
                    // A download is queued when the stored state is 未完成 or the file is missing. A
                    // finished record whose file exists gets its handlers attached but is not
                    // queued again.
                    if (DownLoadJoint.IsDownloadState == (int)EnumDownloadState.未完成
                        || isExistence == false)
                    {
                        this.IsDownloadState = true;
                        this.UpdateDownloadButton(IsDownloadState);
                        // A BitRate of 0 means no quality came from the file or from an event, so
                        // it is taken from DownLoadJoint.Clear. An unrecognised Clear leaves
                        // BitRate at 0, and 0 is passed on.
                        if (this.BitRate == 0)
                        {
                            SetDefinition();
                        }
                        // The lesson's id, name and video id, the chosen quality and the target
                        // path go to the manager, which then raises the events handled above.
                        Gload.GetInstance().DownLoadManage.AddDownLoadVideo(
                            this.JoinDetail.ClassDetailId,
                            this.JoinDetail.name,
                            this.JoinDetail.outerVideoId,
                            this.BitRate,
                            DownLoadJoint.VideoFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 删除下载
        /// </summary>
        public bool DeleteDownLoadVideo()
        {
            try
            {
                if (this.DownLoadJoint != null)
                {
                    // The delete call passes BitRate to the manager, so BitRate is filled from
                    // Clear if it is still unknown.
                    if (this.BitRate == 0)
                    {
                        SetDefinition();
                    }
                    bool isok = Gload.GetInstance().DownLoadManage.DeleteVideo(
                         DownLoadJoint.outerVideoId/*视频标识*/,
                         BitRate/*清晰度*/,
                         DownLoadJoint.VideoFilePath/*视频文件全路径*/,
                         DownLoadJoint.ClassDetailId/*课程id*/);
                    // The parent is notified through DeleteJointEvent, with this control as the
                    // argument, only after a successful delete.
                    if (isok)
                    {
                        if (DeleteJointEvent != null)
                        {
                            DeleteJointEvent(this);
                        }
                    }
                    // Returns the manager's result; it also returns false for a missing
                    // DownLoadJoint or any exception.
                    return isok;
                }
                return false;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return false;
            }

        }
        #endregion
        #region 辅助方法
        /// <summary>
        /// 文件是否存在
        /// </summary>
        private bool IsVideoExistence(ref string directoryName)
        {
            try
            {
                // The manager reports whether the file exists and may write BitRate and
                // directoryName through ref.
                bool isExistence = Gload.GetInstance().DownLoadManage.IsVideoExistence(
                     DownLoadJoint.outerVideoId/*视频标识*/,
                     DownLoadJoint.VideoFilePath/*视频文件全路径*/,
                     ref BitRate/*清晰度*/,
                     ref directoryName/*视频文件目录*/);
                if (isExistence)
                {
                    // For an existing file, the label shows the stored Clear text, whatever
                    // BitRate the manager returned.
                    this.lblDefinition.Content = DownLoadJoint.Clear;
                }
                else
                {
                    // For a missing file, the quality is taken from Clear, which overwrites
                    // BitRate when Clear is a known name.
                    SetDefinition();//设置清晰度
                }
                return isExistence;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return false;
            }
        }
        /// <summary>
        /// 设置清晰度类型
        /// </summary>
        private void SetDefinition()
        {
            try
            {
                // Maps the stored quality name to its EnumVideoQuality value and its label. Any
                // other text, including null, matches no case and changes nothing.
                switch (DownLoadJoint.Clear)
                {
                    case "标清":
                        BitRate = (int)EnumVideoQuality.标清;
                        this.lblDefinition.Content = "标清";
                        break;
                    case "高清":
                        BitRate = (int)EnumVideoQuality.高清;
                        this.lblDefinition.Content = "高清";
                        break;
                    case "超清":
                        BitRate = (int)EnumVideoQuality.超清;
                        this.lblDefinition.Content = "超清";
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 更新下载按钮背景图样式
        /// </summary>
        /// <param name="isDownloadState">下载标识</param>
        private void UpdateDownloadButton(bool isDownloadState)
        {
            try
            {
                // false shows the start image and true shows the pause image. Tag holds the
                // matching hover image path next to each normal image.
                if (!isDownloadState)
                {
                    //暂停下载(当前是暂停状态)
                    ImageBrush brush = new ImageBrush();
                    brush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/download_ico_play_min.png"));
                    this.btnDownload.Background = brush;
                    this.btnDownload.Tag = "/Resources/download_ico_play_min_hover.png";
                    this.btnDownload.ToolTip = "开始下载";
                }
                else
                {
                    //开始下载(当前是下载状态)
                    ImageBrush brush = new ImageBrush();
                    brush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/download_ico_pause_min.png"));
                    this.btnDownload.Background = brush;
                    this.btnDownload.Tag = "/Resources/download_ico_pause_min_hover.png";
                    this.btnDownload.ToolTip = "暂停下载";
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        #endregion
    }
}
