// 替身：视频云的独立运行入口（说明见 VideoCloudServer.cs 顶部）。
// 用法：mono VideoCloud.exe [数据目录]，在 80 端口运行直到进程结束。
using System;
using System.Threading;

namespace VideoCloud
{
    class Program
    {
        static void Main(string[] args)
        {
            VideoCloudServer.Start(args.Length > 0 ? args[0] : null);
            Console.WriteLine("video cloud stand-in listening on port 80");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
