/*
 * Shows a read-only summary of a UserProtoco that the caller has filled in. On confirmation it
 * sends the record to the course API and records the class's agreement state locally. The caller
 * must set AddProtoco, MyclassId and Owner before showing the window. On Loaded the window centres
 * itself over the Owner and copies the record into labels. The buttons end the dialog through
 * DialogResult: confirm yields true only when the API accepts the record, while update and close
 * yield false, and close also clears AddProtoco.
 */
using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.Service.API;
using Elrivio.Service.Business;
using log4net;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Elrivio.wpf.Play.Agreement
{
    /// <summary>
    /// 确认签署信息
    /// </summary>
    public partial class ConfirmProtocolFrm : Window
    {
        private ILog logger = LogManager.GetLogger(typeof(ConfirmProtocolFrm));

        private string _protocolName;
        public string ProtocolName {
            get { return _protocolName; }
            set {
                _protocolName = value;
                // The title shown is a fixed text whatever value is assigned; the name itself is
                // only kept in _protocolName.
                FrmTitle.Content = "确认签署信息";
            }
        }

        /// <summary>
        /// Used for the local state update after a successful confirm, separately from
        /// AddProtoco.myClassId, which is what goes to the API; the caller must set both.
        /// </summary>
        public string MyclassId { get; set; }

        /// <summary>
        /// 协议信息
        /// </summary>
        public UserProtoco AddProtoco
        {
            get;
            set;
        }

        public ConfirmProtocolFrm()
        {
            InitializeComponent();
            RegistrationEvent();
        }
        /// <summary>
        /// Runs from the constructor after InitializeComponent, because the named buttons exist
        /// only once the XAML has been loaded.
        /// </summary>
        private void RegistrationEvent()
        {
            this.ShowInTaskbar = false;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            this.Loaded += ConfirmProtocolFrm_Loaded;
            this.btnClose.Click += BtnClose_Click;
            this.btnUpdate.Click += BtnUpdate_Click;
            this.btnOK.Click += BtnOK_Click;
        }

        /// <summary>
        /// LoadLocation catches its own exceptions, so a failed placement such as a missing Owner
        /// still lets the record be shown.
        /// </summary>
        private void ConfirmProtocolFrm_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadLocation();
                LoadUserInfo();
            }
            catch (Exception ex) { logger.Error(ex); }
        }

        /// <summary>
        /// 返回修改信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult closes a window opened with ShowDialog; unlike the close
                // button, AddProtoco is left as it was.
                this.DialogResult = false;
            }
            catch (Exception ex) { logger.Error(ex); }
        }
        /// <summary>
        /// 确认签署
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                // Without a network the click does nothing and the dialog stays open.
                if (CommFunction.IsNetworkAvailable())
                {
                    var api = IocContainer.GetInstance().Resolve<ICourseApiService>();
                    // A false result closes the dialog with false; an exception from the call is
                    // logged and leaves the dialog open.
                    var result = api.Addprotoco(Gload.GetInstance().UserInfo, AddProtoco.codeId, AddProtoco.myClassId, AddProtoco.tel, AddProtoco.trueName);
                    if (result)
                    {


                        // XieyiId is always the fixed string below; only MyClassId and UserId vary
                        // from call to call.
                        ClassInfo info = new ClassInfo();
                        info.MyClassId = this.MyclassId;
                        info.XieyiId = "22";
                        info.UserId = Gload.GetInstance().UserInfo.UserId;

                        // The local update runs only after the API has accepted the record, so the
                        // local state is never changed for a refused record.
                        IocContainer.GetInstance().Resolve<IClassListService>().UpdateXieYiState(info);
                        this.DialogResult = true;
                    }
                    else
                    {
                        this.DialogResult = false;
                    }
                }
            }
            catch (Exception ex) { logger.Error(ex); }
        }
        /// <summary>
        /// A null AddProtoco throws on the first assignment; the exception is logged and all labels
        /// keep their XAML values.
        /// </summary>
        private void LoadUserInfo()
        {
            try
            {
                this.lbltrueName.Content = this.AddProtoco.trueName;
                this.lbluserName.Content = this.AddProtoco.userName;
                this.lblmyClassName.Text = this.AddProtoco.myClassName;
                this.lbltel.Content = this.AddProtoco.tel;
                this.lblbank.Content = this.AddProtoco.bank;
                this.lblCodeid.Content = this.AddProtoco.codeId;
            }
            catch(Exception ex) { logger.Error(ex); }
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // After this button the caller reads AddProtoco as null, whereas the update button
                // leaves it set.
                AddProtoco = null;
                this.DialogResult = false;
            }
            catch (Exception ex) { logger.Error(ex); }
        }

        private void DockPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException unless the left button is held, so
                // presses of other buttons are ignored.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    this.DragMove();
                }
            }
            catch (Exception ex) { logger.Error(ex); }
        }
        /// <summary>
        /// Centres on the owner by hand only when the owner is in Normal state; otherwise the
        /// CenterOwner set before showing has placed it. For example, owner Top 100,
        /// desired height 700 and this height 420 give Top 100 + 350 - 210 = 240. A null Owner
        /// throws here and is logged.
        /// </summary>
        private void LoadLocation()
        {
            try
            {
                double top = 0; double left = 0;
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
