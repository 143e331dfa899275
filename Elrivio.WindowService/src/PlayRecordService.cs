/*
 * Keeps the server-side listening record in step with local playback using three triggers set up
 * in OnStart. A .txt file appearing under PlayLog uploads the newest study time. One appearing
 * under PlayLogDelete removes the study log and pulls the latest course study record. The exit of
 * an already running Elrivio.wpf.Play process uploads study time and stops the service. Every
 * remote call goes through IVideoPlayRecordApiService resolved from the shared IocContainer, and
 * file handlers hand their work to the thread pool so the watcher callback returns at once.
 */
using Elrivio.Comm;
using Elrivio.Service.API;
using log4net;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace Elrivio.WindowService
{
    public class PlayRecordService : ServiceBase
    {
        private ILog logger = LogManager.GetLogger(typeof(PlayRecordService));

        public PlayRecordService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            logger.Info($"启动听课记录服务");
            ListenerPlayRecordDelete();
            ListenerDirectory();
            ListenerProcesses();
            // Runs synchronously on the start thread and is not inside a try, so an exception here
            // propagates out of OnStart.
            SynCourseStudyRecord();
        }

        /// <summary>
        /// 监听记录文件文件变更
        /// </summary>
        private void ListenerDirectory()
        {
            // Resolved against the executable's directory, so the path does not depend on the
            // service's working directory.
            string dirPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlayLog");
            if(!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            var fileEventListener = new FileEventListener();
            fileEventListener.WatcherStart(dirPath, "*.txt", true, true);
            fileEventListener.FileCreatedEvent += FileEventListener_FileCreatedEvent;
        }

        private void FileEventListener_FileCreatedEvent(string filePath)
        {
            Task.Run(() =>
            {
                try
                {
                    logger.Info($"上传最新听课记录");
                    IocContainer.GetInstance().Resolve<IVideoPlayRecordApiService>().SynNewsStudytime();
                    // Reached only when the upload did not throw; on failure the trigger file
                    // stays in the folder and the error is only logged.
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            });
        }

        /// <summary>
        /// 监听听课记录删除
        /// </summary>
        private void ListenerPlayRecordDelete()
        {
            logger.Info($"开启监听播放记录删除");
            string dirPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlayLogDelete");
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            logger.Info($"开启监听播放记录删除 "+ dirPath);
            var fileEventListener = new FileEventListener();
            fileEventListener.WatcherStart(dirPath, "*.txt", true, true);
            fileEventListener.FileCreatedEvent += FileEventListenerDelete_FileCreatedEvent;
        }
        private void FileEventListenerDelete_FileCreatedEvent(string filePath)
        {
            logger.Info($"删除播放记录后，开始同步最新播放记录");
            Task.Run(() =>
            {
                try
                {
                    // The study log is deleted before the newest record is fetched, and the
                    // trigger file is removed last, so a failure in either call leaves the file in
                    // place.
                    IocContainer.GetInstance().Resolve<IVideoPlayRecordApiService>().Delstudylog();
                    SynCourseStudyRecord();
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            });
        }

        private void ListenerProcesses()
        {
            // Only player processes already running when the service starts get an Exited handler;
            // a player launched later is not watched.
            var processes = Process.GetProcessesByName("Elrivio.wpf.Play");
            foreach(var p in processes)
            {
                if(p.ProcessName.ToLower() == "elrivio.wpf.play")
                {
                    // Exited is raised only when EnableRaisingEvents is true, so it is set before
                    // the handler is attached.
                    p.EnableRaisingEvents = true;
                    p.Exited += Process_Exited;
                }
            }
        }

        private void Process_Exited(object sender, EventArgs e)
        {
            // The service stops itself on the player's first exit, once the sync below is done,
            // so the host process does not end before the last upload.
            Task.Run(() =>
            {
                try
                {
                    // When the network check fails, the upload and log deletion are skipped but
                    // the service still stops.
                    if (CommFunction.IsNetworkAvailable(""))
                    {
                        logger.Info($"设置进程终止时触发");
                        IocContainer.GetInstance().Resolve<IVideoPlayRecordApiService>().SynStudytime();
                        IocContainer.GetInstance().Resolve<IVideoPlayRecordApiService>().Delstudylog();
                    }
                    this.Stop();
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            });
        }

        private void SynCourseStudyRecord()
        {
            logger.Info($"同步课程学习记录");
            IocContainer.GetInstance().Resolve<IVideoPlayRecordApiService>().GetNewestCourseStudyRecord();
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
           // 
            // PlayRecordService
            // 
            this.ServiceName = "PlayRecordService";

        }
    }
}
