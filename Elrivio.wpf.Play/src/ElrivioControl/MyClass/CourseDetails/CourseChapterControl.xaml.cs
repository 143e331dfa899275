/*
 * Shows one chapter of a class as a button that expands or collapses its list of lessons, with one
 * CourseJointControl row per lesson. Lesson rows are built only when the chapter first opens: on
 * Loaded for the chapter with Index 0, otherwise on the first click or on a play-state update.
 * Each toggle raises TelescopicEvent so the parent can collapse the other chapters through Unload.
 * While the control is loaded, it listens to the static GloadEvent.UpdateClassListEvent to mark
 * the playing lesson and to keep open only chapters that contain it. The public properties must be
 * set before Loaded, because they are read then and copied into every lesson row.
 */
using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.wpf.Play.LoadProcessing;
using Elrivio.wpf.Play.MessageBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Elrivio.wpf.Play.ElrivioControl.MyClass.CourseDetails
{
    /// <summary>
    /// CourseChapterControl.xaml 的交互逻辑
    /// </summary>
    public partial class CourseChapterControl : UserControl
    {
        log4net.ILog logger = log4net.LogManager.GetLogger(typeof(CourseChapterControl));

        /// <summary>
        /// 伸缩事件
        /// </summary>
        public event Action<UserControl> TelescopicEvent;

        /// <summary>
        /// Created once per instance; the parent compares this string to tell the chapter that
        /// raised TelescopicEvent from the others.
        /// </summary>
        private string _courseChapterGuid = Guid.NewGuid().ToString();
        /// <summary>
        /// CourseChapterGuid
        /// </summary>
        public string CourseChapterGuid
        {
            get { return _courseChapterGuid; }
        }

        /// <summary>
        /// Position in the parent's chapter list. Zero makes the chapter expand on load, and the
        /// value is passed to each lesson as ChapterIndex.
        /// </summary>
        public int Index { get; set; }

        public ClassChapter CourseChapter { get; set; }

        public ClassDetailList ClassDetailList { get; set; }

        /// <summary>
        /// Kept as text and parsed with DateTime.Parse for each lesson row, so it must be a
        /// parseable date whenever lessons are built.
        /// </summary>
        public string EndTime { get; set; }

        /// <summary>
        /// The parent's list reference, handed unchanged to every lesson row for its
        /// downloaded-marker lookup.
        /// </summary>
        public List<DownloadItem> DownloadList { get; set; }

        public string MyClassName { get; set; }

        public string TeacherName { get; set; }

        public string YearTh { get; set; }

        public string ParentClassid { get; set; }

        /// <summary>
        /// 课件是否已加载（行在后台优先级排队添加）
        /// </summary>
        private bool isJointLoaded = false;

        public CourseChapterControl()
        {
            InitializeComponent();
            RegistrationEvent();
        }
        /// <summary>
        /// 注册页面事件
        /// </summary>
        private void RegistrationEvent()
        {
            this.Loaded += CourseChapterControl_Loaded;
            this.Unloaded += CourseChapterControl_Unloaded;
            // The chapter title button and the arrow image share one handler, so clicking either
            // one toggles the chapter.
            btnTelescopic.Click += BtnTelescopic_Click;
            chapterItemImage.Click += BtnTelescopic_Click;
        }


        private void CourseChapterControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding keeps one subscription to the static event per instance, even
            // if Loaded is raised again on the same control.
            GloadEvent.UpdateClassListEvent -= GloadEvent_UpdateClassListEvent;
            GloadEvent.UpdateClassListEvent += GloadEvent_UpdateClassListEvent;
            // Runs again on every Loaded, so the title is refreshed each time the control enters
            // the tree.
            LoadChapterInfo();
        }

        private void CourseChapterControl_Unloaded(object sender, RoutedEventArgs e)
        {
            //释放静态事件，控件离开页面后可被回收
            GloadEvent.UpdateClassListEvent -= GloadEvent_UpdateClassListEvent;
        }

        /// <summary>
        /// 加载章节内容
        /// </summary>
        private void LoadChapterInfo()
        {
            try
            {
                // A null CourseChapter throws here; the exception is only logged and the button
                // stays empty.
                btnTelescopic.Content = CourseChapter.ChapterName;
                btnTelescopic.VerticalContentAlignment = VerticalAlignment.Center;
                // Only the first chapter expands on its own; the other chapters wait for a click
                // or an update event.
                if (Index == 0)
                {
                    LoadJoint();
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
        /// <summary>
        /// 伸缩按钮单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnTelescopic_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The first click on an unloaded chapter loads and expands it instead of toggling,
                // because lessons are created only on demand.
                if (!isJointLoaded)
                {
                    LoadJoint();
                }
                else
                {
                    // Arrow images follow the state: the right arrow means collapsed and the down
                    // arrow means expanded.
                    if (panelCourse.Visibility == Visibility.Visible)
                    {
                        ImageBrush background = new ImageBrush();
                        background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/com_list_ico_right.png"));
                        chapterItemImage.Background = background;
                        panelCourse.Visibility = Visibility.Collapsed;
                    }
                    else if (panelCourse.Visibility == Visibility.Collapsed)
                    {
                        ImageBrush background = new ImageBrush();
                        background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/com_list_ico_down.png"));
                        chapterItemImage.Background = background;
                        panelCourse.Visibility = Visibility.Visible;
                    }
                }
                // Raised after both the first load and a toggle, so the parent collapses sibling
                // chapters in either case.
                if (TelescopicEvent != null)
                {
                    TelescopicEvent(this);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 加载章节下课件信息
        /// </summary>
        private void LoadJoint()
        {
            try
            {
                isJointLoaded = true;
                // Opening the chapter always shows the panel and sets the down arrow, even when
                // the chapter has no lessons.
                panelCourse.Visibility = Visibility.Visible;
                ImageBrush background = new ImageBrush();
                background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/com_list_ico_down.png"));
                chapterItemImage.Background = background;
                int jointIndex = 0;

                //班级存在章节
                if (CourseChapter.MyClassDetail != null && CourseChapter.MyClassDetail.Count > 0)
                {
                    try
                    {
                        // Orders are compared as integers, so "2", "10", "9" sort to 2, 9, 10
                        // rather than in text order. A non-numeric order throws in ToList before
                        // any row is queued, and the inner catch logs it.
                        foreach (ClassDetail item in CourseChapter.MyClassDetail.OrderBy(x => Convert.ToInt32(x.orders)).ToList())
                        {
                            #region 加载课件结点（此处主要防止卡顿）
                            // Each lesson row is queued at Background priority rather than built
                            // inline, so a long chapter fills in gradually without blocking the UI
                            // thread. The rows therefore appear only after this method returns,
                            // and the child count is still zero at that point, so callers test
                            // isJointLoaded instead.
                            this.panelCourseJoint.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                CourseJointControl courseJointControl = new CourseJointControl();
                                // A missing ClassDetailId is filled in on the shared lesson object
                                // by joining the chapter ID and dCourseId, for example "C1" and
                                // "88" give "C188". The lesson row uses this value to find its
                                // download record.
                                item.ClassDetailId = item.ClassDetailId ?? this.CourseChapter.ChapterID + item.dCourseId;
                                courseJointControl.CourseDetail = item;
                                courseJointControl.ParentClassid = ParentClassid;
                                // This body runs later on the dispatcher, outside both try blocks
                                // of LoadJoint.
                                courseJointControl.EndTime = DateTime.Parse(EndTime);
                                courseJointControl.ChapterIndex = this.Index;
                                courseJointControl.JointIndex = jointIndex;
                                courseJointControl.MyClassName = MyClassName;
                                courseJointControl.YearTh = YearTh;
                                courseJointControl.TeacherName = TeacherName;
                                courseJointControl.ClassDetailList = ClassDetailList;
                                courseJointControl.DownloadList = DownloadList;
                                panelCourseJoint.Children.Add(courseJointControl);
                            }));
                            #endregion
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Error(e);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 关闭伸缩
        /// </summary>
        public void Unload()
        {
            try
            {
                if (panelCourse.Visibility == Visibility.Visible && this.panelCourseJoint.Children.Count > 0)
                {
                    ImageBrush background = new ImageBrush();
                    background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/com_list_ico_right.png"));
                    chapterItemImage.Background = background;
                    panelCourse.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Hides this chapter unless one of its lessons has the given dCourseId, and has every
        /// lesson row restyle itself as playing or not playing.
        /// </summary>
        private void GloadEvent_UpdateClassListEvent(ClassDetail courseDetail)
        {
            try
            {
                // An unloaded chapter is loaded first so its lessons can be checked. The rows are
                // added later by the dispatcher, so this pass is queued again behind them.
                if (!isJointLoaded)
                {
                    LoadJoint();
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => GloadEvent_UpdateClassListEvent(courseDetail)));
                    return;
                }
                // The chapter is collapsed first and reopened only when a match is found. Across
                // all chapters, this leaves open only those that contain the playing lesson.
                panelCourse.Visibility = Visibility.Collapsed;
                for (int i = 0; i < panelCourseJoint.Children.Count; i++)
                {
                    CourseJointControl courseJointControl = panelCourseJoint.Children[i] as CourseJointControl;
                    if (courseJointControl != null)
                    {
                        // Each row compares the id itself: the matching row turns orange with the
                        // playing icon, and the rest turn grey.
                        courseJointControl.SetPlayState(courseDetail.dCourseId);
                    }
                    if (courseJointControl.CourseDetail.dCourseId == courseDetail.dCourseId)
                    {
                        panelCourse.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
    }
}
