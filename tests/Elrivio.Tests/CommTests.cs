/*
 * Checks that a directory watcher raises its file-created event for a new file, for a file deleted
 * and created again, and for a second File.Create over a file that still exists. Each case waits
 * up to ten seconds for the path the handler queues.
 */
using Elrivio.Comm;
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace Elrivio.Tests
{
    public class CommTests
    {
        [Fact]
        public void FileEventListenerReportsNewAndRecreatedFiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), "watch-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var listener = new FileEventListener();
            listener.WatcherStart(dir, "*.txt", true, true);
            // A blocking collection lets the test thread wait, with a timeout, for paths that the
            // event handler adds.
            var seen = new System.Collections.Concurrent.BlockingCollection<string>();
            listener.FileCreatedEvent += path => seen.Add(path);

            string file = Path.Combine(dir, "1.txt");
            File.Create(file).Close();
            string path1;
            Assert.True(seen.TryTake(out path1, 10000));
            Assert.Equal(file, path1);

            // 服务处理后删除，客户端半秒后再写一个：新文件也要通知
            File.Delete(file);
            Thread.Sleep(500);
            File.Create(file).Close();
            Assert.True(seen.TryTake(out path1, 10000));
            Assert.Equal(file, path1);

            // 客户端不删除旧文件就再次 File.Create：同一路径要再通知一次
            Thread.Sleep(1500);
            // Drains events left from the earlier writes, so the next TryTake only sees an event
            // caused by the overwrite below.
            while (seen.TryTake(out path1, 500)) { }
            using (var stream = File.Create(file)) { stream.WriteByte(1); }
            Assert.True(seen.TryTake(out path1, 10000));
            Assert.Equal(file, path1);
        }
    }
}
