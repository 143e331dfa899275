/*
 * Renders one lesson row inside a chapter's panel. Clicking its button passes CourseDetail,
 * ChapterIndex and JoinIndex to GloadEvent.MenuJointPlayVideoHandle. On Loaded the row shows the
 * IsPlay marker when the lesson's outerVideoId matches the class playing in the current
 * PlayVideoFrm. SetPlayState lets other code move the marker later. MenuChapterControl sets the
 * three properties before adding the row to its panel.
 */
using Elrivio.Entity;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Elrivio.wpf.Play.PlayVideo.Control.Menu
{
    /// <summary>
    /// MenuJointControl.xaml 的交互逻辑
    /// </summary>
    public partial class MenuJointControl : UserControl
    {
        private log4net.ILog logger = log4net.LogManager.GetLogger(typeof(MenuJointControl));
        /// <summary>
        /// 课时信息
        /// </summary>
        public ClassDetail CourseDetail
        {
            get;
            set;
        }
        /// <summary>
        /// 课时所属章节索引
        /// </summary>
        public int ChapterIndex { get; set; }
        /// <summary>
        /// 课时索引
        /// </summary>
        public int JoinIndex { get; set; }
        public MenuJointControl()
        {
            InitializeComponent();
            RegistrationEvent();
        }
        /// <summary>
        /// 注册事件
        /// </summary>
        void RegistrationEvent()
        {
            this.Loaded += MenuJointControl_Loaded;
            btnCourseName.Click += BtnCourseName_Click;
        }

        /// <summary>
        /// The indices passed along are this row's chapter position and its lesson position within
        /// that chapter's MyClassDetail.
        /// </summary>
        private void BtnCourseName_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GloadEvent.MenuJointPlayVideoHandle(this.CourseDetail, ChapterIndex, JoinIndex);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void MenuJointControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CourseDetail != null)
                {
                    lblCourseName.Text = CourseDetail.name;
                    lblCourseName.ToolTip = CourseDetail.name;
                    var playVideoFrm = Gload.GetInstance().CurrentPlayWindow as PlayVideoFrm;
                    if (playVideoFrm != null)
                    {
                        var playingClass = playVideoFrm.CurrentPlayClass;
                        // The match is checked only while the marker is Hidden. A marker already
                        // made Visible, for example by SetPlayState, is therefore not cleared when
                        // the row is loaded again.
                        if (playingClass != null && IsPlay.Visibility == Visibility.Hidden)
                        {
                            SetPlayState(playingClass.outerVideoId == CourseDetail.outerVideoId);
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
        /// 设置播放状态
        /// </summary>
        /// <param name="isPlayState"></param>
        public void SetPlayState(bool isPlayState)
        {
            try
            {
                // Hidden, unlike Collapsed, keeps the marker's layout space. It is also the state
                // the Loaded check tests for.
                IsPlay.Visibility = isPlayState ? Visibility.Visible : Visibility.Hidden;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
    }
}
