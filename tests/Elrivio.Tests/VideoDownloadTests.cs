using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.Service.Business;
using Elrivio.SQLite;
using Elrivio.VideoDownLoad;
using MireMex;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using VideoCloud;
using Xunit;

namespace Elrivio.Tests
{
    /// <summary>
    /// 在本进程里启动视频云替身；视频云域名须已由 stubs/hosts 指到本机（README 的测试命令），否则立即失败
    /// </summary>
    public class VideoDownloadCloud : IDisposable
    {
        public VideoDownloadCloud()
        {
            string[] hosts = File.ReadAllLines("/etc/hosts").Select(l => l.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(f => f.Length > 1 && f[0] == "127.0.0.1").SelectMany(f => f.Skip(1)).ToArray();
            // Every one of these four names must be mapped, or the constructor throws before the
            // server starts and the whole test class fails at once with the command to run.
            foreach (string host in new[] { "player.tormezo.net", "api.tormezo.net", "mpv.tormezo.net", "hls.tormezo.net" })
            {
                if (!hosts.Contains(host))
                {
                    throw new InvalidOperationException(host + " is not mapped to 127.0.0.1; run the tests as README says: "
                        + "unshare -m sh -c 'mount --bind stubs/hosts /etc/hosts && dotnet test ...'");
                }
            }
            // Runs only after the host check passes. xUnit shares this class fixture across the
            // test class and disposes it, stopping the server, after the last test.
            VideoCloudServer.Start();
        }

        public void Dispose()
        {
            VideoCloudServer.Stop();
        }
    }

    /// <summary>
    /// 按课程记下 DownLoadManage 的事件（和 JointControl 一样按 classDetailId 过滤）
    /// </summary>
    public class VideoDownloadEvents : IDisposable
    {
        private readonly DownLoadManage manage;
        private readonly string classDetailId;
        /// <summary>
        /// Handlers may fire on the downloader's thread, and the blocking queue lets Next wait for
        /// them on the test thread.
        /// </summary>
        private readonly BlockingCollection<string> events = new BlockingCollection<string>();

        public VideoDownloadEvents(DownLoadManage manage, string classDetailId)
        {
            this.manage = manage;
            this.classDetailId = classDetailId;
            manage.OnDownloadCompleted += Completed;
            manage.OnErrorInfo += Error;
            manage.OnPauseDownloadEvent += Pause;
            manage.OnCurrentBitRateEvent += BitRate;
            manage.OnHardDiskErrorEvent += HardDisk;
        }

        /// <summary>
        /// Produces strings such as "completed &lt;flags&gt; True 4096". Tests compare the whole
        /// string, so any change to this format breaks their expectations.
        /// </summary>
        private void Completed(string flags, bool status, string id, long totalBytes) { if (id == classDetailId) events.Add("completed " + flags + " " + status + " " + totalBytes); }
        private void Error(int retcode, string msg, string id) { if (id == classDetailId) events.Add("error " + retcode + " " + msg); }
        private void Pause(string id) { if (id == classDetailId) events.Add("pause"); }
        private void BitRate(int input, int real, string id) { if (id == classDetailId) events.Add("bitrate " + input + " " + real); }
        /// <summary>
        /// The disk-error event carries no course id, so it is recorded for every course.
        /// </summary>
        private void HardDisk(string msg) { events.Add("harddisk"); }

        /// <summary>
        /// Each call consumes exactly one event in arrival order and waits at most 30000 ms,
        /// failing the test if none arrives. Tests must therefore call Next once for each event
        /// they expect, in that order.
        /// </summary>
        public string Next()
        {
            string e;
            Assert.True(events.TryTake(out e, 30000), "no download event within 30 s");
            return e;
        }

        /// <summary>
        /// Removes every handler added in the constructor, so later events no longer reach this
        /// queue.
        /// </summary>
        public void Dispose()
        {
            manage.OnDownloadCompleted -= Completed;
            manage.OnErrorInfo -= Error;
            manage.OnPauseDownloadEvent -= Pause;
            manage.OnCurrentBitRateEvent -= BitRate;
            manage.OnHardDiskErrorEvent -= HardDisk;
        }
    }

    public class VideoDownloadTests : IClassFixture<VideoDownloadCloud>, IDisposable
    {
        /// <summary>
        /// The file names the tests build use only the first 32 characters of these ids. One test
        /// drops two characters to get an id of the wrong length.
        /// </summary>
        private const string Mp4Vid = "8b3e1c0d5a7f4e29b6c1d2e3f4a5b6c7_8";
        private const string HlsVid = "4d2a9f6e1b8c4a7d9e3f2c1b0a9d8e7f_4";
        /// <summary>
        /// Ends with a slash because paths are joined to it by string concatenation.
        /// </summary>
        private static readonly string CloudData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VideoCloudData") + "/";

        private readonly DownLoadManage manage;
        private readonly IDownloadItemService service;
        /// <summary>
        /// Each test gets a new user id, so Item only finds rows saved by this test.
        /// </summary>
        private readonly string userId = Guid.NewGuid().ToString("N");
        /// <summary>
        /// A unique temporary root per test, ending in a slash because VideoFilePath and the
        /// expected paths are built by appending strings.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "vd-" + Guid.NewGuid().ToString("N")) + "/";

        public VideoDownloadTests()
        {
            // xUnit creates a new instance for each test, so the container is built and the
            // service resolved again for every test.
            IocContainer.GetInstance().Builder(typeof(Elrivio.Service.IDependency).Assembly);
            service = IocContainer.GetInstance().Resolve<IDownloadItemService>();
            // Gload.DownLoadManage 与 LoginFrm 的用法
            manage = DownLoadManage.CreateInstance("YOUR_VIDEO_USER_ID", "YOUR_VIDEO_SECRET_KEY", "YOUR_VIDEO_READ_TOKEN");
            // Sets the current user for the manager. The first test switches it while a download
            // is still queued.
            manage.userInfo = new User { UserId = userId };
        }

        public void Dispose()
        {
            // The root exists only if something was written into it, so it may be absent here.
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// 像 VideoDownloadFrm 那样保存一条下载记录
        /// </summary>
        private void SaveItem(string classDetailId, string vid, string clear, string user = null)
        {
            // Uses a fixed MyClassId "c1" and TeacherId "t1" so that Item can find the row again.
            // The user defaults to the test's current user.
            service.Save(new List<DownloadItem> { new DownloadItem { MyClassId = "c1", TeacherId = "t1", ClassDetailId = classDetailId, outerVideoId = vid,
                Clear = clear, VideoFilePath = root, UserId = user ?? userId, EndTime = DateTime.Now.AddDays(30), AddTime = DateTime.Now, UpdateTime = DateTime.Now } });
        }

        private DownloadItem Item(string classDetailId, string user = null)
        {
            // Single throws on zero or several matches, which is why each test uses its own
            // classDetailId.
            return service.GetByMyClassIdAndTeacherID("c1", "t1", user ?? userId).Single(x => x.ClassDetailId == classDetailId);
        }

        [Fact]
        public void PlainMp4DownloadsToTheSdkFolderAndItsRowIsMarkedDone()
        {
            using (var events = new VideoDownloadEvents(manage, "d1"))
            {
                // VideoDownloadFrm：先查是否已下载（找不到时清晰度不变），再保存记录并加入队列
                int clear = 2;
                string directory = "";
                // Nothing has been downloaded yet, so the check returns false and leaves clear at
                // 2.
                Assert.False(manage.IsVideoExistence(Mp4Vid, root, ref clear, ref directory));
                Assert.Equal(2, clear);
                SaveItem("d1", Mp4Vid, "高清");
                manage.AddDownLoadVideo("d1", "第一节", Mp4Vid, clear, root);
                // 下载中换了学员登录（LoginFrm），他也下载这一课的标清：各自的记录各自标为下载完成
                string otherUserId = Guid.NewGuid().ToString("N");
                manage.userInfo = new User { UserId = otherUserId };
                SaveItem("d1", Mp4Vid, "标清", otherUserId);
                // Queues the same course again at quality 1 under the second user. The first
                // completion reports 4096 bytes and the second reports 6144.
                manage.AddDownLoadVideo("d1", "第一节", Mp4Vid, 1, root);

                Assert.Equal("completed " + Mp4Vid + " True 4096", events.Next());
                Assert.Equal("completed " + Mp4Vid + " True 6144", events.Next());
                // The second user's row is marked done as well as the first user's.
                Assert.Equal(1, Item("d1", otherUserId).IsDownloadState);
                string folder = root + "video/" + Mp4Vid + "/";
                // Compares the downloaded quality-2 file byte for byte with the server's copy.
                Assert.Equal(File.ReadAllBytes(CloudData + "mp4/" + Mp4Vid.Substring(0, 32) + "_2.mp4"), File.ReadAllBytes(folder + Mp4Vid.Substring(0, 32) + "_2.mp4"));
                DownloadItem item = Item("d1");
                Assert.Equal(1, item.IsDownloadState);
                Assert.Equal(4096, item.VideoSize);
                Assert.Equal(4096, item.ReceiveBytes);
                // 播放器查本地文件时传 0，得到实际清晰度和目录
                int found = 0;
                // Passing 0 asks for whatever quality is present. The call returns true, sets
                // found to 2 and sets directory to root + "video/" + vid + "/".
                Assert.True(manage.IsVideoExistence(Mp4Vid, root, ref found, ref directory));
                Assert.Equal(2, found);
                Assert.Equal(folder, directory);
                // A null downLoadFile means nothing is downloading any more.
                Assert.Null(manage.downLoadFile);

                // 已下载完的视频再次加入（记录已清除、文件还在）：续传位置超出文件，服务器答 416，仍算下载完成
                manage.AddDownLoadVideo("d1", "第一节", Mp4Vid, 2, root);
                Assert.Equal("completed " + Mp4Vid + " True 6144", events.Next());
            }
        }

        [Fact]
        public void EncryptedVideoGetsM3u8KeyAndTsAtItsRealBitRateWhichTheRowKeeps()
        {
            using (var events = new VideoDownloadEvents(manage, "d2"))
            {
                // JointControl：记录的清晰度为空时传 0；视频只有两种清晰度
                SaveItem("d2", HlsVid, "");
                // Passing 0 is reported below as requested 3 and real 2: the event carries the
                // input bit rate and the bit rate actually served.
                manage.AddDownLoadVideo("d2", "第二节", HlsVid, 0, root);

                Assert.Equal("bitrate 3 2", events.Next());
                // The byte total is not fixed here. The row's VideoSize is checked against the
                // folder contents instead.
                Assert.StartsWith("completed " + HlsVid + " True ", events.Next());
                string folder = root + "video/" + HlsVid + "/";
                string res = folder + HlsVid.Substring(0, 32) + "_2";
                string[] m3u8 = File.ReadAllLines(res + ".m3u8");
                // The saved playlist points the AES-128 key URI at the local .key file and lists
                // the segments by their local paths.
                Assert.Contains("#EXT-X-KEY:METHOD=AES-128,URI=\"" + res + ".key\"", m3u8);
                Assert.Contains(res + "_0.ts", m3u8);
                // An AES-128 key is 16 bytes.
                Assert.Equal(16, new FileInfo(res + ".key").Length);
                Assert.True(File.Exists(res + "_0.ts") && File.Exists(res + "_1.ts"));
                // No package archive is left in the folder after the download.
                Assert.Empty(Directory.GetFiles(folder, "*.zip"));
                DownloadItem item = Item("d2");
                Assert.Equal(1, item.IsDownloadState);
                // The empty Clear on the row is replaced with the label for quality 2, the same
                // label the first test saved for quality 2.
                Assert.Equal("高清", item.Clear);
                // VideoSize equals the summed length of every file in the video folder, including
                // the playlist and key.
                Assert.Equal(new DirectoryInfo(folder).GetFiles().Sum(f => f.Length), item.VideoSize);
            }
        }

        [Fact]
        public void PauseStopsTheCurrentDownloadAndTakesItOutOfTheQueue()
        {
            using (var events = new VideoDownloadEvents(manage, "d3"))
            {
                SaveItem("d3", Mp4Vid, "超清");
                manage.AddDownLoadVideo("d3", "第三节", Mp4Vid, 3, root);
                string file = root + "video/" + Mp4Vid + "/" + Mp4Vid.Substring(0, 32) + "_3.mp4";
                // Polls for up to 1000 × 10 ms for the file to appear, so the pause hits a running
                // download.
                for (int i = 0; i < 1000 && !File.Exists(file); i++)
                {
                    Thread.Sleep(10);
                }
                // The course counts as downloading while it is queued or running.
                Assert.True(manage.IsDownLoad("d3"));
                Assert.Equal(Mp4Vid, manage.downLoadFile.VideoID);

                // Pausing by course id stops the transfer, raises "pause" and takes the course out
                // of the queue.
                manage.PauseDownload("d3");

                Assert.Equal("pause", events.Next());
                Assert.False(manage.IsDownLoad("d3"));
                long paused = new FileInfo(file).Length;
                // The partial file is shorter than the full 12288 bytes reported on completion.
                Assert.InRange(paused, 0, 12287);
                Assert.Equal(0, Item("d3").IsDownloadState);

                // 退出登录（MainFrm）整体暂停，正在下载的课程留在队列里；下次登录自动下载再加入它时继续下载
                manage.AddDownLoadVideo("d3", "第三节", Mp4Vid, 3, root);
                for (int i = 0; i < 1000 && new FileInfo(file).Length == paused; i++)
                {
                    Thread.Sleep(10);
                }
                // Pausing without an id raises "pause" but leaves d3 queued, as the next assertion
                // shows.
                manage.PauseDownload();
                Assert.Equal("pause", events.Next());
                Assert.True(manage.IsDownLoad("d3"));
                // Adding the course again continues from the partial file, and completion reports
                // the full 12288 bytes.
                manage.AddDownLoadVideo("d3", "第三节", Mp4Vid, 3, root);
                Assert.Equal("completed " + Mp4Vid + " True 12288", events.Next());
                Assert.Equal(1, Item("d3").IsDownloadState);
            }
        }

        [Fact]
        public void DeleteRemovesEveryQualityAndAMissingFolderStillCountsAsDeleted()
        {
            using (var events = new VideoDownloadEvents(manage, "d4"))
            {
                // No row is saved here; the download and the delete below work from files alone.
                manage.AddDownLoadVideo("d4", "第四节", Mp4Vid, 1, root);
                Assert.StartsWith("completed ", events.Next());

                // OfflineCourseControl：清晰度未知时传 0
                Assert.True(manage.DeleteVideo(Mp4Vid, 0, root, "d4"));
                Assert.False(Directory.Exists(root + "video/" + Mp4Vid + "/"));
                // The folder is already gone, and deleting again still returns true.
                Assert.True(manage.DeleteVideo(Mp4Vid, 1, root, "d4"));
            }
        }

        [Fact]
        public void VideoIdOfWrongLengthIsReportedAsParameterError()
        {
            using (var events = new VideoDownloadEvents(manage, "d5"))
            {
                // The id is 34 characters long and Substring(2) leaves 32. The manager reports
                // this as error -1 and does not queue the course.
                manage.AddDownLoadVideo("d5", "第五节", Mp4Vid.Substring(2), 1, root);
                Assert.Equal("error -1 参数错误", events.Next());
                Assert.False(manage.IsDownLoad("d5"));
            }
        }

        [Fact]
        public void UnwritableFolderRaisesHardDiskErrorAndHoldsTheQueue()
        {
            using (var events = new VideoDownloadEvents(manage, "d6"))
            {
                // 下载根目录所在位置是一个文件
                Directory.CreateDirectory(root);
                // A plain file named blocker sits where the download folder would go, so the
                // manager cannot create it.
                File.WriteAllText(root + "blocker", "");
                manage.AddDownLoadVideo("d6", "第六节", Mp4Vid, 1, root + "blocker/");

                Assert.Equal("harddisk", events.Next());
                // After the disk error the course stays queued, until PauseDownload removes it.
                Assert.True(manage.IsDownLoad("d6"));
                manage.PauseDownload("d6");
                Assert.Equal("pause", events.Next());
                Assert.Equal(0, manage.GetQueueCount());
                // Resumes the manager's download loop with an empty queue before the test ends.
                manage.StartDownLoad();
            }
        }

        [Fact]
        public void GetFileSizeGivesTheDescribedSizeOfTheHighestAvailableQuality()
        {
            JObject description = JObject.Parse(File.ReadAllText(CloudData + "videojson/" + HlsVid + ".js"));
            // Asks for quality 3 of a video that has two. The result is entry [1] of tsfilesize,
            // the highest quality present.
            long size = new DownLoadVideo().getFileSize(HlsVid, 3);
            Assert.Equal(description["tsfilesize"][1].Value<long>(), size);
            // The same size is also the length of the quality-2 package archive on the server.
            Assert.Equal(new FileInfo(CloudData + "package/" + HlsVid.Substring(0, 32) + "_2.zip").Length, size);
        }
    }
}
