using Elrivio.Comm;
using Elrivio.Service.API;
using Elrivio.Service.Business;
using log4net;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;

namespace Elrivio.WindowService
{
    /// <summary>
    /// Uploads recorded rule violations when the player exits, and fetches the blacklist at start.
    /// </summary>
    internal class ViolationService : ServiceBase
    {
        private ILog logger = LogManager.GetLogger(typeof(ViolationService));
        public ViolationService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only player processes running when the service starts are hooked.
        /// </summary>
        private void ListenerProcesses()
        {
            var processes = Process.GetProcessesByName("Elrivio.wpf.Play");
            foreach (var p in processes)
            {
                if (p.ProcessName.ToLower() == "elrivio.wpf.play")
                {
                    p.EnableRaisingEvents = true;
                    p.Exited += Process_Exited;
                }
            }
        }

        private void Process_Exited(object sender, EventArgs e)
        {
            try
            {
                // On the player's first exit the violations are uploaded, then the service stops
                // itself, so the host process does not end before the upload. Any failure is only
                // logged.
                logger.Info($"获取违规信息 ");
                var list = IocContainer.GetInstance().Resolve<IViolationService>().GetViolationUser(1);
                // Nothing is sent when no violations are recorded.
                if (list.Count > 0)
                {
                    logger.Info($"进程终止***上传违规信息 ");
                    IocContainer.GetInstance().Resolve<IViolationApiService>().UploadViolationUser(list);
                }
                this.Stop();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void GetBlackList()
        {
            IocContainer.GetInstance().Resolve<IViolationApiService>().GetBlackList();
        }

        /// <summary>
        /// The exit hook is set before the blacklist fetch. An exception from the fetch fails the
        /// service start.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            logger.Info($"启动违规相关服务");
            ListenerProcesses();
            GetBlackList();
        }

        protected override void OnStop()
        {
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// 初始化
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            // 
            // ViolationService
            // 
            this.ServiceName = "ViolationService";

        }
    }
}
