/*
 * A modal confirm dialog that shows Msg. ShowDialog returns true when btnOk is pressed and false
 * when btnClose or btnNo is pressed. Loaded positions the window over Owner and then fills the
 * text, so Msg must be set before the window is shown.
 */
using System;
using System.Windows;

namespace Elrivio.wpf.Play.MessageBox
{
    /// <summary>
    /// MessageBoxFrom.xaml 的交互逻辑
    /// </summary>
    public partial class MessageBoxFrom : Window
    {
        public string Msg { get; set; }
        private log4net.ILog logger = log4net.LogManager.GetLogger(typeof(MessageBoxFrom));
        public MessageBoxFrom()
        {
            InitializeComponent();
            RegistrationEvent();
        }
       
        void RegistrationEvent()
        {
            this.ShowInTaskbar = false;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Loaded += MessageBoxFrom_Loaded;
            this.btnClose.Click += BtnClose_Click;
            this.btnNo.Click += BtnClose_Click;
            this.btnOk.Click += BtnOk_Click;
        }
        /// <summary>
        /// Shared by btnClose and btnNo. Setting DialogResult to false closes the dialog.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DialogResult = false;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 按钮确认
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// The position is computed first. LoadLocation logs its own errors, so the message text is
        /// still filled even when Owner is null.
        /// </summary>
        private void MessageBoxFrom_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadLocation();
                txtMsg.Text = this.Msg;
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
                // When the owner is Normal, the window is centred on the owner's DesiredSize. For
                // example, Owner.Top 50, DesiredSize.Height 600 and Height 200 give Top = 50 + 300
                // - 100 = 250.
                if (Owner.WindowState == WindowState.Normal)
                {
                    top = Owner.Top + (Owner.DesiredSize.Height / 2) - (this.Height / 2);
                    left = Owner.Left + (Owner.DesiredSize.Width / 2) - (this.Width / 2);
                    this.Top = top;
                    this.Left = left;
                }
                else if (Owner.WindowState == WindowState.Maximized)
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
        /// Moves the window while the left mouse button is held on the panel. DragMove is only
        /// valid in that state.
        /// </summary>
        private void DockPanel_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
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
