/*
 * Builds throwaway install folders and runs code inside them. NewFolder copies the test output's
 * assemblies, executables, config files and shipped table schema into a new temp folder. Create
 * starts an AppDomain based on that folder and returns a proxy to an object made there.
 * TestDomain.Run, called through that proxy, builds the IoC container and invokes a named static
 * test body. The new domain has its own statics, so singletons held in statics start over from the
 * new folder.
 */
using System;
using System.IO;
using System.Reflection;
using Elrivio.Comm;

namespace Elrivio.Tests
{
    /// <summary>
    /// 在一个新的安装目录里运行代码：复制测试输出目录的程序集和配置，新建 AppDomain 以该目录为基目录，
    /// 这样 DapperContext 等单例在新目录里重新初始化。
    /// </summary>
    public static class FreshInstall
    {
        /// <summary>
        /// 新建安装目录，复制程序集、配置与随附的表结构（不含数据库）
        /// </summary>
        public static string NewFolder()
        {
            // The trailing separator lets callers build paths by plain string concatenation, as
            // this class and its callers do.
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
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "SQliteDataTabel.xml"), folder + "SQliteDataTabel.xml");
            return folder;
        }

        /// <summary>
        /// 在以 folder 为基目录的新 AppDomain 中创建 T，返回其代理
        /// </summary>
        public static T Create<T>(string folder) where T : MarshalByRefObject
        {
            // The domain reads the test assembly's config that NewFolder copied, so settings
            // written into it before copying carry over.
            AppDomainSetup setup = new AppDomainSetup
            {
                ApplicationBase = folder,
                ConfigurationFile = folder + "Elrivio.Tests.dll.config"
            };
            AppDomain domain = AppDomain.CreateDomain("fresh-" + Guid.NewGuid().ToString("N"), null, setup);
            return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }
    }

    /// <summary>
    /// 在新安装目录的 AppDomain 里运行测试类的静态测试体（像程序一样先建容器），失败时返回异常文本
    /// </summary>
    public class TestDomain : MarshalByRefObject
    {
        public string Run(string testClass, string body)
        {
            try
            {
                IocContainer.GetInstance().Builder(typeof(Elrivio.Service.IDependency).Assembly);
                // A failing body throws inside Invoke, which wraps the exception in
                // TargetInvocationException. Null means success, and only the inner exception's
                // text crosses back to the calling domain.
                Type.GetType(testClass).GetMethod(body, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                return null;
            }
            catch (TargetInvocationException e)
            {
                return e.InnerException.ToString();
            }
        }
    }
}
