/*
 * Shows one offline course as a list item. On load it fills the course labels from the first entry
 * of DownloadList, counts the finished videos whose files still exist on a worker task, and shows
 * whether any of the course's videos are queued. Handlers on the download manager's progress,
 * completion, error and bit-rate events match entries by ClassDetailId and change labels through
 * Dispatcher.Invoke. The field downloadedCount is shared by the counting task and the completion
 * handler. Delete removes the course's records through the download item service, then deletes the
 * video files on a thread-pool thread.
 */
using Elrivio.Comm;
using Elrivio.Entity;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Elrivio.wpf.Play.ElrivioControl.OfflineDownload
{
    /// <summary>
    /// itemOfflineCourse.xaml 的交互逻辑
    /// </summary>
    public partial class ItemOfflineCourse : UserControl
    {
        /// <summary>
        /// Each handler and loader in this class catches its exceptions and logs them here instead
        /// of rethrowing them.
        /// </summary>
        private ILog logger = LogManager.GetLogger(typeof(ItemOfflineCourse));
        /// <summary>
        /// Download events come from the shared manager and reach every item, whatever course it
        /// shows. Handlers are removed on Unloaded and added again on Loaded.
        /// </summary>
        public ItemOfflineCourse()
        {
            InitializeComponent();
            // The handlers are also subscribed at construction, so download events reach the item
            // even before it is first loaded.
            RegistrationEvent();
        }

        /// <summary>
        /// 视频列表
        /// </summary>
        public List<DownloadItem> DownloadList
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the number of this course's videos known to be finished and is shown in
        /// lblDownloadMsg. For example, 5 videos with 3 counted shows 共5个视频，已完成3个.
        /// </summary>
        int downloadedCount = 0;

        public int Downloaded
        {
            get;
            set;
        }
        #region 注册下载事件
        /// <summary>
        /// 事件注册
        /// </summary>
        private void RegistrationEvent()
        {
            Loaded += ItemOfflineCourse_Loaded;
            Unloaded += ItemOfflineCourse_Unloaded;
            //注册下载进度，下载状态
            Gload.GetInstance().DownLoadManage.OnDownloadProgress += DownLoadManage_OnDownloadProgress;
            Gload.GetInstance().DownLoadManage.OnDownloadCompleted += DownLoadManage_OnDownloadCompleted;
            Gload.GetInstance().DownLoadManage.OnErrorInfo += DownLoadManage_OnErrorInfo;
            Gload.GetInstance().DownLoadManage.OnCurrentBitRateEvent += DownLoadManage_OnCurrentBitRateEvent;
        }

        /// <summary>
        /// 取消事件注册
        /// </summary>
        private void DownLoadDisposeEvent()
        {
            // Removing a delegate that is not subscribed leaves a standard C# event unchanged, so
            // this can run before any handler was added.
            Gload.GetInstance().DownLoadManage.OnDownloadProgress -= DownLoadManage_OnDownloadProgress;
            Gload.GetInstance().DownLoadManage.OnDownloadCompleted -= DownLoadManage_OnDownloadCompleted;
            Gload.GetInstance().DownLoadManage.OnErrorInfo -= DownLoadManage_OnErrorInfo;
            Gload.GetInstance().DownLoadManage.OnCurrentBitRateEvent -= DownLoadManage_OnCurrentBitRateEvent;
        }
        #endregion

        #region  Load、Close
        /// <summary>
        /// UnLoad事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemOfflineCourse_Unloaded(object sender, RoutedEventArgs e)
        {
            // After unloading, the item ignores download events until it is loaded again.
            DownLoadDisposeEvent();
        }
        /// <summary>
        /// Load 事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemOfflineCourse_Loaded(object sender, RoutedEventArgs e)
        {
            // Labels are filled on Loaded rather than in the constructor because DownloadList is
            // set after construction.
            // The download handlers are removed first, so they are never added twice.
            DownLoadDisposeEvent();
            Gload.GetInstance().DownLoadManage.OnDownloadProgress += DownLoadManage_OnDownloadProgress;
            Gload.GetInstance().DownLoadManage.OnDownloadCompleted += DownLoadManage_OnDownloadCompleted;
            Gload.GetInstance().DownLoadManage.OnErrorInfo += DownLoadManage_OnErrorInfo;
            Gload.GetInstance().DownLoadManage.OnCurrentBitRateEvent += DownLoadManage_OnCurrentBitRateEvent;
            LoadCourse();
        }
        /// <summary>
        /// 绑定章节视频数据
        /// </summary>
        private void LoadCourse()
        {
            try
            {
                // With an unset or empty list, the labels and the status keep their current values
                // and no count is started.
                if (DownloadList != null && DownloadList.Count > 0)
                {
                    // The course-level labels are read only from the first entry.
                    lblMyClassName.Text = DownloadList[0].MyClassName;
                    lblMyClassName.ToolTip = DownloadList[0].MyClassName;
                    lblTeacher.Content = DownloadList[0].TeacherName;
                    lblYear.Content = DownloadList[0].YearTh;
                    lblEndDate.Content = DownloadList[0].EndTime.ToString("yyyy-MM-dd");
                    // The count is reset before the task starts, so loading again does not add to
                    // the previous count.
                    downloadedCount = 0;
                    // The file checks run off the UI thread. Meanwhile the label shows the
                    // "computing" message that is set just after this call.
                    Task.Run(() =>
                    {
                        // Only entries marked 下载完成 whose file IsVideoExistence still finds are
                        // counted. An entry marked finished whose file is missing does not count.
                        DownloadList.Where(x => x.IsDownloadState == (int)EnumDownloadState.下载完成).ToList().ForEach(x =>
                           {
                               if (IsVideoExistence(x))
                               {
                                   if (x.IsDownloadState == (int)EnumDownloadState.下载完成)
                                   {
                                       // Interlocked is used because this runs on a worker thread
                                       // while the completion handler can also raise the count.
                                       Interlocked.Increment(ref downloadedCount);
                                   }
                               }
                           });
                        // When every video counts as finished, the status label is hidden. For
                        // example, 4 of 4 hides it, and 3 of 4 leaves whatever the code below set.
                        Dispatcher.Invoke(() =>
                        {
                            lblDownloadMsg.Content = $"共{DownloadList.Count}个视频，已完成{downloadedCount}个";
                            if (DownloadList.Count == downloadedCount)
                            {
                                lblDownloadState.Visibility = Visibility.Hidden;
                            }
                        });
                    });
                    // This runs right after the task is started, so it normally appears before the
                    // task's result replaces it.
                    lblDownloadMsg.Content = $"共{DownloadList.Count}个视频，正在计算已完成视频";
                    // IsDownLoad is asked only when the manager's queue is not empty, and it
                    // receives every ClassDetailId of the course. A true result shows 等待下载.
                    if (DownloadList.Count > 0 &&Gload.GetInstance().DownLoadManage.GetQueueCount()>0)
                    {
                        if (Gload.GetInstance().DownLoadManage.IsDownLoad(DownloadList.Select(x => x.ClassDetailId).ToList()))
                        {
                            lblDownloadState.Text = "等待下载";
                            lblDownloadState.Visibility = Visibility.Visible;
                            return;
                        }
                    }
                    // If none of this course's videos is queued, the status label is hidden.
                    lblDownloadState.Visibility = Visibility.Hidden;
                    return;
      
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        #endregion
        /// <summary>
        /// 判断视频是否存在
        /// </summary>
        /// <param name="downLoadItem"></param>
        /// <returns></returns>
        private bool IsVideoExistence(DownloadItem downLoadItem)
        {
            try
            {
                // The quality and directory returned by reference are not used here. Only whether the
                // file exists matters.
                int vtype = 1;
                string directoryName = string.Empty;
                // An exception from the manager is logged and treated as a missing file, so that
                // video is not counted as finished.
                return Gload.GetInstance().DownLoadManage.IsVideoExistence(downLoadItem.outerVideoId, downLoadItem.VideoFilePath, ref vtype, ref directoryName);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return false;
            }
        }
        #region 接口事件实现
        /// <summary>
        /// 下载进度
        /// </summary>
        /// <param name="receiveBytes"></param>
        /// <param name="totalBytes"></param>
        /// <param name="classDetailId"></param>
        private void DownLoadManage_OnDownloadProgress(long receiveBytes, long totalBytes, string classDetailId)
        {
            try
            {
                // Progress for videos of other courses is ignored. A match shows 正在下载 and makes
                // the status label visible.
                if (DownloadList != null && DownloadList.FirstOrDefault(x=>x.ClassDetailId== classDetailId)!=null)
                {
                    // The label is changed through the Dispatcher because the event's thread is
                    // not known here.
                    Dispatcher.Invoke(() =>
                    {
                        lblDownloadState.Visibility = Visibility.Visible;
                        lblDownloadState.Text = "正在下载";
                    });
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 错误提示
        /// </summary>
        /// <param name="retcode"></param>
        /// <param name="msg"></param>
        /// <param name="classDetailId"></param>
        private void DownLoadManage_OnErrorInfo(int retcode, string msg, string classDetailId)
        {
            try
            {
                // An error for one of this course's videos puts the manager's message in the
                // status label and its tooltip, and leaves the visibility unchanged.
                if (DownloadList != null && DownloadList.FirstOrDefault(x => x.ClassDetailId == classDetailId) != null)
                {
                    Dispatcher.Invoke(() =>
                    {
                        lblDownloadState.Text = msg;
                        lblDownloadState.ToolTip = msg;
                    });
                    return;
                }
                // For an error on another course's video, the item checks whether its own videos
                // are still queued and, if so, shows 等待下载.
                if (Gload.GetInstance().DownLoadManage.IsDownLoad(DownloadList.Select(x => x.ClassDetailId).ToList()))
                {
                    Dispatcher.Invoke(() =>
                    {
                        lblDownloadState.Text = "等待下载";
                        lblDownloadState.Visibility = Visibility.Visible;
                    });
                    return;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 下载完毕
        /// </summary>
        /// <param name="flags"></param>
        /// <param name="status"></param>
        /// <param name="classDetailId"></param>
        /// <param name="totalBytes"></param>
        private void DownLoadManage_OnDownloadCompleted(string flags, bool status, string classDetailId, long totalBytes)
        {
            try
            {
                // The whole handler runs on the UI thread, so its reads and writes of
                // downloadedCount and the labels happen there.
                Dispatcher.Invoke(()=> {
                    if (DownloadList != null)
                    {
                        if (DownloadList.FirstOrDefault(x => x.ClassDetailId == classDetailId) != null)
                        {
                            Dispatcher.Invoke(() =>
                            {
                                // The count rises only on a successful completion for this course
                                // and never passes the list size. For example, with 5 videos and a
                                // count of 5, a further success changes nothing.
                                if (downloadedCount < DownloadList.Count & status)
                                {
                                    Interlocked.Increment(ref downloadedCount);
                                    lblDownloadMsg.Content = $"共{DownloadList.Count}个视频，已完成{ downloadedCount}个";
                                }
                                // The queue check that follows runs after this, and it either
                                // replaces this text with 等待下载 or hides the label.
                                if (downloadedCount == DownloadList.Count)
                                {
                                    lblDownloadState.Text = "下载完成";
                                }
                            });
                        }
                    }
                    // Each completion event, for any course, makes this item check again whether
                    // its own videos are still in the queue.
                    if (Gload.GetInstance().DownLoadManage.IsDownLoad(DownloadList.Select(x => x.ClassDetailId).ToList()))
                    {
                        Dispatcher.Invoke(() =>
                        {
                            lblDownloadState.Text = "等待下载";
                            lblDownloadState.Visibility = Visibility.Visible;
                        });
                    }
                    else
                    {
                        Dispatcher.Invoke(() =>
                        {
                            lblDownloadState.Visibility = Visibility.Hidden;
                        });
                    }
                    return;
                });

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 模式，比特率
        /// </summary>
        /// <param name="inputBitRate"></param>
        /// <param name="realBitRate"></param>
        /// <param name="classDetailId"></param>
        private void DownLoadManage_OnCurrentBitRateEvent(int inputBitRate, int realBitRate, string classDetailId)
        {
            try
            {
                if (DownloadList != null)
                {
                    // Only the matching entry's Clear value is updated, and nothing on screen
                    // changes here.
                    var downloadItem = DownloadList.FirstOrDefault(x => x.ClassDetailId == classDetailId);
                    if (downloadItem != null)
                    {
                        string quality = string.Empty;
                        // A realBitRate that is not one of the three quality values leaves quality
                        // empty, so Clear becomes an empty string.
                        switch (realBitRate)
                        {
                            case (int)EnumVideoQuality.标清:
                                quality = EnumVideoQuality.标清.ToString();
                                break;
                            case (int)EnumVideoQuality.高清:
                                quality = EnumVideoQuality.高清.ToString();
                                break;
                            case (int)EnumVideoQuality.超清:
                                quality = EnumVideoQuality.超清.ToString();
                                break;
                        }
                        // DeleteDownload later maps this name back to a quality number when it
                        // deletes the file.
                        downloadItem.Clear = quality;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        #endregion

        /// <summary>
        /// 删除课程
        /// </summary>
        public void Delete()
        {
            try
            {
               // The records are removed by course id, teacher id and the current user's id before
               // any file is deleted.
               Comm.IocContainer.GetInstance().Resolve<Service.Business.IDownloadItemService>().DeleteByMyclassId(DownloadList[0].MyClassId, DownloadList[0].TeacherId, Gload.GetInstance().UserInfo.UserId);
                // File deletion is queued on the thread pool, so Delete returns before the files
                // are gone. DeleteDownload reads DownloadList from that worker thread.
                if (DownloadList!=null && DownloadList.Count > 0)
                {
                    //删除视频需要时间，由线程处理
                    ThreadPool.QueueUserWorkItem(DeleteDownload);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 删除下载视频
        /// </summary>
        /// <param name="o"></param>
        private void DeleteDownload(object o)
        {
            try
            {
                if (DownloadList != null && DownloadList.Count > 0)
                {
                    for (int i = 0; i < DownloadList.Count; i++)
                    {
                        // If the name in Clear matches none of the cases, vtype stays 0, for
                        // example when Clear is empty, and 0 is passed to DeleteVideo as it is.
                        int vtype = 0;
                        switch (DownloadList[i].Clear)
                        {
                            case "标清":
                                vtype = (int)EnumVideoQuality.标清;
                                break;
                            case "高清":
                                vtype = (int)EnumVideoQuality.高清;
                                break;
                            case "超清":
                                vtype = (int)EnumVideoQuality.超清;
                                break;
                        }
                        // 删除该视频
                        Gload.GetInstance().DownLoadManage.DeleteVideo(DownloadList[i].outerVideoId, vtype, DownloadList[i].VideoFilePath, DownloadList[i].ClassDetailId);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception on one video ends the loop, so the videos after it in the list are
                // not deleted.
                logger.Error(ex);
            }
        }
    }
}
