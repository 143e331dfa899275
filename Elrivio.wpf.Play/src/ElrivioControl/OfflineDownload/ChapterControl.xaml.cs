/*
 * Shows one chapter of offline download items as a list that expands and collapses. The panel's
 * child count and visibility hold its state: never built, shown, or hidden with items kept.
 * Building the list first replaces DownloadList from IDownloadItemService, using the first entry's
 * class and teacher ids. It then adds one JointControl per item of this chapter and sums their
 * heights into the shared height field. Deleting an item removes it from the store and the panel,
 * and the last deletion hands the whole chapter to the owner through DeleteChapterEvent.
 */
using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.Service.Business;
using Elrivio.wpf.Play.LoadProcessing;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace Elrivio.wpf.Play.ElrivioControl.OfflineDownload
{
    /// <summary>
    /// ChapterControl.xaml 的交互逻辑
    /// </summary>
    public partial class ChapterControl : UserControl
    {
        ILog logger = LogManager.GetLogger(typeof(ChapterControl));

        /// <summary>
        /// Total of the item controls' Height values from the latest build, which the rebuild
        /// branch of the toggle assigns to panelCourseJoint; Unload also writes the panel's
        /// measured height here.
        /// </summary>
        double height = 0;
        /// <summary>
        /// A new value for each instance, fixed for its lifetime and not taken from ChapterID.
        /// </summary>
        string _courseChapterGuid = Guid.NewGuid().ToString();
        /// <summary>
        /// 伸缩事件
        /// </summary>
        public event Action<UserControl> TelescopicEvent;
        /// <summary>
        /// 删除章事件
        /// </summary>
        public event Action<ChapterControl> DeleteChapterEvent;
        /// <summary>
        /// 唯一编号
        /// </summary>
        public string CourseChapterGuid
        {
            get { return _courseChapterGuid; }
        }
        /// <summary>
        /// 下标
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// 章ID
        /// </summary>
        public string ChapterID { get; set; }
        /// <summary>
        /// 章名称
        /// </summary>
        public string ChapterName { get; set; }
        /// <summary>
        /// 章下载列表项
        /// </summary>
        public List<DownloadItem> DownloadList { get; set; }

        public ChapterControl()
        {
            InitializeComponent();
            //注册事件
            RegistrationEvent();
        }
        /// <summary>
        /// 注册事件
        /// </summary>
        void RegistrationEvent()
        {
            //加载控件
            this.Loaded += ChapterControl_Loaded;
            //telescopic
            this.btnChapter.Click += btnChapter_Click;
            // The arrow image button runs the same toggle as the chapter title button.
            this.btnItemImage.Click += btnChapter_Click;
        }

        private void ChapterControl_Loaded(object sender, RoutedEventArgs e)
        {
            btnChapter.Content = ChapterName;
            // Only the chapter at index 0 is built on load; the others stay empty until clicked,
            // which sends them into the first branch of the toggle.
            if (Index == 0)
            {
                LoadJoint();
            }
        }

        /// <summary>
        /// 伸缩事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btnChapter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Three states: never built, so build; shown, so collapse; hidden, so rebuild from
                // the store and expand to the summed item height.
                if (panelCourseJoint.Children.Count == 0)
                {
                    LoadJoint();
                }
                else if (panelCourseJoint.Visibility == Visibility.Visible)
                {
                    CourseJointHidden();
                }
                else if (panelCourseJoint.Visibility == Visibility.Hidden)
                {
                    // LoadJoint only appends, so the old item controls must be cleared first or
                    // every item would appear twice.
                    panelCourseJoint.Children.Clear();
                    LoadJoint();
                    ImageBrush background = new ImageBrush();
                    background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/com_list_ico_down.png"));
                    btnItemImage.Background = background;
                    panelCourseJoint.Visibility = Visibility.Visible;
                    // height was just recomputed by LoadJoint, so the panel gets exactly the
                    // summed height of the new items.
                    panelCourseJoint.Height = height;
                    panelCourse.Visibility= Visibility.Visible;
                }
                // Raised after every branch, including the first build, so the owner learns of
                // each size change.
                if(TelescopicEvent!=null)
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
        /// 章下属控件不可视
        /// </summary>
        void CourseJointHidden()
        {
            try
            {
                ImageBrush background = new ImageBrush();
                background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/com_list_ico_right.png"));
                btnItemImage.Background = background;
                // Hidden with height 0 keeps the items in the panel, so the next click takes the
                // rebuild branch rather than the first-build one.
                panelCourseJoint.Visibility = Visibility.Hidden;
                panelCourse.Visibility = Visibility.Collapsed;
                panelCourseJoint.Height = 0;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 装载下载节点
        /// </summary>
        void LoadJoint()
        {
            try
            {
                // Runs before the item controls are built; if it throws, the catch below logs the
                // error and no items are added.
                LoadDownloadItemList();
                ImageBrush background = new ImageBrush();
                background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/com_list_ico_down.png"));
                btnItemImage.Background = background;
                // Only items of this chapter are shown, in ascending Orders; each item control
                // still receives the whole list. The height is summed afresh for each build.
                height = 0;
                DownloadList.Where(x => x.ChapterID == ChapterID).OrderBy(x=>x.Orders).ToList().ForEach(x => {
                    JointControl jointControl = new JointControl();
                    jointControl.DownLoadJoint = x;
                    jointControl.DownloadList = DownloadList;
                    // Each item's delete request comes back to this control, which removes it from
                    // both the store and the panel.
                    jointControl.DeleteJointEvent += UserControl_DeleteJointEvent;
                    panelCourseJoint.Children.Add(jointControl);
                    height += jointControl.Height;
                });
                
                // Only the outer panel is made visible here; the visibility of panelCourseJoint is
                // left as it was.
                panelCourse.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 删除下载项
        /// </summary>
        /// <param name="userControl">要被删除的Item项</param>
        void UserControl_DeleteJointEvent(JointControl userControl)
        {
            try
            {
                // The store row goes first; if that call throws, the item stays on screen and the
                // error is only logged.
                IocContainer.GetInstance().Resolve<IDownloadItemService>().DeleteById(userControl.DownLoadJoint.Id);
                panelCourseJoint.Children.Remove(userControl);
                // The height is reduced only when the panel holds a positive height, e.g. 240 with
                // a 60-high item leaves 180; while it is unset or 0 this step does nothing.
                if (panelCourseJoint.Height > 0)
                {
                    panelCourseJoint.Height = panelCourseJoint.Height - userControl.Height;
                }
                // Removing the last item raises DeleteChapterEvent so the owner can drop the empty
                // chapter.
                if (panelCourseJoint.Children.Count == 0 && DeleteChapterEvent != null)
                {
                    DeleteChapterEvent(this);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 卸载数据
        /// </summary>
        public void Unload()
        {
            try
            {
                // Acts only on an expanded chapter that has items.
                if (panelCourseJoint.Visibility == Visibility.Visible&&panelCourseJoint.Children.Count>0)
                {
                    height = panelCourseJoint.DesiredSize.Height;
                    ImageBrush background = new ImageBrush();
                    background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/com_list_ico_right.png"));
                    btnItemImage.Background = background;
                    // Gives the same hidden state as CourseJointHidden, with the items kept, so a
                    // later click rebuilds them.
                    panelCourseJoint.Visibility = Visibility.Hidden;
                    panelCourse.Visibility = Visibility.Collapsed;
                    panelCourseJoint.Height = 0;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 获取所有下载数据DownloadItem
        /// </summary>
        public List<JointControl> GetALLDownloadJoint()
        {
            try
            {
                // A chapter that was never built is built and then hidden at once, so its items
                // exist without being shown and the next click takes the rebuild branch.
                if(panelCourseJoint.Children.Count==0)
                {
                    LoadJoint();
                    CourseJointHidden();
                }
                List<JointControl> downloadJointList = new List<JointControl>();
                for (int i = 0; i < panelCourseJoint.Children.Count; i++)
                {
                    // Children that are not a JointControl are left out of the result.
                    JointControl jointControl = panelCourseJoint.Children[i] as JointControl;
                    if (jointControl != null)
                    {
                        downloadJointList.Add(jointControl);
                    }
                }
                return downloadJointList;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // On error an empty list is returned, never null.
                return new List<JointControl>();
            }
        }
        /// <summary>
        /// 加载数据
        /// </summary>
        void LoadDownloadItemList()
        {
            string myClassId = "";
            string teacherId = "";
            // With an empty list, both ids stay empty strings and are passed to the query
            // unchanged.
            if (DownloadList.Count > 0)
            {
                myClassId = DownloadList[0].MyClassId;
                teacherId = DownloadList[0].TeacherId;
            }
            // The query result replaces the whole DownloadList, filtered by the user id of the
            // download manager.
            DownloadList = IocContainer.GetInstance().Resolve<IDownloadItemService>().GetByMyClassIdAndTeacherID(myClassId, teacherId, Gload.GetInstance().DownLoadManage.userInfo.UserId);
        }

    }
}
