/*
 * Runs a modal settings dialog for the tutorial storage folder, one of three definition labels,
 * and the auto-download flag. On Loaded it places itself over its owner and fills the controls
 * from Gload's saved SetUpItem, or from defaults when none exists. The three definition buttons
 * share one handler, and the chosen label lives only in the definition field until saving. OK
 * checks free disk space and the install-directory case, then SaveSetUp writes a new SetUpItem
 * through ISetUpItemService and closes the dialog with true. Close and No close it with false.
 */
using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.Service;
using Elrivio.Service.Business;
using Elrivio.wpf.Play.LoadProcessing;
using Elrivio.wpf.Play.MessageBox;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Elrivio.wpf.Play.SetUp
{
    /// <summary>
    /// SetUpFrm.xaml 的交互逻辑
    /// </summary>
    public partial class SetUpFrm : Window
    {
        #region Attribute
        private log4net.ILog logger = log4net.LogManager.GetLogger(typeof(SetUpFrm));

        /// <summary>
        /// Holds one of the three definition labels. LoadSetUpInfo seeds it, BtnDefinition_Click
        /// replaces it, and SaveSetUp copies it into the saved item.
        /// </summary>
        private string definition = string.Empty;
        
        /// <summary>
        /// Filled by LoadSetUpInfo. SaveSetUp builds its own local SetUpItem, so this field is not
        /// what gets written back.
        /// </summary>
        private SetUpItem setUpItemInfo = new SetUpItem();
        #endregion
        public SetUpFrm()
        {
            InitializeComponent();

            // Must follow InitializeComponent, because the buttons it wires are created there.
            RegistrationEvent();
        }

        /// <summary>
        /// 页面事件注册
        /// </summary>
        private void RegistrationEvent()
        {
            ShowInTaskbar = false;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            this.Loaded += new RoutedEventHandler(SetUpFrm_Loaded);
            btnClose.Click += new RoutedEventHandler(BtnClose_Click);
            // No shares the close handler, so both buttons end the dialog with false.
            btnNo.Click += new RoutedEventHandler(BtnClose_Click);
            // All three definition buttons go to one handler, which tells them apart by the
            // button's Name.
            btnLive.Click += new RoutedEventHandler(BtnDefinition_Click);
            btnHighDefinition.Click += new RoutedEventHandler(BtnDefinition_Click);
            btnflv.Click += new RoutedEventHandler(BtnDefinition_Click);
            btnOpenDialog.Click += new RoutedEventHandler(BtnOpenDialog_Click);
            btnOk.Click += new RoutedEventHandler(BtnOk_Click);
        }

        private void SetUpFrm_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Placement runs first. Each call catches its own errors, so a failed placement
                // still lets the settings load.
                LoadLocation();
                LoadSetUpInfo();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void LoadSetUpInfo()
        {
            try
            {
                // A null result means no settings are stored yet, and the else branch below fills
                // in defaults.
                setUpItemInfo = Gload.GetInstance().LoadSetUp();
                if (setUpItemInfo != null)
                {
                    // An empty stored path falls back to the application folder, so the text box
                    // is never left blank.
                    if (string.IsNullOrEmpty(setUpItemInfo.VideoPath))
                    {
                        txtOpenDialog.Text = AppDomain.CurrentDomain.BaseDirectory;
                    }
                    else
                    {
                        txtOpenDialog.Text = setUpItemInfo.VideoPath;
                    }
                    definition = setUpItemInfo.Definition;
                    // A stored definition other than the three labels highlights no button. It is
                    // still kept in definition and saved back as is unless the user picks a
                    // button.
                    if (definition == "超清")
                    {
                        SetCheckedDefinitionBackground(btnLive);
                    }
                    else if (definition == "高清")
                    {
                        SetCheckedDefinitionBackground(btnHighDefinition);
                    }
                    else if (definition == "标清")
                    {
                        SetCheckedDefinitionBackground(btnflv);
                    }
                    cboxIsAutoDownLoad.IsChecked = setUpItemInfo.IsAutoDownLoad;
                }
                else
                {
                    // Defaults when nothing is stored: the application folder, the "高清" button
                    // highlighted, and auto-download on.
                    txtOpenDialog.Text = AppDomain.CurrentDomain.BaseDirectory;
                    SetCheckedDefinitionBackground(btnHighDefinition);
                    definition = "高清";
                    cboxIsAutoDownLoad.IsChecked = true;

                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 确定事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The free-space check uses the root of the chosen path; an invalid or empty path
                // throws, so nothing is saved and the user is told to choose the path again.
                var diskSpace = HardDiskVal.GetHardDiskFreeSpace(System.IO.Directory.GetDirectoryRoot(txtOpenDialog.Text));
                // A free-space value under 10 blocks the save and shows the warning owned by this
                // window. The dialog stays open so another folder can be chosen.
                if (diskSpace < 10)
                {
                    MessageBoxFrom boxFrom = new MessageBoxFrom();
                    boxFrom.Owner = this;
                    boxFrom.Msg = "教程存放硬盘容量不能小于10G";
                    boxFrom.ShowDialog();
                }
                else
                {
                    // This is an exact, case-sensitive string comparison, so the warning only
                    // appears when the text is identical to the application base directory.
                    if (AppDomain.CurrentDomain.BaseDirectory == txtOpenDialog.Text)
                    {
                        MessageBoxFrom boxFrom = new MessageBoxFrom();
                        // This warning is owned by Gload's main window, not by this dialog.
                        boxFrom.Owner = Gload.GetInstance().MainFrm;
                        boxFrom.Msg = "建议不要将下载的教程存放路径设置到易学播放器安装目录,如果易学播放器卸载时,已下载的教程将会被删除";
                        var isOk = boxFrom.ShowDialog();
                        // ShowDialog returns a nullable bool, and only true saves. False or null
                        // leaves the settings dialog open with nothing saved.
                        if (isOk == true)
                        {
                            SaveSetUp();
                        }
                    }
                    else
                    {
                        SaveSetUp();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                MessageBoxFrom boxFrom = new MessageBoxFrom();
                boxFrom.Owner = this;
                boxFrom.Msg = "教程存放路径无效，请重新选择";
                boxFrom.ShowDialog();
            }
        }

        /// <summary>
        /// Writes the current control values as a fresh SetUpItem while LoadProcessingFrm shows its
        /// waiting message. It sets DialogResult only after the write has run without throwing.
        /// </summary>
        private void SaveSetUp()
        {
            bool saved = false;
            try
            {
                LoadProcessingFrm.Show(this, () =>
                {
                    // Dispatcher.Invoke runs the block on this window's UI thread, where
                    // txtOpenDialog and cboxIsAutoDownLoad can be read and written.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        #region 更新
                        // Last() needs non-empty text; SaveSetUp is reached only after
                        // GetDirectoryRoot accepted the text. For example, "D:\Videos" is stored
                        // as "D:\Videos\", while "D:\" is left as it is.
                        if (txtOpenDialog.Text.Last().ToString() != "\\")
                        {
                            txtOpenDialog.Text = txtOpenDialog.Text + "\\";
                        }
                        // This local shadows the setUpItemInfo field, so the field keeps the
                        // values that were loaded.
                        SetUpItem setUpItemInfo = new SetUpItem();
                        setUpItemInfo.Definition = definition;
                        setUpItemInfo.VideoPath = txtOpenDialog.Text;
                        // The item is keyed to the signed-in user from Gload's UserInfo.
                        setUpItemInfo.UserID = Gload.GetInstance().UserInfo.UserId;
                        // The cast from bool? needs a non-null IsChecked; LoadSetUpInfo always
                        // assigns it a value.
                        setUpItemInfo.IsAutoDownLoad = (bool)cboxIsAutoDownLoad.IsChecked;
                        // AddOrUpdate is resolved from the IoC container at each save, not held by
                        // this window.
                        IocContainer.GetInstance().Resolve<ISetUpItemService>().AddOrUpdate(setUpItemInfo);
                        saved = true;
                        #endregion
                    }));
                }, "正在玩命的加载，请稍后...");
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            // Only a completed save closes the dialog with true; if saving threw, it stays open.
            if (saved)
            {
                DialogResult = true;
            }
        }

        /// <summary>
        /// 清晰度选中事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnDefinition_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // All three buttons are reset before the clicked one is highlighted, so exactly
                // one appears chosen.
                SetDefinitionBackground(btnLive);
                SetDefinitionBackground(btnHighDefinition);
                SetDefinitionBackground(btnflv);
                Button _btn = sender as Button;
                SetCheckedDefinitionBackground(_btn);
                // The button Name picks which label is stored. A Name outside these three leaves
                // definition unchanged.
                if (_btn.Name == "btnLive")
                {
                    definition = "超清";
                }
                else if (_btn.Name == "btnHighDefinition")
                {
                    definition = "高清";
                }
                else if (_btn.Name == "btnflv")
                {
                    definition = "标清";
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 设置Button背景
        /// </summary>
        /// <param name="btnDefinition"></param>
        private void SetDefinitionBackground(Button btnDefinition)
        {
            try
            {
                // The unselected look: the btn_com_gray image with #000000 text. The pack URI
                // loads it from the application's Resources folder.
                var myImageBrush = new ImageBrush();
                myImageBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/btn_com_gray.png"));
                btnDefinition.Background = myImageBrush;
                btnDefinition.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 设置选中Button背景
        /// </summary>
        /// <param name="btnDefinition"></param>
        private void SetCheckedDefinitionBackground(Button btnDefinition)
        {
            try
            {
                // The selected look: the btn_com_org image with #FF0000 text, the same look
                // VersionItemControl uses for its picked button.
                var myImageBrush = new ImageBrush();
                myImageBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/btn_com_org.png"));
                btnDefinition.Background = myImageBrush;
                btnDefinition.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF0000"));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 选择目录设置打开文件夹对话框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOpenDialog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();

                // Only Cancel is ignored. Any other result replaces the text with the selected
                // folder.
                if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                    return;

                // The path is trimmed before display, so BtnOk_Click checks and SaveSetUp stores
                // it without outer spaces.
                txtOpenDialog.Text = folderDialog.SelectedPath.Trim();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 关闭页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult closes a window shown with ShowDialog. On a window shown
                // any other way it throws, and the exception is logged here.
                DialogResult = false;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 拖动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left button is down, so other buttons are ignored.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 设置位置
        /// </summary>
        private void LoadLocation()
        {
            try
            {
                double top = 0.0, left = 0.0;
                // With a Normal owner the window is centered by hand on the owner's DesiredSize.
                // For example, Owner.Top 100, DesiredSize.Height 600 and Height 300 give top = 100
                // + 300 − 150 = 250. A null Owner throws here, and the error is logged.
                if (Owner.WindowState == System.Windows.WindowState.Normal)
                {
                    top = Owner.Top + Owner.DesiredSize.Height / 2 - this.Height / 2;
                    left = Owner.Left + Owner.DesiredSize.Width / 2 - this.Width / 2;
                    this.Top = top;
                    this.Left = left;
                }
                else if (Gload.GetInstance().MainFrm.WindowState == System.Windows.WindowState.Maximized)
                {
                    WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
    }
}
