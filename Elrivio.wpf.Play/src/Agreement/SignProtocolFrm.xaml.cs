/*
 * A WPF dialog collects the real name, ID card number and phone needed to sign a class agreement,
 * and shows the rest of the user's details as read-only fields. On load it positions itself over
 * its owner, then fills the fields either from a caller-supplied AddProtoco or from the course API
 * service. OK checks the inputs in order, stores a new UserProtoco in AddProtoco and closes with
 * DialogResult true, while Close returns false. The agreement checkbox shows or hides the button
 * that opens the reading dialog. Exceptions in each handler are logged and swallowed.
 */
using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.Service.API;
using log4net;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Elrivio.wpf.Play.Agreement {
    /// <summary>
    /// SignProtocolFrm.xaml 的交互逻辑
    /// </summary>
    public partial class SignProtocolFrm : Window {

        /// <summary>
        /// Read by LoadUserInfo to prefill the form when the caller sets it before showing, and
        /// replaced by BtnOK_Click with the submitted values.
        /// </summary>
        public UserProtoco AddProtoco { get; set; }
        public bool IsSigned { get; set; }
        private string _protocolName;
        /// <summary>
        /// The setter writes straight into btnProtocolName and FrmTitle, so it can only be assigned
        /// after the constructor's InitializeComponent has created them.
        /// </summary>
        public string ProtocolName {
            get { return _protocolName; }
            set {
                _protocolName = value;
                btnProtocolName.Content = "《" + _protocolName + "协议》";
                FrmTitle.Content = "签署《" + _protocolName + "协议》";
            }
        }

        /// <summary>
        /// Passed to the service lookup and the reading dialog, and copied into the submitted
        /// protocol.
        /// </summary>
        public string MyclassId { get; set; }

        private ILog logger = LogManager.GetLogger(typeof(SignProtocolFrm));
        public SignProtocolFrm() {
            InitializeComponent();
            RegistrationEvent();
        }
        #region ;应用事件;
        void RegistrationEvent() {
            ShowInTaskbar = false;
            // Only a default; LoadLocation may set Top and Left explicitly once the window has
            // loaded.
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Loaded += SignProtocolFrm_Loaded;

            btnClose.Click += BtnClose_Click;
            btnOK.Click += BtnOK_Click;
            cboxProtocol.Click += CboxProtocol_Click;
            btnProtocolName.Click += BtnProtocolName_Click;

        }

        private void BtnProtocolName_Click( object sender,RoutedEventArgs e ) {
            try {
                // IsSigned and MyclassId pass straight through, and the title gets a reading
                // prefix around ProtocolName.
                SeeProtocolContentFrm frm = new SeeProtocolContentFrm() {
                    IsSigned = this.IsSigned,
                    ProtocolName = "阅读《" + ProtocolName + "》",
                    MyclassId = MyclassId,
                    Owner = Gload.GetInstance().MainFrm
                };
                frm.ShowDialog();
            }
            catch (Exception ex) {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Checks run in order: name, ID present, ID format, phone, then the checkbox. The first
        /// failure leaves the dialog open, and the values are saved untrimmed even though they are
        /// checked trimmed.
        /// </summary>
        private void BtnOK_Click( object sender,RoutedEventArgs e ) {
            try {
                if (string.IsNullOrEmpty(txttrueName.Text.Trim())) {
                    txttrueName.Focus();
                    return;
                }

                if (string.IsNullOrEmpty(txtcodeId.Text.Trim())) {
                    txtcodeId.Focus();
                    return;
                }
                // An invalid ID is cleared and the hint goes into Tag instead of moving focus.
                if ( !CommFunction.IsIdCard(txtcodeId.Text.Trim())) {
                    txtcodeId.Text = "";
                    txtcodeId.Tag = "请输入正确身份证格式";
                    return;
                }
                if (string.IsNullOrEmpty(txttel.Text.Trim())) {
                    txttel.Focus();
                    return;
                }
                // Only an explicit false blocks submission; a null (indeterminate) state passes.
                if (cboxProtocol.IsChecked == false) {
                    cboxProtocol.Focus();
                    btnProtocolName.Visibility = Visibility.Hidden;
                    return;
                }
                UserProtoco protocol = new UserProtoco();
                protocol.trueName = txttrueName.Text;
                // User name, bank and class name come from the read-only controls that
                // LoadUserInfo filled.
                protocol.userName = lbluserName.Content.ToString();
                protocol.myClassName = lblmyClassName.Text;
                protocol.myClassId = MyclassId;
                protocol.tel = txttel.Text;
                protocol.bank = lblbank.Content.ToString();
                protocol.codeId = txtcodeId.Text;
                this.AddProtoco = protocol;
                // Setting DialogResult closes a window opened with ShowDialog and hands AddProtoco
                // to the caller.
                this.DialogResult = true;
            }
            catch (Exception ex) {
                logger.Error(ex);
            }
        }

        private void CboxProtocol_Click( object sender,RoutedEventArgs e ) {
            try {
                if (cboxProtocol.IsChecked == false) {
                    btnProtocolName.Visibility = Visibility.Hidden;
                }
                else {
                    btnProtocolName.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex) {
                logger.Error(ex);
            }
        }

        private void SignProtocolFrm_Loaded( object sender,RoutedEventArgs e ) {
            try {
                LoadLocation();
                LoadUserInfo();
            }
            catch (Exception ex) {
                logger.Error(ex);
            }
        }

        void LoadUserInfo() {
            try {
                // When the network check fails, no field is filled.
                if (CommFunction.IsNetworkAvailable("")) {
                    if (this.AddProtoco == null) {
                        ICourseApiService service = IocContainer.GetInstance().Resolve<ICourseApiService>();
                        UserProtoco model = service.GetUserProtoco(Gload.GetInstance().UserInfo, MyclassId);
                        if (model != null) {
                            txttrueName.Text = model.trueName;
                            lbluserName.Content = model.userName;
                            lblmyClassName.Text = model.myClassName.Trim();
                            // An empty stored phone falls back to the logged-in user's mobile
                            // number.
                            txttel.Text = string.IsNullOrEmpty(model.tel) ? Gload.GetInstance().UserInfo.Mobile
                                : model.tel;
                            lblbank.Content = model.bank;
                        }
                    }
                    else if (this.AddProtoco != null) {
                        txttrueName.Text = this.AddProtoco.trueName;
                        lbluserName.Content = this.AddProtoco.userName;
                        lblmyClassName.Text = this.AddProtoco.myClassName.Trim();
                        txttel.Text = this.AddProtoco.tel;
                        lblbank.Content = this.AddProtoco.bank;
                        // Only this branch restores the ID number; the service path leaves it
                        // blank.
                        txtcodeId.Text = this.AddProtoco.codeId;
                    }
                }
            }
            catch (Exception ex) {
                logger.Error(ex);
            }
        }

        private void BtnClose_Click( object sender,RoutedEventArgs e ) {
            this.DialogResult = false;
        }

        private void DockPanel_MouseDown( object sender,MouseButtonEventArgs e ) {
            try {
                if (e.LeftButton == MouseButtonState.Pressed) {
                    // Moves the window while the left button stays down.
                    this.DragMove();
                }
            }
            catch (Exception ex) {
                logger.Error(ex);
            }
        }
        #endregion

        #region ;窗体加载方法;
        /// <summary>
        /// With the owner in the Normal state, centres the dialog on the owner's DesiredSize. For
        /// example, owner Top 100 and height 600 with a dialog height of 400 gives top = 100 + 300
        /// - 200 = 200. Otherwise it relies on CenterOwner when the main frame is maximized. A null
        /// Owner throws, and the exception is caught and logged.
        /// </summary>
        void LoadLocation() {
            try {
                double top = 0, left = 0;
                if (this.Owner.WindowState == WindowState.Normal) {

                    top = this.Owner.Top + (this.Owner.DesiredSize.Height / 2) - (this.Height / 2);
                    left = this.Owner.Left + (this.Owner.DesiredSize.Width / 2) - (this.Width / 2);
                    this.Top = top;
                    this.Left = left;
                }
                else if (Gload.GetInstance().MainFrm.WindowState == WindowState.Maximized) {
                    this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
            }
            catch (Exception e) {
                logger.Error(e);
            }

        }

        #endregion

    }
}
