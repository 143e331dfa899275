/*
 * Starts the school server, builds the IoC container and launches a process under the player's
 * name. That process is a renamed copy of /bin/sleep run for 120 seconds. The fixture then invokes
 * OnStart of PlayRecordService and ViolationService through reflection, so both services run
 * inside the test process. The tests act like the desktop app: they save local rows, drop a 1.txt
 * file into a signal folder under the base directory and wait until the services delete it. They
 * then check the local database and the school server's recorded state. One test kills the player
 * process and expects the services to upload the pending study time and violations.
 */
using Elrivio.Comm;
using Elrivio.Entity;
using Elrivio.Service.API;
using Elrivio.Service.Business;
using Elrivio.SQLite;
using Elrivio.WindowService;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Xunit;

namespace Elrivio.Tests
{
    /// <summary>
    /// 两个 Windows 服务：一个播放器名字的替身进程先运行，再像宿主那样调用 OnStart
    /// </summary>
    public class WindowServiceFixture : IDisposable
    {
        /// <summary>
        /// The string form of user 10002, which the violation test also stores as a number.
        /// </summary>
        public const string UserId = "10002";

        public readonly Process Player;

        public WindowServiceFixture()
        {
            SchoolServerHost.Start();
            // 同 Program.Main
            IocContainer.GetInstance().Builder(typeof(Elrivio.Service.IDependency).Assembly);
            // 播放器进程名 Elrivio.wpf.Play 的替身：改名的 sleep
            string dir = Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string exe = Path.Combine(dir, "Elrivio.wpf.Play");
            // The copy is named exactly like the player, so a lookup of the player process by name
            // finds it.
            File.Copy("/bin/sleep", exe);
            Player = Process.Start(new ProcessStartInfo(exe, "120") { UseShellExecute = false });
            // Gives the process time to start before the services begin watching for it.
            Thread.Sleep(300);

            // OnStart is protected on ServiceBase. Invoking its MethodInfo dispatches virtually to
            // each service's override.
            MethodInfo onStart = typeof(ServiceBase).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic);
            onStart.Invoke(new PlayRecordService(), new object[] { new string[0] });
            // The type is looked up by name and created with non-public constructors allowed.
            ServiceBase violation = (ServiceBase)Activator.CreateInstance(typeof(PlayRecordService).Assembly.GetType("Elrivio.WindowService.ViolationService"), true);
            onStart.Invoke(violation, new object[] { new string[0] });
        }

        public void Dispose()
        {
            // One test kills the player itself, so the fixture kills it only if it is still
            // running.
            if (!Player.HasExited)
            {
                Player.Kill();
            }
        }
    }

    public class WindowServiceTests : IClassFixture<WindowServiceFixture>
    {
        private readonly WindowServiceFixture fixture;

        public WindowServiceTests(WindowServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        private static T Resolve<T>()
        {
            return IocContainer.GetInstance().Resolve<T>();
        }

        private static VideoPlayRecord NewRecord(string myClassId, string teacherId)
        {
            // Truncates the current time to the hour. EndTime lies far in the future.
            DateTime now = DateTime.Now.Date.AddHours(DateTime.Now.Hour);
            return new VideoPlayRecord { MyClassId = myClassId, TeacherId = teacherId, UserId = WindowServiceFixture.UserId, Position = "60", VideoTime = "1800", PlayDate = now, UpdateTime = now, StartPlayTime = now.AddMinutes(-5), EndTime = new DateTime(2099, 12, 31) };
        }

        /// <summary>
        /// Polls up to 100 times with 100 ms pauses, about 10 s, then returns one final evaluation
        /// of the condition.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        /// <summary>
        /// 同 Gload 的通知：在服务目录的信号文件夹里创建 1.txt
        /// </summary>
        private static string Signal(string folder)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder, "1.txt");
            File.Create(file).Close();
            // A service deletes the file once it has handled the signal, and the test fails if
            // that takes longer than WaitFor allows.
            Assert.True(WaitFor(() => !File.Exists(file)), folder + "/1.txt was not handled");
            return file;
        }

        [Fact]
        public void BlackListIsFetchedAtStart()
        {
            // 测试库每次构建重建，表 BlackList 只由 ViolationService.OnStart 写入
            Assert.Contains(Resolve<IViolationService>().GetBlackList(), x => x.ProcessName == "obs64");
        }

        [Fact]
        public void PlayLogSignalUploadsTheNewestStudyTime()
        {
            Resolve<IVideoPlayRecordService>().Save(NewRecord("501", "31"));
            Signal("PlayLog");
            Assert.True(WaitFor(() => Resolve<IVideoPlayRecordService>().GetByMyClassIdAndTeacherId("501", "31", WindowServiceFixture.UserId).IsSynchro));
            // The upload is visible both in the row's IsSynchro flag and in the school server's
            // study records.
            Assert.Contains(SchoolServer.Server.State.StudyRecords, x => (string)x["UserId"] == WindowServiceFixture.UserId && (string)x["MyClassId"] == "501");
        }

        [Fact]
        public void PlayLogDeleteSignalClearsLogsAndFetchesTheNewestBack()
        {
            Resolve<ILoginService>().SaveOrUpdateLoginAuto(new LoginAuto { UserId = WindowServiceFixture.UserId, UserName = "student2" });
            Resolve<IVideoPlayRecordService>().Save(NewRecord("520", "41"));
            Resolve<IVideoPlayRecordService>().Save(NewRecord("530", "51"));
            // Uploads both records first, so the server holds 520 and 530 before they are removed
            // locally.
            Resolve<IVideoPlayRecordApiService>().SynStudytime();
            // 播放器删除 520 的记录；530 的记录在本机丢失，只在服务器上
            VideoPlayRecord deleted = Resolve<IVideoPlayRecordService>().GetByMyClassIdAndTeacherId("520", "41", WindowServiceFixture.UserId);
            Resolve<IVideoPlayRecordService>().Delete(WindowServiceFixture.UserId, deleted.Id);
            // A raw SQL delete removes 530 from the local database only, leaving the server's copy
            // in place.
            DapperContext.GetInstance().ExecuteNonQuery("delete from VideoPlayRecord where MyClassId = @id", new { id = "530" });

            Signal("PlayLogDelete");
            // After the signal the service fetches 530 back from the server.
            Assert.True(WaitFor(() => Resolve<IVideoPlayRecordService>().GetByMyClassIdAndTeacherId("530", "51", WindowServiceFixture.UserId) != null));
            Assert.Empty(DapperContext.GetInstance().GetList<VideoPlayRecord>("select * from VideoPlayRecord where MyClassId = @id", new { id = "520" }));
            // The deleted 520 record is gone from the server too, not only from the local
            // database.
            Assert.DoesNotContain(SchoolServer.Server.State.StudyRecords, x => (string)x["UserId"] == WindowServiceFixture.UserId && (string)x["MyClassId"] == "520");
        }

        [Fact]
        public void PlayerExitUploadsStudyTimeAndViolations()
        {
            Resolve<IVideoPlayRecordService>().Save(NewRecord("540", "61"));
            Resolve<IViolationService>().SaveViolationUser(new List<ViolationUser> { new ViolationUser { BlackId = 3, ProcessName = "camtasiastudio", AddDate = DateTime.Now, UserId = 10002 } });

            // Killing the player-named process starts the uploads checked below.
            fixture.Player.Kill();

            Assert.True(WaitFor(() => Resolve<IVideoPlayRecordService>().GetByMyClassIdAndTeacherId("540", "61", WindowServiceFixture.UserId).IsSynchro));
            // The stored violation list queried with 1 becomes empty once the violation has been
            // uploaded.
            Assert.True(WaitFor(() => Resolve<IViolationService>().GetViolationUser(1).Count == 0));
            Assert.Contains(SchoolServer.Server.State.Violations, x => (string)x["ProcessName"] == "camtasiastudio");
        }
    }
}
