/*
 * Manages Windows services: checking by name whether a service is installed, installing one by
 * running the program's own executable with --install under elevation, and starting or stopping it
 * with a 30-second wait. Each method logs any exception and reports false. A timeout, a missing
 * service and a refused elevation prompt therefore look the same to callers.
 */
using log4net;
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

namespace Elrivio.Comm
{
    /// <summary>
    /// windows服务帮助类
    /// </summary>
    public static class WindowsServiceHelper
    {
        /// <summary>
        /// log4net
        /// </summary>
        private static ILog logger = LogManager.GetLogger(typeof(WindowsServiceHelper));

        /// <summary>
        /// 服务是否已安装
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static bool IsServiceIsExisted(string serviceName)
        {
            try
            {
                // Compares each installed service's short name exactly and case-sensitively;
                // display names are not checked.
                return ServiceController.GetServices().Any(s => s.ServiceName == serviceName);
            }
            catch (Exception e)
            {
                logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// 安装服务：以管理员身份运行程序目录下的 项目名.exe --install
        /// </summary>
        /// <param name="projectName"></param>
        /// <returns></returns>
        public static bool InstallService(string projectName)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(AppDomain.CurrentDomain.BaseDirectory + projectName + ".exe", "--install");
                // The runas verb only works through the shell, which shows the elevation prompt.
                // Declining the prompt makes Process.Start throw, and the catch below handles it.
                info.UseShellExecute = true;
                info.Verb = "runas";
                using (Process process = Process.Start(info))
                {
                    process.WaitForExit();
                    // Blocks until the installer finishes. Success means it exited with code 0.
                    return process.ExitCode == 0;
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static bool StartService(string serviceName)
        {
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    // A service that is already running counts as success with no action taken.
                    if (service.Status != ServiceControllerStatus.Running)
                    {
                        service.Start();
                        // WaitForStatus throws a timeout exception if the service is not Running
                        // after 30 seconds, and the catch turns that into false.
                        service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static bool StopService(string serviceName)
        {
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    // Any state other than Stopped, such as Running or Paused, gets a Stop request
                    // and a wait of up to 30 seconds. An already stopped service returns true at
                    // once.
                    if (service.Status != ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
                return false;
            }
        }
    }
}
