/*
 * Shows a class's agreement page in an embedded browser, at an address fetched from the course
 * API, with the given name as the title. The caller sets MyclassId, ProtocolName and Owner before
 * showing the window. Loaded centres the window and then navigates, and the completion handler
 * enlarges the loaded page by injecting a script. Closing returns DialogResult false.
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
    /// 查看授权文件（网校用户查看自己课程的授权签署情况和进行维权投诉）
    /// </summary>
    public partial class SeeProtocolContentFrm : Window
    {
        private ILog logger = LogManager.GetLogger(typeof(SeeProtocolContentFrm));

        public bool IsSigned { get; set; }
        private string _protocolName;
        public string ProtocolName
        {
            get { return _protocolName; }
            set
            {
                _protocolName = value;
                // FrmTitle exists only after InitializeComponent, so this property can be set only
                // once construction has finished.
                this.FrmTitle.Content = _protocolName;
            }
        }
        public string MyclassId { get; set; }

        public SeeProtocolContentFrm()
        {
            InitializeComponent();
            RegistrationEvent();
        }
        private void RegistrationEvent()
        {
            
            this.ShowInTaskbar = false;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            this.Loaded += SeeProtocolContentFrm_Loaded;
            btnClose.Click += BtnClose_Click;
        }

        private void SeeProtocolContentFrm_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each step logs its own failures, so a failed placement does not stop the page
                // from loading.
                LoadLocation();
                LoadProtocol();
            }catch(Exception ex) { logger.Error(ex); }
        }
        private void LoadProtocol()
        {
            try
            {

                var api = IocContainer.GetInstance().Resolve<ICourseApiService>();
                var url = api.PlayProtocoContent(this.MyclassId);
                // new Uri throws on a null or relative address; the exception is logged and the
                // browser stays blank.
                webFrame.Source = new Uri(url);
                // The handler is attached after navigation starts; LoadCompleted is raised later,
                // once the page has loaded.
                webFrame.LoadCompleted += WebFrame_LoadCompleted;
            }
            catch (Exception ex) { logger.Error(ex); }
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DialogResult = false;
            }catch(Exception ex) { logger.Error(ex); }
        }

        private void DockPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    this.DragMove();
                }
            }
            catch (Exception ex) { logger.Error(ex); }
        }


        private void LoadLocation()
        {
            try
            {
                double top = 0; double left = 0;
                // The else branch checks the main window, not the Owner; an Owner that is not
                // Normal, with a main window that is not maximized, leaves the position from
                // CenterOwner.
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

        private void WebFrame_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            {
                HTMLDocument doc = webFrame.Document as HTMLDocument;
                // A page without a head element makes First throw; the error is logged and the
                // page keeps its normal size.
                var head = doc.getElementsByTagName("head").Cast<HTMLHeadElement>().First();
                var js = (IHTMLScriptElement)doc.createElement("script");
                js.text = "document.body.style.zoom=1.8";
                head.appendChild((IHTMLDOMNode)js);
            }
            catch (Exception ex) { logger.Error(ex); }
        }
    }
}
