using log4net;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Elrivio.wpf.Play.LoadProcessing
{
    /// <summary>
    /// LoadProcessingFrm.xaml 的交互逻辑
    /// </summary>
    public partial class LoadProcessingFrm : Window
    {
        /// <summary>
        /// One logger is shared by every overlay instance.
        /// </summary>
        private static ILog logger = log4net.LogManager.GetLogger(typeof(LoadProcessingFrm));
        private Action Callback;
        public string Text
        {
            get { return this.txtMessage.Text; }
            set { this.txtMessage.Text = value; }
        }

        /// <summary>
        /// The callback runs off the UI thread once the overlay is loaded. The overlay closes
        /// itself when the callback finishes, whether it succeeded or threw.
        /// </summary>
        public LoadProcessingFrm(Action callback)
        {
            InitializeComponent();
            Loaded += LoadProcessingFrm_Loaded;
            Callback = callback;

        }

        void LoadProcessingFrm_Loaded(object sender, RoutedEventArgs e)
        {
            // The delegate's BeginInvoke runs the callback on a thread-pool thread, so the modal
            // overlay keeps painting while the work runs. OnComplete is called on that worker
            // thread when the callback returns.
            Callback.BeginInvoke(OnComplete, null);
        }

        void OnComplete(IAsyncResult ar)
        {
            try
            {
                // This runs on the worker thread, so Close has to be marshalled to the UI thread.
                // Invoke blocks until the window has closed.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.Close();
                }));
                // EndInvoke rethrows an exception from the callback, so it is logged below.
                Callback.EndInvoke(ar);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// Shows the overlay modally over the window that contains owner and runs callback behind
        /// it. ShowDialog returns only after OnComplete closes the overlay. Any exception during
        /// setup is logged and swallowed, and in that case the callback never runs.
        /// </summary>
        public static void Show(FrameworkElement owner, Action callback, string mes = "有一种幸福，叫做等待...")
        {
            try
            {
                LoadProcessingFrm frm = new LoadProcessingFrm(callback);
                Window w = System.Windows.Window.GetWindow(owner);
                frm.Owner = w;
                frm.Text = mes;
                Point p = w.PointToScreen(new Point(0, 0));
                Thickness ownerBorder = w.BorderThickness;
                if (w.WindowState == WindowState.Normal)
                {
                  

                    // In the normal state the overlay covers the owner window's area inside its
                    // border.
                    frm.Top =w.Top+ ownerBorder.Top;
                    frm.Left =w.Left+ ownerBorder.Left;
                    if (owner != null)
                    {
                        frm.Width = owner.Width - ownerBorder.Left - ownerBorder.Right;
                        frm.Height = owner.Height - ownerBorder.Top - ownerBorder.Bottom;
                    }
                }
                else if (w.WindowState == WindowState.Maximized)
                {
                    // For a maximized owner the overlay is maximized too, so it covers the screen.
                    frm.Top = 0;
                    frm.Left = 0;
                    frm.WindowState = WindowState.Maximized;

                }
                frm.Topmost = false;
                frm.ShowInTaskbar = false;
                frm.ShowDialog();

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
    }
}
