/*
 * Shows a version information dialog that has only a close button and drag support; the code here
 * sets none of its content. On Loaded it is placed over its owner. An owner in the normal state
 * centres it through explicit Top and Left; otherwise the dialog relies on the CenterOwner value
 * set during construction.
 */
using System;
using System.Windows;
using System.Windows.Input;
using log4net;

namespace Elrivio.wpf.Play.MenuFrm
{
    /// <summary>
    /// VersionFrom.xaml 的交互逻辑
    /// </summary>
    public partial class VersionFrom : Window
    {
        private ILog logger = LogManager.GetLogger(typeof(LoginFrm));
        public VersionFrom()
        {
            InitializeComponent();
            RegistrationEvent();
        }
        private void RegistrationEvent()
        {
            // Assigned during construction, before Show, so it applies when the window first opens
            // with an Owner set.
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.btnClose.Click += new System.Windows.RoutedEventHandler(this.BtnClose_Click);
            this.Loaded += VersionFrom_Loaded;
        }
        private void VersionFrom_Loaded(object sender, RoutedEventArgs e)
        {
            LoadLocation();

        }

        /// <summary>
        /// 设置弹窗位置
        /// </summary>
        private void LoadLocation()
        {
            try
            {
                double top = 0;
                double left = 0;
                // If Owner is null this throws, and the catch only logs it, so the dialog still
                // opens at its default place.
                if (Owner.WindowState == WindowState.Normal)
                {
                    // Desired sizes are used, so the centre follows the owner's last measured
                    // size. For example, owner Top 0, desired height 800 and this height 300 give
                    // 0 + 400 - 150 = 250.
                    top = Owner.Top + (Owner.DesiredSize.Height / 2) - (this.Height / 2);
                    left = Owner.Left + (Owner.DesiredSize.Width / 2) - (this.Width / 2);

                    this.Top = top;
                    this.Left = left;
                }
                else if (Gload.GetInstance().MainFrm.WindowState == WindowState.Maximized)
                {
                    this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

        }
        /// <summary>
        /// 窗体拖拽事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DockPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is held, so this check prevents an
            // exception; there is no catch here.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        /// <summary>
        /// 关闭按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
