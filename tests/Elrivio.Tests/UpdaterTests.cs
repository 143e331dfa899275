/*
 * Tests the auto-updater against the school server stub. Two tests point the test folder's
 * AutoUpdater.config at a server and ask for the latest edition. With the stub, the edition must
 * match SchoolData.json and be newer than the installed version; with a closed port, it must be
 * null. The third test copies the updater into a temp folder, runs a small compiled player, and
 * then runs the updater exe with the player's name. It checks that files and version were replaced
 * and the player restarted.
 */
using Elrivio.AutoUpdater.AutoUpdateHelper;
using Microsoft.CSharp;
using Newtonsoft.Json;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Xunit;

namespace Elrivio.Tests
{
    public class UpdaterTests
    {
        /// <summary>
        /// Normalized to end with exactly one separator, so file names can be appended directly.
        /// </summary>
        private static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

        /// <summary>
        /// 替身数据文件里的最新版本
        /// </summary>
        private static SchoolServer.UpdateData Latest()
        {
            // Update in the stub's data file holds the expected latest edition, so the asserts
            // follow whatever version that file contains.
            return JsonConvert.DeserializeObject<SchoolServer.SchoolData>(File.ReadAllText(BaseDir + "SchoolData.json")).Update;
        }

        /// <summary>
        /// 把 folder 下 AutoUpdater.config 的更新服务器地址改为 url
        /// </summary>
        private static void PointConfigAt(string folder, string url)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(folder + "AutoUpdater.config");
            // The tests redirect the updater by changing only this element.
            doc.SelectSingleNode("/Config/ServerUrl").InnerText = url;
            doc.Save(folder + "AutoUpdater.config");
        }

        [Fact]
        public void LatestEditionIsTheServersAndNewerThanInstalled()
        {
            PointConfigAt(BaseDir, SchoolServerHost.Start());

            // 同 MainFrm.BtnVersion_Click
            Config cfg = Config.LoadConfig(Path.Combine(BaseDir, "AutoUpdater.config"));
            IAutoUpdater updater = new AutoUpdater.AutoUpdateHelper.AutoUpdater();
            RemoteFile remote = updater.GetLatestEdition();

            Assert.Equal(Latest().LastVer, remote.LastVer);
            Assert.True(new Version(remote.LastVer) > new Version(cfg.Lastver));
        }

        [Fact]
        public void NoAnswerFromServerGivesNoEdition()
        {
            // Takes a free port and releases it, so nothing listens there when the updater asks.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            try
            {
                PointConfigAt(BaseDir, "http://127.0.0.1:" + port + "/");
                Assert.Null(new AutoUpdater.AutoUpdateHelper.AutoUpdater().GetLatestEdition());
            }
            finally
            {
                // Restores the stub address so that later tests sharing BaseDir's config do not
                // point at the closed port.
                PointConfigAt(BaseDir, SchoolServerHost.Start());
            }
        }

        [Fact]
        public void UpdaterExeReplacesFilesAndRestartsPlayer()
        {
            SchoolServer.UpdateData latest = Latest();
            string dir = Path.Combine(Path.GetTempPath(), "updater-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir + "Resources");
            // Files absent from the output folder are skipped.
            foreach (string file in new[] { "Elrivio.AutoUpdater.exe", "Elrivio.AutoUpdater.exe.config", "log4net.dll", "AutoUpdater.config" })
            {
                if (File.Exists(BaseDir + file))
                {
                    File.Copy(BaseDir + file, dir + file);
                }
            }
            PointConfigAt(dir, SchoolServerHost.Start());
            // A marker that the update must replace with the version.txt from the server folder.
            File.WriteAllText(dir + "Resources/version.txt", "old");

            // 播放器替身：启动时把进程号记入 started.txt，然后一直运行
            string name = "player" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Compiles a tiny exe that appends its process id to started.txt and sleeps forever.
            // The line count then shows how many times it started, and the ids allow cleanup.
            CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters(new[] { "System.dll" }, dir + name + ".exe") { GenerateExecutable = true },
                "class P { static void Main() { System.IO.File.AppendAllText(System.AppDomain.CurrentDomain.BaseDirectory + \"started.txt\", " +
                "System.Diagnostics.Process.GetCurrentProcess().Id + \"\\n\"); System.Threading.Thread.Sleep(-1); } }");
            Assert.False(built.Errors.HasErrors);

            Process first = Process.Start(dir + name + ".exe");
            try
            {
                Assert.True(WaitForStarts(dir, 1));

                // 同 UpdateVersionFrom.BtnUpdate_Click
                Process updater = Process.Start(dir + "Elrivio.AutoUpdater.exe", name);
                Assert.True(updater.WaitForExit(60000));

                // The first player must have been stopped by the updater.
                Assert.True(first.WaitForExit(10000));
                Assert.Equal(File.ReadAllText(Path.Combine(BaseDir, latest.Folder, "Resources", "version.txt")), File.ReadAllText(dir + "Resources/version.txt"));
                Assert.Equal(latest.LastVer, Config.LoadConfig(dir + "AutoUpdater.config").Lastver);
                // A second line in started.txt shows that the player was started again after the
                // update.
                Assert.True(WaitForStarts(dir, 2));
            }
            finally
            {
                if (!first.HasExited)
                {
                    first.Kill();
                }
                if (File.Exists(dir + "started.txt"))
                {
                    // Skip(1) drops the first player's id, which the Kill above already handled.
                    // The later lines are restarted players.
                    foreach (int pid in File.ReadAllLines(dir + "started.txt").Skip(1).Select(int.Parse))
                    {
                        // GetProcessById throws ArgumentException when that process is no longer
                        // running.
                        try { Process.GetProcessById(pid).Kill(); } catch (ArgumentException) { }
                    }
                }
                // An IOException here, such as from files still in use, is ignored so cleanup
                // never fails the test.
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }

        /// <summary>
        /// 等播放器替身启动到第 count 次
        /// </summary>
        private static bool WaitForStarts(string dir, int count)
        {
            // Polls up to 100 times at 200 ms, about 20 seconds, until started.txt has at least
            // count lines.
            for (int i = 0; i < 100; i++)
            {
                if (File.Exists(dir + "started.txt") && File.ReadAllLines(dir + "started.txt").Length >= count)
                {
                    return true;
                }
                Thread.Sleep(200);
            }
            return false;
        }
    }
}
