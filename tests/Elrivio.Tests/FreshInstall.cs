using System;
using System.IO;

namespace Elrivio.Tests
{
    /// <summary>
    /// 在一个新的安装目录里运行代码：复制测试输出目录的程序集和配置，新建 AppDomain 以该目录为基目录，
    /// 这样 DapperContext 等单例在新目录里重新初始化。
    /// </summary>
    public static class FreshInstall
    {
        /// <summary>
        /// 新建安装目录，复制程序集与配置（不含数据库和表结构文件）
        /// </summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "elrivio-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                string ext = Path.GetExtension(file).ToLower();
                if (ext == ".dll" || ext == ".exe" || ext == ".config")
                {
                    File.Copy(file, folder + Path.GetFileName(file));
                }
            }
            return folder;
        }

        /// <summary>
        /// 在以 folder 为基目录的新 AppDomain 中创建 T，返回其代理
        /// </summary>
        public static T Create<T>(string folder) where T : MarshalByRefObject
        {
            AppDomainSetup setup = new AppDomainSetup
            {
                ApplicationBase = folder,
                ConfigurationFile = folder + "Elrivio.Tests.dll.config"
            };
            AppDomain domain = AppDomain.CreateDomain("fresh-" + Guid.NewGuid().ToString("N"), null, setup);
            return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }
    }
}
