/*
 * Shows the checkbox for a course's intro video in the download picker. The owner sets the
 * properties before the control loads. LoadJoin labels the box from JoinDetail. When
 * DownloadCourseJoint is present, it also shows whether the file is on disk or still waiting, and
 * locks the box checked. User clicks and SetCheckbox both report the new state through
 * GloadEvent.DownLoadJointCheckedHandle, and GetIsChecked tells whether the intro is selected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Elrivio.Comm;
using Elrivio.Entity;

namespace Elrivio.wpf.Play.VideoDownload.Control
{
    /// <summary>
    /// DownLoadJointControl.xaml 的交互逻辑
    /// </summary>
    public partial class DownLoadJointControl : UserControl
    {
        #region Attribute
        private log4net.ILog logger = log4net.LogManager.GetLogger(typeof(DownLoadJointControl));
        #endregion

        #region Property
        /// <summary>
        /// Must be set before Loaded; a null value makes LoadJoin throw and log before anything is
        /// shown.
        /// </summary>
        public ClassDetail JoinDetail { get; set; }

        /// <summary>
        /// A non-null value means the intro already has a download entry, which locks the checkbox.
        /// </summary>
        public DownloadItem DownloadCourseJoint { get; set; }

        public string ChapterID { get; set; }

        public string ChapterName { get; set; }

        public int ChapterIndex { get; set; }

        public int Index { get; set; }

        public string ParentClassid { get; set; }
        #endregion

        public DownLoadJointControl()
        {
            InitializeComponent();
            RegistrationEvent();
        }

        #region EventHandler
        /// <summary>
        /// 页面事件注册
        /// </summary>
        private void RegistrationEvent()
        {
            this.Loaded += new RoutedEventHandler(DownLoadJointControl_Loaded);
            cboxJoin.Click += new RoutedEventHandler(CboxJoin_Click);
        }

        /// <summary>
        /// 页面加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownLoadJointControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadJoin();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 加载Join
        /// </summary>
        private void LoadJoin()
        {
            try
            {
                cboxJoin.Content = JoinDetail.name;
                if (DownloadCourseJoint != null)
                {
                    // An existing file shows the downloaded image; otherwise the "等待下载" text is
                    // shown in its place.
                    if (IsVideoExistence())
                    {
                        ImgDownLoad.Visibility = Visibility.Visible;
                        lblDownLoadMsg.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        lblDownLoadMsg.Visibility = Visibility.Visible;
                        ImgDownLoad.Visibility = Visibility.Collapsed;
                        lblDownLoadMsg.Content = "等待下载";
                    }
                    // A queued or finished intro is forced checked and disabled, so SetCheckbox
                    // leaves it alone because it only acts on enabled boxes.
                    cboxJoin.IsChecked = true;
                    cboxJoin.IsEnabled = false;
                    // The greyed text matches the disabled state set just above.
                    cboxJoin.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#B8B8B8"));
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 判断视频是否存在
        /// </summary>
        /// <returns></returns>
        private bool IsVideoExistence()
        {
            try
            {
                string filePath = string.Empty;
                // IsVideoExistence fills bitRate and filePath by ref, but only its return value is
                // used here.
                int bitRate = 1;
                bool isVideoExistence = Gload.GetInstance().DownLoadManage.IsVideoExistence(DownloadCourseJoint.outerVideoId, DownloadCourseJoint.VideoFilePath, ref bitRate, ref filePath);
                if (isVideoExistence)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // A lookup failure counts as not on disk, so the control shows the waiting text.
                return false;
            }
        }

        /// <summary>
        /// 简介列表被选事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CboxJoin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Click fires after the toggle, so IsChecked already holds the new state. The cast
                // relies on the box never being left indeterminate.
                GloadEvent.DownLoadJointCheckedHandle((bool)cboxJoin.IsChecked); //简介播放触发事件
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        #endregion

        #region Public
        /// <summary>
        /// 改变checkbox状态
        /// </summary>
        /// <param name="isChecked"></param>
        public void SetCheckbox(bool isChecked)
        {
            try
            {
                // Disabled boxes, which are the locked intros from LoadJoin, ignore outside
                // requests.
                if (cboxJoin.IsEnabled)
                {
                    if (cboxJoin.IsChecked != isChecked)
                    {
                        // Setting IsChecked from code does not raise Click, so the event is raised
                        // here by hand. It is raised only on a real change, and before the box is
                        // updated.
                        GloadEvent.DownLoadJointCheckedHandle(isChecked); //简介播放触发事件
                        cboxJoin.IsChecked = isChecked;

                    }
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        public bool GetIsChecked()
        {
            try
            {
                // An intro without an outerVideoId reports false whatever the box shows.
                if (!string.IsNullOrEmpty(JoinDetail.outerVideoId))
                {
                    return (bool)cboxJoin.IsChecked;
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
    }
}
