/*
 * Queues videos and downloads them one at a time through the MireMex DownLoadVideo SDK on one
 * background thread, and reports progress, completion, errors, pauses, bit-rate changes and disk
 * problems through events. The public methods change the shared state under queueLock: the queue,
 * the isHold flag and the IsPause/IsDelete flags of the current item. They then wake the worker
 * with Monitor.PulseAll. The worker takes the head item, checks the disk and calls downloadVideo.
 * From the return code and the flags it then requeues the item, deletes its files, updates its
 * DownloadItem row, or raises an event, always outside the lock. Instances come only from
 * CreateInstance, which sets the SDK account when it creates the instance.
 */
using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.SQLite;
using log4net;
using MireMex;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Elrivio.VideoDownLoad
{
    /// <summary>
    /// 视频下载管理：包装 MireMex.DownLoadVideo，队列中的视频在一个工作线程上逐个下载
    /// </summary>
    public class DownLoadManage
    {
        /// <summary>
        /// 日志
        /// </summary>
        private ILog logger = LogManager.GetLogger(typeof(DownLoadManage));

        /// <summary>
        /// 唯一实例
        /// </summary>
        private static DownLoadManage instance;

        /// <summary>
        /// Guards creation in CreateInstance, so two threads cannot each build a manager with its
        /// own SDK object and worker.
        /// </summary>
        private static readonly object instanceLock = new object();

        /// <summary>
        /// 队列锁（发出事件时不持有）
        /// </summary>
        private readonly object queueLock = new object();

        /// <summary>
        /// 下载SDK
        /// </summary>
        private DownLoadVideo downLoadVideo = new DownLoadVideo();

        /// <summary>
        /// 等待下载的视频
        /// </summary>
        private List<DownLoadFile> queue = new List<DownLoadFile>();

        /// <summary>
        /// 队列暂停（PauseDownload、磁盘错误），StartDownLoad 或 AddDownLoadVideo 恢复
        /// </summary>
        private bool isHold;

        /// <summary>
        /// 下载线程
        /// </summary>
        private Thread workThread;

        /// <summary>
        /// 下载时磁盘最少剩余空间（GB）
        /// </summary>
        private const double MinFreeSpace = 1;

        /// <summary>
        /// 登录用户
        /// </summary>
        public User userInfo { get; set; }

        /// <summary>
        /// 正在下载的视频，空闲时为 null
        /// </summary>
        public DownLoadFile downLoadFile { get; private set; }

        /// <summary>
        /// 下载进度（已接收字节，总字节，课程标识id）
        /// </summary>
        public event Action<long, long, string> OnDownloadProgress;

        /// <summary>
        /// 下载完成（视频标识，是否成功，课程标识id，文件大小）
        /// </summary>
        public event Action<string, bool, string, long> OnDownloadCompleted;

        /// <summary>
        /// 下载错误（downloadVideo 返回值，提示，课程标识id）
        /// </summary>
        public event Action<int, string, string> OnErrorInfo;

        /// <summary>
        /// 暂停下载（课程标识id）
        /// </summary>
        public event Action<string> OnPauseDownloadEvent;

        /// <summary>
        /// 实际码率（传入码率，实际码率，课程标识id）
        /// </summary>
        public event Action<int, int, string> OnCurrentBitRateEvent;

        /// <summary>
        /// 磁盘错误（提示）
        /// </summary>
        public event Action<string> OnHardDiskErrorEvent;

        /// <summary>
        /// The constructor is private, so instances can only come from CreateInstance. The two SDK
        /// callbacks are hooked once and stay hooked for the life of the manager.
        /// </summary>
        private DownLoadManage()
        {
            downLoadVideo.OnDownloadProgress += DownLoadVideo_OnDownloadProgress;
            downLoadVideo.OnCurrentBitRate += DownLoadVideo_OnCurrentBitRate;
        }

        /// <summary>
        /// 获取唯一实例，第一次创建时设置视频账号
        /// </summary>
        /// <param name="userId">账号</param>
        /// <param name="secretKey">密匙</param>
        /// <param name="readToken">读账号</param>
        /// <returns></returns>
        public static DownLoadManage CreateInstance(string userId, string secretKey, string readToken)
        {
            // This is double-checked creation. The outer test skips the lock once the instance
            // exists. The inner test stops a thread that was waiting on the lock from building a
            // second instance. Later calls return the existing manager and do not use their
            // userId, secretKey or readToken.
            if (instance == null)
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        DownLoadManage manage = new DownLoadManage();
                        manage.downLoadVideo.initAccountInfo(userId, secretKey, readToken);
                        // The field is assigned only after initAccountInfo has run on the new SDK
                        // object.
                        instance = manage;
                    }
                }
            }
            return instance;
        }

        #region 查询

        /// <summary>
        /// 视频是否已下载：videoFilePath + "video/" + 视频标识 + "/" 下有完整的 mp4，或 m3u8、key 与 _0.ts
        /// </summary>
        /// <param name="outerVideoId">视频标识</param>
        /// <param name="videoFilePath">视频文件全路径</param>
        /// <param name="bitRate">清晰度：先查传入的，找到时改为找到的清晰度，找不到时不变</param>
        /// <param name="directoryName">视频文件目录</param>
        /// <returns></returns>
        public bool IsVideoExistence(string outerVideoId, string videoFilePath, ref int bitRate, ref string directoryName)
        {
            try
            {
                // An id shorter than 2 characters is rejected because the file base name drops the
                // id's last two characters (see the Substring below).
                if (string.IsNullOrEmpty(outerVideoId) || outerVideoId.Length < 2 || string.IsNullOrEmpty(videoFilePath))
                {
                    return false;
                }
                string directPath = videoFilePath + "video/" + outerVideoId + "/";
                if (!Directory.Exists(directPath))
                {
                    return false;
                }
                // For example, the id "3f9a21_7" gives the base "3f9a21", so files are looked up
                // as <videoFilePath>video/3f9a21_7/3f9a21_<rate>.mp4 and so on.
                string baseName = outerVideoId.Substring(0, outerVideoId.Length - 2);
                // The default search order is 超清, 高清, 标清. A requested rate from this list is moved
                // to the front. For example, bitRate = 高清 gives [高清, 超清, 标清]. A bitRate of 0 is
                // not in the list, so Remove fails and the default order returns the highest rate
                // present.
                List<int> rates = new List<int> { (int)EnumVideoQuality.超清, (int)EnumVideoQuality.高清, (int)EnumVideoQuality.标清 };
                if (rates.Remove(bitRate))
                {
                    rates.Insert(0, bitRate);
                }
                foreach (int rate in rates)
                {
                    string resName = directPath + baseName + "_" + rate;
                    // `&&` binds tighter than `||`. An mp4 alone is enough, but an HLS set counts
                    // only if the playlist, the key and the first segment all exist.
                    if (File.Exists(resName + ".mp4")
                        || File.Exists(resName + ".m3u8") && File.Exists(resName + ".key") && File.Exists(resName + "_0.ts"))
                    {
                        // bitRate and directoryName change only when a file is found. When the
                        // method returns false, the caller's values stay as they were.
                        bitRate = rate;
                        directoryName = directPath;
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any file-system exception, such as invalid path characters, is logged and
                // reported as "not downloaded" instead of being thrown.
                logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// 目录下文件的字节数
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public long GetDirectoryLength(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                {
                    return 0;
                }
                // The sum includes files in subfolders. The worker uses this value as the video's
                // size after a completed download.
                return new DirectoryInfo(path).GetFiles("*", SearchOption.AllDirectories).Sum(x => x.Length);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return 0;
            }
        }

        /// <summary>
        /// 课程是否在队列中或正在下载
        /// </summary>
        /// <param name="classDetailId"></param>
        /// <returns></returns>
        public bool IsDownLoad(string classDetailId)
        {
            return IsDownLoad(new List<string> { classDetailId });
        }

        /// <summary>
        /// 其中任一课程在队列中或正在下载
        /// </summary>
        /// <param name="classDetailIds"></param>
        /// <returns></returns>
        public bool IsDownLoad(List<string> classDetailIds)
        {
            lock (queueLock)
            {
                // The current item counts only while it is not flagged. After PauseDownload(id) or
                // DeleteVideo it stays in downLoadFile until downloadVideo returns, but it is no
                // longer treated as downloading. Queued entries match for any user here, unlike
                // AddDownLoadVideo, which also compares UserId.
                return queue.Any(x => classDetailIds.Contains(x.ClassDetailId))
                    || downLoadFile != null && !downLoadFile.IsPause && !downLoadFile.IsDelete && classDetailIds.Contains(downLoadFile.ClassDetailId);
            }
        }

        /// <summary>
        /// 队列中（含正在下载）的视频数
        /// </summary>
        /// <returns></returns>
        public int GetQueueCount()
        {
            lock (queueLock)
            {
                // A current item is counted even if it is flagged paused or deleted and is still
                // being stopped.
                return queue.Count + (downLoadFile != null ? 1 : 0);
            }
        }

        #endregion

        #region 下载、暂停、删除

        /// <summary>
        /// 加入下载队列并开始下载，该用户已在队列中的课程不再加入，只恢复队列
        /// </summary>
        /// <param name="classDetailId">课程标识id</param>
        /// <param name="name">视频名称</param>
        /// <param name="outerVideoId">视频标识</param>
        /// <param name="bitRate">清晰度，0 按超清下载（视频没有超清时 SDK 换成它有的最高清晰度）</param>
        /// <param name="videoFilePath">视频文件全路径</param>
        public void AddDownLoadVideo(string classDetailId, string name, string outerVideoId, int bitRate, string videoFilePath)
        {
            try
            {
                if (bitRate == 0)
                {
                    // The SDK's OnCurrentBitRate callback later reports the rate it actually uses,
                    // and BitRate is updated from it.
                    bitRate = (int)EnumVideoQuality.超清;
                }
                lock (queueLock)
                {
                    // The user is captured at enqueue time, so the DownloadItem row updated later
                    // belongs to whoever queued the item, even if userInfo changes meanwhile. With
                    // no logged-in user this is null: the item still downloads, but
                    // UpdateDownloadItem writes nothing for it.
                    string userId = userInfo == null ? null : userInfo.UserId;
                    // For a duplicate (same course and same user), nothing is added, but StartWork
                    // still runs. That clears isHold, so a held queue resumes.
                    if (queue.Any(x => x.ClassDetailId == classDetailId && x.UserId == userId)
                        || downLoadFile != null && !downLoadFile.IsPause && !downLoadFile.IsDelete && downLoadFile.ClassDetailId == classDetailId && downLoadFile.UserId == userId)
                    {
                        StartWork();
                        return;
                    }
                    queue.Add(new DownLoadFile
                    {
                        ClassDetailId = classDetailId,
                        UserId = userId,
                        Name = name,
                        VideoID = outerVideoId,
                        BitRate = bitRate,
                        VideoFilePath = videoFilePath
                    });
                    // StartWork must run while queueLock is held, because Monitor.PulseAll
                    // requires the caller to own that lock.
                    StartWork();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 恢复下载队列
        /// </summary>
        public void StartDownLoad()
        {
            try
            {
                lock (queueLock)
                {
                    StartWork();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 暂停当前下载并停住队列
        /// </summary>
        public void PauseDownload()
        {
            try
            {
                lock (queueLock)
                {
                    // isHold is set before the SDK is told to pause. When downloadVideo then
                    // returns 1, the worker puts the current item back at the head and waits,
                    // instead of taking the next item.
                    isHold = true;
                }
                // The SDK call is made outside queueLock, so it never waits on the lock that the
                // worker needs once downloadVideo returns.
                downLoadVideo.pauseDownload();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 暂停（移出队列）一个课程，发出 OnPauseDownloadEvent
        /// </summary>
        /// <param name="classDetailId"></param>
        public void PauseDownload(string classDetailId)
        {
            try
            {
                bool isCurrent = false;
                bool isQueued = false;
                lock (queueLock)
                {
                    // This removes every queued entry of the course, whichever user queued it.
                    isQueued = queue.RemoveAll(x => x.ClassDetailId == classDetailId) > 0;
                    if (downLoadFile != null && downLoadFile.ClassDetailId == classDetailId)
                    {
                        // The current item is not removed here. The flag tells the worker not to
                        // requeue it when downloadVideo returns.
                        downLoadFile.IsPause = true;
                        isCurrent = true;
                    }
                }
                // OnPauseDownloadEvent fires once per call. For the current item the worker raises
                // it when the SDK returns 1; this method raises it only for items that were
                // waiting in the queue. If the course was neither queued nor current, nothing is
                // raised.
                if (isCurrent)
                {
                    // downloadVideo 返回 1 后由下载线程发出 OnPauseDownloadEvent
                    downLoadVideo.pauseDownload();
                }
                else if (isQueued && OnPauseDownloadEvent != null)
                {
                    OnPauseDownloadEvent(classDetailId);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 删除视频：移出队列后删除文件，磁盘上不再有该清晰度的文件（包括文件夹不存在）时返回 true
        /// </summary>
        /// <param name="outerVideoId">视频标识</param>
        /// <param name="bitRate">清晰度，0 删除所有清晰度</param>
        /// <param name="videoFilePath">视频文件全路径</param>
        /// <param name="classDetailId">课程标识id</param>
        /// <returns></returns>
        public bool DeleteVideo(string outerVideoId, int bitRate, string videoFilePath, string classDetailId)
        {
            try
            {
                DownLoadFile current = null;
                lock (queueLock)
                {
                    // This removes every queued entry of the course, whichever user queued it.
                    queue.RemoveAll(x => x.ClassDetailId == classDetailId);
                    if (downLoadFile != null && downLoadFile.ClassDetailId == classDetailId)
                    {
                        current = downLoadFile;
                        current.IsDelete = true;
                        // The worker deletes files at file.BitRate, which may have been replaced
                        // by the SDK's actual rate. It also deletes at DeleteBitRate when that
                        // differs.
                        current.DeleteBitRate = bitRate;
                    }
                }
                if (current != null)
                {
                    // 正在下载：SDK 中止下载，下载线程在 downloadVideo 返回后删除文件
                    downLoadVideo.deleteVideo(outerVideoId, current.BitRate, videoFilePath);
                    // The result is true without checking the disk, because the files are removed
                    // later on the worker thread after the SDK stops.
                    return true;
                }
                // For an item that is not current, the files are deleted right away and the result
                // reports whether any remain.
                return DeleteFiles(outerVideoId, bitRate, videoFilePath);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return false;
            }
        }

        #endregion

        #region 下载线程

        /// <summary>
        /// 恢复队列，需要时启动下载线程（调用时持有 queueLock）
        /// </summary>
        private void StartWork()
        {
            // Clearing isHold is what resumes a held queue. This method is called with queueLock
            // held; Monitor.PulseAll throws otherwise.
            isHold = false;
            // The thread is created at most once and never returns, because DownLoadWork loops
            // forever. As a background thread it does not keep the process alive.
            if (workThread == null)
            {
                workThread = new Thread(DownLoadWork) { IsBackground = true, Name = "DownLoadManage" };
                workThread.Start();
            }
            // This wakes the worker if it is in Monitor.Wait. If the worker is busy downloading,
            // the pulse is lost, but that does no harm: the worker re-checks the queue and isHold
            // before it waits again.
            Monitor.PulseAll(queueLock);
        }

        /// <summary>
        /// 逐个下载队列中的视频
        /// </summary>
        private void DownLoadWork()
        {
            while (true)
            {
                try
                {
                    DownLoadFile file;
                    lock (queueLock)
                    {
                        // The loop re-checks after every wake, because a pulse does not mean there
                        // is work. For example, StartDownLoad may be called with an empty queue.
                        while (queue.Count == 0 || isHold)
                        {
                            Monitor.Wait(queueLock);
                        }
                        file = queue[0];
                        queue.RemoveAt(0);
                        // The item is dequeued and made current under the same lock, so IsDownLoad
                        // and GetQueueCount never see it in neither place.
                        downLoadFile = file;
                    }
                    // The disk check runs outside queueLock because it touches the file system.
                    string diskError = CheckHardDisk(file.VideoFilePath);
                    if (diskError != null)
                    {
                        // 磁盘有问题时停住队列，该视频留在队首
                        lock (queueLock)
                        {
                            downLoadFile = null;
                            // A pause or delete requested during the disk check has already
                            // cleared the course from the queue, so the item is not put back.
                            if (!file.IsPause && !file.IsDelete)
                            {
                                queue.Insert(0, file);
                            }
                            // The queue stays held until StartDownLoad or AddDownLoadVideo is
                            // called. The same item is then tried first.
                            isHold = true;
                        }
                        if (OnHardDiskErrorEvent != null)
                        {
                            OnHardDiskErrorEvent(diskError);
                        }
                        continue;
                    }

                    // 取出后、开始前已要求暂停或删除的，不再下载（downloadVideo 开始时会清掉 SDK 的暂停标记）
                    int ret = 1;
                    // ret starts at 1, so a skipped item is handled like a paused download. With a
                    // whole-queue hold it is requeued at the head and raises OnPauseDownloadEvent.
                    // With IsPause it only raises that event. With IsDelete its files are deleted.
                    bool isStop;
                    lock (queueLock)
                    {
                        isStop = file.IsPause || file.IsDelete || isHold;
                    }
                    if (!isStop)
                    {
                        // This call blocks this thread until the SDK finishes, pauses or fails.
                        // The result is 0 on success, 1 when paused or stopped, and negative on an
                        // error. Any other value requeues nothing and raises no event.
                        ret = downLoadVideo.downloadVideo(file.VideoID, file.BitRate, file.VideoFilePath);
                        logger.Info(file.VideoID + " downloadVideo ret:" + ret);
                    }
                    bool isDelete;
                    lock (queueLock)
                    {
                        // downLoadFile is cleared under the lock before the result is handled, so
                        // from here on IsDownLoad no longer reports the item.
                        downLoadFile = null;
                        isDelete = file.IsDelete;
                        // 整体暂停（PauseDownload()）的视频放回队首，恢复时继续
                        if (ret == 1 && !file.IsPause && !isDelete)
                        {
                            // Only a whole-queue pause puts the item back. For example,
                            // PauseDownload() sets isHold, the SDK returns 1, IsPause is false, so
                            // the item goes back to the head and the worker then waits on isHold.
                            // An item that failed with a negative code is dropped.
                            queue.Insert(0, file);
                        }
                    }
                    if (isDelete)
                    {
                        // A DeleteBitRate of 0, or any value outside 标清..超清, makes the second
                        // DeleteFiles call remove every rate.
                        DeleteFiles(file.VideoID, file.BitRate, file.VideoFilePath);
                        if (file.DeleteBitRate != file.BitRate)
                        {
                            DeleteFiles(file.VideoID, file.DeleteBitRate, file.VideoFilePath);
                        }
                    }
                    else if (ret == 0)
                    {
                        // The size covers the whole video folder, including files of any other
                        // rates stored there.
                        long totalBytes = GetDirectoryLength(file.VideoFilePath + "video/" + file.VideoID + "/");
                        // The row is marked complete before OnDownloadCompleted is raised.
                        UpdateDownloadItem(file, true, totalBytes);
                        if (OnDownloadCompleted != null)
                        {
                            OnDownloadCompleted(file.VideoID, true, file.ClassDetailId, totalBytes);
                        }
                    }
                    else if (ret == 1)
                    {
                        if (OnPauseDownloadEvent != null)
                        {
                            OnPauseDownloadEvent(file.ClassDetailId);
                        }
                    }
                    else if (ret < 0)
                    {
                        if (OnErrorInfo != null)
                        {
                            OnErrorInfo(ret, GetErrorMsg(ret), file.ClassDetailId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and the loop continues with the next wait, so the
                    // worker thread keeps running.
                    logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// SDK 下载进度
        /// </summary>
        private void DownLoadVideo_OnDownloadProgress(string videoId, long receivedBytes, long totalBytes, DownLoadVideo obj)
        {
            try
            {
                // The field is read once into a local, so the worker clearing it between the null
                // check and its use cannot cause a null reference. The SDK's videoId argument is
                // not used; progress is attributed to the current item's course.
                DownLoadFile file = downLoadFile;
                if (file != null && OnDownloadProgress != null)
                {
                    OnDownloadProgress(receivedBytes, totalBytes, file.ClassDetailId);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// SDK 换成实际码率：文件按实际码率命名，保存到下载记录
        /// </summary>
        private void DownLoadVideo_OnCurrentBitRate(string videoId, int inputBitRate, int realBitRate)
        {
            try
            {
                DownLoadFile file = downLoadFile;
                if (file == null)
                {
                    return;
                }
                // The SDK names files by the real rate. Storing it here makes later deletes, and
                // the Clear column, use that rate.
                file.BitRate = realBitRate;
                UpdateDownloadItem(file, false, 0);
                if (OnCurrentBitRateEvent != null)
                {
                    OnCurrentBitRateEvent(inputBitRate, realBitRate, file.ClassDetailId);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        #endregion

        #region 辅助方法

        /// <summary>
        /// 删除视频文件（bitRate 不是 1/2/3 时删除所有清晰度），磁盘上不再有这些文件时返回 true
        /// </summary>
        private bool DeleteFiles(string outerVideoId, int bitRate, string videoFilePath)
        {
            // A rate inside 标清..超清 deletes only that rate. For example, 高清 deletes only 高清; 0, or
            // anything outside the range, deletes all three.
            int[] rates = bitRate >= (int)EnumVideoQuality.标清 && bitRate <= (int)EnumVideoQuality.超清 ? new[] { bitRate } : new[] { (int)EnumVideoQuality.标清, (int)EnumVideoQuality.高清, (int)EnumVideoQuality.超清 };
            foreach (int rate in rates)
            {
                // 文件夹不存在时 SDK 返回 -1，以下面检查磁盘的结果为准
                downLoadVideo.deleteVideo(outerVideoId, rate, videoFilePath);
            }
            string directPath = videoFilePath + "video/" + outerVideoId + "/";
            if (!Directory.Exists(directPath))
            {
                return true;
            }
            string baseName = outerVideoId.Substring(0, outerVideoId.Length - 2);
            // The result is true when no file directly in the folder (subfolders are not searched)
            // has a name containing base + "_" + rate for any rate that was deleted. Files of
            // other rates may remain.
            return !Directory.GetFiles(directPath).Any(f => rates.Any(rate => Path.GetFileName(f).Contains(baseName + "_" + rate)));
        }

        /// <summary>
        /// 下载前检查磁盘：目录无法创建或剩余空间不足时返回提示，正常返回 null
        /// </summary>
        private string CheckHardDisk(string videoFilePath)
        {
            try
            {
                // CreateDirectory throws if the folder cannot be created, and the catch below
                // turns that into the unwritable-folder message.
                Directory.CreateDirectory(videoFilePath);
                // Free space on the drive root is compared with MinFreeSpace in GB. For example,
                // 0.6 free is below 1, so the message is returned and the worker holds the queue.
                if (HardDiskVal.GetHardDiskFreeSpace(Directory.GetDirectoryRoot(videoFilePath)) < MinFreeSpace)
                {
                    return "磁盘剩余空间不足" + MinFreeSpace + "G，已暂停下载，请清理磁盘后继续下载";
                }
                return null;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return "下载目录无法写入，已暂停下载，请检查磁盘：" + videoFilePath;
            }
        }

        /// <summary>
        /// 更新下载记录（课程标识id + 加入队列时的登录用户）：实际清晰度；下载完成时另记状态与大小
        /// </summary>
        private void UpdateDownloadItem(DownLoadFile file, bool isCompleted, long totalBytes)
        {
            try
            {
                // Items queued with no logged-in user have no row key, so nothing is written for
                // them.
                if (file.UserId == null)
                {
                    return;
                }
                // The Clear column stores the enum member name, such as 高清. A number outside the
                // enum is stored as its digits, because that is what Enum.ToString returns for it.
                string clear = ((EnumVideoQuality)file.BitRate).ToString();
                string updateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                if (isCompleted)
                {
                    // ReceiveBytes is set equal to VideoSize, so the completed row shows full
                    // progress. Rows are matched by course id and the user who queued the item.
                    DapperContext.GetInstance().ExecuteNonQuery("UPDATE DownloadItem SET IsDownloadState=@IsDownloadState, VideoSize=@VideoSize, ReceiveBytes=@VideoSize, Clear=@Clear, UpdateTime=@UpdateTime WHERE ClassDetailId=@ClassDetailId AND UserId=@UserId",
                        new { IsDownloadState = (int)EnumDownloadState.下载完成, VideoSize = totalBytes, Clear = clear, UpdateTime = updateTime, file.ClassDetailId, file.UserId });
                }
                else
                {
                    DapperContext.GetInstance().ExecuteNonQuery("UPDATE DownloadItem SET Clear=@Clear, UpdateTime=@UpdateTime WHERE ClassDetailId=@ClassDetailId AND UserId=@UserId",
                        new { Clear = clear, UpdateTime = updateTime, file.ClassDetailId, file.UserId });
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// downloadVideo 返回值的提示
        /// </summary>
        private static string GetErrorMsg(int retcode)
        {
            // -10 and -11 share one message. Every other code, including unknown ones, gets the
            // generic 下载失败.
            switch (retcode)
            {
                case -1:
                    return "参数错误";
                case -2:
                    return "流量超标";
                case -3:
                    return "账号过期";
                case -4:
                    return "视频信息获取失败";
                case -5:
                    return "无对应码率";
                case -6:
                    return "密钥下载失败";
                case -7:
                    return "视频下载失败";
                case -8:
                    return "m3u8下载失败";
                case -9:
                    return "视频解压失败";
                case -10:
                case -11:
                    return "视频包下载失败";
                default:
                    return "下载失败";
            }
        }

        #endregion
    }
}
