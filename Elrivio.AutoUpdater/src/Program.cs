/*
 * Updates the player in place. It takes the player's process name as its first argument, asks the
 * update server for the latest edition, and downloads the whole zip into memory before touching
 * the player. It then kills the player's processes, extracts the zip over this program's
 * directory, records the new version in the config file, and starts the player again. Any
 * exception stops the run and is only logged.
 */
using Elrivio.AutoUpdater.AutoUpdateHelper;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;

namespace Elrivio.AutoUpdater
{
    /// <summary>
    /// 自动更新程序：Elrivio.AutoUpdater.exe 播放器进程名
    /// 下载最新版本的更新包，关闭播放器，把新文件解压到本程序目录，写入新版本号，再启动播放器
    /// </summary>
    static class Program
    {
        private static ILog logger = LogManager.GetLogger(typeof(Program));

        static void Main(string[] args)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            // Logging is set up before the try block so that every failure below can be logged.
            log4net.Config.XmlConfigurator.Configure(new FileInfo(Path.Combine(baseDir, "log4net.config")));
            try
            {
                if (args.Length == 0)
                {
                    logger.Error("缺少参数：播放器进程名");
                    return;
                }
                string processName = args[0];

                IAutoUpdater updater = new AutoUpdateHelper.AutoUpdater();
                RemoteFile remote = updater.GetLatestEdition();
                // Nothing has been downloaded or killed yet, so the running player is left alone.
                if (remote == null)
                {
                    return;
                }
                Console.WriteLine("正在更新到 " + remote.LastVer + " ……");

                // 先下载，下载失败时播放器不受影响
                byte[] package;
                using (WebClient client = new WebClient())
                {
                    package = client.DownloadData(remote.PackageUrl);
                }

                // 关闭播放器
                foreach (Process process in FindProcesses(processName))
                {
                    process.Kill();
                    // Waits up to 10 seconds for the files to be released, then continues even if
                    // the process has not exited.
                    process.WaitForExit(10000);
                }

                // 解压覆盖（本程序正在运行，跳过自身）
                string self = Path.GetFileName(typeof(Program).Assembly.Location);
                using (ZipArchive zip = new ZipArchive(new MemoryStream(package)))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        string target = Path.Combine(baseDir, entry.FullName);
                        // Directory entries such as "lib/" have an empty Name, so they only create
                        // the folder.
                        if (entry.Name == "")
                        {
                            Directory.CreateDirectory(target);
                            continue;
                        }
                        // Compares the full path, so only a copy of the updater at the archive
                        // root is skipped.
                        if (string.Equals(entry.FullName, self, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        // Archives may leave out directory entries, so the parent folder is
                        // created here before extraction.
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, true);
                    }
                }

                // 写入新版本号
                Config config = Config.LoadConfig(AutoUpdateHelper.AutoUpdater.ConfigPath);
                // The version is written only after every entry was extracted, so a failed run
                // keeps the old version.
                config.Lastver = remote.LastVer;
                config.SaveConfig(AutoUpdateHelper.AutoUpdater.ConfigPath);

                // 重启播放器
                ProcessStartInfo start = new ProcessStartInfo(Path.Combine(baseDir, processName + ".exe"));
                start.WorkingDirectory = baseDir;
                Process.Start(start);
            }
            catch (Exception ex)
            {
                // A failure after the kill leaves the player stopped, because the restart is
                // skipped.
                logger.Error(ex);
            }
        }

        /// <summary>
        /// 按进程名找播放器进程。Mono 下托管程序的进程名都是 mono-sgen，按名字找不到时，按命令行中的 "进程名.exe" 找
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        private static List<Process> FindProcesses(string processName)
        {
            List<Process> list = Process.GetProcessesByName(processName).ToList();
            // /proc/<id>/cmdline holds NUL-separated arguments. For example,
            // "mono\0/opt/app/Player.exe\0" matches processName "Player" by file name.
            if (list.Count == 0 && Type.GetType("Mono.Runtime") != null)
            {
                foreach (Process process in Process.GetProcesses())
                {
                    string cmdline = "/proc/" + process.Id + "/cmdline";
                    if (File.Exists(cmdline) && File.ReadAllText(cmdline).Split('\0').Any(arg => Path.GetFileName(arg) == processName + ".exe"))
                    {
                        list.Add(process);
                    }
                }
            }
            return list;
        }
    }
}
