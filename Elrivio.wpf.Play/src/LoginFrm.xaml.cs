/*
 * Runs the login window. On load it reads the saved login record, fills the form and may log in
 * automatically; the Login button validates input and calls Login. Login runs the service call
 * inside LoadProcessingFrm.Show and routes control changes through the window's Dispatcher. On
 * success it stores the user in Gload, saves the remember and auto-login choices, starts the
 * background services and replaces this window with MainFrm. Each failure raises loginNum, and
 * from the fourth attempt a captcha image is fetched over HTTP; its Set-Cookie header is kept in
 * CodeCookie and sent with login calls.
 */
using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.Service.Business;
using Elrivio.wpf.Play.LoadProcessing;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Elrivio.wpf.Play
{
    /// <summary>
    /// LogiFrm.xaml 的交互逻辑
    /// </summary>
    public partial class LoginFrm : Window
    {
        /// <summary>
        /// 日志
        /// </summary>
        private log4net.ILog logger = log4net.LogManager.GetLogger(typeof(LoginFrm));

        /// <summary>
        /// 登录失败次数
        /// </summary>
        private int loginNum = 1;

        /// <summary>
        /// 登录成功之后获取验证码选择的cookie
        /// </summary>
        private string CodeCookie = string.Empty;

        /// <summary>
        /// Read only in LoadLogin, where the value "SignOut" blocks automatic login even when both
        /// saved flags are on.
        /// </summary>
        public string Action { get; set; }

        public LoginFrm()
        {
            InitializeComponent();
            RegistrationEvent();
        }

        public void RegistrationEvent()
        {
            this.Loaded += LoginFrm_Loaded;
            this.lblNoPwd.MouseDown += LblNoPwd_MouseDown;
            this.cboxAutoLogin.Click += CboxAutoLogin_Click;
            this.cboxPwd.Click += cboxPwd_Click;
            this.imgCode.MouseLeftButtonDown += ImgCode_MouseLeftButtonDown;
        }

        /// <summary>
        /// 窗体加载完毕
        /// </summary>
        private void LoginFrm_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs once the controls it fills exist; any error is only logged and the empty
                // form stays usable.
                this.LoadLogin();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 登录
        /// </summary>
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.panelMessage.Visibility = System.Windows.Visibility.Collapsed;
                // Both fields are trimmed before this test and again before sending, so
                // surrounding spaces in a password are dropped; the captcha text is passed
                // untrimmed.
                if (string.IsNullOrEmpty(this.txtUserName.Text.Trim()) || string.IsNullOrEmpty(this.txtPwd.Password.Trim()))
                {
                    this.panelMessage.Visibility = System.Windows.Visibility.Visible;
                    lblMsg.Content = "请输入用户名和密码";
                }
                else
                {
                    if (!string.IsNullOrEmpty(this.txtUserName.Text.Trim()) && !string.IsNullOrEmpty(this.txtPwd.Password.Trim()))
                    {
                        //登录   
                        this.Login(this.txtUserName.Text.Trim(), this.txtPwd.Password.Trim(), txtCode.Text);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="pwd"></param>
        private void Login(string userName, string pwd, string code)
        {
            try
            {
                // Every control access inside the action goes through this.Dispatcher, so the
                // action does not depend on which thread LoadProcessingFrm.Show runs it on.
                LoadProcessingFrm.Show(this, () =>
                {
                    //先跳加载页面
                    this.Dispatcher.Invoke(() =>
                    {
                        if (ValidateCode.Visibility == Visibility.Collapsed)
                        {
                            //第2 3次直接加载
                            if (CommFunction.IsNetworkAvailable(""))
                            {
                                // Counts against three: with loginNum 1 it shows 1 used and 2
                                // left, with 2 it shows 2 used and 1 left. The label is set only
                                // while the captcha panel is hidden and the network is up.
                                this.lblloginNum.Content = "连续登录" + this.loginNum + "次,还剩于" + (3 - this.loginNum) + "次";
                            }
                        }
                        else
                        {
                            this.lblloginNum.Content = "";
                        }
                        //第4 5 6次时候加载验证码页面
                        this.panelMessage.Visibility = System.Windows.Visibility.Visible;
                        this.lblMsg.Content = "";

                        if (CommFunction.IsNetworkAvailable(""))
                        {
                            // loginNum reaches 4 only after three failures; that attempt reveals
                            // the captcha, clears the code box and loads a new image. From 5 on
                            // neither branch runs, so the captcha stays visible while online, and
                            // it is hidden whenever the network is down.
                            if (this.loginNum == 4)
                            {
                                ValidateCode.Visibility = Visibility.Visible;
                                this.txtCode.Text = "";
                                this.ShowCodeImg();
                            }
                            else
                            {
                                if (this.loginNum < 4)
                                {
                                    ValidateCode.Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                        else
                        {
                            ValidateCode.Visibility = Visibility.Collapsed;
                        }
                    });

                    string error = string.Empty;
                    // Dispatcher.Invoke above is synchronous, so on attempt 4 CodeCookie already
                    // holds the cookie from the image just fetched. Meanwhile, code still holds
                    // the text read when Login was called. The service fills error when it returns
                    // null.
                    User userInfo = IocContainer.GetInstance().Resolve<ILoginService>().Login(userName, pwd, ref error, code, loginNum, this.CodeCookie);
                    if (userInfo != null)
                    {
                        Gload.GetInstance().UserInfo = userInfo;
                        Gload.GetInstance().DownLoadManage.userInfo = userInfo;
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                            (System.Threading.ThreadStart)delegate
                            {
                                // Wait holds the action until this delegate has saved the choices
                                // with the same name and password that were sent, started the
                                // services in the background, shown MainFrm at this window's
                                // position and closed this window.
                                this.SaveLogin(cboxPwd.IsChecked.Value, cboxAutoLogin.IsChecked.Value, userInfo.UserId, userName, pwd);
                                //启动服务
                                Gload.GetInstance().StartService();

                                this.Visibility = System.Windows.Visibility.Collapsed;

                                Elrivio.wpf.Play.MainFrm mainFrm = new Elrivio.wpf.Play.MainFrm();
                                mainFrm.Top = this.Top;
                                mainFrm.Left = this.Left;
                                mainFrm.Show();
                                this.Close();
                            }
                        ).Wait();
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                            (System.Threading.ThreadStart)delegate
                            {
                                if (ValidateCode.Visibility == Visibility.Collapsed)
                                {
                                    //第2 3次直接加载
                                    if (CommFunction.IsNetworkAvailable(""))
                                    {
                                        this.lblloginNum.Content = "连续登录" + this.loginNum + "次,还剩于" + (3 - this.loginNum) + "次";
                                    }
                                }
                                else
                                {
                                    this.lblloginNum.Content = "";
                                }
                                //第4 5 6次时候加载验证码页面
                                this.loginNum++;
                                this.panelMessage.Visibility = System.Windows.Visibility.Visible;
                                this.lblMsg.Content = error;
                            }
                        );
                    }
                }, "正在登录，请稍等....");
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 加载登录信息
        /// </summary>
        public void LoadLogin()
        {
            try
            {
                LoginAuto loginAutoInfo = null;
                // loginAutoInfo is assigned inside the action and read again after Show returns;
                // the auto-login check below fires only if the variable holds the record by then.
                LoadProcessingFrm.Show(this, () =>
                {
                    loginAutoInfo = IocContainer.GetInstance().Resolve<ILoginService>().LoginAuto();
                    if (loginAutoInfo != null)
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                            (System.Threading.ThreadStart)delegate
                            {
                                // The flags are stored as numbers, and Convert.ToBoolean maps any
                                // nonzero value to true. Name and password are filled only when
                                // keepPassword is set.
                                if (Convert.ToBoolean(loginAutoInfo.keepPassword))
                                {
                                    txtUserName.Text = loginAutoInfo.UserName;
                                    txtPwd.Password = loginAutoInfo.UserPwd;
                                    this.cboxPwd.IsChecked = Convert.ToBoolean(loginAutoInfo.keepPassword);
                                }
                                if (Convert.ToBoolean(loginAutoInfo.AutoLogin))
                                {
                                    this.cboxAutoLogin.IsChecked = Convert.ToBoolean(loginAutoInfo.AutoLogin);
                                }
                            }
                        );
                    }
                }, "正在玩命的加载，请稍后...");
                //自动登录
                if (this.Action != "SignOut" && loginAutoInfo != null && Convert.ToBoolean(loginAutoInfo.keepPassword) && Convert.ToBoolean(loginAutoInfo.AutoLogin))
                {
                    // Auto-login needs both saved flags and an Action other than "SignOut". It
                    // reuses Login with the stored name and password and whatever the captcha box
                    // holds.
                    Login(loginAutoInfo.UserName, loginAutoInfo.UserPwd, txtCode.Text);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 保存登录
        /// </summary>
        private void SaveLogin(bool keepPassword, bool autoLogin, string userId, string userName, string userPwd)
        {
            try
            {
                Elrivio.Entity.LoginAuto loginAutoInfo = new Elrivio.Entity.LoginAuto();
                // Booleans are stored as 1 or 0, matching the nonzero test LoadLogin applies when
                // reading them back.
                loginAutoInfo.keepPassword = Convert.ToInt64(keepPassword);
                loginAutoInfo.UserId = userId;
                loginAutoInfo.AutoLogin = Convert.ToInt64(autoLogin);
                loginAutoInfo.UserName = userName;
                loginAutoInfo.UserPwd = userPwd;
                IocContainer.GetInstance().Resolve<ILoginService>().SaveOrUpdateLoginAuto(loginAutoInfo);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 鼠标按下拖动
        /// </summary>
        private void DockPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // DragMove is called only while the left button is down, as WPF requires;
                    // other buttons do nothing.
                    DragMove();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 关闭按钮触发事件
        /// </summary>
        private void btnLogOut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Kill ends the whole process at once, so closing handlers and pending Dispatcher
                // work of any open window do not run.
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void LblNoPwd_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Starts an external process with a fixed password-recovery page; if it cannot
                // start, the error is only logged.
                System.Diagnostics.Process.Start("iexplore.exe", "http://passport.example/findpwd");
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void CboxAutoLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Turning auto-login on forces remember-password on, since LoadLogin logs in
                // automatically only when both saved flags are set.
                if (this.cboxAutoLogin.IsChecked.Value)
                {
                    this.cboxPwd.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void cboxPwd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing remember-password clears auto-login, so through these two handlers
                // auto-login implies remember-password.
                if (!this.cboxPwd.IsChecked.Value)
                {
                    this.cboxAutoLogin.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 刷新验证码触发事件
        /// </summary>
        private void ImgCode_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ShowCodeImg();
        }

        /// <summary>
        /// 显示验证码图片
        /// </summary>
        private void ShowCodeImg()
        {
            // Without network nothing is fetched, and the old image and cookie stay. The request
            // URL comes from the CaptchaImage app setting.
            if (CommFunction.IsNetworkAvailable(""))
            {
                //创建一个webrequest
                System.Net.WebRequest webRequest = WebRequest.Create(ConfigurationManager.AppSettings["CaptchaImage"]);   //ConfigurationManager.AppSettings["CaptchaImage"] 验证码地址
                WebResponse webresponse = webRequest.GetResponse();
                //获取cookkie集合 保留多个cookie
                string SetCookieHeader = webresponse.Headers[HttpResponseHeader.SetCookie];
                // The raw header, with every cookie the server set, is what later login calls
                // send. The parsed dictionary only serves to look up the session id.
                this.CodeCookie = SetCookieHeader;
                var cDic = GetCookie(SetCookieHeader);
                // The indexer throws if no ASP.NET_SessionId cookie was set. A null result from
                // GetCookie also throws here, and this method catches neither.
                string sessionId = cDic["ASP.NET_SessionId"];
                // 读取响应
                System.IO.Stream newStream = webresponse.GetResponseStream();
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                // With OnLoad, EndInit reads the whole stream into memory, which is why the
                // response can be closed right after while the image stays displayable.
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.StreamSource = newStream;
                bi.EndInit();
                webresponse.Close();
                imgCode.Source = bi;
            }
        }

        private Dictionary<string, string> GetCookie(string cookieStr)
        {
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                // Splits the header on commas into cookies and keeps only the name=value part
                // before each first semicolon. Example: "ASP.NET_SessionId=abc; path=/, k=v;
                // HttpOnly" gives {ASP.NET_SessionId: abc, k: v}.
                string[] cookstr = cookieStr.Split(new char[] { ',' });
                if (cookstr.Count() > 0)
                {
                    foreach (string str in cookstr)
                    {
                        string[] newstr = str.Split(new char[] { ';' });
                        // Only parts that split into exactly two pieces are kept. A value
                        // containing '=' gives three pieces, and a fragment cut out by a comma
                        // inside an attribute usually gives one.
                        if (newstr[0].Trim().Split(new char[] { '=' }).Length == 2)
                        {
                            string key = newstr[0].Trim().Split(new char[] { '=' })[0];
                            string value = newstr[0].Trim().Split(new char[] { '=' })[1];
                            // A repeated cookie name makes Add throw; the catch then logs it and
                            // the whole result becomes null.
                            dic.Add(key, value);
                        }
                    }
                }
                return dic;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return null;
            }
        }
    }
}
