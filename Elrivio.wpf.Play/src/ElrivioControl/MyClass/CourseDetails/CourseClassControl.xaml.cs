/*
 * Builds the detail page for one class. When the control loads, it fetches the class details and
 * the user's download records under a loading prompt. It then fills the header (cover image, name,
 * year, teacher, lesson count, end date) and adds one CourseChapterControl per chapter, or shows
 * an empty placeholder instead. The buttons switch to another teacher or year and reload, open the
 * download dialog after a one-time agreement, open the exercise page in a browser, or clear the
 * cached details and reload. Chapter toggles come back through TelescopicEvent so that only one
 * chapter stays expanded. ClassDetailList and downloadList are filled by LoadCourseInfo and read
 * by the buttons and the chapter rows.
 */
using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.Service.API;
using Elrivio.Service.Business;
using Elrivio.wpf.Play.Agreement;
using Elrivio.wpf.Play.LoadProcessing;
using Elrivio.wpf.Play.MessageBox;
using Elrivio.wpf.Play.SwitchVersion;
using Elrivio.wpf.Play.VideoDownload;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Elrivio.wpf.Play.ElrivioControl.MyClass.CourseDetails
{
    /// <summary>
    /// CourseClassControl.xaml 的交互逻辑
    /// </summary>
    public partial class CourseClassControl : UserControl
    {
        log4net.ILog logger = log4net.LogManager.GetLogger(typeof(CourseClassControl));
        /// <summary>
        /// Stays null until a load succeeds, and also when the service returns nothing. The
        /// download handler returns early in that case.
        /// </summary>
        private ClassDetailList ClassDetailList;
        /// <summary>
        /// 释放GDI位图句柄
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// "0" is the default for the three id properties. loadDownloadInfo treats a MyClassId of
        /// "0" as unset.
        /// </summary>
        private string _id = "0";
        public string Id
        {get{ return _id; }set{_id = value;}}

        private string _teacherId = "0";
        public string TeacherId
        {get{ return _teacherId; }set{_teacherId = value;}}

        public string EndTime { get; set; }

        private string _myClassId = "0";
        public string MyClassId
        {get{ return _myClassId; }set{_myClassId = value;}}


        public string ParentClassid { get; set; }

        public string MyClassName { get; set; }

        /// <summary>
        /// Replaced as a whole by loadDownloadInfo; each chapter row keeps the reference it was
        /// given when it was created.
        /// </summary>
        private List<DownloadItem> downloadList = new List<DownloadItem>();

        public CourseClassControl()
        {
            InitializeComponent();
            RegistrationEvent();
        }

        /// <summary>
        /// 注册页面事件
        /// </summary>
        private void RegistrationEvent()
        {
            this.Loaded += CourseClassControl_Loaded;
            btnSwitchVersion.Click += BtnSwitchVersion_Click;
            btnDownload.Click += BtnDownload_Click;
            btnExercises.Click += BtnExercises_Click;
            Refresh.Click += Refresh_Click;
        }

        private void CourseClassControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Every Loaded reloads everything, so returning to this page fetches the details again
            // and rebuilds the chapters.
            LoadCourseInfo();
        }
        /// <summary>
        /// 下载课件事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnDownload_Click(object sender, RoutedEventArgs e)
        {
            //判断网络是否可用
            if (!CommFunction.IsNetworkAvailable(""))
            {
                MessageBoxFrom mbox = new MessageBoxFrom();
                mbox.Owner = Gload.GetInstance().MainFrm;
                mbox.Msg = "互联网连接错误，无法下载" + MyClassName + "班级教程";
                mbox.ShowDialog();
                return;
            }
            //没有班级内容时无可下载
            if (ClassDetailList == null)
            {
                return;
            }

            // IsDown acts as a 0/1 flag, and any non-zero value counts as already agreed. After
            // the student accepts, the flag is set to 1 and saved through the service, so the
            // agreement dialog is not shown again. If the student declines, nothing happens.
            if (!Convert.ToBoolean(ClassDetailList.IsDown))
            {
                SafeguardAgreement safeguardAgreement = new SafeguardAgreement();
                safeguardAgreement.Owner = Gload.GetInstance().MainFrm;
                safeguardAgreement.MyclassId = ClassDetailList.MyClassId;
                //弹出学员自律守则 同意后为学员班获取下载视频权限
                if ((bool)safeguardAgreement.ShowDialog())
                {
                    ClassDetailList.IsDown = 1;
                    IocContainer.GetInstance().Resolve<IClassDetailService>().UpdateCourseDetail(ClassDetailList);
                    ShowVideoDownload();
                }
            }
            else
            {
                ShowVideoDownload();
            }
        }

        /// <summary>
        /// Requires a loaded ClassDetailList and an EndTime that DateTime.Parse accepts.
        /// </summary>
        private void ShowVideoDownload()
        {
            VideoDownloadFrm videoDownloadFrm = new VideoDownloadFrm();
            videoDownloadFrm.MyClassId = ClassDetailList.Id;
            videoDownloadFrm.TeacherId = TeacherId;
            videoDownloadFrm.Owner = Gload.GetInstance().MainFrm;
            // When the loaded details belong to a different class id than Id, the name passed into
            // this control is shown instead of the details' own name. LoadChapter uses the same
            // rule.
            videoDownloadFrm.MyClassName = ClassDetailList.MyClassId != Id ? MyClassName : ClassDetailList.MyClassName;
            videoDownloadFrm.ParentClassid = ParentClassid;
            videoDownloadFrm.TeacherName = ClassDetailList.TeacherName;
            videoDownloadFrm.EndTime = DateTime.Parse(EndTime);
            // The confirmation with a link to the download list appears only when the download
            // dialog returns true.
            if (videoDownloadFrm.ShowDialog() == true)
            {
                DownloadMsgFrm downloadMsg = new DownloadMsgFrm();
                downloadMsg.Msg = videoDownloadFrm.Msg;
                downloadMsg.IsSeeList = true;
                downloadMsg.Owner = Gload.GetInstance().MainFrm;
                downloadMsg.ShowDialog();
            }
        }

        /// <summary>
        /// 加载班级内容
        /// </summary>
        private void LoadCourseInfo()
        {
            try
            {
                // Old chapter rows are cleared first, so a reload after a version switch or
                // refresh does not stack chapters.
                panelChapter.Children.Clear();
                //显示加载提示框
                LoadProcessingFrm.Show(Gload.GetInstance().MainFrm, () =>
                {
                    // The lambda runs under LoadProcessingFrm.Show while the loading prompt is up,
                    // and every control change inside it goes through Dispatcher.
                    ClassDetailList = IocContainer.GetInstance().Resolve<IClassDetailService>().GetDetail(Gload.GetInstance().UserInfo, Id, MyClassId, TeacherId);
                    if (ClassDetailList != null)
                    {
                        // Download records are fetched before the chapters are built, so the new
                        // chapter rows get the updated list.
                        loadDownloadInfo();
                        // Invoke is synchronous, so the lambda returns only after the header and
                        // chapters are in place.
                        this.Dispatcher.Invoke(() =>
                        {
                            if (ClassDetailList != null)
                            {
                                //班级图片
                                System.Drawing.Image classImageContent = ClassImage.GetClassImage(Gload.GetInstance().UserInfo.UserId, ClassDetailList.MyClassId, ClassDetailList.Coverpic);
                                if (classImageContent != null)
                                {
                                    var bitmap = new Bitmap(classImageContent);
                                    // The System.Drawing cover image is turned into a WPF
                                    // BitmapSource through a GDI bitmap handle, because
                                    // Image.Source accepts only WPF image types. The handle
                                    // and both images are released once the copy is made.
                                    IntPtr hBitmap = bitmap.GetHbitmap();
                                    pboxCoverpic.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                                    DeleteObject(hBitmap);
                                    bitmap.Dispose();
                                    classImageContent.Dispose();
                                }
                                //班级名称
                                lblCourseName.Text = MyClassName;
                                lblCourseName.ToolTip = MyClassName;
                                //班级年份
                                lblYearTh.Content = ClassDetailList.YearTh;
                                //班级老师名称
                                lblTeacherName.Content = ClassDetailList.TeacherName;
                                //班级总课时
                                lblCourseTime.Content = ClassDetailList.CourseNum + "讲";
                                lblEndDateTime.Content = EndTime;

                                if (ClassDetailList.MyClassChapter != null && ClassDetailList.MyClassChapter.Count > 0)
                                {
                                    panelNOClass.Visibility = Visibility.Collapsed;
                                    // Chapters are built only when at least one exists; otherwise
                                    // the placeholder image is shown.
                                    LoadChapter();
                                }
                                else
                                {
                                    //显示哭脸
                                    ImgMsg.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/img_none_course_video.png"));
                                    panelNOClass.Visibility = Visibility.Visible;
                                }
                            }
                        });
                    }
                    else
                    {
                        // Without details, only the name, end date and empty placeholder are
                        // shown. The chapter panel stays empty because it was cleared above.
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                //班级名称
                                lblCourseName.Text = MyClassName;
                                lblCourseName.ToolTip = MyClassName;
                                lblEndDateTime.Content = EndTime;
                                panelNOClass.Visibility = Visibility.Visible;
                            }));
                    }
                }, "正在玩命的加载，请稍后...");

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 加载章节内容
        /// </summary>
        private void LoadChapter()
        {
            try
            {
                int index = 0;
                this.ClassDetailList.MyClassChapter.ForEach(x =>
                {
                    CourseChapterControl courseChapterControl = new CourseChapterControl();
                    // Each chapter reports its toggles here so that the other chapters can be
                    // collapsed.
                    courseChapterControl.TelescopicEvent += UserControl_TelescopicEvent;
                    courseChapterControl.Index = index;
                    courseChapterControl.EndTime = this.EndTime;
                    courseChapterControl.ClassDetailList = this.ClassDetailList;
                    courseChapterControl.DownloadList = downloadList;
                    // A chapter without a ChapterID gets one built from the class id, year,
                    // chapter ID and order. CourseChapterControl then builds missing lesson ids
                    // from this ChapterID.
                    x.ChapterID = x.ChapterID ?? this.ClassDetailList.Id + this.ClassDetailList.YearTh + x.ID + x.Order;
                    courseChapterControl.CourseChapter = x;
                    courseChapterControl.ParentClassid = ParentClassid;
                    courseChapterControl.MyClassName = this.ClassDetailList.MyClassId != Id ? MyClassName : this.ClassDetailList.MyClassName;
                    courseChapterControl.YearTh = this.ClassDetailList.YearTh;
                    courseChapterControl.TeacherName = this.ClassDetailList.TeacherName;
                    panelChapter.Children.Add(courseChapterControl);
                    index++;
                });
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 班级切换按钮单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSwitchVersion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SwitchVersionFrm switchVersionFrm = new SwitchVersionFrm();
                switchVersionFrm.ClassId = Id;
                // The current year and teacher are read from the header labels, so the switch
                // dialog starts from what is on screen.
                switchVersionFrm.Year = lblYearTh.Content.ToString();
                switchVersionFrm.TeacherName = lblTeacherName.Content.ToString();
                switchVersionFrm.Owner = Gload.GetInstance().MainFrm;
                if ((bool)switchVersionFrm.ShowDialog())
                {
                    // The chosen teacher, year and class id replace the current ones, and
                    // LoadCourseInfo then fetches the class for that selection.
                    TeacherId = switchVersionFrm.TeacherID;
                    lblTeacherName.Content = switchVersionFrm.TeacherName;
                    lblYearTh.Content = switchVersionFrm.Year;
                    MyClassId = switchVersionFrm.ClassId;
                    LoadCourseInfo();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 班级伸缩是关闭其它班级伸缩事件处理
        /// </summary>
        /// <param name="userControl"></param>
        private void UserControl_TelescopicEvent(UserControl userControl)
        {
            try
            {
                // Every chapter except the one that raised the event is asked to collapse; the
                // raising chapter keeps the state it just set.
                foreach (UserControl item in panelChapter.Children)
                {
                    CourseChapterControl courseChapterControl = item as CourseChapterControl;
                    if (courseChapterControl.CourseChapterGuid != (userControl as CourseChapterControl).CourseChapterGuid)
                    {
                        courseChapterControl.Unload();
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
        /// <summary>
        /// 加载下载信息
        /// </summary>
        private void loadDownloadInfo()
        {
            try
            {
                if (ClassDetailList != null)
                {
                    // The query uses MyClassId and falls back to Id when MyClassId is still the
                    // default "0".
                    string myClassId = this.MyClassId != "0" ? this.MyClassId : Id;
                    downloadList = IocContainer.GetInstance().Resolve<IDownloadItemService>().GetByMyClassIdAndTeacherName(myClassId, ClassDetailList.TeacherName, Gload.GetInstance().UserInfo.UserId);
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        private void BtnExercises_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens Internet Explorer on the exercise page for this class's ClassId.
                Process.Start("iexplore.exe", "http://wx.exams.example/tiku/chapter/" + ClassDetailList.ClassId ?? "");
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //判断网络是否可用
                if (CommFunction.IsNetworkAvailable(""))
                {
                    LoadProcessingFrm.Show(Gload.GetInstance().MainFrm, () =>
                    {
                        IocContainer.GetInstance().Resolve<IClassDetailService>().DeleteALL(Gload.GetInstance().UserInfo.UserId);
                    }, "正在玩命的加载，请稍后...");
                }
                LoadCourseInfo();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
    }
}
