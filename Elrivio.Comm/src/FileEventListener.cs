/*
 * Turns FileSystemWatcher notifications into one FileCreatedEvent per created or rewritten file.
 * WatcherStart builds and keeps the watcher, and OnFileEvent filters its Created and Changed
 * events before raising the event with the full path. lastPath and lastTime are shared across
 * watcher callbacks and guarded by a lock on the watcher.
 */
using log4net;
using System;
using System.IO;

namespace Elrivio.Comm
{
    /// <summary>
    /// 监听文件夹中文件的创建
    /// </summary>
    public class FileEventListener
    {
        /// <summary>
        /// log4net
        /// </summary>
        private ILog logger = LogManager.GetLogger(typeof(FileEventListener));

        /// <summary>
        /// 调用方只在局部变量中持有本对象，监听器保存在这里
        /// </summary>
        private FileSystemWatcher watcher;

        /// <summary>
        /// 上一次通知的文件和时间，同一次写入引起的多个事件只通知一次（Created 总是通知）
        /// </summary>
        private string lastPath = "";
        private DateTime lastTime = DateTime.MinValue;

        /// <summary>
        /// 文件创建（或被重新创建）时触发，参数为文件全路径
        /// </summary>
        public event Action<string> FileCreatedEvent;

        /// <summary>
        /// 开始监听
        /// </summary>
        /// <param name="path">文件夹</param>
        /// <param name="filter">文件过滤，如 *.txt</param>
        /// <param name="includeSubdirectories">是否包含子文件夹</param>
        /// <param name="enableRaisingEvents">是否启用事件</param>
        public void WatcherStart(string path, string filter, bool includeSubdirectories, bool enableRaisingEvents)
        {
            try
            {
                watcher = new FileSystemWatcher(path, filter);
                watcher.IncludeSubdirectories = includeSubdirectories;
                // FileName reports new files, while LastWrite and Size make rewrites of an
                // existing file visible as Changed events.
                watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size;
                // 客户端用 File.Create 重建同一个 1.txt，已存在的文件只会触发 Changed
                watcher.Created += OnFileEvent;
                watcher.Changed += OnFileEvent;
                watcher.EnableRaisingEvents = enableRaisingEvents;
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        private void OnFileEvent(object sender, FileSystemEventArgs e)
        {
            lock (watcher)
            {
                // Only a repeated Changed event for the last notified path within one second is
                // dropped. For example, Changed at 0 s notifies, at 0.4 s it is dropped, and at
                // 1.2 s it notifies again. Dropped events leave lastTime alone, so the window
                // counts from the last notification.
                if (e.ChangeType != WatcherChangeTypes.Created && e.FullPath == lastPath && (DateTime.Now - lastTime).TotalSeconds < 1)
                {
                    return;
                }
                lastPath = e.FullPath;
                lastTime = DateTime.Now;
            }
            // Raised outside the lock so a slow handler does not hold up other watcher callbacks.
            // Handlers run on the watcher's thread, not the caller's.
            FileCreatedEvent?.Invoke(e.FullPath);
        }
    }
}
