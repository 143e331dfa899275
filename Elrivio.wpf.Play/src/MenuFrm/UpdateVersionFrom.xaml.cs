/*
 * Shows an update prompt with a version and size supplied by the caller, and launches the separate
 * updater executable on request. Callers must set Version and VersionSize before the window loads,
 * because Loaded copies them into the labels only once; later changes are not shown. Loaded also
 * centres the window over its owner, using the same arithmetic as the other menu dialogs.
 */
using System;
using System.Windows;
using System.Windows.Input;
using log4net;

namespace Elrivio.wpf.Play.MenuFrm
{
    /// <summary>
    /// UpdateVersionFrom.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateVersionFrom : Window
    {
        /// <summary>
        /// Shown as it is in lblVersion; a null value leaves the label with no content.
        /// </summary>
        public string Version { get; set; }
        public string VersionSize { get; set; }
        public ILog logger = log4net.LogManager.GetLogger(typeof(UpdateVersionFrom));
        public UpdateVersionFrom()
        {
            InitializeComponent();
            RegistrationEvent();
        }

        private void DockPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // This guard keeps DragMove from being called without the left button held, which it
            // does not allow. Unlike in AboutUsFrm, no catch surrounds it.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        private void RegistrationEvent()
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Loaded += UpdateVersionFrom_Loaded;
            btnClose.Click += BtnClose_Click;
            btnUpdate.Click += BtnUpdate_Click;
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
                // A null Owner throws here; the exception is caught and logged, so Loaded still
                // goes on to fill the labels.
                if (Owner.WindowState == WindowState.Normal)
                {
                    // Owner Left 50, desired width 1000 and this width 400 give 50 + 500 - 200 =
                    // 350.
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

        private void UpdateVersionFrom_Loaded(object sender, RoutedEventArgs e)
        {
            LoadLocation();

            this.lblVersion.Content = this.Version;

            this.lblSize.Content = this.VersionSize;
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The name of the running player process, without path or extension, which is
            // forwarded to the updater as its argument.
            string processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            // Starts the updater from the application's base directory, so it is found whatever
            // the working directory, and passes this process's name as its only argument. Nothing
            // here closes this dialog or the player.
            System.Diagnostics.Process.Start(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Elrivio.AutoUpdater.exe"), processName);
        }


    }
}
