/*
 * Shows a class's agreement page from the course API in an embedded browser and, when IsSigned is
 * true, the signer's stored details above it. The caller sets MyClassId, IsSigned, ProtocolName
 * and Owner before showing the window. On Loaded the window centres itself, fetches the details if
 * needed, then navigates to the address the API returns. When the page finishes loading, a script
 * injected into its head enlarges the body. The close button ends the dialog with false.
 */
using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.Service.API;
using log4net;
using mshtml;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WebBrowser= System.Windows.Controls.WebBrowser;

namespace Elrivio.wpf.Play.Agreement
{
    /// <summary>
    /// 已签署协议
    /// </summary>
    public partial class ContractedProtocolFrm : Window
    {
        private ILog logger = LogManager.GetLogger(typeof(ContractedProtocolFrm));

        public string MyClassId { get; set; }
        /// <summary>
        /// False collapses the details panel and skips the user-info request; true fetches the
        /// details over the network.
        /// </summary>
        public bool IsSigned{ get; set; }

        private string _protocolName;
        public string ProtocolName
        {
            get { return _protocolName; }
            set { _protocolName = value;
                // Here the given name is shown as the window title.
                this.FrmTitle.Content = _protocolName;
            }
        }
        public ContractedProtocolFrm()
        {
            InitializeComponent();
            RegistrationEvent();
        }
        private void RegistrationEvent()
        {
            this.ShowInTaskbar = false;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            this.Loaded += ContractedProtocolFrm_Loaded;
            this.btnClose.Click += BtnClose_Click;
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            try {
                this.DialogResult = false;
            }catch(Exception ex) { logger.Error(ex); }
        }
        private void LoadContractedProtocol()
        {
            try {
                if (!this.IsSigned)
                {
                    this.panelUserInfo.Visibility = Visibility.Collapsed;
                }
                else
                {
                    LoadUserInfo();
                }
                // The page address comes from the API for MyClassId; a null or relative address
                // makes new Uri throw, which is logged and leaves the browser empty.
                var api = IocContainer.GetInstance().Resolve<ICourseApiService>();
                var url = api.PlayProtocoContent(this.MyClassId);
                webFrame.Source = new Uri(url);
                // The handler is attached after Source is set; WebBrowser navigates
                // asynchronously, so the completion event still arrives afterwards.
                webFrame.LoadCompleted += WebFrame_LoadCompleted;
            }catch(Exception ex) { logger.Error(ex); }
        }

        private void WebFrame_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            {
                HTMLDocument doc = webFrame.Document as HTMLDocument;
                // First throws when the page has no head element, and a non-HTML document leaves
                // doc null; both cases are logged and the page stays at its normal size.
                var head = doc.getElementsByTagName("head").Cast<HTMLHeadElement>().First();
                var js = (IHTMLScriptElement)doc.createElement("script");
                // A zoom of 1.8 renders the body at 180 percent.
                js.text = "document.body.style.zoom=1.8";
                head.appendChild((IHTMLDOMNode)js);
            }
            catch (Exception ex) { logger.Error(ex); }
        }
        private void LoadUserInfo()
        {
            try
            {
                // Without a network, or when the API returns null, the labels keep their XAML
                // values.
                if (CommFunction.IsNetworkAvailable())
                {
                    var api = IocContainer.GetInstance().Resolve<ICourseApiService>();
                    var entity = api.GetUserProtoco(Gload.GetInstance().UserInfo, this.MyClassId);
                    if (entity != null)
                    {
                        lbluserName.Content = entity.userName;
                        lbltrueName.Content = entity.trueName;
                        lblcodeId.Content = entity.codeId;
                        lbltel.Content = entity.tel;
                        lblbank.Content = entity.bank;
                        this.txtmyClassName.Text = entity.myClassName;
                    }
                }

            }
            catch (Exception ex) { logger.Error(ex); }
        }
        private void LoadLocation()
        {
            try
            {
                double top = 0; double left = 0;
                if (this.Owner.WindowState == System.Windows.WindowState.Normal)
                {
                    // Centres on the owner using its measured DesiredSize: owner Left 200, desired
                    // width 1000 and this width 600 give 200 + 500 - 300 = 400.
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

        private void ContractedProtocolFrm_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Placement runs before the content loads; its failures are logged inside
                // LoadLocation, so the page still loads.
                LoadLocation();
                LoadContractedProtocol();
            }
            catch (Exception ex) { logger.Error(ex); }
        }
    }
}
