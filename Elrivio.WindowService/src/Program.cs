/*
 * Run interactively, the program installs or uninstalls this executable through the framework
 * installer. Started by the service control manager, it builds the dependency container,
 * configures logging and runs the play-record and violation services in one process.
 */
using log4net.Config;
using System;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

namespace Elrivio.WindowService
{
    static class Program
    {
 
        static void Main(string[] args)
        {
            if (Environment.UserInteractive)
            {
                // Arguments are joined with no separator, so only a single --install or
                // --uninstall argument matches; anything else does nothing.
                switch (string.Concat(args))
                {
                    case "--install":
                        ManagedInstallerClass.InstallHelper(new string[] { Assembly.GetExecutingAssembly().Location });
                        break;

                    case "--uninstall":
                        ManagedInstallerClass.InstallHelper(new string[] { "/u", Assembly.GetExecutingAssembly().Location });
                        break;

                }
            }
            else
            {
                Comm.IocContainer.GetInstance().Builder(typeof(Service.IDependency).Assembly);
                XmlConfigurator.ConfigureAndWatch(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WindowServiceLog4Net.config")));

                ServiceBase[] ServicesToRun;

                ServicesToRun = new ServiceBase[]
                {
                    new PlayRecordService(),
                    new ViolationService()
                };

                ServiceBase.Run(ServicesToRun);
            }
        }

    }
}
