/*
 * Renders one chapter row in the playback menu, with a collapsible panel of lesson rows. Lesson
 * rows are MenuJointControl instances built lazily from CourseChapter.MyClassDetail. Every path
 * that builds them first checks that the panel is empty, so they are built at most once per
 * instance. On Loaded the chapter opens itself if it holds the video the current PlayVideoFrm is
 * playing. Clicking the header toggles the chapter and raises TelescopicEvent with this control.
 * Unload, Open, LoadJoin and GetMenuJointControl let a parent collapse, expand or reach into a
 * chapter.
 */
using Elrivio.Entity;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Elrivio.wpf.Play.PlayVideo.Control.Menu
{
    /// <summary>
    /// MenuChapterControl.xaml 的交互逻辑
    /// </summary>
    public partial class MenuChapterControl : UserControl
    {
        private log4net.ILog logger = log4net.LogManager.GetLogger(typeof(MenuChapterControl));
        /// <summary>
        /// A new GUID per control instance, exposed read-only through CourseChapterGuid. Two rows
        /// for the same chapter get different values.
        /// </summary>
        private string _courseChapterGuid = Guid.NewGuid().ToString();

        /// <summary>
        /// Raised after each header click, once the toggle has been applied, with this control as
        /// the argument.
        /// </summary>
        public event Action<UserControl> TelescopicEvent;

        /// <summary>
        /// 章节信息
        /// </summary>
        public ClassChapter CourseChapter { get; set; }

        public string CourseChapterGuid
        {
            get
            {
                return _courseChapterGuid;
            }
        }
        /// <summary>
        /// 章节索引
        /// </summary>
        public int ChapterIndex { get; set; }
        public MenuChapterControl()
        {
            InitializeComponent();
            RegistrationEvent();
        }
        /// <summary>
        /// 注册事件
        /// </summary>
        void RegistrationEvent()
        {
            btnTelescopic.Click += BtnTelescopic_Click;
            this.Loaded += MenuChapterControl_Loaded;
        }

        private void MenuChapterControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadChapterInfo();

        }
        /// <summary>
        /// 加载章节信息
        /// </summary>
        private void LoadChapterInfo()
        {
            try
            {
                if (CourseChapter != null)
                {
                    lblTelescopic.Text = CourseChapter.ChapterName;
                    lblTelescopic.ToolTip = CourseChapter.ChapterName;
                    btnTelescopic.VerticalContentAlignment = VerticalAlignment.Center;
                    // Auto-expansion applies only when the current play window is a PlayVideoFrm.
                    // Otherwise the chapter stays collapsed.
                    var playVideoFrm = Gload.GetInstance().CurrentPlayWindow as PlayVideoFrm;
                    if (playVideoFrm != null)
                    {
                        var playingClass = playVideoFrm.CurrentPlayClass;
                        // Expands only when one of this chapter's lessons has the playing
                        // outerVideoId and no rows exist yet. WPF raises Loaded again whenever the
                        // control re-enters the visual tree, and the empty check keeps that second
                        // Loaded from adding rows twice. A null MyClassDetail throws here and the
                        // exception is logged.
                        if (playingClass != null && CourseChapter.MyClassDetail.Count > 0 && CourseChapter.MyClassDetail.Exists(x => x.outerVideoId == playingClass.outerVideoId)
                            && panelCourseJoint.Children.Count == 0)
                        {
                            LoadJoint();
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
        /// 打开章节下的课时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnTelescopic_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The toggle is applied before TelescopicEvent is raised, so handlers see the new
                // expanded or collapsed state.
                LoadJoin();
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
        /// 加载课时
        /// </summary>
        private void LoadJoint()
        {
            try
            {
                // The panel is shown and the arrow set to down before any rows are added. Rows are
                // appended without clearing, so callers check that the panel is empty first.
                this.panelCourse.Visibility = Visibility.Visible;
                this.chapterItemImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/video_list_ico_down.png"));
                // index gives each row its position in MyClassDetail. For example, three lessons
                // become rows with JoinIndex 0, 1 and 2, each carrying this chapter's
                // ChapterIndex.
                int index = 0;
                //加载数据至课时列表
                if (CourseChapter.MyClassDetail != null && CourseChapter.MyClassDetail.Count > 0)
                {
                    CourseChapter.MyClassDetail.ForEach(x =>
                    {

                        var jointMenu = new MenuJointControl();
                        jointMenu.CourseDetail = x;
                        jointMenu.ChapterIndex = this.ChapterIndex;
                        jointMenu.JoinIndex = index;
                        this.panelCourseJoint.Children.Add(jointMenu);
                        index++;
                    });
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        public void Unload()
        {
            try
            {
                //折叠
                if (this.panelCourse.Visibility == Visibility.Visible && panelCourseJoint.Children.Count > 0)
                {
                    // Collapses only an open chapter that has rows. An empty or already collapsed
                    // chapter is left unchanged.
                    this.chapterItemImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/video_list_ico_up.png"));
                    panelCourse.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 加载课时
        /// </summary>
        public void LoadJoin()
        {
            try
            {
                // Handles three cases. With no rows, it builds them and opens the panel. With open
                // rows, it collapses them and shows the up arrow. With collapsed rows, it reopens
                // them and shows the down arrow.
                if (panelCourseJoint.Children.Count == 0)
                {
                    LoadJoint();
                }
                else if (this.panelCourse.Visibility == Visibility.Visible)
                {
                    this.chapterItemImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/video_list_ico_up.png"));
                    this.panelCourse.Visibility = Visibility.Collapsed;
                }
                else if (this.panelCourse.Visibility == Visibility.Collapsed)
                {
                    this.chapterItemImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/video_list_ico_down.png"));
                    this.panelCourse.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        public void Open()
        {
            try
            {
                // Expands without building rows, so if none exist yet the panel opens empty.
                this.chapterItemImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/video_list_ico_down.png"));
                this.panelCourse.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        public MenuJointControl GetMenuJointControl(int jointIndex)
        {
            try
            {
                if (panelCourseJoint.Children.Count == 0)
                {
                    // Builds the rows through the click handler, which also raises
                    // TelescopicEvent. That handler does not read the null event args.
                    BtnTelescopic_Click(this.btnTelescopic, null);
                }
                // An index outside 0 to Count-1 throws, and the exception is logged and null
                // returned. The call also returns null, through as, for a child that is not a
                // MenuJointControl.
                return panelCourseJoint.Children[jointIndex] as MenuJointControl;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return null;
            }
        }
    }
}
