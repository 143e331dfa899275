/*
 * Runs a modal dialog for switching the teacher version of a class. The caller sets ClassId, Year,
 * TeacherID and TeacherName before showing it. On Loaded the window centers itself and asks
 * ITeacherEditionService for the current user's edition of ClassId, adding one VersionItemControl
 * row per year. A pick in any row clears the highlights in all rows and overwrites the four
 * properties. Those properties hold the result once OK returns true.
 */
using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.Service.Business;
using Elrivio.wpf.Play.MessageBox;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Elrivio.wpf.Play.SwitchVersion
{
    /// <summary>
    /// SwitchVersionFrm.xaml 的交互逻辑
    /// </summary>
    public partial class SwitchVersionFrm : Window
    {
        #region Attribute
        private log4net.ILog logger = log4net.LogManager.GetLogger(typeof(SwitchVersionFrm));

        /// <summary>
        /// Kept after loading so that a pick can look up the teacher's name by id.
        /// </summary>
        private TeacherEdition teacherEdition;
        #endregion

        #region Property
        /// <summary>
        /// PageLoad reads ClassId, Year and TeacherName, so they must be set before the window
        /// loads.
        /// </summary>
        public string ClassId { get; set; }
        public string Year { get; set; }
        public string TeacherID { get; set; }
        public string TeacherName { get; set; }
        #endregion

        public SwitchVersionFrm()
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
            ShowInTaskbar = false;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            this.Loaded += new RoutedEventHandler(SwitchVersionFrm_Loaded);
            btnClose.Click += new RoutedEventHandler(BtnClose_Click);
            btnNo.Click += new RoutedEventHandler(BtnClose_Click);
            btnOk.Click += new RoutedEventHandler(BtnOk_Click);
        }
        /// <summary>
        /// 页面加载
        /// </summary>
        private void PageLoad()
        {
            try
            {
                // The edition is fetched for Gload's current user and this ClassId. A null result
                // leaves the panel empty, so no pick can happen.
                teacherEdition = IocContainer.GetInstance().Resolve<ITeacherEditionService>().GetTeacherEdition(Gload.GetInstance().UserInfo, ClassId);
                if (teacherEdition != null)
                {
                    teacherEdition.Years.ForEach(x =>
                    {
                        // Each row gets the dialog's current Year and TeacherName so it can
                        // highlight the version already in use.
                        Control.VersionItemControl itemControl = new Control.VersionItemControl();
                        itemControl.Year = Year;
                        itemControl.VersionYears = x;
                        itemControl.Teacher = TeacherName;
                        // Every row reports to the same handler, which coordinates the highlights
                        // across all rows.
                        itemControl.VersionChoiceEvent += UserControl_VersionChoiceEvent;
                        PanelControl.Children.Add(itemControl);
                    });
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void UserControl_VersionChoiceEvent(string teacherId, string versionTitle, string year, string classId)
        {
            try
            {
                // Every row is told about the pick, so highlights from earlier picks in other
                // years are cleared too.
                for (int i = 0; i < PanelControl.Children.Count; i++)
                {
                    Control.VersionItemControl item = PanelControl.Children[i] as Control.VersionItemControl;
                    if (item != null)
                    {
                        item.ClearVersion(year, versionTitle);
                    }
                }
                // The teacher name is looked up by the picked button's teacher id, not from the
                // version title.
                TeacherInfo teacherInfo = teacherEdition.Teacher.FirstOrDefault(x => x.TeacherId == teacherId);
                // If no teacher has this id, teacherInfo is null and this line throws. The catch
                // logs it, and TeacherID, Year and ClassId keep their previous values.
                TeacherName = teacherInfo.TeacherName;
                // These become the dialog's result. They are overwritten on each pick, so the last
                // pick wins.
                TeacherID = teacherId;
                Year = year;
                ClassId = classId;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty TeacherID closes with false. A TeacherID already set by the caller
                // counts, so OK without any pick returns true with the original values.
                if (string.IsNullOrEmpty(TeacherID))
                {
                    DialogResult = false;
                    return;
                }
                DialogResult = true;

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 关闭页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = false;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 设置页面位置
        /// </summary>
        private void LoadLocation()
        {
            try
            {
                double top = 0.0, left = 0.0;
                // Same placement rule as the settings dialog. For example, Owner.Left 0,
                // DesiredSize.Width 1000 and Width 400 give left = 0 + 500 − 200 = 300.
                if (Owner.WindowState == System.Windows.WindowState.Normal)
                {
                    top = Owner.Top + Owner.DesiredSize.Height / 2 - this.Height / 2;
                    left = Owner.Left + Owner.DesiredSize.Width / 2 - this.Width / 2;
                    this.Top = top;
                    this.Left = left;
                }
                else if (Gload.GetInstance().MainFrm.WindowState == System.Windows.WindowState.Maximized)
                {
                    WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 页面加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SwitchVersionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Placement runs before the rows are built. Each step logs its own errors.
                LoadLocation();
                PageLoad();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 窗体移动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left button is down, so other buttons are ignored.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        #endregion
    }
}
