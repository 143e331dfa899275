/*
 * Shows one class as a row in the class list, with name, teacher, lesson count, end date, cover
 * image and agreement state, plus an expandable panel of secondary class rows. XieyiId decides the
 * state: at 0 the row is unsigned and its button runs the signing and confirmation dialogs, while
 * at 1 or above the button toggles the panel and raises TelescopicEvent so the parent collapses
 * the other rows. On Loaded the panel opens by itself for the class matching Gload's MyClassId, or
 * for the first signed row when no id is stored. LoadSecondary fills the panel: a single row for a
 * plain class, or one row per sub-class fetched from IScomtentClassService for a combined class.
 */
using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.Service.Business;
using log4net;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Elrivio.wpf.Play.ElrivioControl.MyClass.ClassList
{
    /// <summary>
    /// FirstClassControl.xaml 的交互逻辑
    /// </summary>
    public partial class FirstClassControl : UserControl
    {
        private ILog logger = LogManager.GetLogger(typeof(FirstClassControl));
        /// <summary>
        /// 释放GDI位图句柄
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);
        /// <summary>
        /// A fresh GUID per instance, which ClassListControl compares to tell the clicked row from
        /// the others, so two rows showing the same class still differ.
        /// </summary>
        private string _firstClassGuid = Guid.NewGuid().ToString();
        /// <summary>
        /// 列表顺序
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// 班级信息
        /// </summary>
        public ClassInfo ClassInfo { get; set; }
        /// <summary>
        /// 是否签署协议
        /// </summary>
        private bool isSigned = false;
        /// <summary>
        /// 添加协议信息
        /// </summary>
        public UserProtoco AddProtoco;
        List<Control> list = new List<Control>();
        /// <summary>
        /// Panel height saved from PanelControl.DesiredSize when the panel collapses and written
        /// back as its Height when it expands again.
        /// </summary>
        double height = 0;
        /// <summary>
        /// 伸缩的时候产生的GUID用来区分伸缩
        /// </summary>
        public string FirstClassGuid
        {
            get { return _firstClassGuid; }
        }

        public FirstClassControl()
        {
            InitializeComponent();
            RegistrationEvent();
        }
        /// <summary>
        /// 注册事件
        /// </summary>
        private void RegistrationEvent()
        {
            this.Loaded += FirstClassControl_Loaded;
            this.Unloaded += FirstClassControl_Unloaded;
            lblXieyiName.Click += LblXieyiName_Click;
            btnTelescopic.Click +=btnTelescopic_Click;
        }
        private void FirstClassControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // With the panel emptied, a row loaded again builds its secondary rows afresh;
            // clearing TelescopicEvent and the image source drops the references this row holds.
            this.PanelControl.Children.Clear();
            //释放资源
            this.TelescopicEvent = null;
            this.pictureBoxImg.Source = null;
        }

        /// <summary>
        /// 调用父类的事件
        /// </summary>
        public event Action<UserControl> TelescopicEvent;
        /// <summary>
        /// 加载课程详细并显示 index==0 二级班级也要加载
        /// </summary>
        private void FirstClassControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // LoadCourseInfo runs first so isSigned and the labels are set before any
                // automatic expansion.
                LoadCourseInfo();
                // With a class id stored in Gload, only the row with that MyClassId opens its
                // panel; with none stored, only the row at Index 0 opens, and only if its XieyiId
                // is not 0.
                if (!string.IsNullOrEmpty(Gload.GetInstance().MyClassId))
                {
                    if (ClassInfo.MyClassId == Gload.GetInstance().MyClassId)
                    {
                        LoadClassSecondary();
                    }
                }
                else
                {
                    if (Index == 0 && string.IsNullOrEmpty(Gload.GetInstance().MyClassId) && (Convert.ToInt32(ClassInfo.XieyiId) != 0))
                    {
                        LoadClassSecondary();
                    }
                }
             
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        void LoadCourseInfo()
        {
            try
            {
                this.lblClassName.Content = ClassInfo.MyClassName;
                this.lblTeacher.Content = ClassInfo.tecaherName;//老师名称
                this.lblCourseTime.Content = ClassInfo.courseNum + "讲";
                this.lblEndDate.Content = ClassInfo.EndDateTime;

                // When no image comes back, the cover is left as it was.
                System.Drawing.Image image = ClassImage.GetClassImage(Gload.GetInstance().UserInfo.UserId, ClassInfo.MyClassId, ClassInfo.Coverpic);
                if (image != null)
                {
                    System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(image);
                    // The BitmapSource keeps its own copy of the pixels, so the GDI handle that
                    // GetHbitmap returns and both source images are released right after.
                    IntPtr hBitmap = bmp.GetHbitmap();
                    pictureBoxImg.Source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    DeleteObject(hBitmap);
                    bmp.Dispose();
                    image.Dispose();
                }
                // XieyiId as an integer picks the state: 0 is unsigned, so the button reads 签署协议
                // and the arrow is hidden; 1 is signed with no agreement link; above 1 is signed
                // with a grey 已签署 label and a clickable 《BzcName协议》 link. A negative value matches
                // no branch and leaves the earlier labels.
                int signFlag = Convert.ToInt32(ClassInfo.XieyiId);
                if (signFlag == 0)
                {
                    isSigned = false;
                    tblockTitle.Text = "签署协议";
                    btnImg.Visibility = Visibility.Hidden;
                    lblXieyi.Content = "";
                    lblXieyiName.Content = "";
                }
                else if (signFlag == 1)
                {
                    tblockTitle.Text = "查看班级";
                    btnImg.Visibility = Visibility.Visible;
                    isSigned = true;
                    lblXieyi.Content = "";
                    lblXieyiName.Content = "";
                }
                else if (signFlag > 1)
                {
                    tblockTitle.Text = "查看班级";
                    btnImg.Visibility = Visibility.Visible;
                    isSigned = true;
                    lblXieyi.Content = "已签署";
                    lblXieyiName.Content = "";
                    lblXieyi.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6E6E6E"));
                    lblXieyiName.Content = "《" + ClassInfo.BzcName + "协议》";
                }
            }
            catch (Exception EX)
            {
                logger.Error(EX);
            }
        }

        void btnTelescopic_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Offline and unsigned, a message explains that the agreement cannot be signed and
                // nothing else happens; a signed row still toggles its panel offline.
                if (!CommFunction.IsNetworkAvailable("") && !isSigned)
                {
                    Elrivio.wpf.Play.MessageBox.MessageBoxFrom messageBoxFrom = new Elrivio.wpf.Play.MessageBox.MessageBoxFrom();
                    messageBoxFrom.Owner = Gload.GetInstance().MainFrm;
                    messageBoxFrom.Msg = "互联网连接错误，无法签暑《" + ClassInfo.XieyiName + "协议》";
                    messageBoxFrom.ShowDialog();
                    return;
                }
                // An unsigned row never toggles its panel here; it goes through signing and
                // confirmation and then returns.
                if (!isSigned)
                {
                    //签署协议
                    Elrivio.wpf.Play.Agreement.SignProtocolFrm signProtocolFrm = new Elrivio.wpf.Play.Agreement.SignProtocolFrm();
                    signProtocolFrm.IsSigned = isSigned;
                    signProtocolFrm.AddProtoco = AddProtoco;
                    signProtocolFrm.ProtocolName = ClassInfo.XieyiName;
                    signProtocolFrm.MyclassId = ClassInfo.MyClassId;
                    signProtocolFrm.Owner = Gload.GetInstance().MainFrm;
                    bool? dialogResult = signProtocolFrm.ShowDialog();
                    //确认签署协议
                    if (dialogResult == true)
                    {
                        Elrivio.wpf.Play.Agreement.ConfirmProtocolFrm confirmProtocolFrm = new Elrivio.wpf.Play.Agreement.ConfirmProtocolFrm();
                        confirmProtocolFrm.MyclassId = ClassInfo.MyClassId;
                        confirmProtocolFrm.AddProtoco = signProtocolFrm.AddProtoco;
                        confirmProtocolFrm.Owner = Gload.GetInstance().MainFrm;
                        dialogResult = confirmProtocolFrm.ShowDialog();
                        //确认协议了重新加载点击
                        if (dialogResult == false && confirmProtocolFrm.AddProtoco != null)
                        {
                            AddProtoco = confirmProtocolFrm.AddProtoco;
                            this.btnTelescopic_Click(btnTelescopic, null);
                        }
                        //重新加载班级
                        else if (dialogResult == true)
                        {
                            // After a confirmed signature the class is fetched again, so its
                            // agreement flag and labels are up to date. If the fetch returns null,
                            // the row keeps its earlier class info.
                            ClassInfo classInfo = IocContainer.GetInstance().Resolve<IClassListService>().GetByMyClassId(ClassInfo.MyClassId, Gload.GetInstance().UserInfo.UserId);
                            if (classInfo != null)
                            {
                                ClassInfo = classInfo;
                                LoadCourseInfo();
                            }
                        }
                    }
                    return;
                }              
                //已经查看的协议伸缩班级
                LoadClassSecondary(); 
                if (TelescopicEvent != null)
                {
                    this.TelescopicEvent(this);
                }
            }
            catch (Exception EX)
            {
                logger.Error(EX);
            }
        }


        /// <summary>
        /// 伸缩班级信息
        /// </summary>
        void LoadClassSecondary()
        {
            try
            {
                // Three states: no children yet means build them and show the down arrow; visible
                // children mean collapse; a hidden panel expands to the saved height. A collapsed
                // panel is Hidden with Height 0, so it takes no space.
                if (PanelControl.Children.Count == 0)//没显示 
                {
                    // If LoadSecondary adds nothing, the next call lands in this branch again and
                    // retries the load.
                    LoadSecondary();
                    btnImg.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/com_ico_org_down.png"));
                }
                else if (PanelControl.Visibility == Visibility.Visible)//显示
                {
                    btnImg.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/com_ico_org_up.png"));
                    PanelControl.Visibility = Visibility.Hidden;
                    PanelControl.Height = 0;
                    // DesiredSize is read after Height is set to 0, but WPF only updates it in a
                    // measure pass, so it still holds the last measured size.
                    height = PanelControl.DesiredSize.Height;
                }
                else if (PanelControl.Visibility == Visibility.Hidden)//隐藏
                {
                    btnImg.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/com_ico_org_down.png"));
                    PanelControl.Visibility = Visibility.Visible;
                    // This branch is reached only after a collapse, and both collapse paths store
                    // height first.
                    PanelControl.Height = height;
                }
            }
            catch (Exception EX)
            {
                logger.Error(EX);
            }
        }

        /// <summary>
        /// 伸缩收起
        /// </summary>
        public void Unload()
        {
            try
            {
                if (PanelControl.Visibility == Visibility.Visible && PanelControl.Children.Count > 0)
                {
                    // Here the height is saved before Height is set to 0.
                    height = PanelControl.DesiredSize.Height;
                    btnImg.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/com_ico_org_up.png"));
                    PanelControl.Visibility = Visibility.Hidden;
                    PanelControl.Height = 0;
                }
            }
            catch (Exception EX)
            {
                logger.Error(EX);
            }
        }

        /// <summary>
        /// 加载副班级
        /// </summary>
        void LoadSecondary()
        {
            try
            {
                // ZhuHeTf "0" shows the class itself as its only secondary row, so ClassId and
                // myClassId are both its MyClassId; "1" adds one row per sub-class, taking id,
                // name, teacher and NewMyClassId from the sub-class and lesson count, end time and
                // cover from this class; any other value adds nothing.
                if (ClassInfo.ZhuHeTf == "0")//不是组合班以主班的形式存在
                {
                    SecondaryClassControl secondary = new SecondaryClassControl();
                    secondary.myClassId = ClassInfo.MyClassId;
                    secondary.EndTime = ClassInfo.EndDateTime;
                    secondary.CourseNum = ClassInfo.courseNum;
                    secondary.ClassName = ClassInfo.MyClassName;
                    secondary.NewClassId = ClassInfo.NewMyClassId;
                    secondary.Coverpic = ClassInfo.Coverpic;
                    secondary.ClassId = ClassInfo.MyClassId;
                    secondary.TeacherName = ClassInfo.tecaherName;
                    PanelControl.Children.Add(secondary);
                }
                else if (ClassInfo.ZhuHeTf == "1")//组合班级用副班级的形式存在
                {
                    // Rows other than the first, when no class id is stored, fetch under the
                    // loading dialog and add each row on the UI thread with Wait so order is kept;
                    // in the automatic expansion cases from Loaded the fetch runs directly on the
                    // calling thread.
                    if (Index != 0&&string.IsNullOrEmpty(Gload.GetInstance().MyClassId))
                    {
                        Elrivio.wpf.Play.LoadProcessing.LoadProcessingFrm.Show(Gload.GetInstance().MainFrm, () =>
                        {
                            List<ScomtentClassInfo> classinfolist = IocContainer.GetInstance().Resolve<IScomtentClassService>().GetClasScomtent(Gload.GetInstance().UserInfo, ClassInfo.MyClassId);
                            if (classinfolist != null)
                            {
                                //循环副班
                                foreach (var item in classinfolist)
                                {
                                    PanelControl.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                                    {
                                        SecondaryClassControl secondary = new SecondaryClassControl();
                                        secondary.CourseNum = ClassInfo.courseNum;
                                        secondary.myClassId = ClassInfo.MyClassId;
                                        secondary.ClassId = item.MyClassId;
                                        secondary.ClassName = item.MyClassName;
                                        secondary.EndTime = ClassInfo.EndDateTime;
                                        secondary.Coverpic = ClassInfo.Coverpic;
                                        secondary.TeacherName = item.TeacherName;
                                        secondary.NewClassId = item.NewMyClassId;
                                        PanelControl.Children.Add(secondary);
                                    })).Wait();
                                }
                            }
                        }, "正在玩命的加载，请稍后...");
                    }
                    else
                    {
                        List<ScomtentClassInfo> classinfolist = IocContainer.GetInstance().Resolve<IScomtentClassService>().GetClasScomtent(Gload.GetInstance().UserInfo, ClassInfo.MyClassId);
                        // A null result adds no rows, so the panel stays empty and a later click
                        // tries the load again.
                        if (classinfolist != null)
                        {
                            //循环副班
                            for (int i = 0; i < classinfolist.Count; i++)
                            {
                                SecondaryClassControl secondary = new SecondaryClassControl();
                                secondary.CourseNum = ClassInfo.courseNum;
                                secondary.myClassId = ClassInfo.MyClassId;
                                secondary.ClassId = classinfolist[i].MyClassId;
                                secondary.ClassName = classinfolist[i].MyClassName;
                                secondary.EndTime = ClassInfo.EndDateTime;
                                secondary.Coverpic = ClassInfo.Coverpic;
                                secondary.TeacherName = classinfolist[i].TeacherName;
                                secondary.NewClassId = classinfolist[i].NewMyClassId;
                                PanelControl.Children.Add(secondary);
                            }
                        }
                    }

                }

            }
            catch (Exception EX)
            {
                logger.Error(EX);
            }
        }

        /// <summary>
        /// 点击协议
        /// </summary>
        private void LblXieyiName_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reading the agreement needs the network; offline, only a message is shown.
                if (!CommFunction.IsNetworkAvailable(""))
                {
                    Elrivio.wpf.Play.MessageBox.MessageBoxFrom messageBoxFrom = new Elrivio.wpf.Play.MessageBox.MessageBoxFrom();
                    messageBoxFrom.Owner = Gload.GetInstance().MainFrm;
                    // Replace strips 协议 from XieyiName before it is appended again, so "服务协议" is
                    // shown as 《服务协议》 rather than with the word twice.
                    messageBoxFrom.Msg = "互联网连接错误，无法阅读《" + ClassInfo.XieyiName.Replace("协议", "") + "协议》";
                    messageBoxFrom.ShowDialog();
                    return;
                }
                Elrivio.wpf.Play.Agreement.ContractedProtocolFrm contractedProtocolFrm = new Elrivio.wpf.Play.Agreement.ContractedProtocolFrm();
                contractedProtocolFrm.ProtocolName = "阅读《" + ClassInfo.XieyiName.Replace("协议", "") + "协议》";
                contractedProtocolFrm.IsSigned = isSigned;
                contractedProtocolFrm.MyClassId = ClassInfo.MyClassId;
                contractedProtocolFrm.Owner = Gload.GetInstance().MainFrm;
                contractedProtocolFrm.ShowDialog();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

        }
    }
}
