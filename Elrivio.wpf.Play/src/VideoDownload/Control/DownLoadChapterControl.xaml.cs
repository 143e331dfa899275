/*
 * Shows one course chapter as a header checkbox above a stack of DownLoadJointControl lesson rows,
 * and keeps the header and rows in step. The host sets Chapter, DownloadCourseChapter and
 * backgroundColor before the control loads. On first load, the rows are built from
 * Chapter.MyClassDetail in lesson order, and each row is paired with its stored download record.
 * Clicking the header pushes its state to the rows, and the shared
 * GloadEvent.DownLoadJointCheckedEvent makes the header recount its rows after any lesson changes.
 * The host collects the checked rows through GetCheckedDownLoadJoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using log4net;
using Elrivio.Entity;

namespace Elrivio.wpf.Play.VideoDownload.Control
{
    /// <summary>
    /// DownLoadChapterControl.xaml 的交互逻辑
    /// </summary>
    public partial class DownLoadChapterControl : UserControl
    {
        ILog logger = LogManager.GetLogger(typeof(DownLoadChapterControl));

        /// <summary>
        /// 章节信息
        /// </summary>
        public ClassChapter Chapter { get; set; }

        /// <summary>
        /// 序号
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 章节下课程已下载的列表
        /// </summary>
        public List<DownloadItem> DownloadCourseChapter { get; set; }

        /// <summary>
        /// Colour of the row just above the next lesson row. The host seeds it with the header's
        /// colour, and LoadDownLoadJoint flips it for every row it adds, so the rows alternate
        /// between #EEEEEE and #FFFFFF.
        /// </summary>
        public string backgroundColor { get; set; } 

        public DownLoadChapterControl()
        {
            InitializeComponent();

            RegistrationEvent();
        }

        /// <summary>
        /// 注册页面事件
        /// </summary>
        private void RegistrationEvent()
        {
            //初始化数据
            this.Loaded += new RoutedEventHandler(DownLoadChapterControl_Loaded);
            //章节下载
            cboxItemChapter.Click += new RoutedEventHandler(CboxItemChapter_Click);
            //选择课程下载
            GloadEvent.DownLoadJointCheckedEvent += GloadEvent_DownLoadJointCheckedEvent;
            //移出界面后不再接收选择课程事件，重新加载时再注册
            this.Unloaded += (s, e) => GloadEvent.DownLoadJointCheckedEvent -= GloadEvent_DownLoadJointCheckedEvent;
        }

        /// <summary>
        /// 章节下载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CboxItemChapter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetCheckBox(cboxItemChapter.IsChecked.Value);
            }
            catch (Exception E)
            {
                logger.Error(E);
            }
        }

        /// <summary>
        /// 完成加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownLoadChapterControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Removing the handler before adding it leaves a single subscription, even though
                // the constructor already subscribed. Because Unloaded unsubscribes, a control
                // that is loaded again subscribes anew without receiving each event twice.
                GloadEvent.DownLoadJointCheckedEvent -= GloadEvent_DownLoadJointCheckedEvent;
                GloadEvent.DownLoadJointCheckedEvent += GloadEvent_DownLoadJointCheckedEvent;
                // The lessons are built only once, so loading the control again adds no rows.
                if (PanelControl.Children.Count == 0)
                {
                    this.LoadDownLoadJoint();
                }
            }
            catch (Exception E)
            {
                logger.Error(E);
            }
        }

        /// <summary>
        /// 加载章节课程
        /// </summary>
        private void LoadDownLoadJoint() 
        {
            try
            {
                if (Chapter != null)
                {
                    cboxItemChapter.Content = Chapter.ChapterName;
                    if (Chapter.MyClassDetail != null && Chapter.MyClassDetail.Count > 0)
                    {
                        // Lessons are sorted numerically by their orders text, so "10" follows
                        // "9". ToList evaluates every key before ForEach runs, so a non-numeric
                        // orders makes Convert throw before any row is added, and the catch logs
                        // it.
                        Chapter.MyClassDetail.OrderBy(x => Convert.ToInt32(x.orders)).ToList().ForEach(x =>
                        {
                            DownLoadJointControl item = new DownLoadJointControl();
                            // A lesson without a ClassDetailId gets one made from the chapter's
                            // ChapterID followed by its dCourseId. This key matches the lesson to
                            // stored records here and becomes the saved record's ClassDetailId.
                            x.ClassDetailId = x.ClassDetailId == null ? this.Chapter.ChapterID + x.dCourseId : x.ClassDetailId;
                            item.JoinDetail = x;
                            if (DownloadCourseChapter != null && DownloadCourseChapter.Count > 0)
                            {
                                // Null when this chapter's stored records have no entry with the
                                // same ClassDetailId.
                                item.DownloadCourseJoint = DownloadCourseChapter.FirstOrDefault(n => n.ClassDetailId == x.ClassDetailId);
                            }
                            
                            // Flips the stripe for each row. With backgroundColor seeded as
                            // #FFFFFF, the first row becomes #EEEEEE, the second #FFFFFF, the
                            // third #EEEEEE.
                            if (backgroundColor == "#FFFFFF")
                            {
                                item.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EEEEEE"));
                                backgroundColor = "#EEEEEE";
                            }
                            else
                            { 
                                item.Background =new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                                backgroundColor = "#FFFFFF";
                            }

                            item.ChapterID = Chapter.ChapterID;
                            item.ChapterName = Chapter.ChapterName;
                            item.ChapterIndex = Chapter.Order;

                            item.Index = Convert.ToInt32(x.orders);
                            // The panel and the whole control both grow by each row's height, so a
                            // chapter with three rows grows by three row heights.
                            PanelControl.Height += item.Height;
                            this.Height += item.Height;
                            PanelControl.Children.Add(item);
                        });

                        // When the number of lessons equals the number of stored records for this
                        // chapter, the chapter is treated as fully stored. The header is shown
                        // checked, disabled and greyed, so it can no longer be toggled.
                        if (Chapter.MyClassDetail.Count == DownloadCourseChapter.Count)
                        {
                            cboxItemChapter.IsChecked = true;
                            cboxItemChapter.IsEnabled = false;
                            cboxItemChapter.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#B8B8B8"));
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
        /// 设置下载课程状态
        /// </summary>
        /// <param name="isChecked"></param>
        public void SetCheckBox(bool isChecked)
        {
            try
            {
                // Pushes the state to every row. The header is only changed while it is enabled,
                // so a fully stored chapter stays checked.
                for (int i = 0; i < PanelControl.Children.Count; i++)
                {
                    DownLoadJointControl downLoadJointControl = PanelControl.Children[i] as DownLoadJointControl;
                    downLoadJointControl.SetCheckbox(isChecked);
                }
                if (cboxItemChapter.IsEnabled)
                {
                    cboxItemChapter.IsChecked = isChecked;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 获取要下载的课程列表
        /// </summary>
        /// <returns></returns>
        public List<DownLoadJointControl> GetCheckedDownLoadJoint()
        {
            try
            {
                List<DownLoadJointControl> downLoadJointControlList = new List<DownLoadJointControl>();
                // Rows are visited in panel order, which is the sorted lesson order.
                for (int i = 0; i < PanelControl.Children.Count; i++)
                {
                    DownLoadJointControl myDownLoadJointControl = PanelControl.Children[i] as DownLoadJointControl;
                    if (myDownLoadJointControl.GetIsChecked())
                    {
                        downLoadJointControlList.Add(myDownLoadJointControl);
                    }
                }
                return downLoadJointControlList;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return new List<DownLoadJointControl>();
            }
        }

        /// <summary>
        /// 选择课程下载
        /// </summary>
        /// <param name="isChecked"></param>
        private void GloadEvent_DownLoadJointCheckedEvent(bool isChecked)
        {
            try
            {
                // The isChecked argument is not used. Every subscribed chapter receives the shared
                // event for any lesson, so each chapter recounts its own rows. The header is
                // checked only when all rows are checked, so a chapter with no rows counts as
                // fully checked (0 equals 0).
                int checkedCount =0;
                for (int i = 0; i < PanelControl.Children.Count; i++)
                {
                    DownLoadJointControl myDownLoadJointControl = PanelControl.Children[i] as DownLoadJointControl;
                    if (myDownLoadJointControl.GetIsChecked())
                    {
                        checkedCount++;
                    }
                }

                if (checkedCount == PanelControl.Children.Count)
                {
                    cboxItemChapter.IsChecked = true;
                }
                else
                {
                    cboxItemChapter.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
    }
}
