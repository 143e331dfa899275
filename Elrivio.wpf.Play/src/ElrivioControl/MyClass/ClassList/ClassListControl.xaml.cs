/*
 * Builds the user's class list as a column of FirstClassControl rows, rebuilding it each time the
 * control is loaded and when Refresh is clicked. LoadFirstClass fetches classes through
 * IClassListService under a loading dialog, flattens each entry's MyClassList, keeps classes that
 * ended no earlier than one day ago, and adds one row per class on the UI thread. When no row ends
 * up in the panel it shows the no-course image and error panel and raises PanelErrorMsgEvent. Rows
 * report expansion through TelescopicEvent, and the handler collapses every other row. Refresh
 * deletes the user's data through the service before loading again.
 */
using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.Service.Business;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Media;
using System.Windows.Interop;

namespace Elrivio.wpf.Play.ElrivioControl.MyClass.ClassList
{
    /// <summary>
    /// ClassListControl.xaml 的交互逻辑
    /// </summary>
    public partial class ClassListControl : UserControl
    {
        private ILog logger = LogManager.GetLogger(typeof(ClassListControl));
        public ClassListControl()
        {
            InitializeComponent();
            RegistrationEvent();
        }
        private void RegistrationEvent()
        {
            // Loaded rebuilds the rows every time the control enters the tree and Unloaded empties
            // the panel, so rows are recreated rather than kept while the control is detached.
            this.Loaded += ClassListControl_Loaded;
            this.Unloaded += ClassListControl_Unloaded;
            Refresh.Click += Refresh_Click;
        }

       private void ClassListControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.PanelControl.Children.Clear();
           
        }
        /// <summary>
        /// 加载班级界面
        /// </summary>
        private void ClassListControl_Loaded(object sender, RoutedEventArgs e)
        {
           LoadFirstClass();
        }
        /// <summary>
        /// 加载班级控件
        /// </summary>
        private void LoadFirstClass()
        {
            try
            {
                // The list is rebuilt from nothing each time, so a second Loaded event or a
                // refresh never shows rows twice, nor the error panel of an earlier failed load.
                PanelControl.Children.Clear();
                PanelErrorMsg.Visibility = Visibility.Collapsed;
                bool isPanelErrorMsg = false;
                // The checks after this call read PanelControl.Children.Count, so they depend on
                // the loading work having finished when Show returns; inside the lambda every UI
                // change goes through the dispatcher.
                Elrivio.wpf.Play.LoadProcessing.LoadProcessingFrm.Show(Gload.GetInstance().MainFrm, () =>
                {
                    string errorMsg = string.Empty;
                    IClassListService classListService = IocContainer.GetInstance().Resolve<IClassListService>();
                    //获取学生班级
                    List<Elrivio.Entity.ClassList> classinfolist = classListService.GetUsercourse(Gload.GetInstance().UserInfo,ref errorMsg);
                    //如果是有班级
                    if (classinfolist != null && classinfolist.Count > 0)
                    {
                        int index = 0;
                        //循环班级
                        foreach(var item in classinfolist.SelectMany(a=>a.MyClassList,(a,b)=>new {a,b}).Where(a=>DateTime.Parse(a.b.EndDateTime)>=DateTime.Now.AddDays(-1)).Select(a=>a.b).ToList())
                        {
                            // Wait blocks the loop until each row is added, so rows appear in list
                            // order and the captured index rises one step at a time, giving the
                            // first row Index 0.
                            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                            {
                                FirstClassControl firstClassControl = new FirstClassControl();
                                firstClassControl.Index = index;
                                firstClassControl.ClassInfo = item;
                                firstClassControl.TelescopicEvent += UserControl_TelescopicEvent;
                                PanelControl.Children.Add(firstClassControl);
                                index++;
                            })).Wait();
                        }
                        // Returning skips the error branches; if the date filter removed every
                        // class, no row was added and the empty check after Show handles it.
                        return;
                    }
                    //如果是没有班级
                    if (classinfolist!=null&&classinfolist.Count==0)
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                        {
                            ImgMsg.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/img_none_course.png"));
                            PanelErrorMsg.Visibility = Visibility.Visible;
                        })).Wait();
                        isPanelErrorMsg = true;
                        return;
                    }
                    // A null list counts as a failed load; the panel is shown here only when the
                    // network check fails, and otherwise the empty check after Show covers it.
                    if (classinfolist == null)
                    {
                        if (!CommFunction.IsNetworkAvailable(""))
                        {
                            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                            {
                                PanelErrorMsg.Visibility = Visibility.Visible;
                            })).Wait();
                            isPanelErrorMsg = true;
                        }                      
                    }                
                }, "正在玩命的加载，请稍后...");
                // Catches every path that ended with no rows, including all classes expired or a
                // null result while online, and sets the no-course image even if a branch above
                // already showed the panel.
                if (PanelControl.Children.Count==0)
                {
                    this.Dispatcher.Invoke(new Action(delegate ()
                    {
                        ImgMsg.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/img_none_course.png"));
                        PanelErrorMsg.Visibility = Visibility.Visible;
                    }));
                    isPanelErrorMsg = true;
                }
                // Given the paths above, the flag is set only when no row was added, so the count
                // passed is 0 whenever the event fires.
                if (isPanelErrorMsg && PanelErrorMsgEvent != null)
                {
                    PanelErrorMsgEvent(this, PanelControl.Children.Count);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 伸缩一级班级
        /// </summary>
        /// <param name="userControl"></param>
        private void UserControl_TelescopicEvent(UserControl userControl)
        {
            try
            {
                // Every child is cast to FirstClassControl; rows are told apart by their
                // per-instance GUID, and each row other than the sender collapses, so at most the
                // clicked row stays expanded.
                foreach (var item in PanelControl.Children)
                {
                    var firstClassControl = item as FirstClassControl;
                    if (firstClassControl.FirstClassGuid != (userControl as FirstClassControl).FirstClassGuid)
                    {
                        firstClassControl.Unload();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 刷新数据
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IClassListService classListService = IocContainer.GetInstance().Resolve<IClassListService>();
                // The user's data is deleted through the service before the reload fetches the
                // list again.
                classListService.DeleteALL(Gload.GetInstance().UserInfo.UserId);
                LoadFirstClass();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        //加载异常的时候Panel是空的
        public event Action<ClassListControl, int> PanelErrorMsgEvent;
    }
}
