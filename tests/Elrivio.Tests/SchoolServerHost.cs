/*
 * Starts the school server stub once per process on a free loopback port. It then rewrites the
 * ApiServer appSetting in the test config file on disk, so this domain and later fresh installs
 * both read the stub's address. A lock guards the one-time start, and later calls only return the
 * cached URL.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml;

namespace Elrivio.Tests
{
    /// <summary>
    /// 在测试进程中启动学校服务器替身（stubs/SchoolServer，空闲端口），并把 appSettings ApiServer 指向它。
    /// 整个测试进程只启动一次；测试的配置文件一并改写，所以 FreshInstall 复制出的安装目录也指向它。
    /// </summary>
    public static class SchoolServerHost
    {
        private static readonly object sync = new object();

        private static string baseUrl;

        /// <summary>
        /// 确保替身已启动，返回其地址（以 / 结尾）
        /// </summary>
        public static string Start()
        {
            lock (sync)
            {
                if (baseUrl == null)
                {
                    // Binding port 0 lets the OS pick a free port. It is read and released so the
                    // stub can bind it.
                    TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                    probe.Start();
                    int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                    probe.Stop();
                    SchoolServer.Server.Start(port);
                    baseUrl = "http://127.0.0.1:" + port + "/";

                    string file = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                    XmlDocument doc = new XmlDocument();
                    doc.Load(file);
                    XmlElement add = (XmlElement)doc.SelectSingleNode("/configuration/appSettings/add[@key='ApiServer']");
                    add.SetAttribute("value", baseUrl);
                    // Saving to disk matters because FreshInstall copies this file into each new
                    // install folder.
                    doc.Save(file);
                    ConfigurationManager.RefreshSection("appSettings");
                    if (ConfigurationManager.AppSettings["ApiServer"] != baseUrl)
                    {
                        // Mono 的 RefreshSection 什么也不做：丢掉它缓存的配置，下次读取时重读文件
                        object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                        system.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(system, null);
                    }
                }
                return baseUrl;
            }
        }
    }
}
