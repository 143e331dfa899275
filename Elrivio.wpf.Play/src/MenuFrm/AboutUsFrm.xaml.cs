/*
 * Shows an about dialog with the version recorded in the updater's config file, and opens a fixed
 * site when a label is clicked. The constructor wires the close button, the label and the Loaded
 * handler. On Loaded the window is placed over its owner and then the version is read. Each
 * handler that can fail catches the exception and logs it, so errors never leave this window.
 */
using Elrivio.AutoUpdater;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;

using log4net;

namespace Elrivio.wpf.Play.MenuFrm
{
    /// <summary>
    /// 关于
    /// </summary>
    public partial class AboutUsFrm : Window
    {
        private ILog logger = LogManager.GetLogger(typeof(AboutUsFrm));
        public AboutUsFrm()
        {
            InitializeComponent();
            RegistrationEvent();
        }
        private void RegistrationEvent()
        {
            // Set during construction, before Show, so WPF centres the window on Owner when one is
            // assigned; LoadLocation may later override Top and Left.
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            btnClose.Click += BtnClose_Click;
            this.Loaded += AboutUsFrm_Loaded;
            lblWebsite.Click += LblWebsite_Click;
        }
        private void AboutUsFrm_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Positioning runs first and has its own catch, so a failure there does not stop
                // the version from being read.
                LoadLocation();
                // The path is resolved against the application base directory rather than the
                // working directory. If the file cannot be loaded, the exception is logged and
                // lblVersion keeps the content it already had.
                string configPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "AutoUpdater.config");
                Elrivio.AutoUpdater.AutoUpdateHelper.Config config = Elrivio.AutoUpdater.AutoUpdateHelper.Config.LoadConfig(configPath);
                lblVersion.Content = config.Lastver;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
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
                // Owner must be set before Show. If it is null this dereference throws, the catch
                // logs it, and the window stays where WPF placed it.
                if (Owner.WindowState == WindowState.Normal)
                {
                    // Centres on the owner's desired size: owner Top 100, desired height 600 and
                    // this height 200 give 100 + 300 - 100 = 300.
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
            try
            {
                // DragMove requires the left button to be down, so presses of other buttons are
                // ignored.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    this.DragMove();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 关闭按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void LblWebsite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If iexplore.exe cannot be started, the exception is only logged and nothing is
                // shown to the user.
                Process.Start("iexplore.exe", "http://www.school.example");
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

        }

    }
}
