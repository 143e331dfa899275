/*
 * Runs the dialog in which a user picks lessons of one course and a video quality, then records
 * and queues the chosen lessons. On load, it positions itself over its owner, reads the user's
 * stored download records, fetches the course chapters and fills PanelControl with one
 * DownLoadChapterControl per chapter, then reads the saved folder and quality. Lesson check
 * changes arrive through the shared GloadEvent.DownLoadJointCheckedEvent and drive the selection
 * counter and the OK button. Confirming checks the folder and the network and asks the course
 * service via Isdown. SaveDownLoad then stores a record for each newly chosen lesson and queues
 * the download of any video that is not yet on disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using log4net;
using Elrivio.Entity;
using Elrivio.Service.Business;
using Elrivio.wpf.Play.SetUp;
using Elrivio.wpf.Play.VideoDownload.Control;
using Elrivio.wpf.Play.LoadProcessing;
using Elrivio.wpf.Play.MessageBox;
using Elrivio.Service.API;
using Elrivio.Comm;

namespace Elrivio.wpf.Play.VideoDownload
{
    /// <summary>
    /// VideoDownloadFrm.xaml 的交互逻辑
    /// </summary>
    public partial class VideoDownloadFrm
    {
        ILog logger = LogManager.GetLogger(typeof(VideoDownloadFrm));

        #region

        public string MyClassId { get; set; }
        public string TeacherId { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public System.DateTime EndTime { get; set; }
        public string MyClassName { get; set; }
        public string TeacherName { get; set; }
        public string Msg { get; set; }
        /// <summary>
        ///     课程表id
        /// </summary>
        public string ParentClassid { get; set; }
        /// <summary>
        /// 下载视频路径
        /// </summary>
        string downLoadVideoPath = string.Empty;
        #endregion

        #region
        /// <summary>
        /// 已下载课程视频
        /// </summary>
        List<DownloadItem> downloadList = new List<DownloadItem>();

        /// <summary>
        /// 视频清晰度
        /// </summary>
        string definition = string.Empty;

        /// <summary>
        /// Starts as an empty instance and is replaced by LoadChapter with the fetched course,
        /// possibly null. SaveDownLoad reads its Id, YearTh and TeacherName, and BtnOk_Click reads
        /// its MyClassId.
        /// </summary>
        ClassDetailList ClassDetailList = new ClassDetailList();

        /// <summary>
        /// Number of checked lessons. GloadEvent_DownLoadJointCheckedEvent keeps it up to date from
        /// check and uncheck events, and it is never left below zero.
        /// </summary>
        int DownloadClass = 0;
        #endregion

        public VideoDownloadFrm()
        {
            InitializeComponent();
            RegistrationEvent();

        }

        /// <summary>
        /// 注册页面事件
        /// </summary>
        private void RegistrationEvent()
        {
            this.ShowInTaskbar = false;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            //初始化数据
            this.Loaded += VideoDownloadFrm_Loaded;
            //关闭页面
            btnClose.Click += new RoutedEventHandler(BtnClose_Click);
            //全选
            cboxALL.Click += new RoutedEventHandler(CboxALL_Click);
            //取消下载
            btnNo.Click += new RoutedEventHandler(BtnClose_Click);
            //确定下载
            btnOk.Click += new RoutedEventHandler(BtnOk_Click);
            //视频清晰度选择
            btnLive.Click += new RoutedEventHandler(BtnDefinition_Click);
            // All three quality buttons share one handler, which tells them apart by Name.
            btnHighDefinition.Click += new RoutedEventHandler(BtnDefinition_Click);
            btnflv.Click += new RoutedEventHandler(BtnDefinition_Click);
            //选择课程下载
            GloadEvent.DownLoadJointCheckedEvent += GloadEvent_DownLoadJointCheckedEvent;
            //关闭后不再接收选择课程事件
            this.Closed += (s, e) => GloadEvent.DownLoadJointCheckedEvent -= GloadEvent_DownLoadJointCheckedEvent;
        }

        /// <summary>
        /// 确定下载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            //下载视频地址
            if (IsDownLoadVideoPath())
            {
                //判断网络异常
                if (CommFunction.IsNetworkAvailable(""))
                {
                    // Both values are filled inside the loading action and read after
                    // LoadProcessingFrm.Show returns, so this code relies on the action having
                    // finished by then.
                    string msg = string.Empty;
                    bool isDownLoadState = false; 

                    LoadProcessingFrm.Show(this, () =>
                    {
                        try
                        {
                            #region 判断登陆者是否已购买课程
                            // When Isdown returns true, the selection is saved and msg is passed
                            // on. Otherwise the msg it produced is shown through WindeowMsg.
                            if (IocContainer.GetInstance().Resolve<ICourseApiService>().Isdown(ClassDetailList.MyClassId, Gload.GetInstance().UserInfo, out msg))
                            {
                                isDownLoadState = SaveDownLoad(ref msg);
                            }
                            else
                            {
                                WindeowMsg(msg);
                            }
                            #endregion

                        }
                        catch (Exception e1)
                        {
                            logger.Error(e1);
                        }
                    }, "正在玩命的加载，请稍后...");
                    // The window closes with true only when saving succeeded and Isdown left a
                    // non-empty msg. Msg then joins the course title with the selection label, for
                    // example the class name followed by "已选择2课程".
                    if (isDownLoadState && !string.IsNullOrEmpty(msg))
                    {
                        Msg = lblClassName.Text.ToString() + lblDownloadClass.Content.ToString();
                        this.DialogResult = true;
                    }

                }
                else
                {
                    // The window stays open, so the current selection is kept.
                    WindeowMsg("网络异常,不能下载");
                    return;
                }
            }
            else
            {
                // Either the folder message was declined or the settings dialog was cancelled, so
                // the window closes with false.
                this.DialogResult = false;
            }
        }

        /// <summary>
        /// 保存下载任务
        /// </summary>
        /// <returns></returns>
        private bool SaveDownLoad(ref string msg)
        {
            #region//选择课程
            try
            {
                List<DownLoadJointControl> myCheckedDownLoadJointControlList = new List<DownLoadJointControl>();
                // The loop runs on the window's dispatcher, and Wait blocks the calling code until
                // it has run. This guarantees the list is complete before its Count is read below.
                PanelControl.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => 
                {
                    for (int i = 0; i < PanelControl.Children.Count; i++)
                    {
                        DownLoadChapterControl downLoadChapterControl = PanelControl.Children[i] as DownLoadChapterControl;
                        if (downLoadChapterControl != null)
                        {
                            myCheckedDownLoadJointControlList.AddRange(downLoadChapterControl.GetCheckedDownLoadJoint());
                        }
                    };
                })).Wait();
                
                #region
                if (myCheckedDownLoadJointControlList.Count > 0)
                {
                    // Records already stored for this course, teacher and user. A checked lesson
                    // whose ClassDetailId matches one of them is skipped, so saving the same
                    // selection twice adds no duplicate records.
                    List<DownloadItem> downloadItemList = IocContainer.GetInstance().Resolve<IDownloadItemService>().GetByMyClassIdAndTeacherName(ClassDetailList.Id, TeacherName, Gload.GetInstance().UserInfo.UserId);
                    if (downloadItemList != null)
                    {
                        // The lesson folder is built from the configured folder on every call, so a
                        // second save from the same window stores its tasks in the same place.
                        string videoPath = downLoadVideoPath + "233离线教程\\" + Gload.GetInstance().UserInfo.UserId + "\\" + MyClassName + "\\" + ClassDetailList.YearTh + "\\" + ClassDetailList.TeacherName + "\\";

                        // Holds only the new records, which are saved together after the loop.
                        List<Entity.DownloadItem> dItemlist = new List<Entity.DownloadItem>();

                        for (int i = 0; i < myCheckedDownLoadJointControlList.Count; i++)
                        {
                            //下载清晰度
                            int clear = 0;
                            // The quality text maps to an EnumVideoQuality value. A definition
                            // that matches none of the three cases, including the empty default,
                            // leaves clear at 0. clear is reset for each lesson because
                            // IsVideoExistence may change it by ref.
                            switch (definition)
                            {
                                case "标清":
                                    clear = (int)EnumVideoQuality.标清;
                                    break;
                                case "高清":
                                    clear = (int)EnumVideoQuality.高清;
                                    break;
                                case "超清":
                                    clear = (int)EnumVideoQuality.超清;
                                    break;
                            }
                            //添加到数据库
                            if (downloadItemList.FirstOrDefault(x => x.ClassDetailId == myCheckedDownLoadJointControlList[i].JoinDetail.ClassDetailId) == null)
                            {
                                DownloadItem item = new DownloadItem();
                                item.ParentClassid = ParentClassid;
                                item.MyClassId = ClassDetailList.Id;
                                item.MyClassName = MyClassName;
                                item.ChapterID = myCheckedDownLoadJointControlList[i].ChapterID;
                                // Line breaks are removed from the chapter name, so "Chapter
                                // 1\r\nBasics" is stored as "Chapter 1Basics".
                                item.ChapterName = myCheckedDownLoadJointControlList[i].ChapterName.Replace("\r\n", "").Replace("\n", "");
                                item.ChapterIndex = myCheckedDownLoadJointControlList[i].ChapterIndex;
                                item.ClassDetailId = myCheckedDownLoadJointControlList[i].JoinDetail.ClassDetailId;
                                item.dCourseId = myCheckedDownLoadJointControlList[i].JoinDetail.dCourseId;
                                item.name = myCheckedDownLoadJointControlList[i].JoinDetail.name;
                                item.JointIndex = myCheckedDownLoadJointControlList[i].Index;
                                item.TeacherId = myCheckedDownLoadJointControlList[i].JoinDetail.teacherId;
                                item.TeacherName = ClassDetailList.TeacherName;
                                item.YearTh = ClassDetailList.YearTh;
                                item.Clear = definition;
                                // An empty orders becomes 0. Non-numeric text makes Convert throw,
                                // which ends the save through the catch; no records are saved,
                                // though videos queued for earlier lessons stay queued.
                                item.Orders = !string.IsNullOrEmpty(myCheckedDownLoadJointControlList[i].JoinDetail.orders) ? Convert.ToInt32(myCheckedDownLoadJointControlList[i].JoinDetail.orders) : 0;
                                item.outerVideoId = myCheckedDownLoadJointControlList[i].JoinDetail.outerVideoId;
                                item.UserId = Gload.GetInstance().UserInfo.UserId;

                                string directoryName = string.Empty;
                                //是否存在
                                bool videoStatus = Gload.GetInstance().DownLoadManage.IsVideoExistence(myCheckedDownLoadJointControlList[i].JoinDetail.outerVideoId, videoPath, ref clear, ref directoryName);

                                // IsVideoExistence looks for the video under videoPath and may
                                // also set clear and directoryName. A missing video gets a
                                // zero-size record marked unfinished. A found video is marked
                                // complete, with VideoSize and ReceiveBytes both set to its
                                // directory's length.
                                if (!videoStatus)
                                {
                                    item.VideoSize = 0;
                                    item.ReceiveBytes = 0;
                                    item.IsDownloadState = (int)EnumDownloadState.未完成;
                                }
                                else
                                {
                                    Int64 directoryLength = Gload.GetInstance().DownLoadManage.GetDirectoryLength(directoryName);
                                    item.VideoSize = directoryLength;
                                    item.ReceiveBytes = directoryLength;
                                    item.IsDownloadState = (int)EnumDownloadState.下载完成;
                                }

                                item.EndTime = EndTime;
                                item.VideoFilePath = videoPath;
                                item.AddTime = DateTime.Now;
                                item.UpdateTime = DateTime.Now;
                                dItemlist.Add(item);

                                // Only missing videos are queued with DownLoadManage, using the
                                // quality value as IsVideoExistence left it.
                                if (!videoStatus)
                                {
                                    Gload.GetInstance().DownLoadManage.AddDownLoadVideo(myCheckedDownLoadJointControlList[i].JoinDetail.ClassDetailId, myCheckedDownLoadJointControlList[i].JoinDetail.name, myCheckedDownLoadJointControlList[i].JoinDetail.outerVideoId, clear, videoPath);
                                }
                            }
                        }
                        // Runs even when the list is empty. If every checked lesson was already
                        // stored, nothing new is written and the method still returns true.
                        IocContainer.GetInstance().Resolve<IDownloadItemService>().Save(dItemlist);
                        return true;
                    }
                }
                #endregion

                // Nothing was checked or the stored list came back null, so nothing was saved.
                return false;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return false;
            }
            #endregion
        }

        /// <summary>
        /// 提示框
        /// </summary>
        private bool WindeowMsg(string msg)
        {
            bool isState = false;
            // Invoke runs the dialog on the window's UI thread and waits for it to close. This
            // lets the method be called from the loading action and still return the user's
            // answer.
            this.Dispatcher.Invoke(new Action(() => 
            {
                MessageBoxFrom msgForm = new MessageBoxFrom();
                msgForm.Owner = this;
                msgForm.Msg = msg;
                isState = msgForm.ShowDialog().Value;
            }));
            return isState;
        }

        /// <summary>
        /// 是否下载视频路径
        /// </summary>
        /// <returns></returns>
        private bool IsDownLoadVideoPath()
        {
            SetUpItem item = LoadSetUpInfo();
            // A missing setting, an empty path or a folder that does not exist sends the user
            // towards SetUpFrm. A valid folder returns true at once, leaving downLoadVideoPath as
            // VideoDownloadFrm_Loaded set it.
            if (item == null || string.IsNullOrEmpty(item.VideoPath) || !System.IO.Directory.Exists(item.VideoPath))
            {
                bool isOk = WindeowMsg("设置下载教程存放目录不存在，请重新设置");
                if (isOk)
                {

                    SetUpFrm frm = new SetUpFrm();
                    frm.Owner = this;
                    isOk = frm.ShowDialog().Value;
                    if (isOk)
                    {
                        // Settings are read again after the dialog, so the new folder and quality
                        // apply to this save.
                        item = LoadSetUpInfo();
                        if (item != null)
                        {
                            downLoadVideoPath = item.VideoPath;
                            definition = item.Definition;
                            return true;
                        }
                    }

                    // Reached when the reloaded settings are null. isOk is still true here, so the
                    // caller goes on with downLoadVideoPath unchanged.
                    return isOk;
                    
                }
                else
                {
                    return isOk;
                }
            }
            return true;
        }

        #region 事件监听

        /// <summary>
        /// 加载显示位置
        /// </summary>
        private void LoadLocation()
        {
            try
            {
                double _Top = 0;
                double _Left = 0;
                if (this.Owner.WindowState == System.Windows.WindowState.Normal)
                {
                    // Centres the window on the owner using the owner's desired size. For example,
                    // an owner with Left 100 and width 800, with this window 400 wide, gives Left
                    // = 100 + 400 - 200 = 300.
                    _Top = this.Owner.Top + (this.Owner.DesiredSize.Height / 2) - (this.Height / 2);
                    _Left = this.Owner.Left + (this.Owner.DesiredSize.Width / 2) - (this.Width / 2);
                    this.Top = _Top;
                    this.Left = _Left;
                }
                else if (this.Owner.WindowState == System.Windows.WindowState.Maximized)
                {
                    // A maximized owner leaves placement to CenterOwner, and a minimized owner
                    // leaves the position untouched.
                    this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 全选
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CboxALL_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int i = 0; i < this.PanelControl.Children.Count; i++)
                {
                    DownLoadChapterControl downLoadChapterControl = this.PanelControl.Children[i] as DownLoadChapterControl;
                    if (downLoadChapterControl != null)
                    {
                        // Each chapter passes the state on to its lessons. A chapter whose lessons
                        // are all stored keeps its header checked.
                        downLoadChapterControl.SetCheckBox(cboxALL.IsChecked.Value);
                    }
                }
            }
            catch (Exception E)
            {
                logger.Error(E);
            }
        }

        void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult closes the dialog. It throws on a window that was not shown
                // with ShowDialog, and the catch logs that.
                this.DialogResult = false;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 完成加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoDownloadFrm_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stored records are read before LoadChapter, because LoadChapter filters them per
                // chapter. Settings are read last, which also highlights the saved quality button.
                LoadLocation();//加载显示位置
                loadDownloadInfo();
                LoadChapter();
                SetUpItem item = LoadSetUpInfo();
                if (item != null)
                {
                    downLoadVideoPath = item.VideoPath;
                    definition = item.Definition;
                }
            }
            catch (Exception E)
            {
                logger.Error(E);
            }
        }

        /// <summary>
        /// 获取已下载的课程
        /// </summary>
        private void loadDownloadInfo()
        {
            try
            {
                // Looked up by the MyClassId the host passed in. If the lookup fails, the list
                // keeps its previous value, which starts out empty.
                downloadList = IocContainer.GetInstance().Resolve<IDownloadItemService>().GetByMyClassIdAndTeacherName(MyClassId, TeacherName, Gload.GetInstance().UserInfo.UserId);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 选择清晰度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnDefinition_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // All three buttons are reset to the grey look before the clicked one is
                // highlighted, so only one looks selected.
                SetDefinitionBackground(btnLive);
                SetDefinitionBackground(btnHighDefinition);
                SetDefinitionBackground(btnflv);

                Button btn = sender as Button;
                SetCheckedDefinitionBackground(btn);
                // Maps btnLive to 超清, btnHighDefinition to 高清 and btnflv to 标清. These are the
                // strings SaveDownLoad switches on and the ones LoadSetUpInfo reads back.
                if (btn.Name == "btnLive")
                {
                    definition = "超清";
                }
                else if (btn.Name == "btnHighDefinition")
                {
                    definition = "高清";
                }
                else if (btn.Name == "btnflv")
                {
                    definition = "标清";
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 读取下载设置
        /// </summary>
        private SetUpItem LoadSetUpInfo()
        {
            try
            {
                // Besides returning the saved settings, this highlights the saved quality's
                // button; it does not reset the other two buttons.
                SetUpItem item = Gload.GetInstance().LoadSetUp();
                if (item != null)
                {
                    if (item.Definition == "超清")
                    {
                        SetCheckedDefinitionBackground(btnLive);
                    }
                    else if (item.Definition == "高清")
                    {
                        SetCheckedDefinitionBackground(btnHighDefinition);
                    }
                    else if (item.Definition == "标清")
                    {
                        SetCheckedDefinitionBackground(btnflv);
                    }
                }
                return item;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// 设置视频清晰度背景图
        /// </summary>
        /// <param name="btnDefinition"></param>
        private void SetCheckedDefinitionBackground(Button btnDefinition)
        {
            try
            {
                ImageBrush myImageBrush = new ImageBrush();
                myImageBrush.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/Resources/btn_com_org.png"));
                btnDefinition.Background = myImageBrush;
                btnDefinition.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF0000"));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 设置视频清晰度背景
        /// </summary>
        /// <param name="btnDefinition"></param>
        private void SetDefinitionBackground(Button btnDefinition)
        {
            try
            {
                ImageBrush myImageBrush = new ImageBrush();
                myImageBrush.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/Resources/btn_com_gray.png"));
                btnDefinition.Background = myImageBrush;
                btnDefinition.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 加载章节
        /// </summary>
        private void LoadChapter()
        {
            try
            {
                lblClassName.Text = MyClassName;
                lblClassName.ToolTip = MyClassName;

                // The fetch runs inside the loading action. Each chapter control is created
                // through Dispatcher.Invoke, so it is built on the window's UI thread whichever
                // thread runs the action.
                LoadProcessingFrm.Show(this, () =>
                {
                    // A null result skips the build and leads to the failure message below.
                    ClassDetailList = IocContainer.GetInstance().Resolve<IClassDetailService>().GetDetail(Gload.GetInstance().UserInfo, MyClassId, "0", TeacherId);
                    if (ClassDetailList != null && ClassDetailList.MyClassChapter != null && ClassDetailList.MyClassChapter.Count > 0 && ClassDetailList!=null)
                    {
                        //生成章节
                        int index = 0;
                        // Colour of the row placed last. Starting at #EEEEEE makes the first
                        // chapter header white.
                        string backgroundColor = "#EEEEEE";
                        int count = 0;
                        ClassDetailList.MyClassChapter.OrderBy(x => x.Order).ToList().ForEach(x =>
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                DownLoadChapterControl downLoadChapterControl = new DownLoadChapterControl();

                                if (backgroundColor == "#EEEEEE")
                                {
                                    downLoadChapterControl.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                                    downLoadChapterControl.backgroundColor = "#FFFFFF";
                                }
                                else
                                {
                                    downLoadChapterControl.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EEEEEE"));
                                    downLoadChapterControl.backgroundColor = "#EEEEEE";
                                }

                                // A chapter without a ChapterID gets one made by appending the
                                // course Id, YearTh, the chapter's ID and its Order. That
                                // ChapterID filters the stored records below and is copied into
                                // each lesson row.
                                x.ChapterID = x.ChapterID == null ? ClassDetailList.Id + ClassDetailList.YearTh + x.ID + x.Order : x.ChapterID;
                                downLoadChapterControl.Chapter = x;
                                downLoadChapterControl.Index = index;

                                // Each chapter receives only the stored records that carry its
                                // ChapterID. The chapter control uses them to match lessons and to
                                // detect a fully stored chapter.
                                downLoadChapterControl.DownloadCourseChapter = downloadList == null ? new List<DownloadItem>() : downloadList.Where(n => n.ChapterID == x.ChapterID).ToList();

                                PanelControl.Children.Add(downLoadChapterControl);

                                index++;

                                // count totals the rows placed so far, one header plus its lessons
                                // for each chapter, and its parity sets the colour before the next
                                // header. For example, a first chapter with 2 lessons gives a
                                // white header, then grey and white lessons. count is then 3,
                                // which is odd, so the next header is grey and the stripes
                                // continue.
                                count += x.MyClassDetail.Count + 1;
                                if (count % 2 == 0)
                                {
                                    backgroundColor = "#EEEEEE";
                                }
                                else
                                {
                                    backgroundColor = "#FFFFFF";
                                }
                            }));
                        });
                    }
                }, "正在玩命的加载，请稍后...");

                // Checked after the loading action has finished. The message is owned by the main
                // window, not by this dialog.
                if (ClassDetailList == null)
                {
                    MessageBoxFrom msgForm = new MessageBoxFrom();
                    msgForm.Owner = Gload.GetInstance().MainFrm;
                    msgForm.Msg = "加载课程详情页章节列表失败";
                    msgForm.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 选择下载
        /// </summary>
        /// <param name="isChecked"></param>
        private void GloadEvent_DownLoadJointCheckedEvent(bool isChecked)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() => 
                {
                    // Each lesson event moves the counter by one. At zero or below, the counter is
                    // reset to 0, the prompt is shown and OK is disabled. For example, checking
                    // two lessons and unchecking one leaves 1, and the label reads 已选择1课程.
                    if (isChecked)
                    {
                        DownloadClass++;
                    }
                    else
                    {
                        DownloadClass--;
                    }
                    if (DownloadClass > 0)
                    {
                        lblDownloadClass.Content = "已选择" + DownloadClass + "课程";
                        btnOk.IsEnabled = true;
                    }
                    else
                    {
                        DownloadClass = 0;
                        lblDownloadClass.Content = "请选择需要下载的课程";
                        btnOk.IsEnabled = false;
                    }
                }));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        #endregion

        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left button is down, so it is called only while it is
                // pressed.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            }
            catch (Exception E)
            {
                logger.Error(E);
            }
        }
        
    }
}
