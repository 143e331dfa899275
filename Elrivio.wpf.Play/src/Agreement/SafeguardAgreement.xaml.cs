/*
 * Shows a local HTML agreement page and lets the user give up the class's agreement through the
 * course API. The caller sets MyclassId and Owner before showing the window. On Loaded the window
 * centres itself and navigates its browser to a file in the application folder, then enlarges the
 * page once it has loaded. The abandon button returns DialogResult true only when the API reports
 * success, while the close button returns false.
 */
using Elrivio.Comm;
using Elrivio.Service.API;
using log4net;
using mshtml;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Elrivio.wpf.Play.Agreement
{
    /// <summary>
    /// 7天维权协议
    /// </summary>
    public partial class SafeguardAgreement : Window
    {
        private ILog logger = LogManager.GetLogger(typeof(SafeguardAgreement));

        public bool  IsSigned {get;set; }
        private string _protocolName;
        public string ProtocolName
        {
            get { return _protocolName; }
            set
            {
                // The name is only stored; no title is set from it.
                _protocolName = value;
            }
        }
        public string MyclassId { get; set; }
        public SafeguardAgreement()
        {
            InitializeComponent();
            RegistrationEvent();
        }
        private void RegistrationEvent()
        {
            this.ShowInTaskbar = false;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            this.Loaded += SafeguardAgreement_Loaded;
            btnClose.Click += BtnClose_Click;
            bntAbandonProtocol.Click += BntAbandonProtocol_Click;
        }
        private void SafeguardAgreement_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadLocation();
                // The page is read from the application's base folder as an absolute path, which
                // new Uri accepts as a file address.
                var pageUrl = System.AppDomain.CurrentDomain.BaseDirectory+"7day.htm";
               
                webFrame.Source = new Uri(pageUrl);
                webFrame.LoadCompleted += WebFrame_LoadCompleted;
            }
            catch (Exception ex) { logger.Error(ex); }
        }

        private void WebFrame_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            {
                HTMLDocument doc = webFrame.Document as HTMLDocument;
                var head = doc.getElementsByTagName("head").Cast<HTMLHeadElement>().First();
                var js = (IHTMLScriptElement)doc.createElement("script");
                // This applies the same 180 percent zoom as the other agreement pages, here after
                // the local file has loaded.
                js.text = "document.body.style.zoom=1.8";
                head.appendChild((IHTMLDOMNode)js);
            }
            catch (Exception ex) { logger.Error(ex); }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            try {
                DialogResult = false;
            }catch(Exception ex) { logger.Error(ex); }
        }

        private void DockPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove needs the left button held, and with any other button it would throw.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    this.DragMove();
                }
            }
            catch (Exception ex) { logger.Error(ex); }
        }

        private void BntAbandonProtocol_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // No network check precedes this call; a thrown exception is logged and keeps the
                // window open, while a false result closes it with false.
                var api = IocContainer.GetInstance().Resolve<ICourseApiService>();
                var result = api.Canceldown(Gload.GetInstance().UserInfo, this.MyclassId);
                if (result)
                {
                    this.DialogResult = true;
                }
                else
                {
                    this.DialogResult = false;
                }
            }
            catch (Exception ex) { logger.Error(ex); }
        }

        private void LoadLocation()
        {
            try
            {
                double top = 0; double left = 0;
                // When the Owner is Normal, the window is placed by hand: for owner Top 50,
                // desired height 600 and this height 400, Top becomes 50 + 300 - 200 = 150.
                if (this.Owner.WindowState == System.Windows.WindowState.Normal)
                {
                    top = this.Owner.Top + this.Owner.DesiredSize.Height / 2 - this.Height / 2;
                    left = this.Owner.Left + this.Owner.DesiredSize.Width / 2 - this.Width / 2;
                    this.Top = top;
                    this.Left = left;
                }
                else if (Gload.GetInstance().MainFrm.WindowState == System.Windows.WindowState.Maximized)
                {
                    this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                }
            }
            catch (Exception ex) { logger.Error(ex); }
        }
    }
}
