/*
 * Shows one lesson of a chapter as a button with its name and a play button. When the control
 * loads, it looks up the lesson's download record on a background task and shows the btnTips
 * marker only if the downloaded file exists and the download is complete. Clicking checks online
 * playback with the server when the network is up, closes any open player, hides the main window
 * and opens PlayVideoFrm for this lesson. SetPlayState, called by the parent chapter, colours the
 * row as the playing lesson or as an ordinary one. All properties must be set before Loaded,
 * because LoadCourseInfo reads DownloadList and CourseDetail then.
 */
using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.Service.API;
using Elrivio.wpf.Play.MessageBox;
using Elrivio.wpf.Play.PlayVideo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Elrivio.wpf.Play.ElrivioControl.MyClass.CourseDetails
{
    /// <summary>
    /// CourseJointControl.xaml 的交互逻辑
    /// </summary>
    public partial class CourseJointControl : UserControl
    {
        log4net.ILog logger = log4net.LogManager.GetLogger(typeof(CourseJointControl));
        /// <summary>
        /// Starts as an empty ClassDetail, so reads before the parent assigns a lesson do not hit
        /// null.
        /// </summary>
        private ClassDetail _courseDetail = new ClassDetail();

        public ClassDetail CourseDetail
        {
            get { return _courseDetail; }
            set
            {
                _courseDetail = value;
                // The name is written to the button as soon as the lesson is assigned; assigning
                // null throws here.
                btnCourseName.Content = _courseDetail.name;
            }
        }

        public ClassDetailList ClassDetailList { get; set; }

        public DateTime EndTime { get; set; }
        public List<DownloadItem> DownloadList { get; set; }

        public int ChapterIndex { get; set; }

        public int JointIndex { get; set; }

        public string MyClassName { get; set; }

        public string TeacherName { get; set; }

        public string YearTh { get; set; }

        public string ParentClassid { get; set; }

        public CourseJointControl()
        {
            InitializeComponent();
            RegistrationEvent();
        }

        /// <summary>
        /// 注册页面事件
        /// </summary>
        private void RegistrationEvent()
        {
            this.Loaded += CourseJointControl_Loaded;
            btnPlay.Click += BtnPlay_Click;
            btnCourseName.Click += BtnPlay_Click;
        }

        private void CourseJointControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadCourseInfo();
        }

        /// <summary>
        /// 加载内容
        /// </summary>
        public void LoadCourseInfo()
        {
            try
            {
                if (DownloadList != null)
                {
                    // The record lookup and file check run off the UI thread so that many rows do
                    // not block it. Each result is posted back through Dispatcher.Invoke.
                    Task.Run(() =>
                    {
                        // Records are matched on ClassDetailId, which the chapter fills in when it
                        // is missing, and the first match wins.
                        DownloadItem downLoadItem = DownloadList.FirstOrDefault(n => n.ClassDetailId == CourseDetail.ClassDetailId);
                        if (downLoadItem != null)
                        {
                            int bitRate = 0;
                            string directoryName = string.Empty;
                            // The marker needs both conditions: the video file is found for
                            // outerVideoId and the record's state is 下载完成. The bitRate and
                            // directoryName outputs are not used here.
                            if (Gload.GetInstance().DownLoadManage.IsVideoExistence(CourseDetail.outerVideoId, downLoadItem.VideoFilePath, ref bitRate, ref directoryName) && downLoadItem.IsDownloadState == (int)EnumDownloadState.下载完成)
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    this.btnTips.Visibility = Visibility.Visible;
                                });
                            }
                            else
                            {
                                this.Dispatcher.Invoke(() =>
                                {
                                    this.btnTips.Visibility = Visibility.Collapsed;
                                });
                            }

                        }
                        else
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                this.btnTips.Visibility = Visibility.Collapsed;
                            });
                        }
                    });
                }
                else
                {
                    // Without a download list, the marker is hidden directly on the UI thread.
                    btnTips.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 播放按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A lesson without an outerVideoId cannot be played and gets a message box
                // instead.
                if (!string.IsNullOrEmpty(CourseDetail.outerVideoId))
                {
                    string msg = string.Empty;
                    // flag starts as true, so when the network is down the server check is skipped
                    // and playback goes ahead.
                    bool flag = true;
                    //网络可用
                    if (CommFunction.IsNetworkAvailable(""))
                    {
                        //请求接口验证在线播放地址是否可用
                        flag = IocContainer.GetInstance().Resolve<ICourseApiService>().Repeat(ref msg, Gload.GetInstance().UserInfo);
                    }
                    if (!flag)
                    {
                        MessageBoxFrom mbox = new MessageBoxFrom();
                        mbox.Owner = Gload.GetInstance().MainFrm;
                        mbox.Msg = msg;

                        // If the student confirms the refusal message, the global re-login event is
                        // raised.
                        if (mbox.ShowDialog() == true)
                        {
                            GloadEvent.ReLoginEventHandle();
                        }
                    }
                    else
                    {
                        //开始加载课件
                        LoadProcessing.LoadProcessingFrm.Show(Gload.GetInstance().MainFrm, () =>
                        {
                            #region 关闭正在播放的窗体
                            // Wait blocks this lambda until the old player is closed and the main
                            // window is hidden, so the new player is created only afterwards.
                            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                if (Gload.GetInstance().CurrentPlayWindow != null)
                                {
                                    var playVideo = Gload.GetInstance().CurrentPlayWindow as PlayVideoFrm;
                                    if (playVideo != null)
                                    {
                                        // IsClose is set before MinClose and Close are called on
                                        // the old player.
                                        playVideo.IsClose = true;
                                        playVideo.MinClose();
                                        playVideo.Close();
                                    }
                                }
                                if (Gload.GetInstance().MainFrm != null)
                                {
                                    Gload.GetInstance().MainFrm.Visibility = Visibility.Collapsed;
                                }

                            })).Wait();
                            #endregion

                            // Not waited on; the player is shown once the dispatcher reaches this
                            // Background-priority item.
                            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                PlayVideoFrm playVideo = new PlayVideoFrm();
                                playVideo.ClassDetailList = ClassDetailList;
                                playVideo.CurrentPlayClass = this.CourseDetail;
                                playVideo.EndTime = EndTime;
                                playVideo.MyClassName = MyClassName;
                                playVideo.TeacherName = this.TeacherName;
                                playVideo.ParentClassid = ParentClassid;
                                playVideo.YearTh = YearTh;
                                playVideo.Show();
                            }));
                        }, "正在玩命的加载，请稍后...");
                    }
                }
                else
                {
                    MessageBoxFrom mbox = new MessageBoxFrom();
                    mbox.Owner = Gload.GetInstance().MainFrm;
                    mbox.Msg = "暂时不存在该教程视频";
                    mbox.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 设置课件状态
        /// </summary>
        /// <param name="courseId"></param>
        public void SetPlayState(string courseId)
        {
            try
            {
                //当前班级课件不是已播放的课件
                if (CourseDetail.dCourseId != courseId)
                {
                    ImageBrush background = new ImageBrush();
                    background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/list_ico_playBtn.png"));
                    btnPlay.Background = background;
                    btnCourseName.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#A0A0A0"));
                }
                //班级存在版本的课件
                else if (CourseDetail.dCourseId == courseId)
                {
                    // The playing lesson: the playing icon is shown and the name is highlighted in
                    // #ED5934.
                    ImageBrush background = new ImageBrush();
                    background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/list_ico_playingBtn.png"));
                    btnPlay.Background = background;
                    btnCourseName.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#ED5934"));
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
    }
}
