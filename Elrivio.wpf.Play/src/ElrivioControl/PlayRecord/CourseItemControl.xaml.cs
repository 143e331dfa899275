/*
 * Shows one play-history entry as a card and handles its two buttons. When the control loads, it
 * fills labels and a progress bar from PlayRecord, which the caller must set first. Delete asks
 * for confirmation, removes the record through IVideoPlayRecordService and swaps in a new
 * PlayRecordControl. Study runs the service calls on a worker thread behind the LoadProcessingFrm
 * overlay, then moves to the UI thread to find the record's video in the class detail, close any
 * open player, hide the main window and open a new PlayVideoFrm.
 */
using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.Service.API;
using Elrivio.Service.Business;
using Elrivio.wpf.Play;
using Elrivio.wpf.Play.LoadProcessing;
using Elrivio.wpf.Play.MessageBox;
using Elrivio.wpf.Play.PlayVideo;
using log4net;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Elrivio.wpf.Play.ElrivioControl.PlayRecord
{
    /// <summary>
    /// CourseItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class CourseItemControl : UserControl
    {
        private ILog logger = log4net.LogManager.GetLogger(typeof(CourseItemControl));

        /// <summary>
        /// Read by the Loaded handler and by both button handlers; the study handler also writes
        /// ChapterIndex and JointIndex back into it.
        /// </summary>
        public VideoPlayRecord PlayRecord { get; set; }

        public CourseItemControl()
        {
            InitializeComponent();
            RegistrationEvent();
        }

        private void RegistrationEvent()
        {
            this.Loaded += CourseItemControl_Loaded;
            btnDelete.Click += BtnDelete_Click;
            bntStudy.Click += BntStudy_Click;
        }

        void CourseItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no record, the labels keep their XAML content.
                if (this.PlayRecord != null)
                {
                    lblCourseName.Text = this.PlayRecord.MyClassName;
                    lblCourseName.ToolTip = this.PlayRecord.MyClassName;
                    lblTeacheName.Content = "主讲:" + this.PlayRecord.TeacherName;
                    lblYearTh.Content = "年份:" + this.PlayRecord.YearTh;
                    lblCourse.Content = this.PlayRecord.DcourseName;
                    // Both values are stored as whole seconds and read back as integers for the
                    // progress bar.
                    PlayRecordSchedule.Maximum = Convert.ToInt32(this.PlayRecord.VideoTime);
                    PlayRecordSchedule.Value = Convert.ToInt32(this.PlayRecord.Position);
                    // Percentage text is computed only for a positive position. Example: Position
                    // 90 and VideoTime 360 give 0.25, formatted as "25.00%". A position past the
                    // duration gives a ratio above 1, shown as "99%". So does a positive position
                    // over a zero duration, because the double division gives infinity.
                    if (Convert.ToInt32(this.PlayRecord.Position) > 0)
                    {
                        double scheduleNumber = Convert.ToDouble(this.PlayRecord.Position) / Convert.ToDouble(this.PlayRecord.VideoTime);
                        string schedule = string.Format("{0:0.00%}", scheduleNumber);
                        if (scheduleNumber > 1)
                        {
                            lblSchedule.Content = "99%";
                        }
                        else
                        {
                            lblSchedule.Content = schedule;
                        }
                    }
                    else
                    {
                        lblSchedule.Content = "0.00%";
                    }
                }
            }
            catch (Exception ex)
            {
                // A conversion or formatting failure is logged, and the labels stay as far as they
                // had been filled.
                logger.Error(ex);
            }

        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBoxFrom messageBox = new MessageBoxFrom();
                messageBox.Owner = Gload.GetInstance().MainFrm;
                messageBox.Msg = "确定要删除吗？";
                if (messageBox.ShowDialog() == true)
                {
                    string userid = Gload.GetInstance().UserInfo.UserId;
                    // Deletion is keyed on the signed-in user's id plus the record id converted to
                    // int; if the conversion fails, the catch below logs it and nothing is
                    // deleted.
                    IocContainer.GetInstance().Resolve<IVideoPlayRecordService>().Delete(userid, Convert.ToInt32(this.PlayRecord.Id));
                    // The current view is replaced with a new PlayRecordControl, rather than this
                    // card being removed from its parent.
                    GloadEvent.UserControlSwitchHandle(new PlayRecordControl());

                    Gload.GetInstance().NoticeDelstudylogService();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 播放课程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BntStudy_Click(object sender, RoutedEventArgs e)
        {
            // The lambda runs on a thread-pool thread started by LoadProcessingFrm, and the
            // overlay's modal dialog blocks the main window until the lambda returns.
            LoadProcessingFrm.Show(Gload.GetInstance().MainFrm, new Action(
                 () =>
                 {
                     try
                     {
                         string msg = string.Empty;
                         // Defaults to true, so with no network the check is skipped and playback
                         // proceeds. When online, Repeat decides the value and may fill msg.
                         bool isRepeat = true;
                         if (CommFunction.IsNetworkAvailable(""))
                         {
                             isRepeat = IocContainer.GetInstance().Resolve<ICourseApiService>().Repeat(ref msg, Gload.GetInstance().UserInfo);

                         }
                         // Fetched on the worker thread before isRepeat is acted on, so this call
                         // runs even when the check failed.
                         ClassDetailList classDetailList = IocContainer.GetInstance().Resolve<IClassDetailService>().GetDetail(Gload.GetInstance().UserInfo, this.PlayRecord.MyClassId, "0", this.PlayRecord.TeacherId);
                         // UI objects must be touched on the dispatcher thread. The trailing Wait
                         // blocks the worker until this block finishes, so the overlay stays open
                         // until the player is shown or a message is dismissed.
                         this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                         {
                             if (!isRepeat)
                             {
                                 MessageBoxFrom messageBox = new MessageBoxFrom();
                                 messageBox.Owner = Gload.GetInstance().MainFrm;
                                 messageBox.Msg = msg;
                                 // Confirming raises the re-login event; cancelling leaves the
                                 // current view as it is.
                                 if (messageBox.ShowDialog() == true)
                                 {
                                     GloadEvent.ReLoginEventHandle();
                                 }
                             }
                             else
                             {
                                 if (!string.IsNullOrEmpty(this.PlayRecord.OuterVideoId) && classDetailList != null)
                                 {
                                     ClassDetail playClass = new ClassDetail();
                                     // Scans chapters in order and stops at the first one holding
                                     // a lesson with a matching outerVideoId. Both stored indexes
                                     // are 1-based strings: a match at position 0 of the third
                                     // chapter gives ChapterIndex "3" and JointIndex "1".
                                     // playClass keeps the last FirstOrDefault result, so it is
                                     // null when no chapter matches, and it stays the new empty
                                     // ClassDetail when there are no chapters.
                                     for (int i = 0; i < classDetailList.MyClassChapter.Count; i++)
                                     {
                                         playClass = classDetailList.MyClassChapter[i].MyClassDetail.FirstOrDefault(x => x.outerVideoId == this.PlayRecord.OuterVideoId);

                                         if (playClass != null)
                                         {
                                             int jointIndex = classDetailList.MyClassChapter[i].MyClassDetail.FindIndex(k => k.outerVideoId == this.PlayRecord.OuterVideoId);
                                             this.PlayRecord.ChapterIndex = (i + 1).ToString();
                                             this.PlayRecord.JointIndex = (jointIndex + 1).ToString();
                                             break;
                                         }
                                     }
                                     // Disabled while the old player is closed and the new one is
                                     // built; re-enabled once Show returns.
                                     this.bntStudy.IsEnabled = false;
                                     #region 关闭播放器
                                     // Any player window already open is shut first: IsClose is
                                     // set and MinClose is called before Close.
                                     if (Gload.GetInstance().CurrentPlayWindow != null)
                                     {
                                         PlayVideoFrm playVideo = Gload.GetInstance().CurrentPlayWindow as PlayVideoFrm;
                                         if (playVideo != null)
                                         {
                                             playVideo.IsClose = true;
                                             playVideo.MinClose();
                                             playVideo.Close();
                                         }
                                     }
                                     #endregion

                                     if (Gload.GetInstance().MainFrm != null)
                                     {
                                         Gload.GetInstance().MainFrm.Visibility = Visibility.Hidden;
                                     }
                                     PlayVideoFrm playVideoFrm = new PlayVideoFrm();
                                     playVideoFrm.ClassDetailList = classDetailList;
                                     playVideoFrm.CurrentPlayClass = playClass;
                                     playVideoFrm.EndTime = this.PlayRecord.EndTime;
                                     playVideoFrm.MyClassName = this.PlayRecord.MyClassName;
                                     playVideoFrm.TeacherName = this.PlayRecord.TeacherName;
                                     playVideoFrm.YearTh = this.PlayRecord.YearTh;
                                     playVideoFrm.Position = this.PlayRecord.Position;
                                     playVideoFrm.ParentClassid = this.PlayRecord.ParentClassid;
                                     playVideoFrm.Show();
                                     this.bntStudy.IsEnabled = true;
                                 }
                                 else
                                 {
                                     // Reached when the record has no outer video id or the class
                                     // detail came back null.
                                     MessageBoxFrom messageBox = new MessageBoxFrom();
                                     messageBox.Owner = Gload.GetInstance().MainFrm;
                                     messageBox.Msg = "暂时不存在该教程视频";
                                     messageBox.ShowDialog();
                                 }
                             }
                         })).Wait();

                     }
                     catch (Exception ex)
                     {
                         // Failures in Repeat or GetDetail are logged here, and the lambda still
                         // returns, which lets the overlay close.
                         logger.Error(ex);
                     }
                 }), "正在玩命的加载，请稍后...");

        }
    }
}
