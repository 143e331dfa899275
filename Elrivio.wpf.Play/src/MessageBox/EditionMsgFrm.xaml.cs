/*
 * A modal dialog that lets the user pick one of two editions of a course and hands the choice back
 * through Version and DialogResult. The constructor wires the buttons, and on Loaded the window
 * positions itself over its owner. Either edition button stores a number in Version and returns
 * true, while the close button returns false. Callers should read Version only after ShowDialog
 * returns true. Each handler logs exceptions instead of letting them escape.
 */
using System;
using System.Windows;

namespace Elrivio.wpf.Play.MessageBox
{
    /// <summary>
    /// EditionMsgFrm.xaml 的交互逻辑
    /// </summary>
    public partial class EditionMsgFrm : Window
    {
        private log4net.ILog logger = log4net.LogManager.GetLogger(typeof(EditionMsgFrm));
        public EditionMsgFrm()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the buttons that get their Click
            // handlers here.
            RegistrationEvent();
        }
        void RegistrationEvent()
        {
            // Unlike the other dialogs, this one appears in the taskbar.
            this.ShowInTaskbar = true;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Loaded += EditionMsgFrm_Loaded;
            this.btnClose.Click += BtnClose_Click;
            this.btnNewEdition.Click += BtnNewEdition_Click;
            this.btnOldVersion.Click += BtnOldVersion_Click;
        }

        private void BtnOldVersion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Version 0 means the old edition and 1 the new one.
                this.Version = 0;
                // Version is set before DialogResult because setting DialogResult closes a dialog
                // opened with ShowDialog, which then returns true to the caller.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                // Setting DialogResult throws when the window was not opened with ShowDialog, and
                // that error ends up logged here.
                logger.Error(ex);
            }
        }

        private void BtnNewEdition_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Version = 1;
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 获取课程类型
        /// </summary>
        public int Version { get; set; }

        private void EditionMsgFrm_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadLocation();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Dismissing returns false and leaves Version untouched.
                this.DialogResult = false;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        private void LoadLocation()
        {
            try
            {
                double top = 0;
                double left = 0;
                // Centers on the owner's DesiredSize. Owner must be set before showing, or the
                // exception is logged and the default position is kept.
                if (Owner.WindowState == WindowState.Normal)
                {
                    // For example, owner Top 100, DesiredSize.Height 800 and dialog Height 300
                    // give 100 + 400 - 150 = 350.
                    top = Owner.Top + (Owner.DesiredSize.Height / 2) - (this.Height / 2);
                    left = Owner.Left + (Owner.DesiredSize.Width / 2) - (this.Width / 2);
                    this.Top = top;
                    this.Left = left;
                }
                else if (Gload.GetInstance().MainFrm.WindowState == WindowState.Maximized)
                {
                    // When the owner is not Normal, this branch checks the main window rather than
                    // the owner, and nothing is moved unless that main window is maximized.
                    this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left button is down, hence the check.
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                    this.DragMove();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
    }
}
