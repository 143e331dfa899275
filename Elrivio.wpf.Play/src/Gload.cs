/*
 * Keeps process-wide state for the player client in one lazily created instance: the signed-in
 * user, the download manager's credentials, window references and the names of two Windows
 * services. StartUp runs at launch: it sets the system date from online time, installs the
 * services and opens the SQLite context. After login, the login window stores the user here and
 * calls StartService. Other code signals the services by creating empty marker files in folders
 * under the application base directory.
 */
using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.Service.Business;
using Elrivio.VideoDownLoad;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Elrivio.wpf.Play
{
    public class Gload
    {
        private static Gload instance;

        /// <summary>
        /// 日志
        /// </summary>
        private log4net.ILog logger = log4net.LogManager.GetLogger(typeof(Gload));
        /// <summary>
        /// 账号
        /// </summary>
        public string VideoUserId = "YOUR_VIDEO_USER_ID";
        /// <summary>
        /// 密匙
        /// </summary>
        public string VideoSecretkey = "YOUR_VIDEO_SECRET_KEY";
        /// <summary>
        /// 读账号
        /// </summary>
        public string VideoReadToken = "YOUR_VIDEO_READ_TOKEN";
        /// <summary>
        /// 登录用户
        /// </summary>
        public Elrivio.Entity.User UserInfo { get; set; }
        /// <summary>
        /// 下载视频实体
        /// </summary>
        public Elrivio.VideoDownLoad.DownLoadManage DownLoadManage
        {
            get
            {
                // Each read calls CreateInstance again with the three credential fields, so
                // whether callers share one manager object depends on what CreateInstance returns.
                return VideoDownLoad.DownLoadManage.CreateInstance(this.VideoUserId, this.VideoSecretkey, this.VideoReadToken);
            }
        }

        public System.Windows.Window MainFrm { get; set; }
        public System.Windows.Window CurrentPlayWindow { get; set; }
        public string MyClassId { get; set; }

        /// <summary>
        /// windowservice项目名称
        /// </summary>
        private string WindowsServiceProject = "Elrivio.WindowService";
        /// <summary>
        /// windowns服务名称
        /// </summary>
        private string[] WindowsServiceName = new string[] { "PlayRecordService", "ViolationService" };

        private static object _lock = new object();

        private Gload()
        {
        }

        public static Gload GetInstance()
        {
            // The outer check skips the lock once the instance exists. The inner check stops a
            // thread that waited on the lock from creating a second object after the first thread
            // finished.
            if (instance == null)
            {
                lock (_lock)
                {
                    if (instance == null)
                    {
                        instance = new Gload();
                    }
                }
            }
            return instance;
        }


        /// <summary>
        /// 启动流程
        /// </summary>
        public void StartUp()
        {
            // The three steps share one try, so an exception from InstallService means the SQLite
            // context is not created here. SetDate catches its own errors and so never stops the
            // later steps.
            try
            {
                //设置时间
                this.SetDate();
                //安装播放windows服务
                this.InstallService();
                //SQLite数据库
                Elrivio.SQLite.DapperContext.GetInstance();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 设置系统时间
        /// </summary>
        private void SetDate()
        {
            try
            {
                // Without network the clock is left alone. A null result from GetBeijingTime also
                // leaves it unchanged.
                if (CommFunction.IsNetworkAvailable(""))
                {
                    DateTime? onlineTime = CommFunction.GetBeijingTime();
                    //获取到网络时间则更改时间
                    if (onlineTime != null && onlineTime.HasValue)
                    {
                        CommFunction.SetSystemDateTime(onlineTime.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 加载设置
        /// </summary>
        public SetUpItem LoadSetUp()
        {
            try
            {
                // Before any login UserInfo is null and reading UserId throws. That error, like
                // any service failure, is logged and becomes a null return, so callers must handle
                // null.
                return IocContainer.GetInstance().Resolve<ISetUpItemService>().GetByUserId(Gload.GetInstance().UserInfo.UserId);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return null;
            }
        }

        #region windows服务

        /// <summary>
        /// 安装播放记录windows服务
        /// </summary>
        public void InstallService()
        {
            // Only the first name is checked. If it exists nothing happens; otherwise the whole
            // WindowsServiceProject is installed, and only a successful install is logged.
            if (!WindowsServiceHelper.IsServiceIsExisted(WindowsServiceName[0]))
            {
                if (WindowsServiceHelper.InstallService(WindowsServiceProject))
                {
                    logger.Info("服务安装成功");
                }
            }
        }

        /// <summary>
        /// 启动
        /// </summary>
        public void StartService()
        {
            // Task.Run returns at once, so the services start in array order on a pool thread
            // after the caller has moved on; StopService below behaves the same way for stopping.
            Task.Run(
               () =>
               {
                   for (int i = 0; i < WindowsServiceName.Length; i++)
                   {
                       if (WindowsServiceHelper.StartService(WindowsServiceName[i]))
                       {
                           logger.Info("启动" + WindowsServiceName[i] + "服务");
                       }
                   }
               });
        }

        /// <summary>
        /// 停止
        /// </summary>
        public void StopService()
        {
            Task.Run(
               () =>
               {
                   for (int i = 0; i < WindowsServiceName.Length; i++)
                   {
                       if (WindowsServiceHelper.StopService(WindowsServiceName[i]))
                       {
                           logger.Info("停止" + WindowsServiceName[i] + "服务");
                       }
                   }
               }
            );
        }

        /// <summary>
        /// 通知删除播放记录windows服务去删除
        /// </summary>
        public void NoticeDelstudylogService()
        {
            // The folder is created on demand, so the first call also works on a fresh install.
            string pathDir = AppDomain.CurrentDomain.BaseDirectory + "PlayLogDelete";//删除文件路径
            if (!System.IO.Directory.Exists(pathDir))//判断文件夹是否存在
            {
                System.IO.Directory.CreateDirectory(pathDir);//创建文件夹  
            }
            // File.Create truncates an existing 1.txt to zero length, so repeated calls leave one
            // empty file; its presence is the signal, not its contents.
            System.IO.FileStream fs = System.IO.File.Create(AppDomain.CurrentDomain.BaseDirectory + @"PlayLogDelete\1.txt");
            fs.Close();
            fs.Dispose();
        }

        /// <summary>
        /// 通知windows服务去同步今日学习时间和同步最近观看记录
        /// </summary>
        public void NoticeSynNewsStudytimeService()
        {
            // Same pattern as NoticeDelstudylogService but in the PlayLog folder, which keeps this
            // signal apart from the delete signal.
            string pathDir = AppDomain.CurrentDomain.BaseDirectory + "PlayLog";//生成文件路径
            if (!System.IO.Directory.Exists(pathDir))//判断文件夹是否存在
            {
                System.IO.Directory.CreateDirectory(pathDir);//创建文件夹  
            }
            System.IO.FileStream fs = System.IO.File.Create(AppDomain.CurrentDomain.BaseDirectory + @"PlayLog\1.txt");
            fs.Close();
            fs.Dispose();
        }

        #endregion
    }
}
